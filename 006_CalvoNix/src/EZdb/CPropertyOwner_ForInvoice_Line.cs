namespace EZdb
{
    /// <summary>A monthly payment of a property owner to invoice, as the page sends it: "iItemId~iLineId~cAmount".</summary>
    public class CPropertyOwner_ForInvoice_Line
    {
        public short iItemId;
        public int iLineId;
        public decimal cAmount;

        public void FromString(string s)
        {
            string[] a = (s ?? "").Split('~');
            if (a.Length > 0) short.TryParse(a[0], out iItemId);
            if (a.Length > 1) int.TryParse(a[1], out iLineId);
            if (a.Length > 2) cAmount = EZMisc.CMisc.ToDecimal(a[2]);
        }
    }
}
