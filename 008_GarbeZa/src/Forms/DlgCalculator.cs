namespace GarbeZa.Forms
{
    /// <summary>The calculator dialog under the name its callers use: 008's DlgCashCalculator (same constructor and members).</summary>
    public class DlgCalculator : DlgCashCalculator
    {
        public DlgCalculator(eDlgDigits_t a_eDlgDigits) : base(a_eDlgDigits)
        {
        }
    }
}
