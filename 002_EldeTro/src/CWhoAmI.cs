namespace EldeTro{
    /// <summary>
    /// Describes which items an account uses for its parent, invoices, clients and settings.
    /// </summary>
    public class CWhoAmI{
        public bool bSlave; // Summarize : Is this is a slave account - then it may be head office or maybe it is a complex licenses.
        public bool bHeadOffice; // Summarize : Is this is a head office account for a complex licenses.
        public short iItemId; // Summarize : Address id for this account

        public short iParentItemId; // Summarize : Address id for top level account //		- In case this is hotel - it may be trafic agent or headoffice or right away this hotel.
		public short iInvoiceItemId; // Summarize : Item Id that is able to issue invoice for this account - may (or may not) be head office
		public short iClientsItemId; // Summarize : Item Id that is holding the client table for this account - may be this id or the head office id (in case the head office hold all the client's together in one table)
		public short iRealParentItemId; // Summarize : Item Id that is holding all the settings for this account - may be this id or the parent for this account

        public CWhoAmI(){
        }
    }
}
