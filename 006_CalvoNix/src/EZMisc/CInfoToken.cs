/*
 * Holds one session's shared state: language and its translated button texts, the loaded items and
 * the current item id, the user and station mode, data folders, currency data, and the caches,
 * forms and events passed around the program. Most members are plain fields. The properties derive
 * values from them, such as the current item's related item ids, file paths from the data folders,
 * and currency symbols and codes looked up in lstCurrencyInfo and dsCurrency.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Threading;
using EldeTro;
using EldeTro.Cache;
using EZdb;

namespace EZMisc
{
    /// <summary>
    /// The session state handed to every form and class: language, current item (and the item ids
    /// derived from it), user, app mode, folders, currencies, caches, open forms and events.
    /// </summary>
    public partial class CInfoToken
    {
        #region Language
        public eLang_t eLang;
        public eDir_t eLangDir;
        public int iLang { get { return (int)eLang; } }
        public BCDictionary Dictionary;
        public CMsgs Msgs;
        public string sTranslation_OK = "OK";
        public string sTranslation_Cancel = "Cancel";
        public string sTranslation_TryAgain = "Retry";
        public string sTranslation_Yes = "Yes";
        public string sTranslation_No = "No";
        #endregion

        #region Items
        public short iItemId;
        public short iLoginItemId;
        public int iCurrItem_Index;
        public short iItemBranchId;
        /// <summary>
        /// An untyped list of CItem; AddItem keeps item ids unique, but entries added straight to
        /// the list skip that check.
        /// </summary>
        public ArrayList lstItems = new ArrayList();
        public eHeadOffice_t eHeadOfficeType;

        /// <summary>
        /// Replaces the entry with the same item id in place, keeping its position; otherwise
        /// appends.
        /// </summary>
        public void AddItem(CItem Itm)
        {
            for (int i = 0; i < lstItems.Count; i++)
            {
                if (((CItem)lstItems[i]).iItemId == Itm.iItemId)
                {
                    lstItems[i] = Itm;
                    return;
                }
            }
            lstItems.Add(Itm);
        }
        /// <summary>
        /// A linear search that returns null when no loaded item has that id.
        /// </summary>
        public CItem GetItem(short iItem)
        {
            foreach (CItem Itm in lstItems)
            {
                if (Itm.iItemId == iItem) return Itm;
            }
            return null;
        }
        /// <summary>The current item (iItemId) from lstItems.</summary>
        public CItem Item { get { return GetItem(iItemId); } }
        /// <summary>
        /// These four fall back to iItemId itself while the current item is not in lstItems, so
        /// callers get the current id rather than a null error.
        /// </summary>
        public short iParentItemId { get { return Item == null ? iItemId : Item.iParentItemId; } }
        public short iRealParentItemId { get { return Item == null ? iItemId : Item.iRealParentItemId; } }
        public short iInvoiceItemId { get { return Item == null ? iItemId : Item.iInvoiceItemId; } }
        public short iMailItemId { get { return Item == null ? iItemId : Item.iMailItemId; } }
        public int iLicenseType;
        /// <summary>
        /// Returns false, not an error, when the current item is missing.
        /// </summary>
        public bool bHeadOffice { get { return Item != null && Item.bHeadOffice; } }
        /// <summary>The station logged in to a head-office item.</summary>
        public bool bHeadOfficeStation
        {
            get
            {
                // Looks at the login item, which may differ from the current item iItemId.
                CItem Itm = GetItem(iLoginItemId);
                return Itm != null && Itm.bHeadOffice;
            }
        }
        #endregion

        #region User and mode
        public AppMode eAppMode;
        public eStationMode_t eStationMode;
        public eUserPermission_t eUserPermission;
        public int iUserId;
        public int iCurrUserId;
        public string sUsrName = "";
        public string sPwd = "";
        public int iVer;
        public bool bFirstRun;
        public bool bNewVer;
        public bool bBeta;
        public bool bDevFlag;
        public bool bSafeMode;
        public bool bTempOffLine;
        public bool bReplEnabled;
        public bool bSuspendRepl;
        public bool bNeedSuspendStation;
        public bool bStationIsSuspended;
        public bool bAirPortBoardOpen;
        public bool bIsOpen_ActivityTiming;
        public bool bCashRegOpen;
        public bool bRestaurantOpen;
        /// <summary>
        /// Set when the token is created; dtLastSystemClick then moves with MarkSystemClicked.
        /// </summary>
        public DateTime dtStartSystem = DateTime.Now;
        public DateTime dtLastRepl_LocalTime = DateTime.Now;
        public DateTime dtLastSystemClick = DateTime.Now;
        public DateTime dtCashReg_LastOrderCreated;
        public Thread ReplThread;
        public CProxyDetails ProxyDetails;

        /// <summary>Notes the time of the user's last action (a suspended station wakes up).</summary>
        public void MarkSystemClicked()
        {
            dtLastSystemClick = DateTime.Now;
            // Clearing the flag here means a single click is enough to end a suspension.
            bStationIsSuspended = false;
        }
        #endregion

        #region Folders
        public string sDataDir = "";
        public string sDataDir_LocalNetwork = "";
        public string sImagesDir = "";
        public string sCssDir = "";
        public string sScriptsDir = "";
        public string sQueriesDir = "";
        public string sXmlXslDir = "";
        public string DocsDir = "";
        public string sRootDataDir { get { return sDataDir; } }
        /// <summary>The local database file; on a local network, the one in the shared data folder.</summary>
        public string sMdbPath
        {
            // The shared folder wins whenever sDataDir_LocalNetwork is non-empty. Folder and file
            // are joined by plain concatenation, so the folder needs a trailing separator, or its
            // last name fuses with the file name.
            get { return (string.IsNullOrEmpty(sDataDir_LocalNetwork) ? sDataDir : sDataDir_LocalNetwork) + "Calrarex.sdf"; }
        }
        public string sSettingsDatPath { get { return sDataDir + "Settings.dat"; } }
        public string sXmlXsl_Dir(eLang_t eLng)
        {
            // Builds the language subfolder from the enum's number, ending in a separator: value 1
            // gives sXmlXslDir joined with "1" by Path.Combine, plus the separator.
            return Path.Combine(sXmlXslDir, ((int)eLng).ToString()) + Path.DirectorySeparatorChar;
        }
        #endregion

        #region Currency
        public short iCountryCurrency;
        public DataSet dsCurrency;
        /// <summary>Exchange rates by currency code (index 0 = the country's currency).</summary>
        public Array aExchangeRates = new decimal[] { 1, 1, 1, 1 };
        public CCurrencyInfoList lstCurrencyInfo = new CCurrencyInfoList();
        public string sCurrencySymbol { get { return GetCurrencySymbol(iCountryCurrency); } }
        /// <summary>The country currency's code, as the rate code compares it ("ILS"): its Currencies row, else the code of eCurrency_t.</summary>
        public string sCurrencyShortDesc { get { string s = CurrencyField(iCountryCurrency, "sShortDesc"); return s.Length > 0 ? s : ((RalteRia.Data.Types.eCurrency_t)iCountryCurrency).ToString(); } }
        public string GetCurrencySymbol(short iCurrency)
        {
            // The symbol set in lstCurrencyInfo comes first; the Currencies table is the fallback.
            string s = lstCurrencyInfo.GetCurrencyInfo(iCurrency).sCurrencySymbol;
            return string.IsNullOrEmpty(s) ? CurrencyField(iCurrency, "sCurrencySymbol") : s;
        }
        public string GetCurrencyShortDesc(short iCurrency)
        {
            // Uses the reverse order from GetCurrencySymbol: the Currencies table first, then
            // lstCurrencyInfo. The result is empty rather than null when neither has a value.
            string s = CurrencyField(iCurrency, "sShortDesc");
            return s.Length > 0 ? s : (lstCurrencyInfo.GetCurrencyInfo(iCurrency).sShortDesc ?? "");
        }
        private string CurrencyField(short iCurrency, string sCol)
        {
            // Without loaded currency data, every lookup is empty text.
            if (dsCurrency == null || dsCurrency.Tables.Count == 0) return "";
            foreach (DataRow dr in dsCurrency.Tables[0].Rows)
            {
                // The first row with that id wins; a DBNull cell reads as empty text.
                if (Convert.ToInt16(dr["iCurrencyId"]) == iCurrency) return dr[sCol].ToString();
            }
            return "";
        }
        #endregion

        #region Caches, forms, print and events
        /// <summary>
        /// Unlike the members below, Cache starts null and must be assigned before use.
        /// </summary>
        public BCCache Cache;
        public CLocalCache LocalCache = new CLocalCache();
        public FormsCollection Forms = new FormsCollection();
        public CMyPages MyPages = new CMyPages();
        public CPrintSettings PrintSettings = new CPrintSettings();
        public CGeneralEvent GeneralEvent = new CGeneralEvent();
        public CResChangedEvent ResChangedEvent = new CResChangedEvent();
        public CDisplayConnectToServer_Event DisplayConnectToServer_Event = new CDisplayConnectToServer_Event();
        #endregion
    }
}
