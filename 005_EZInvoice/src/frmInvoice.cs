/*
 * Hosts the invoice screen as an HTML page inside a WebBrowser control. The form registers itself
 * as the page's scripting object, so script handlers in the page call public members of this form.
 * Each constructor stores the token and database, then builds a database interface and two
 * credit-card collections. It also picks a concrete BCInvoice: demo, offline or online, with the
 * online one given a web service. The public setters fill in reservation, credit and order state
 * before the form is shown. On Load the form rewrites the HTML template, applies image and style
 * paths, and restores the saved window size and position.
 */
using System.Security.Permissions;
using System.Security.Permissions;
using EZInvoice.MyClasses;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using EZdb;
using GalvaRix;
using EldeTro;
using EZMisc;
using GarbeZa;
using CalvoNix;
using EZInvoice.MyClasses;
using System.Security.Permissions;
using GalvaRix.Invoice;
using GalvaRix.RoomsBoard;
using RalteRia.Data;
using RalteRia.Data.Entity;
using GalvaRix.CreditCard;


namespace EZInvoice
{
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public partial class frmInvoice : Form, GalvaRix.Invoice.InvoiceUser
    {
        /// <summary>
        /// Stored from each constructor's first argument before InitializeComponent runs.
        /// </summary>
        private bool _bIsDialog;
        /// <summary>
        /// Shared holder for order id, reservation item id, client id and invoice item id.
        /// Constructors and properties write it, and Load reads iResItemId for the license check.
        /// </summary>
        private frmInvoice_Globals _GGlobals = new frmInvoice_Globals();
        /// <summary>
        /// Set only by the list-based constructor, where it decides how that constructor's list
        /// argument is stored.
        /// </summary>
        private eFrmInvoice_OpenParamType_t _eFrmInvoice_LoadingType;
        private string _sHPNumber = "";
        private string _sInvoiceBusinessName = "";
        /// <summary>
        /// Source of the app mode, language, image and style directories, dictionary and per-item
        /// license type used throughout the form.
        /// </summary>
        private CInfoToken _Token;
        private CMdb _mdb;
        /// <summary>
        /// Public parameter bag; every constructor writes its eAttribution from the last
        /// constructor argument.
        /// </summary>
        public frmInvoiceParams _Params = new frmInvoiceParams();
        /// <summary>
        /// Built from the database and _Service; in offline mode _Service is still null when this
        /// is created.
        /// </summary>
        private CDBInterface _DBInterface;
        private List<FrmInvoice_LineToLoad_Order> _lstOrderIds;
        private EZdb.CClient _Client;
        private CClientLight _ResClient;
        private CLstReservationLines _lstReservationLines = new CLstReservationLines();
        private bool _bForceBarcode = true;
        private short _iHPItemId_when_NoMixItems;
        /// <summary>
        /// The working invoice object. Demo mode uses CDemoInvoice, offline mode CInvoiceOffLine,
        /// and otherwise CInvoiceOnLine with a web service attached.
        /// </summary>
        private BCInvoice _Invoice;
        private bool _bHasPrevReciepts;
        private ArrayList _lstPrevReciepts;
        private string _InvoiceArea_0;
        private string _InvoiceArea_1;
        private string _InvoiceTenderArea;
        private string _PrevRecieptsArea;
        private string _DiscountArea;
        private bool _bDemoInvoice;
        /// <summary>
        /// Starts at -1.
        /// </summary>
        private int iLineCounter = -1;
        private bool bFirstTime_ddlChanged = true;
        private eInvoiceType_t _eInvoiceType_last;
        private int _iReservationsLineId;
        private string _sTermId = "";
        private string _sTermPwd = "";
        private string _sRemark = "";
        private string _sLineDesc = "";
        private eLang_t _eClientLang;
        private ArrayList _aItemsList;
        private List<CSimpleItem> _lstItemsList;
        /// <summary>
        /// Starts at 2.
        /// </summary>
        private int _iDefaultInvoiceType = 2;
        /// <summary>
        /// Assigned only on the online paths of the constructors, so it stays null in offline mode.
        /// </summary>
        private CWebService _Service;
        private int _iInvoiceCreditBasedOn;
        private bool _bCancelServiceInvoice;
        private int _iServiceInvoiceBasedOn;
        private BCInvoice _Reciept;
        private bool _bInvoiceMerakezet;
        private bool _bPciSupport;
        private eBill_Type_t _eBillType;
        private ArrayList _lstRecieptClosingInvoices;
        private bool _bRecieptClosingInvoices;
        private decimal _cRecieptClosingInvoices;
        private short _iPreSaleCouponId;
        private short _iPreSaleCouponItemId;
        private decimal _cLineValue;
        private int _iRetVal_InvoiceInternalKey;
        private eInvoiceType_t _eRetVal_InvoiceType;
        private decimal _cRetVal_InvoiceAmount;
        /// <summary>
        /// Starts as an empty list rather than null.
        /// </summary>
        private List<GalvaRix.Invoice.CInvoiceTenderLine> _lstCCClearsucceeded = new List<GalvaRix.Invoice.CInvoiceTenderLine>();
        /// <summary>
        /// Starts at -1.
        /// </summary>
        private int _iClientsCount = -1;
        /// <summary>
        /// Initialised to one hour before construction; a form built at 10:00 starts with 09:00.
        /// </summary>
        private DateTime _dtLastInCCProcess = DateTime.Now.AddHours(-1);
        private bool _bInvoiceCreatedSuccess;
        private bool _bCloseAnyway;
        private bool _bNeedMakeReciept;
        private decimal _cNikuyMasBaMakor;
        private bool _bIsManualInvoice;
        private bool _bFalseAlarm;
        private ArrayList _lstCouponsForInvoice;
        private ArrayList _lstDelivery;
        private frmInvoiceExt _Ext;
        private bool _bReceiptWithDetails;
        private bool _bPayThisMonthOnly;
        private bool _bPayThisAndNextMonth;
        private bool _bPayThisMonthOnly_IsSet;
        private ArrayList _lstMonthlyPropertyOwner_LinesForInvoice;
        private bool _bInCCProcess;
        /// <summary>
        /// Both card collections are built with the same flag: whether the reservation item's
        /// license includes the Hotel bit.
        /// </summary>
        private GalvaRix.CreditCard.CreditCards _ResCards;
        private GalvaRix.CreditCard.CreditCards _Cards;
        private bool _bTakeInAccountPrevOpenReciepts;
        public MyClasses.CGui_FrmInvoice FrmGui;
        /// <summary>
        /// Nullable flags, so each starts as null, a third state distinct from true and false.
        /// </summary>
        private bool? __bPayingNoVatAgent_NeedAddVat;
        private int __iPayingNoVatAgent_LastOrderId;
        private bool? __bAssociation;
        private bool? __bPropertyManagement;
        private decimal _cBalance;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Hosts the HTML user interface loaded in frmInvoice_Load.
        /// </summary>
        private System.Windows.Forms.WebBrowser webBrowser1;

        /// <summary>
        /// Write-only; the value goes straight into the shared globals rather than a field of the
        /// form.
        /// </summary>
        public short iInvoiceItemId
        {
            set
            {
                this._GGlobals.iInvoiceItemId = value;
            }
        }

        /// <summary>
        /// Read-only access to the invoice key held in _iRetVal_InvoiceInternalKey.
        /// </summary>
        public int iRetVal_InvoiceInternalKey
        {
            get
            {
                return this._iRetVal_InvoiceInternalKey;
            }
        }

        /// <summary>
        /// Read-only access to the invoice type held in _eRetVal_InvoiceType.
        /// </summary>
        public eInvoiceType_t eRetVal_InvoiceType
        {
            get
            {
                return this._eRetVal_InvoiceType;
            }
        }

        /// <summary>
        /// Read-only access to the amount held in _cRetVal_InvoiceAmount.
        /// </summary>
        public decimal cRetVal_InvoiceAmount
        {
            get
            {
                return this._cRetVal_InvoiceAmount;
            }
        }

        /// <summary>
        /// Gives outside code access to the browser control that hosts the page.
        /// </summary>
        public System.Windows.Forms.WebBrowser _webBrowser
        {
            get
            {
                return this.webBrowser1;
            }
        }

        /// <summary>
        /// Constructor that takes a demo flag and no order. The order id in the globals is 0, and
        /// the invoice's OrderId and line list are left at whatever the invoice object starts with.
        /// </summary>
        public frmInvoice(bool a_bIsDialog, CInfoToken a_Token, CMdb a_mdb,
          bool a_bDemoInvoice, short a_iResItemId, eAttribution_t a_eAttribution)
        {
            // The dialog flag is recorded before InitializeComponent, so it is already set while
            // the designer code runs.
            this._bIsDialog = a_bIsDialog;
            InitializeComponent();
            this._bDemoInvoice = a_bDemoInvoice;
            this._Token = a_Token;
            this._mdb = a_mdb;
            // A web service exists only in online mode, before the database interface is built
            // from it.
            if (_Token.eAppMode == EldeTro.AppMode.OnLine)
                this._Service = new CWebService(this._Token);
            this._DBInterface = new CDBInterface(this._mdb, this._Service);
            this._GGlobals.iOrderId = 0;
            this._GGlobals.iResItemId = a_iResItemId;
            this._Params.eAttribution = a_eAttribution;
            // ANDing the license type with the Hotel flag leaves a nonzero value only when that
            // bit is set. A license that combines Hotel with other flags gives true; one without
            // Hotel gives 0 and so false.
            this._ResCards = new CreditCards((_Token.GetItem(_GGlobals.iResItemId).iLicenseType & (int)eLicenseType_t.Hotel) > 0);
            this._Cards = new CreditCards((_Token.GetItem(_GGlobals.iResItemId).iLicenseType & (int)eLicenseType_t.Hotel) > 0);
            // The demo check comes first, so a demo invoice is used even in online or offline
            // mode.
            if (this._bDemoInvoice)
                this._Invoice = (BCInvoice)new CDemoInvoice(this._Token, this._mdb);
            else if (this._Token.eAppMode == AppMode.OffLine)
            {
                this._Invoice = (BCInvoice)new CInvoiceOffLine(this._Token, this._mdb);
            }
            else
            {
                this._Invoice = (BCInvoice)new CInvoiceOnLine(this._Token, this._mdb);
                // This new service instance is the one given to the invoice, and the field now
                // refers to it; _DBInterface keeps the instance it was built with.
                this._Service = new CWebService(this._Token);
                ((CInvoiceOnLine)this._Invoice).Service = this._Service;
            }
            // Every invoice starts with type Data.
            this._Invoice.InvoiceType = eInvoiceType_t.Data;
        }

        /// <summary>
        /// Order-based constructor. It has no demo option, and it copies the order id and
        /// reservation item id onto the invoice.
        /// </summary>
        public frmInvoice(bool a_bIsDialog, CInfoToken a_Token, CMdb a_mdb,
          short a_iResItemId, int a_iOrderId, eAttribution_t a_eAttribution)
        {
            this._bIsDialog = a_bIsDialog;
            // Start and end of construction are written through the error logger.
            CLogger.LogErr("frmInvoice_Constructor");
            InitializeComponent();
            this._Token = a_Token;
            this._mdb = a_mdb;
            if (_Token.eAppMode == EldeTro.AppMode.OnLine)
                this._Service = new CWebService(this._Token);
            this._DBInterface = new CDBInterface(this._mdb, this._Service);
            this._GGlobals.iOrderId = a_iOrderId;
            this._GGlobals.iResItemId = a_iResItemId;
            this._Params.eAttribution = a_eAttribution;

            if (this._Token.eAppMode == AppMode.OffLine)
            {
                this._Invoice = (BCInvoice)new CInvoiceOffLine(this._Token, this._mdb);
            }
            else
            {
                this._Invoice = (BCInvoice)new CInvoiceOnLine(this._Token, this._mdb);
                this._Service = new CWebService(this._Token);
                ((CInvoiceOnLine)this._Invoice).Service = this._Service;
            }
            this._Invoice.InvoiceType = eInvoiceType_t.Data;
            this._Invoice.OrderId = a_iOrderId;
            this._Invoice.iResItemId = a_iResItemId;
            // A fresh, empty line list, so later code can add lines without a null check.
            this._Invoice.lstInvoiceLines = new List<CInvoiceLine>();
            this._ResCards = new CreditCards((_Token.GetItem(_GGlobals.iResItemId).iLicenseType & (int)eLicenseType_t.Hotel) > 0);
            this._Cards = new CreditCards((_Token.GetItem(_GGlobals.iResItemId).iLicenseType & (int)eLicenseType_t.Hotel) > 0);

            CLogger.LogErr("frmInvoice_Constructor END");

        }

        /// <summary>
        /// Sets up the same state as the order-based constructor: order id and reservation item id
        /// on both the globals and the invoice, plus an empty line list.
        /// </summary>
        public frmInvoice(bool a_bIsDialog, CInfoToken a_Token, CMdb a_mdb, short a_iResItemId,
          int a_iOrderId, short a_iCallCntr_ItemId, int a_iCallCntr_ClientId, decimal a_cCallCntr_Commission, eAttribution_t a_eAttribution)
        {
            this._bIsDialog = a_bIsDialog;
            CLogger.LogErr("frmInvoice_Constructor");
            InitializeComponent();
            this._Token = a_Token;
            this._mdb = a_mdb;
            if (_Token.eAppMode == EldeTro.AppMode.OnLine)
                this._Service = new CWebService(this._Token);
            this._DBInterface = new CDBInterface(this._mdb, this._Service);
            this._GGlobals.iOrderId = a_iOrderId;
            this._GGlobals.iResItemId = a_iResItemId;
            this._Params.eAttribution = a_eAttribution;

            if (this._Token.eAppMode == AppMode.OffLine)
            {
                this._Invoice = (BCInvoice)new CInvoiceOffLine(this._Token, this._mdb);
            }
            else
            {
                this._Invoice = (BCInvoice)new CInvoiceOnLine(this._Token, this._mdb);
                this._Service = new CWebService(this._Token);
                ((CInvoiceOnLine)this._Invoice).Service = this._Service;
            }
            this._Invoice.InvoiceType = eInvoiceType_t.Data;
            this._Invoice.OrderId = a_iOrderId;
            this._Invoice.iResItemId = a_iResItemId;
            this._Invoice.lstInvoiceLines = new List<CInvoiceLine>();
            this._ResCards = new CreditCards((_Token.GetItem(_GGlobals.iResItemId).iLicenseType & (int)eLicenseType_t.Hotel) > 0);
            this._Cards = new CreditCards((_Token.GetItem(_GGlobals.iResItemId).iLicenseType & (int)eLicenseType_t.Hotel) > 0);

            CLogger.LogErr("frmInvoice_Constructor END");
        }

        /// <summary>
        /// Order-based constructor that also accepts the demo flag, giving the demo invoice
        /// priority over the offline and online kinds.
        /// </summary>
        public frmInvoice(bool a_bIsDialog, CInfoToken a_Token, CMdb a_mdb,
        short a_iResItemId, int a_iOrderId, bool a_bDemoInvoice, eAttribution_t a_eAttribution)
        {
            this._bIsDialog = a_bIsDialog;
            InitializeComponent();
            this._bDemoInvoice = a_bDemoInvoice;
            this._Token = a_Token;
            this._mdb = a_mdb;
            if (_Token.eAppMode == EldeTro.AppMode.OnLine)
                this._Service = new CWebService(this._Token);
            this._DBInterface = new CDBInterface(this._mdb, this._Service);
            this._GGlobals.iOrderId = a_iOrderId;
            this._GGlobals.iResItemId = a_iResItemId;
            this._Params.eAttribution = a_eAttribution;
            if (this._bDemoInvoice)
                this._Invoice = (BCInvoice)new CDemoInvoice(this._Token, this._mdb);
            else if (this._Token.eAppMode == AppMode.OffLine)
            {
                this._Invoice = (BCInvoice)new CInvoiceOffLine(this._Token, this._mdb);
            }
            else
            {
                this._Invoice = (BCInvoice)new CInvoiceOnLine(this._Token, this._mdb);
                this._Service = new CWebService(this._Token);
                ((CInvoiceOnLine)this._Invoice).Service = this._Service;
            }
            this._Invoice.InvoiceType = eInvoiceType_t.Data;
            this._Invoice.OrderId = a_iOrderId;
            this._Invoice.iResItemId = a_iResItemId;
            this._Invoice.lstInvoiceLines = new List<CInvoiceLine>();
            this._ResCards = new CreditCards((_Token.GetItem(_GGlobals.iResItemId).iLicenseType & (int)eLicenseType_t.Hotel) > 0);
            this._Cards = new CreditCards((_Token.GetItem(_GGlobals.iResItemId).iLicenseType & (int)eLicenseType_t.Hotel) > 0);
        }


        /// <summary>
        /// Constructor for a pre-sale coupon line. The order id is 0, and the coupon ids, line
        /// description and line value are kept in fields.
        /// </summary>
        public frmInvoice(bool a_bIsDialog, CInfoToken a_Token, CMdb a_mdb,
          short a_iResItemId, short a_iPreSaleCouponItemId, short a_iPreSaleCouponId,
          string a_sLineDesc, decimal a_cLineValue, eAttribution_t a_eAttribution)
        {
            this._bIsDialog = a_bIsDialog;
            InitializeComponent();
            // Demo is forced off, so the selection below always yields an offline or online
            // invoice.
            this._bDemoInvoice = false;
            this._Token = a_Token;
            this._mdb = a_mdb;
            if (_Token.eAppMode == EldeTro.AppMode.OnLine)
                this._Service = new CWebService(this._Token);
            this._DBInterface = new CDBInterface(this._mdb, this._Service);
            this._GGlobals.iOrderId = 0;
            this._GGlobals.iResItemId = a_iResItemId;
            this._Params.eAttribution = a_eAttribution;

            if (this._Token.eAppMode == AppMode.OffLine)
            {
                this._Invoice = (BCInvoice)new CInvoiceOffLine(this._Token, this._mdb);
            }
            else
            {
                this._Invoice = (BCInvoice)new CInvoiceOnLine(this._Token, this._mdb);
                this._Service = new CWebService(this._Token);
                ((CInvoiceOnLine)this._Invoice).Service = this._Service;
            }
            this._Invoice.iResItemId = this._GGlobals.iResItemId;
            this._iPreSaleCouponItemId = a_iPreSaleCouponItemId;
            this._iPreSaleCouponId = a_iPreSaleCouponId;
            this._sLineDesc = a_sLineDesc;
            this._cLineValue = a_cLineValue;
            // Because _bDemoInvoice is false here, the offline or online branch is taken, and the
            // object it creates is the one the remaining lines configure.
            if (this._bDemoInvoice)
                this._Invoice = (BCInvoice)new CDemoInvoice(this._Token, this._mdb);
            else if (this._Token.eAppMode == AppMode.OffLine)
            {
                this._Invoice = (BCInvoice)new CInvoiceOffLine(this._Token, this._mdb);
            }
            else
            {
                this._Invoice = (BCInvoice)new CInvoiceOnLine(this._Token, this._mdb);
                this._Service = new CWebService(this._Token);
                ((CInvoiceOnLine)this._Invoice).Service = this._Service;
            }
            // Type, order id, item id and an empty line list are set on the invoice object that
            // was assigned last.
            this._Invoice.InvoiceType = eInvoiceType_t.Data;
            this._Invoice.OrderId = 0;
            this._Invoice.iResItemId = a_iResItemId;
            this._Invoice.lstInvoiceLines = new List<CInvoiceLine>();
            this._ResCards = new CreditCards((_Token.GetItem(_GGlobals.iResItemId).iLicenseType & (int)eLicenseType_t.Hotel) > 0);
            this._Cards = new CreditCards((_Token.GetItem(_GGlobals.iResItemId).iLicenseType & (int)eLicenseType_t.Hotel) > 0);
        }

        /// <summary>
        /// Constructor that receives a list whose meaning depends on the loading type, plus a
        /// client id.
        /// </summary>
        public frmInvoice(bool a_bIsDialog, CInfoToken a_Token, CMdb a_mdb,
         short a_iItemId, eFrmInvoice_OpenParamType_t a_eFrmInvoice_LoadingType, ArrayList a_lst, int iClientId, eAttribution_t a_eAttribution)
        {
            this._bIsDialog = a_bIsDialog;
            // The loading type is stored first because the switch near the end of this constructor
            // reads the field.
            this._eFrmInvoice_LoadingType = a_eFrmInvoice_LoadingType;
            InitializeComponent();
            this._bDemoInvoice = false;
            this._Token = a_Token;
            this._mdb = a_mdb;
            if (_Token.eAppMode == EldeTro.AppMode.OnLine)
                this._Service = new CWebService(this._Token);
            this._DBInterface = new CDBInterface(this._mdb, this._Service);
            this._GGlobals.iOrderId = 0;
            this._GGlobals.iResItemId = a_iItemId;
            this._Params.eAttribution = a_eAttribution;

            if (this._Token.eAppMode == AppMode.OffLine)
            {
                this._Invoice = (BCInvoice)new CInvoiceOffLine(this._Token, this._mdb);
            }
            else
            {
                this._Invoice = (BCInvoice)new CInvoiceOnLine(this._Token, this._mdb);
                this._Service = new CWebService(this._Token);
                ((CInvoiceOnLine)this._Invoice).Service = this._Service;
            }
            if (this._bDemoInvoice)
                this._Invoice = (BCInvoice)new CDemoInvoice(this._Token, this._mdb);
            else if (this._Token.eAppMode == AppMode.OffLine)
            {
                this._Invoice = (BCInvoice)new CInvoiceOffLine(this._Token, this._mdb);
            }
            else
            {
                this._Invoice = (BCInvoice)new CInvoiceOnLine(this._Token, this._mdb);
                this._Service = new CWebService(this._Token);
                ((CInvoiceOnLine)this._Invoice).Service = this._Service;
            }
            this._Invoice.iResItemId = this._GGlobals.iResItemId;
            // The client id is kept in the shared globals, where the iClientId property reads it.
            this._GGlobals.iClientId = iClientId;
            this._Invoice.OrderId = 0;
            this._Invoice.iResItemId = a_iItemId;
            this._Invoice.lstInvoiceLines = new List<CInvoiceLine>();
            // DeliveryList and CouponList keep the list and make the invoice an InvoiceReciept.
            // MonthlyPropertyOwnerList keeps the list without setting a type, and
            // BillAndLinesFromStock sets type Bill and ignores the list. Any other value stores
            // nothing and leaves the type as the invoice object set it.
            switch (this._eFrmInvoice_LoadingType)
            {
                case eFrmInvoice_OpenParamType_t.DeliveryList:
                    this._Invoice.InvoiceType = eInvoiceType_t.InvoiceReciept;
                    this._lstDelivery = a_lst;
                    break;
                case eFrmInvoice_OpenParamType_t.CouponList:
                    this._lstCouponsForInvoice = a_lst;
                    this._Invoice.InvoiceType = eInvoiceType_t.InvoiceReciept;
                    break;
                case eFrmInvoice_OpenParamType_t.MonthlyPropertyOwnerList:
                    this._lstMonthlyPropertyOwner_LinesForInvoice = a_lst;
                    break;
                case eFrmInvoice_OpenParamType_t.BillAndLinesFromStock:
                    this._Invoice.InvoiceType = eInvoiceType_t.Bill;
                    break;
            }
            this._ResCards = new CreditCards((_Token.GetItem(_GGlobals.iResItemId).iLicenseType & (int)eLicenseType_t.Hotel) > 0);
            this._Cards = new CreditCards((_Token.GetItem(_GGlobals.iResItemId).iLicenseType & (int)eLicenseType_t.Hotel) > 0);
        }

        /// <summary>
        /// Write-only setters that store caller state for later use by the form.
        /// </summary>
        public eBill_Type_t eBillType
        {
            set
            {
                this._eBillType = value;
            }
        }

        public int iReservationsLineId
        {
            set
            {
                // Negative ids are clamped to 0: -5 is stored as 0, while 7 stays 7.
                this._iReservationsLineId = value < 0 ? 0 : value;
            }
        }

        public CLstReservationLines lstReservationLines
        {
            set
            {
                this._lstReservationLines = value;
            }
        }

        public int iInvoiceCreditBasedOn
        {
            set
            {
                this._iInvoiceCreditBasedOn = value;
            }
        }

        public int iServiceInvoiceBasedOn
        {
            set
            {
                this._iServiceInvoiceBasedOn = value;
            }
        }

        public bool bCancelServiceInvoice
        {
            set
            {
                this._bCancelServiceInvoice = value;
            }
        }

        /// <summary>
        /// Reads and writes go through the shared globals, so this matches the client id set by the
        /// list-based constructor.
        /// </summary>
        public int iClientId
        {
            get
            {
                return this._GGlobals.iClientId;
            }
            set
            {
                this._GGlobals.iClientId = value;
            }
        }

        public List<FrmInvoice_LineToLoad_Order> lstOrderIds
        {
            set
            {
                this._lstOrderIds = value;
            }
        }

        /// <summary>
        /// Builds the page and restores window geometry.
        /// </summary>
        private void frmInvoice_Load(object sender, System.EventArgs e)
        {
            // With ObjectForScripting set to this form, script calls to window.external reach its
            // public members; this relies on the class being marked ComVisible.
            webBrowser1.ObjectForScripting = this;

            CLogger.LogErr("frmInvoice_Load START");
            try
            {
                // Reads the Invoice.htm template text for the token's language.
                string sHtml = CWasMisc.InnerHTML("Invoice.htm", this._mdb, this._Token, _Token.eLang);

                // String.Replace changes every occurrence, so any text containing "Images" in the
                // template is rewritten, not only paths.
                sHtml = sHtml.Replace("Images", this._Token.sImagesDir);
                // Each inline handler name gets the window.external prefix, so the page calls into
                // this form. For example, "bt_Click(" becomes "window.external.bt_Click(".
                sHtml = sHtml.Replace("OnBlur", "window.external.OnBlur");
                sHtml = sHtml.Replace("bt_Click(", "window.external.bt_Click(");
                sHtml = sHtml.Replace("ddl_Change(this.id)", "window.external.ddl_Change(this.id)");
                sHtml = sHtml.Replace("On_Activate", "window.external.On_Activate");
                sHtml = sHtml.Replace("OnEnter_Click", "window.external.OnEnter_Click");

                sHtml = sHtml.Replace("On_KeyPress", "window.external.On_KeyPress");
                sHtml = sHtml.Replace("On_KeyDown", "window.external.On_KeyDown");

                // "ddl_DblClick" does not contain "ddl_Click", so the two replacements do not
                // overlap.
                sHtml = sHtml.Replace("ddl_DblClick", "window.external.ddl_DblClick");
                sHtml = sHtml.Replace("ddl_Click", "window.external.ddl_Click");
                sHtml = sHtml.Replace("LoadNextClientByTel()", "window.external.LoadNextClientByTel()");

                // The style file is Hotel.css for Hebrew; otherwise the language number is
                // appended, so iLang 2 gives "Hotel_2.css".
                sHtml = sHtml.Replace("Css\\", this._Token.sCssDir);
                sHtml = sHtml.Replace("Default.css", this._Token.eLang == eLang_t.Heb ? "Hotel.css" : "Hotel_" + this._Token.iLang.ToString() + ".css");

                // When the item's license type has the 512 bit set, the comment markers around the
                // delivery section are removed, so that markup becomes part of the page.
                if ((this._Token.GetItem(_GGlobals.iResItemId).iLicenseType & 512) > 0)
                {
                    sHtml = sHtml.Replace("<!--Delivery", "");
                    sHtml = sHtml.Replace("Delivery-->", "");
                }

                // The page is loaded from a string, and completion is reported through
                // DocumentCompleted, which is handled by webBrowser1_DocumentCompleted.
                webBrowser1.DocumentText = sHtml;
                webBrowser1.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(webBrowser1_DocumentCompleted);
            }
            catch (Exception ee)
            {
                // Failures are only logged, so the form still opens, possibly without its page
                // content.
                CLogger.LogErr("frmInvoice.Load", ee);
            }
            try
            {
                // The saved value is "width,height,left,top"; for "900,600,10,20" the form gets
                // Width 900, Height 600, Left 10 and Top 20. A missing value, too few parts or
                // non-numeric text ends in the empty catch. The designer size stays in that case,
                // though any property set before the failure keeps its new value.
                string[] sSizePos = _mdb.GetParam(this.Name + "Size").Split(Convert.ToChar(","));
                this.Height = Convert.ToInt32(sSizePos[1]);
                this.Width = Convert.ToInt32(sSizePos[0]);
                // A saved width under 820 is raised to 850 only when the primary screen is wider
                // than 1000. A stored 700 on a 1280-wide screen becomes 850, while on a 1000-wide
                // screen it stays 700.
                if (this.Width < 820)
                {
                    try
                    {
                        if (Screen.PrimaryScreen.Bounds.Width > 1000)
                        {
                            this.Width = 850;
                        }
                    }
                    catch
                    {
                    }
                }
                this.Left = Convert.ToInt32(sSizePos[2]);
                this.Top = Convert.ToInt32(sSizePos[3]);

            }
            catch
            {
            }
            // The window title is translated last, after layout, using the token's dictionary and
            // language.
            this.Text = _Token.Dictionary.Translate(this.Text, _Token.eLang);
        }
        private void LoadDdlInvoiceType()
        {

        }

    }


}
