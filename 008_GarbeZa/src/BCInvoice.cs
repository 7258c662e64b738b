using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using EZdb;

namespace GarbeZa
{
	/// <summary>
	/// The common base for invoice output. The database and token are set through these write-only
	/// properties before any Print or Show call, because subclasses read the protected fields.
	/// </summary>
	public abstract class BCInvoice : GalvaRix.Invoice.BCInvoiceBase
	{
		protected EZMisc.CInfoToken _Token;
        protected CMdb _mdb;
        protected CWebService _Service;

        public CMdb mdb { set { _mdb = value; } }
        public EZMisc.CInfoToken Token { set { _Token = value; } }
        /// <summary>The central server of an on-line document (CInvoiceOnLine); callers may share theirs.</summary>
        [System.Xml.Serialization.XmlIgnore]
        public CWebService Service { get { return _Service; } set { _Service = value; } }


		protected BCInvoice()
		{
		}

        public override int iInvoiceInternalKey
        {
            get { return _iInvoiceInternalKey; }
            set { _iInvoiceInternalKey = value; }
        }

        /// <summary>The item the document is kept under: its own iItemId, else the item's invoice item.</summary>
        protected short InvItemId(EldeTro.CItem Item)
        {
            if (iItemId == 0)
                iItemId = Item.iInvoiceItemId;
            return iItemId;
        }

        public override int DBInsert(EldeTro.CItem Item, List<GalvaRix.Invoice.CInvoiceLine> lstLines)
        {
            return DBInsert(Item, lstLines, _Token.iCurrUserId);
        }

        public override DataSet DBInsert(EldeTro.CItem Item)
        {
            return DBInsert(Item, _Token.iCurrUserId, 0);
        }

        public abstract void Print(IWin32Window _FrmParent, EldeTro.CItem Item, DataSet dsInvoice);
        public abstract void Print(IWin32Window _FrmParent, EldeTro.CItem Item, int iInvoiceInternalKey);
        public abstract void Print(IWin32Window _FrmParent, EldeTro.CItem Item, int iInvoiceInternalKey, bool bPrint);
        public abstract void Print(IWin32Window _FrmParent, EldeTro.CItem Item, int iInvoiceInternalKey, bool bPrint, DataSet dsInvoice);
        public abstract void Print(IWin32Window _FrmParent, EldeTro.CItem Item, int iInvoiceId, EldeTro.eInvoiceType_t eInvoiceType);
        public abstract void Print(IWin32Window _FrmParent, EldeTro.CItem Item, int iInvoiceInternalKey, bool bPrint, DataSet dsInvoice, bool bFirstPrint);
        public abstract void Show(IWin32Window _FrmParent, EldeTro.CItem Item, int iInvoiceInternalKey);

        /// <summary>
        /// The stored document as DBInsert answers it. For display (0): header, lines, tenders.
        /// For insert (1): each table after a one-cell table naming it, as the invoice engine
        /// writes them into the local tables.
        /// </summary>
        protected static DataSet dsStored(DataTable tblHeader, DataTable tblLines, DataTable tblTender, int iReturnDS_0ForDisplay_1ForInsert)
        {
            DataSet ds = new DataSet();
            foreach (DataTable tbl in new[] { tblHeader, tblLines, tblTender })
            {
                DataTable t = tbl.Copy();
                if (iReturnDS_0ForDisplay_1ForInsert == 1)
                {
                    DataTable tName = new DataTable("Name_" + t.TableName);
                    tName.Columns.Add("sTblName", typeof(string));
                    tName.Rows.Add(t.TableName);
                    ds.Tables.Add(tName);
                }
                ds.Tables.Add(t);
            }
            return ds;
        }
    }
}
