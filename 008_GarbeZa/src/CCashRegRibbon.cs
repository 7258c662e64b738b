using System;
using System.Collections;
using System.Globalization;
using System.IO;
using EldeTro;
using EZMisc;

namespace GarbeZa
{
    /// <summary>
    /// The cash register's ribbon: a journal of what was rung up (each bill line, each sale's
    /// total), one text line per action in the station's data folder
    /// (CashRegRibbon_{register}.txt): "track id;time;action;fields". iTrackId is the last
    /// track id written; an invoice records the one its sale total gets.
    /// </summary>
    public class CCashRegRibbon
    {
        private readonly string _sFile;

        public int iTrackId;

        public CCashRegRibbon(CInfoToken Token, short iCashRegistrNo)
        {
            _sFile = Path.Combine(Token.sDataDir, "CashRegRibbon_" + iCashRegistrNo + ".txt");
            if (File.Exists(_sFile))
                iTrackId = File.ReadAllLines(_sFile).Length;
        }

        public void LogIt(CCashRegRibbon_Line Line)
        {
            if (Line.iTrackId <= iTrackId)
                Line.iTrackId = iTrackId + 1;
            iTrackId = Line.iTrackId;
            File.AppendAllText(_sFile, Line.iTrackId + ";" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + ";" +
                (int)Line.eActionType + ";" + Line.sFields() + Environment.NewLine);
        }
    }

    /// <summary>A ribbon line: its action and the sums rung up.</summary>
    public abstract class CCashRegRibbon_Line
    {
        public int iTrackId;
        public eCashRegRibbonActionType_t eActionType;
        public short iQty;
        public decimal cUnitPrice;
        public decimal cDiscount;
        public decimal cPrice;

        public abstract string sFields();

        protected static string C(decimal c)
        {
            return c.ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>A bill line: the extra (iItemInternalKey) and its description.</summary>
    public class CCashRegRibbon_Line_SimpleSaleLine : CCashRegRibbon_Line
    {
        public int iItemInternalKey;
        public string sDesc = "";

        public override string sFields()
        {
            return iItemInternalKey + ";" + iQty + ";" + C(cUnitPrice) + ";" + C(cDiscount) + ";" + C(cPrice) + ";" + sDesc.Replace(";", ",");
        }
    }

    /// <summary>A sale's total: its invoice and the tenders paid (id, currency, amount lists).</summary>
    public class CCashRegRibbon_Line_SaleTotal : CCashRegRibbon_Line
    {
        public eInvoiceType_t eInvoiceType;
        public int iInvoiceId;
        public int iInvoiceInternalMey;
        public ArrayList lstTenderId;
        public ArrayList lstTenderCurrency;
        public ArrayList lstTenderAmount;

        public override string sFields()
        {
            string s = (int)eInvoiceType + ";" + iInvoiceId + ";" + iInvoiceInternalMey + ";" + iQty + ";" + C(cUnitPrice) + ";" + C(cDiscount) + ";" + C(cPrice);
            for (int i = 0; lstTenderId != null && i < lstTenderId.Count; i++)
                s += ";" + lstTenderId[i] + "," + lstTenderCurrency[i] + "," + C(Convert.ToDecimal(lstTenderAmount[i]));
            return s;
        }
    }
}
