using System.Collections.Generic;
using EldeTro;

namespace EZInvoice.MyClasses
{
    /// <summary>
    /// The invoice page's lines as frmInvoice keeps them: the page handlers (OnBlur, ddl_Change)
    /// write what the user typed here, and the InvoiceUser members read them for InvoiceEngine.
    /// </summary>
    public class CGui_FrmInvoice
    {
        public List<CGui_InvLine> Lines = new List<CGui_InvLine>();

        /// <summary>Adds the page line with the next index (element ids end in ";index").</summary>
        public CGui_InvLine AddLine()
        {
            CGui_InvLine Line = new CGui_InvLine(Lines.Count);
            Lines.Add(Line);
            return Line;
        }
    }

    /// <summary>One invoice line of the page.</summary>
    public class CGui_InvLine
    {
        public CGui_InvLine(int a_iIndex)
        {
            iIndex = a_iIndex;
        }

        public int iIndex;
        /// <summary>Suffix of the line's element ids, e.g. "tbsDesc" + ";3".</summary>
        public string sElementIdExt { get { return ";" + iIndex.ToString(); } }
        public bool bActive;
        public string sDesc = "";
        public short iQty = 1;
        public decimal cUnitPrice;
        public decimal cPrice;
        public short iCurrency;
        public bool bNoVat;
        public bool bExtra;
        public eRefType_t eInvLineType;
        /// <summary>Value of the line's item select: "0" = no item chosen, else the item's barcode.</summary>
        public string sItemInternalKey = "0";
        public int iItemInternalKey;
        public short iResItemId;
        public eRefType_t eRefType;
        public short iRefRoomId;
        public int iRefId;
        public int iRefId2;
        public eTaxBaseDocType_t eTaxBaseDocType;
        public eTaxDealType_t eTaxDealType;
        public int iBaseDocId;
    }
}
