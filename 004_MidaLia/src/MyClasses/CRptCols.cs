using System;
using System.Collections.Generic;
using System.Text;

namespace MidaLia.MyClasses
{
    /// <summary>
    /// A column of an editable report: the table alias it is read from (sTbl: "O" orders, "R" room
    /// lines, "C" the client's details, "FX" financial, "T" the extras), its column (sCol), and
    /// whether it holds a code whose description is shown beside it (bMetaDataCode; the description
    /// goes to the column named without sCol's first letter, e.g. iRoomId to RoomId).
    /// </summary>
    public class CRptCol
    {
        public string sTbl = "";
        public string sCol = "";
        public bool bMetaDataCode;

        public CRptCol() { }

        public CRptCol(string a_sTbl, string a_sCol, bool a_bMetaDataCode)
        {
            sTbl = a_sTbl;
            sCol = a_sCol;
            bMetaDataCode = a_bMetaDataCode;
        }
    }

    /// <summary>
    /// The columns a user chose for an editable report, by column name, in their order. They are kept
    /// as a long parameter of the report's name (e.g. RptOrders_Edt) in the text form of ToString:
    /// "sTbl,sCol,bMetaDataCode" items joined by ';'.
    /// </summary>
    public class CRptCols
    {
        public Dictionary<string, CRptCol> lstColls = new Dictionary<string, CRptCol>();

        public void Add(string sTbl, string sCol, bool bMetaDataCode)
        {
            lstColls[sCol] = new CRptCol(sTbl, sCol, bMetaDataCode);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (CRptCol Col in lstColls.Values)
            {
                if (sb.Length > 0) sb.Append(';');
                sb.Append(Col.sTbl).Append(',').Append(Col.sCol).Append(',').Append(Col.bMetaDataCode ? "1" : "0");
            }
            return sb.ToString();
        }

        /// <summary>Reads the text of ToString; an item not of three parts throws.</summary>
        public void FromString(string sCols)
        {
            lstColls.Clear();
            foreach (string sItem in sCols.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] a = sItem.Split(',');
                if (a.Length != 3) throw new FormatException("CRptCols: " + sItem);
                Add(a[0], a[1], a[2] == "1");
            }
        }
    }
}
