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

        public CMdb mdb { set { _mdb = value; } }
        public EZMisc.CInfoToken Token { set { _Token = value; } }


		protected BCInvoice()
		{
		}

        public abstract void Print(IWin32Window _FrmParent, EldeTro.CItem Item, DataSet dsInvoice);
        public abstract void Print(IWin32Window _FrmParent, EldeTro.CItem Item, int iInvoiceInternalKey);
        public abstract void Print(IWin32Window _FrmParent, EldeTro.CItem Item, int iInvoiceInternalKey, bool bPrint);
        public abstract void Print(IWin32Window _FrmParent, EldeTro.CItem Item, int iInvoiceInternalKey, bool bPrint, DataSet dsInvoice);
        public abstract void Print(IWin32Window _FrmParent, EldeTro.CItem Item, int iInvoiceId, EldeTro.eInvoiceType_t eInvoiceType);
        public abstract void Print(IWin32Window _FrmParent, EldeTro.CItem Item, int iInvoiceInternalKey, bool bPrint, DataSet dsInvoice, bool bFirstPrint);
        public abstract void Show(IWin32Window _FrmParent, EldeTro.CItem Item, int iInvoiceInternalKey);
    }
}
