/*
 * sKey joins the two ids as "item~treat", the key format BCExtra.IsTreatExists looks up.
 */
namespace EldeTro
{
    public class CExtraTreat
    {
        public short iTreatItemId;
        public long iTreatId;

        public string sKey
        {
            get
            {
                return iTreatItemId.ToString() + "~" + iTreatId.ToString();
            }
        }
    }
}
