/*
 * Models a client record whose fields each carry a private set flag, so callers can tell which
 * values were assigned. Each tracked property's setter stores the value, trimming strings, and
 * turns its flag on, while the bSet_ getters expose the flags. Fill loads one row from the
 * database interface through those setters and then clears every flag, so after a successful load
 * the flags report only later assignments. Gender and consent properties read and change bits of
 * iFlag, and dsContacts turns the comma-separated sContactList into a one-column table.
 */
using System;
using System.Data;

namespace EldeTro
{
    /// <summary>
    /// Adds nothing of its own; all state and behavior come from BCClient.
    /// </summary>
    public class CClient : BCClient
    {

    }
    /// <summary>
    /// Every tracked property pairs a backing field with a _bSet flag that only its setter, the
    /// flag-bit setters or ON_OFF_SetFlags change.
    /// </summary>
    public abstract class BCClient
    {
        /// <summary>
        /// Set by Fill on every call, even when the client id is not positive and nothing is
        /// loaded.
        /// </summary>
        protected BCDBInterface _DBInterface;
        public short iItemId = 0;
        public int iClientId = 0;
        public short iChangeLevel = 0;
        /// <summary>
        /// Each backing field starts empty and its paired flag false, so a new object reports no
        /// field as set.
        /// </summary>
        private string _sFullName = string.Empty;
        private bool _bSet_sFullName = false;
        private string _sEmailAdd = string.Empty;
        private bool _bSet_sEmailAdd = false;
        private string _sTel1 = string.Empty;
        private bool _bSet_sTel1 = false;
        private string _sTel2 = string.Empty;
        private bool _bSet_sTel2 = false;
        private string _sFax = string.Empty;
        private bool _bSet_sFax = false;
        private string _sAddress = string.Empty;
        private bool _bSet_sAddress = false;
        private string _sRemark = string.Empty;
        private bool _bSet_sRemark = false;
        private string _sRemark2 = string.Empty;
        private bool _bSet_sRemark2 = false;
        private string _sAddress2 = string.Empty;
        private bool _bSet_sAddress2 = false;
        private string _sZipCode = string.Empty;
        private bool _bSet_sZipCode = false;
        private string _sID = string.Empty;
        private bool _bSet_sID = false;
        private string _sTitle = string.Empty;
        private bool _bSet_sTitle = false;
        private string _sHashClientId = string.Empty;
        private bool _bSet_sHashClientId = false;
        /// <summary>
        /// 2001-01-01 is the default for these dates until a value is assigned; Fill substitutes
        /// 1900-01-01 instead when a stored date can't be converted.
        /// </summary>
        private DateTime _dtBirth = Convert.ToDateTime("2001-01-01");
        private bool _bSet_dtBirth = false;
        private DateTime _dtBirth2 = Convert.ToDateTime("2001-01-01");
        private bool _bSet_dtBirth2 = false;
        private DateTime _dtMarriage = Convert.ToDateTime("2001-01-01");
        private bool _bSet_dtMarriage = false;
        private DateTime _dtNoNewsLetter = Convert.ToDateTime("2001-01-01");
        private bool _bSet_dtNoNewsLetter = false;
        /// <summary>
        /// These booleans default to false, bActive included, until assigned or loaded.
        /// </summary>
        private bool _bVIP = false;
        private bool _bSet_bVIP = false;
        private bool _bBlackList = false;
        private bool _bSet_bBlackList = false;
        private bool _bActive = false;
        private bool _bSet_bActive = false;
        private bool _bNoNewsLetter = false;
        private bool _bSet_bNoNewsLetter = false;
        private bool _bNoVat = false;
        private bool _bSet_bNoVat = false;
        /// <summary>
        /// Numeric fields default to 0 until assigned or loaded.
        /// </summary>
        private short _iCountryId = 0;
        private bool _bSet_iCountryId = false;
        private short _iLang = 0;
        private bool _bSet_iLang = false;
        private int _iStatus = 0;
        private bool _bSet_iStatus = false;
        private int _iCreatedBy = 0;
        private bool _bSet_iCreatedBy = false;
        private int _iFlag = 0;
        private bool _bSet_iFlag = false;
        private string _sCarPlateNo = string.Empty;
        private bool _bSet_sCarPlateNo = false;
        /// <summary>
        /// The fields below carry no set flag, and Fill loads none of them except dtCreated, which
        /// it overwrites with the stored value or 1900-01-01.
        /// </summary>
        public DateTime dtLastReservation;
        public DateTime dtCreated = DateTime.Now;
        public string sContactList;
        public string sOriginalEmailAdd;
        /// <summary>
        /// These counters default to 0 and nothing in this class changes them.
        /// </summary>
        public int iPrevReservations=0;
        public int iPrevCancelations=0;

        // Memory properties
        public string sFullName
        {
            get { return _sFullName; }
            // Trims the value before storing it, so a null value throws from Trim, and marks the
            // field set even if the trimmed text equals the old one; every string property below
            // follows the same pattern.
            set
            {
                _sFullName = value.Trim();
                _bSet_sFullName = true;
            }
        }
        /// <summary>
        /// Stays true until ClearSetFlags runs, even if a later assignment restores the original
        /// value.
        /// </summary>
        public bool bSet_sFullName
        {
            get { return _bSet_sFullName; }
        }
        /// <summary>
        /// Stored trimmed like the other strings; sOriginalEmailAdd is a separate untracked field
        /// that neither this setter nor Fill touches.
        /// </summary>
        public string sEmailAdd
        {
            get { return _sEmailAdd; }
            set
            {
                _sEmailAdd = value.Trim();
                _bSet_sEmailAdd = true;
            }
        }
        public bool bSet_sEmailAdd
        {
            get { return _bSet_sEmailAdd; }
        }

        public string sTel1
        {
            get { return _sTel1; }
            set
            {
                _sTel1 = value.Trim();
                _bSet_sTel1 = true;
            }
        }
        public bool bSet_sTel1
        {
            get { return _bSet_sTel1; }
        }
        public string sTel2
        {
            get { return _sTel2; }
            set
            {
                _sTel2 = value.Trim();
                _bSet_sTel2 = true;
            }
        }
        public bool bSet_sTel2
        {
            get { return _bSet_sTel2; }
        }
        public string sFax
        {
            get { return _sFax; }
            set
            {
                _sFax = value.Trim();
                _bSet_sFax = true;
            }
        }
        public bool bSet_sFax
        {
            get { return _bSet_sFax; }
        }
        public string sAddress
        {
            get { return _sAddress; }
            set
            {
                _sAddress = value.Trim();
                _bSet_sAddress = true;
            }
        }
        public bool bSet_sAddress
        {
            get { return _bSet_sAddress; }
        }
        public string sRemark
        {
            get { return _sRemark; }
            set
            {
                _sRemark = value.Trim();
                _bSet_sRemark = true;
            }
        }
        public bool bSet_sRemark
        {
            get { return _bSet_sRemark; }
        }
        public string sRemark2
        {
            get { return _sRemark2; }
            set
            {
                _sRemark2 = value.Trim();
                _bSet_sRemark2 = true;
            }
        }
        public bool bSet_sRemark2
        {
            get { return _bSet_sRemark2; }
        }
        public string sAddress2
        {
            get { return _sAddress2; }
            set
            {
                _sAddress2 = value.Trim();
                _bSet_sAddress2 = true;
            }
        }
        public bool bSet_sAddress2
        {
            get { return _bSet_sAddress2; }
        }
        public string sZipCode
        {
            get { return _sZipCode; }
            set
            {
                _sZipCode = value.Trim();
                _bSet_sZipCode = true;
            }
        }
        public bool bSet_sZipCode
        {
            get { return _bSet_sZipCode; }
        }
        public string sID
        {
            get { return _sID; }
            set
            {
                _sID = value.Trim();
                _bSet_sID = true;
            }
        }
        public bool bSet_sID
        {
            get { return _bSet_sID; }
        }
        public string sTitle
        {
            get { return _sTitle; }
            set
            {
                _sTitle = value.Trim();
                _bSet_sTitle = true;
            }
        }
        public bool bSet_sTitle
        {
            get { return _bSet_sTitle; }
        }
        public string sHashClientId
        {
            get { return _sHashClientId; }
            set
            {
                _sHashClientId = value.Trim();
                _bSet_sHashClientId = true;
            }
        }
        public bool bSet_sHashClientId
        {
            get { return _bSet_sHashClientId; }
        }
        /// <summary>
        /// Date, bool and number setters store the value as given, without trimming or range
        /// checks, and mark the field set.
        /// </summary>
        public DateTime dtBirth
        {
            get { return _dtBirth; }
            set
            {
                _dtBirth = value;
                _bSet_dtBirth = true;
            }
        }
        public bool bSet_dtBirth
        {
            get { return _bSet_dtBirth; }
        }
        public DateTime dtBirth2
        {
            get { return _dtBirth2; }
            set
            {
                _dtBirth2 = value;
                _bSet_dtBirth2 = true;
            }
        }
        public bool bSet_dtBirth2
        {
            get { return _bSet_dtBirth2; }
        }
        public DateTime dtMarriage
        {
            get { return _dtMarriage; }
            set
            {
                _dtMarriage = value;
                _bSet_dtMarriage = true;
            }
        }
        public bool bSet_dtMarriage
        {
            get { return _bSet_dtMarriage; }
        }
        public DateTime dtNoNewsLetter
        {
            get { return _dtNoNewsLetter; }
            set
            {
                _dtNoNewsLetter = value;
                _bSet_dtNoNewsLetter = true;
            }
        }
        public bool bSet_dtNoNewsLetter
        {
            get { return _bSet_dtNoNewsLetter; }
        }
        public bool bVIP
        {
            get { return _bVIP; }
            set
            {
                _bVIP = value;
                _bSet_bVIP = true;
            }
        }
        public bool bSet_bVIP
        {
            get { return _bSet_bVIP; }
        }
        public bool bBlackList
        {
            get { return _bBlackList; }
            set
            {
                _bBlackList = value;
                _bSet_bBlackList = true;
            }
        }
        public bool bSet_bBlackList
        {
            get { return _bSet_bBlackList; }
        }
        public bool bActive
        {
            get { return _bActive; }
            set
            {
                _bActive = value;
                _bSet_bActive = true;
            }
        }
        public bool bSet_bActive
        {
            get { return _bSet_bActive; }
        }
        public bool bNoNewsLetter
        {
            get { return _bNoNewsLetter; }
            set
            {
                _bNoNewsLetter = value;
                _bSet_bNoNewsLetter = true;
            }
        }
        public bool bSet_bNoNewsLetter
        {
            get { return _bSet_bNoNewsLetter; }
        }
        public bool bNoVat
        {
            get { return _bNoVat; }
            set
            {
                _bNoVat = value;
                _bSet_bNoVat = true;
            }
        }
        public bool bSet_bNoVat
        {
            get { return _bSet_bNoVat; }
        }
        public short iCountryId
        {
            get { return _iCountryId; }
            set
            {
                _iCountryId = value;
                _bSet_iCountryId = true;
            }
        }
        public bool bSet_iCountryId
        {
            get { return _bSet_iCountryId; }
        }
        public short iLang
        {
            get { return _iLang; }
            set
            {
                _iLang = value;
                _bSet_iLang = true;
            }
        }
        public bool bSet_iLang
        {
            get { return _bSet_iLang; }
        }
        public int iStatus
        {
            get { return _iStatus; }
            set
            {
                _iStatus = value;
                _bSet_iStatus = true;
            }
        }
        public bool bSet_iStatus
        {
            get { return _bSet_iStatus; }
        }
        public int iCreatedBy
        {
            get { return _iCreatedBy; }
            set
            {
                _iCreatedBy = value;
                _bSet_iCreatedBy = true;
            }
        }
        public bool bSet_iCreatedBy
        {
            get { return _bSet_iCreatedBy; }
        }
        public int iFlag
        {
            get { return _iFlag; }
            set
            {
                _iFlag = value;
                _bSet_iFlag = true;
            }
        }
        public bool bSet_iFlag
        {
            get { return _bSet_iFlag; }
        }
        public string sCarPlateNo
        {
            get { return _sCarPlateNo; }
            set
            {
                _sCarPlateNo = value.Trim();
                _bSet_sCarPlateNo = true;
            }
        }
        public bool bSet_sCarPlateNo
        {
            get { return _bSet_sCarPlateNo; }
        }


        /// <summary>
        /// Builds a new DataSet on each read, with one table holding an Int32 column iClientId.
        /// Example: sContactList "12,x,0,7" yields rows 12 and 7, because entries that fail to
        /// parse become 0 and only positive ids are added. sContactList must not be null, because
        /// Split is called on it outside any try.
        /// </summary>
        public System.Data.DataSet dsContacts
        {
            get
            {
                System.Data.DataSet ds = new System.Data.DataSet();

                System.Data.DataTable dt = new System.Data.DataTable();
                dt.Columns.Add("iClientId", typeof(Int32));

                ds.Tables.Add(dt);

                // Split keeps empty entries, so "12,,7" produces an empty string that fails to
                // parse and is skipped.
                string[] tmpArr = sContactList.Split(Convert.ToChar(","));
                Int32 id = 0;
                for (int i = 0; i < tmpArr.Length; i++)
                {
                    try
                    {
                        id = Convert.ToInt32(tmpArr[i]);
                    }
                    catch
                    {
                        id = 0;
                    }
                    if (id > 0)
                    {
                        DataRow dr = dt.NewRow();
                        dr[0] = id;
                        dt.Rows.Add(dr);
                    }
                }
                return ds;
            }
        }
        /// <summary>
        /// Male and Female are separate bits, so both or neither can be set; each setter works on
        /// the backing field and marks iFlag as set itself.
        /// </summary>
        public bool bMale
        {
            // Reads the bit straight from the backing field; any nonzero masked result counts as
            // set.
            get { return (_iFlag & (int)eClientFlag.Male) > 0; }
            set
            {
                if (value)
                {
                    // Adds the flag value only when the bit test finds it clear, and the else
                    // branch subtracts only when the test finds it set, so assigning the current
                    // state again leaves both _iFlag and its set flag untouched.
                    if ((_iFlag & (int)eClientFlag.Male) == 0)
                    {
                        _iFlag = _iFlag + (int)eClientFlag.Male;
                        _bSet_iFlag = true;
                    }
                }
                else
                {
                    if ((_iFlag & (int)eClientFlag.Male) > 0)
                    {
                        _iFlag = _iFlag - (int)eClientFlag.Male;
                        _bSet_iFlag = true;
                    }
                }
            }
        }
        public bool bFemale
        {
            get { return (_iFlag & (int)eClientFlag.Female) > 0; }
            set
            {
                // Same rule as bMale, applied to the Female bit; setting bFemale does not clear
                // Male.
                if (value)
                {
                    if ((_iFlag & (int)eClientFlag.Female) == 0)
                    {
                        _iFlag = _iFlag + (int)eClientFlag.Female;
                        _bSet_iFlag = true;
                    }
                }
                else
                {
                    if ((_iFlag & (int)eClientFlag.Female) > 0)
                    {
                        _iFlag = _iFlag - (int)eClientFlag.Female;
                        _bSet_iFlag = true;
                    }
                }
            }
        }
        /// <summary>
        /// Unlike bMale and bFemale, these flag properties go through the iFlag property, whose
        /// setter already marks iFlag as set, so the explicit assignment repeats that.
        /// </summary>
        public bool bClubMember
        {
            get { return (iFlag & (int)eClientFlag.ClubMember) > 0; }
            set
            {
                if (value)
                {
                    if ((iFlag & (int)eClientFlag.ClubMember) == 0)
                    {
                        iFlag = iFlag + (int)eClientFlag.ClubMember;
                        _bSet_iFlag = true;
                    }
                }
                else
                {
                    if ((iFlag & (int)eClientFlag.ClubMember) > 0)
                    {
                        iFlag = iFlag - (int)eClientFlag.ClubMember;
                        _bSet_iFlag = true;
                    }
                }
            }
        }
        /// <summary>
        /// Same add-if-clear, subtract-if-set pattern for the ConfirmAdds bit; nothing here ties it
        /// to RevokeAdds, so both can be true at once.
        /// </summary>
        public bool bConfirmAdds
        {
            get { return (iFlag & (int)eClientFlag.ConfirmAdds) > 0; }
            set
            {
                if (value)
                {
                    if ((iFlag & (int)eClientFlag.ConfirmAdds) == 0)
                    {
                        iFlag = iFlag + (int)eClientFlag.ConfirmAdds;
                        _bSet_iFlag = true;
                    }
                }
                else
                {
                    if ((iFlag & (int)eClientFlag.ConfirmAdds) > 0)
                    {
                        iFlag = iFlag - (int)eClientFlag.ConfirmAdds;
                        _bSet_iFlag = true;
                    }
                }
            }
        }
        /// <summary>
        /// Changes only the RevokeAdds bit; setting it leaves ConfirmAdds as it was.
        /// </summary>
        public bool bRevokeAdds
        {
            get { return (iFlag & (int)eClientFlag.RevokeAdds) > 0; }
            set
            {
                if (value)
                {
                    if ((iFlag & (int)eClientFlag.RevokeAdds) == 0)
                    {
                        iFlag = iFlag + (int)eClientFlag.RevokeAdds;
                        _bSet_iFlag = true;
                    }
                }
                else
                {
                    if ((iFlag & (int)eClientFlag.RevokeAdds) > 0)
                    {
                        iFlag = iFlag - (int)eClientFlag.RevokeAdds;
                        _bSet_iFlag = true;
                    }
                }
            }
        }

        /// <summary>
        /// Marks every tracked field as unchanged; Fill calls this after loading.
        /// </summary>
        public void ClearSetFlags()
        {
            ON_OFF_SetFlags(false);
        }
        /// <summary>
        /// Marks every tracked field as assigned, whatever its value.
        /// </summary>
        public void TurnOnSetFlags()
        {
            ON_OFF_SetFlags(true);
        }

        /// <summary>
        /// Covers all 28 tracked fields; a new tracked property needs its flag added here, or it
        /// won't follow ClearSetFlags and TurnOnSetFlags.
        /// </summary>
        private void ON_OFF_SetFlags(bool bValue)
        {
            this._bSet_sFullName = bValue;
            this._bSet_sEmailAdd = bValue;
            this._bSet_sTel1 = bValue;
            this._bSet_sTel2 = bValue;
            this._bSet_sFax = bValue;
            this._bSet_sAddress = bValue;
            this._bSet_sRemark = bValue;
            this._bSet_sRemark2 = bValue;
            this._bSet_sAddress2 = bValue;
            this._bSet_sZipCode = bValue;
            this._bSet_sID = bValue;
            this._bSet_sTitle = bValue;
            this._bSet_sHashClientId = bValue;
            this._bSet_dtBirth = bValue;
            this._bSet_dtBirth2 = bValue;
            this._bSet_dtMarriage = bValue;
            this._bSet_dtNoNewsLetter = bValue;
            this._bSet_bVIP = bValue;
            this._bSet_bBlackList = bValue;
            this._bSet_bActive = bValue;
            this._bSet_bNoNewsLetter = bValue;
            this._bSet_bNoVat = bValue;
            this._bSet_iCountryId = bValue;
            this._bSet_iLang = bValue;
            this._bSet_iStatus = bValue;
            this._bSet_iCreatedBy = bValue;
            this._bSet_iFlag = bValue;
            this._bSet_sCarPlateNo = bValue;

        }
        //Methods

        public Boolean Fill(BCDBInterface DBInterface, Int16 iItemId, Int32 iClientId)
        {
            // Returns false without loading when iClientId is not positive; the item and client
            // ids are only stored for a positive id.
            _DBInterface = DBInterface;
            if (iClientId > 0)
            {
                this.iItemId = iItemId;
                this.iClientId = iClientId;
                try
                {
                    // Reads the first row of the first table; an empty result throws on Rows[0],
                    // and Fill returns false.
                    DataRow dr = _DBInterface.dsClientDetails(this.iItemId, this.iClientId).Tables[0].Rows[0];
                    this.iClientId = Convert.ToInt32(dr["iClientId"]);
                    // Assigns through the properties, so each one turns its set flag on until
                    // ClearSetFlags runs at the end. Database nulls become empty strings through
                    // ToString and are then trimmed.
                    this.sFullName = dr["sFullName"].ToString();
                    this.sAddress = dr["sAddress"].ToString();
                    this.sEmailAdd = dr["sEmailAdd"].ToString();
                    this.sTel1 = dr["sTel1"].ToString();
                    this.sTel2 = dr["sTel2"].ToString();
                    this.sFax = dr["sFax"].ToString();
                    this.sRemark = dr["sRemark"].ToString();
                    this.sRemark2 = dr["sRemark2"].ToString();
                    // Dates that fail to convert, including database nulls, fall back to
                    // 1900-01-01; that string means January 1 whatever the culture's day/month
                    // order.
                    try
                    {
                        this.dtBirth = Convert.ToDateTime(dr["dtBirth"]);
                    }
                    catch { this.dtBirth = Convert.ToDateTime("01/01/1900"); }
                    try
                    {
                        this.dtBirth2 = Convert.ToDateTime(dr["dtBirth2"]);
                    }
                    catch { this.dtBirth2 = Convert.ToDateTime("01/01/1900"); }
                    try
                    {
                        this.dtMarriage = Convert.ToDateTime(dr["dtMarriage"]);
                    }
                    catch { this.dtMarriage = Convert.ToDateTime("01/01/1900"); }
                    // These bool conversions are unguarded, so a null or missing value here
                    // throws, and Fill returns false while keeping the fields assigned so far.
                    this.bVIP = Convert.ToBoolean(dr["bVIP"]);
                    this.bBlackList = Convert.ToBoolean(dr["bBlackList"]);
                    this.bActive = Convert.ToBoolean(dr["bActive"]);
                    this.bNoNewsLetter = Convert.ToBoolean(dr["bNoNewsLetter"]);
                    // iLang, bNoVat, dtCreated and iFlag fall back to a default when their column
                    // is missing or can't be converted; other columns have no fallback.
                    try
                    {
                        this.iLang = Convert.ToInt16(dr["iLang"]);
                    }
                    catch
                    {
                        this.iLang = 0;
                    }
                    try
                    {
                        this.bNoVat = Convert.ToBoolean(dr["bNoVat"]);
                    }
                    catch
                    {
                        this.bNoVat = false;
                    }
                    this.sID = dr["sID"].ToString();
                    // iCountryId, iStatus and iCreatedBy are unguarded as well, so a null in any
                    // of them makes Fill fail.
                    this.iCountryId = Convert.ToInt16(dr["iCountryId"]);
                    this.iStatus = Convert.ToInt32(dr["iStatus"]);
                    this.sAddress2 = dr["sAddress2"].ToString();
                    this.sZipCode = dr["sZipCode"].ToString();
                    this.sHashClientId = dr["sHashClientId"].ToString();
                    // sTitle is loaded from the sJob column.
                    this.sTitle = dr["sJob"].ToString();
                    this.iCreatedBy = Convert.ToInt32(dr["iCreatedBy"]);
                    try
                    {
                        this.dtCreated = Convert.ToDateTime(dr["dtCreated"]);
                    }
                    catch 
                    {
                        this.dtCreated = Convert.ToDateTime("01/01/1900");
                    }
                    try
                    {
                        // Assigned through iFlag, so after loading the gender and consent bits
                        // reflect the stored value.
                        this.iFlag = Convert.ToInt32(dr["iFlag"]);
                    }
                    catch
                    {
                        this.iFlag = 0;
                    }
                    this.sCarPlateNo = dr["sCarPlateNo"].ToString();
                    // Runs only after every column loads, so a failed Fill leaves the set flags of
                    // the fields it already assigned turned on.
                    ClearSetFlags();
                    return true;
                }
                catch (Exception e)
                {       //Error or not found
                }
            }
            // Reached both when the id is not positive and when loading fails.
            return false;
        }
    }
}
