/*
 * Pairs an integer key with a text description, both public fields.
 */
namespace EldeTro
{
    public class CKeyDesc
    {
        public int iKey;
        public string sDesc;
        public CKeyDesc(){
        }
    }
}
