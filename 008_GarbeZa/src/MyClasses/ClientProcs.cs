using System.Windows.Forms;
using EZdb;
using EZMisc;
using CClient = EZdb.CClient;

namespace GarbeZa.MyClasses
{
    /// <summary>Client helpers of the order form.</summary>
    public static class ClientProcs
    {
        /// <summary>Writes the chosen client's details into the client fields of the order page.</summary>
        public static void FillFormByClient(CInfoToken Token, CMdb mdb, CClient Client, WebBrowser webBrowser1)
        {
            SetValue(webBrowser1, "tbsID", Client.sID);
            SetValue(webBrowser1, "tbsUserFullName", Client.sFullName);
            SetValue(webBrowser1, "tbsTel", Client.sTel1);
            SetValue(webBrowser1, "tbsEmail", Client.sEmailAdd);
        }

        static void SetValue(WebBrowser webBrowser1, string sId, string sValue)
        {
            HtmlElement el = webBrowser1.Document.GetElementById(sId);
            if (el != null)
            {
                el.SetAttribute("value", sValue ?? "");
            }
        }
    }
}
