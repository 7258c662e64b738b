using System.Xml;
using EldeTro;
using GalvaRix.Invoices;

namespace EZdb.MyClasses
{
    /// <summary>The invoice business header that can also write itself into an invoice or report XML.</summary>
    public class CInvoiceBusinessHeader : BCInvoiceBusinessHeader
    {
        public CInvoiceBusinessHeader(BCDBInterface DBInterface) : base(DBInterface)
        {
        }

        public void AddToXML(ref XmlDocument xmlDoc, XmlElement RootNode)
        {
            Invoice.InvoiceBusinessHeader_AddToXML(this, ref xmlDoc, RootNode);
        }
    }
}
