using System.Data;
using System.Security;

namespace EZdb
{
    /// <summary>XML of documents for their XSL views.</summary>
    public static class CXmls
    {
        /// <summary>The deposit lines (dsDeposit) as XML with the business details of the invoice item and the title.</summary>
        public static string xmlDepositLines(short iInvoiceItemId, CMdb mdb, DataSet dsDeposit, bool bWithItemInfo, string sTitle)
        {
            string sXml = dsDeposit == null ? "<NewDataSet />" : dsDeposit.GetXml();
            if (sXml.EndsWith("<NewDataSet />")) sXml = "<NewDataSet></NewDataSet>";
            string sHead = "<sTitle>" + SecurityElement.Escape(sTitle) + "</sTitle>";
            if (bWithItemInfo) sHead += mdb.xmlItemInfo(iInvoiceItemId, 0, mdb.Token.eLang);
            return sXml.Replace("<NewDataSet>", "<NewDataSet>" + sHead);
        }
    }
}
