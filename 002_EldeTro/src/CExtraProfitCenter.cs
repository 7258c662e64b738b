/*
 * Pairs a department id with a percentage; BCExtra keeps a list of these.
 */
namespace EldeTro
{
    public class CExtraProfitCenter
    {
        public short iDeptId;
        public decimal cPercent;
    }
}
