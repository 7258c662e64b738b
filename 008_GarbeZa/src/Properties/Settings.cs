using System.Configuration;

namespace GarbeZa.Properties
{
    /// <summary>The part's settings: the address of the Z-Credit card-charging web service (appSettings "GarbeZa_CCredit_PCI_clsZCreditWS").</summary>
    internal sealed class Settings
    {
        public static readonly Settings Default = new Settings();

        public string GarbeZa_CCredit_PCI_clsZCreditWS
        {
            get { return ConfigurationManager.AppSettings["GarbeZa_CCredit_PCI_clsZCreditWS"] ?? "http://z-credit.com/clsZCreditWS.asmx"; }
        }
    }
}
