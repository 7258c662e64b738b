/*
 * Models the typed lines of a reservation-terms settings table. All of them share an abstract base
 * that holds the row's keys, filter columns, sort position, active flag and two generic text
 * values. Each concrete class fixes its line type in its constructor and exposes one or both text
 * values under role names, so one stored row shape serves text, picture, link and file lines. The
 * tracked setters raise bNeedUpdate only when a value actually changes, which lets a caller save
 * just the dirty rows and clear the flag afterwards. Image lines pack width, style and, for the
 * logo, two flags into _sValue_1 as "~"-separated integers, and every line sorts and compares by
 * iSort.
 */
using System;

namespace EldeTro {
    /// <summary>
    /// Each choice has a fixed integer code, and None is 0, so a default-initialised value of this
    /// enum reads as None.
    /// </summary>
    public enum eResTermsSettings_Language_t
    {
        None = 0,
        English = 1,
        Hebrew = 2
    };

    /// <summary>
    /// Equality, hashing and ordering all use iSort alone. Two lines of different types with the
    /// same iSort therefore count as Equal and share a hash, and sorting orders lines by iSort.
    /// </summary>
    public abstract class BCResTermsSetting : IEquatable<BCResTermsSetting>, IComparable<BCResTermsSetting>
    {

        #region members
        public Int32 iLineId;
        public Int16 iItemId;
        public Int16 iItemBranchId;
        public Int16 iLang;

        /// <summary>
        /// Has no public setter. A derived constructor assigns it, and that is how each subclass
        /// marks its row kind.
        /// </summary>
        protected eResTermsSettings_LineType_t _eLineType;

        protected Int32 _iSalesSegment;
        protected Int32 _iSelfCustField_0;
        /// <summary>
        /// _lstSIs and _lstDepts start as empty strings rather than null.
        /// </summary>
        protected string _lstSIs = "";
        protected string _lstDepts = "";
        protected Int32 _iFlag_eOrderType2;
        protected Int32 _iFlag_eOrderLineType;

        protected Int16 _iSort;
        /// <summary>
        /// New lines start active.
        /// </summary>
        protected bool _bActive = true;

        /// <summary>
        /// Generic storage shared by every subclass. Each subclass decides what the two values
        /// mean, and image lines treat _sValue_1 as an encoded width and style string.
        /// </summary>
        protected string _sValue_0;
        protected string _sValue_1;

        /// <summary>
        /// Dirty flag raised by the tracked setters below. Nothing in this class clears it, so a
        /// caller resets it through the public bNeedUpdate setter after saving.
        /// </summary>
        protected bool _bNeedUpdate;

        #endregion

        #region properties

        public eResTermsSettings_LineType_t eLineType
        {
            get { return _eLineType; }
        }

        /// <summary>
        /// Every tracked setter follows this pattern: assigning an equal value leaves bNeedUpdate
        /// untouched, so re-applying loaded values does not mark the row dirty.
        /// </summary>
        public Int32 iSalesSegment
        {
            get { return _iSalesSegment; }
            set
            {
                if (_iSalesSegment != value)
                {
                    _iSalesSegment = value;
                    _bNeedUpdate = true;
                }
            }
        }

        public Int32 iSelfCustField_0
        {
            get { return _iSelfCustField_0; }
            set
            {
                if (_iSelfCustField_0 != value)
                {
                    _iSelfCustField_0 = value;
                    _bNeedUpdate = true;
                }
            }
        }

        /// <summary>
        /// String inequality here compares text, so assigning a different string object with the
        /// same characters does not flag an update.
        /// </summary>
        public string lstSIs
        {
            get { return _lstSIs; }
            set
            {
                if (_lstSIs != value)
                {
                    _lstSIs = value;
                    _bNeedUpdate = true;
                }
            }
        }

        public string lstDepts
        {
            get { return _lstDepts; }
            set
            {
                if (_lstDepts != value)
                {
                    _lstDepts = value;
                    _bNeedUpdate = true;
                }
            }
        }

        public Int32 iFlag_eOrderType2
        {
            get { return _iFlag_eOrderType2; }
            set
            {
                if (_iFlag_eOrderType2 != value)
                {
                    _iFlag_eOrderType2 = value;
                    _bNeedUpdate = true;
                }
            }
        }

        public Int32 iFlag_eOrderLineType
        {
            get { return _iFlag_eOrderLineType; }
            set
            {
                if (_iFlag_eOrderLineType != value)
                {
                    _iFlag_eOrderLineType = value;
                    _bNeedUpdate = true;
                }
            }
        }

        public Int16 iSort
        {
            get { return _iSort; }
            set
            {
                if (_iSort != value)
                {
                    _iSort = value;
                    _bNeedUpdate = true;
                }
            }
        }

        public bool bActive
        {
            get { return _bActive; }
            set
            {
                if (_bActive != value)
                {
                    _bActive = value;
                    _bNeedUpdate = true;
                }
            }
        }

        public bool bNeedUpdate
        {
            get { return _bNeedUpdate; }
            set { _bNeedUpdate = value; }
        }

        /// <summary>
        /// Unlike the other setters, sValue_0 and sValue_1 write their field without touching
        /// bNeedUpdate, so changes made through them are not flagged. The subclass-named properties
        /// over the same fields do flag changes.
        /// </summary>
        public string sValue_0
        {
            get { return _sValue_0; }
            set
            {
                _sValue_0 = value;
            }
        }

        public string sValue_1
        {
            get { return _sValue_1; }
            set
            {
                _sValue_1 = value;
            }
        }

        #endregion

        /// <summary>
        /// Anything that is not a BCResTermsSetting, including null, compares unequal. Otherwise
        /// the typed Equals decides by iSort.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            BCResTermsSetting objAsPart = obj as BCResTermsSetting;
            if (objAsPart == null)
                return false;
            else
                return Equals(objAsPart);
        }

        /// <summary>
        /// Orders by iSort ascending, so lines with iSort 3, 1 and 2 sort to 1, 2, 3.
        /// </summary>
        public int CompareTo(BCResTermsSetting comparePart)
        {
            // A null value means that this object is greater.
            if (comparePart == null)
                return 1;

            else
                return this.iSort.CompareTo(comparePart.iSort);
        }

        /// <summary>
        /// Returns iSort widened to int, which matches Equals so that equal lines hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return this.iSort;
        }

        public bool Equals(BCResTermsSetting other)
        {
            if (other == null)
                return false;
            else
                return (this.iSort.Equals(other.iSort));
        }

    }

    /// <summary>
    /// Term text line: the header is kept in _sValue_0 and the body in _sValue_1.
    /// </summary>
    public class CResTermsSetting_ResTermText : BCResTermsSetting
    {
        public CResTermsSetting_ResTermText()
        {
            _eLineType = eResTermsSettings_LineType_t.TermText;
        }

        public string sHeader
        {
            get { return _sValue_0; }
            set
            {
                if (_sValue_0 != value)
                {
                    _sValue_0 = value;
                    _bNeedUpdate = true;
                }
            }
        }

        public string sBody
        {
            get { return _sValue_1; }
            set
            {
                if (_sValue_1 != value)
                {
                    _sValue_1 = value;
                    _bNeedUpdate = true;
                }
            }
        }

    }

    /// <summary>
    /// The BottomText, Survey, DisplayName, DisplayCityName and WebSiteAddress lines each keep
    /// their single value in _sValue_0.
    /// </summary>
    public class CResTermsSetting_BottomText : BCResTermsSetting
    {
        public CResTermsSetting_BottomText()
        {
            _eLineType = eResTermsSettings_LineType_t.BottomText;
        }

        public string sValue
        {
            get { return _sValue_0; }
            set
            {
                if (_sValue_0 != value)
                {
                    _sValue_0 = value;
                    _bNeedUpdate = true;
                }
            }
        }

    }

    public class CResTermsSetting_Survey : BCResTermsSetting
    {
        public CResTermsSetting_Survey()
        {
            _eLineType = eResTermsSettings_LineType_t.Survey;
        }

        public string sValue
        {
            get { return _sValue_0; }
            set
            {
                if (_sValue_0 != value)
                {
                    _sValue_0 = value;
                    _bNeedUpdate = true;
                }
            }
        }

    }

    /// <summary>
    /// Attachment line whose file path is kept in _sValue_0.
    /// </summary>
    public class CResTermsSetting_AttachFile : BCResTermsSetting
    {
        public CResTermsSetting_AttachFile()
        {
            _eLineType = eResTermsSettings_LineType_t.AttachFiles;
        }

        public string sPath
        {
            get { return _sValue_0; }
            set
            {
                if (_sValue_0 != value)
                {
                    _sValue_0 = value;
                    _bNeedUpdate = true;
                }
            }
        }

    }

    public class CResTermsSetting_DisplayName : BCResTermsSetting
    {
        public CResTermsSetting_DisplayName()
        {
            _eLineType = eResTermsSettings_LineType_t.DisplayName;
        }

        public string sValue
        {
            get { return _sValue_0; }
            set
            {
                if (_sValue_0 != value)
                {
                    _sValue_0 = value;
                    _bNeedUpdate = true;
                }
            }
        }
    }

    public class CResTermsSetting_DisplayCityName : BCResTermsSetting
    {
        public CResTermsSetting_DisplayCityName()
        {
            _eLineType = eResTermsSettings_LineType_t.DisplayCityName;
        }

        public string sValue
        {
            get { return _sValue_0; }
            set
            {
                if (_sValue_0 != value)
                {
                    _sValue_0 = value;
                    _bNeedUpdate = true;
                }
            }
        }
    }

    /// <summary>
    /// Picture line: the path is in _sValue_0, and the style is stored in _sValue_1 as the enum's
    /// integer written as text.
    /// </summary>
    public class CResTermsSetting_HeaderPicture : BCResTermsSetting
    {
        public CResTermsSetting_HeaderPicture()
        {
            _eLineType = eResTermsSettings_LineType_t.HeaderPicture;
        }

        public string sPath
        {
            get { return _sValue_0; }
            set
            {
                if (_sValue_0 != value)
                {
                    _sValue_0 = value;
                    _bNeedUpdate = true;
                }
            }
        }

        /// <summary>
        /// The getter parses _sValue_1: null text converts to 0, and non-numeric text makes
        /// Convert.ToInt32 throw. The setter compares text forms, so setting a style whose integer
        /// is 3 while _sValue_1 is "3" flags nothing.
        /// </summary>
        public eResTermsSettings_Style_t Settings
        {
            get { return (eResTermsSettings_Style_t)Convert.ToInt32(this._sValue_1); }
            set
            {
                if (this._sValue_1 != ((Int32)value).ToString())
                {
                    this._sValue_1 = ((Int32)value).ToString();
                    this._bNeedUpdate = true;
                }
            }
        }

    }

    public class CResTermsSetting_BottomPicture : BCResTermsSetting
    {
        public CResTermsSetting_BottomPicture()
        {
            _eLineType = eResTermsSettings_LineType_t.BottomPicture;
        }
        
        public string sPath
        {
            get { return _sValue_0; }
            set
            {
                if (_sValue_0 != value)
                {
                    _sValue_0 = value;
                    _bNeedUpdate = true;
                }
            }
        }

        /// <summary>
        /// Same text encoding and change check as the header picture's Settings.
        /// </summary>
        public eResTermsSettings_Style_t Settings
        {
            get { return (eResTermsSettings_Style_t)Convert.ToInt32(this._sValue_1); }
            set
            {
                if (this._sValue_1 != ((Int32)value).ToString())
                {
                    this._sValue_1 = ((Int32)value).ToString();
                    this._bNeedUpdate = true;
                }
            }
        }

    }

    public class CResTermsSetting_WebSiteAddress : BCResTermsSetting
    {
        public CResTermsSetting_WebSiteAddress()
        {
            _eLineType = eResTermsSettings_LineType_t.WebSiteAddress;
        }
        
        public string sValue
        {
            get { return _sValue_0; }
            set
            {
                if (_sValue_0 != value)
                {
                    _sValue_0 = value;
                    _bNeedUpdate = true;
                }
            }
        }

    }

    /// <summary>
    /// The SMS line keeps its value in _sValue_1, not in _sValue_0 as the other single-value lines
    /// do.
    /// </summary>
    public class CResTermsSetting_SMS : BCResTermsSetting
    {
        public CResTermsSetting_SMS()
        {
            _eLineType = eResTermsSettings_LineType_t.SMS;
        }

        public string sValue
        {
            get { return _sValue_1; }
            set
            {
                if (_sValue_1 != value)
                {
                    _sValue_1 = value;
                    _bNeedUpdate = true;
                }
            }
        }
    }

    /// <summary>
    /// Base for image lines that encode width and style in _sValue_1 as "width~style" integers. The
    /// parsed values are held in _iWidth and _iStyle.
    /// </summary>
    public abstract class CResTermsSetting_IMG : BCResTermsSetting
    {

        protected int _iWidth;
        protected int _iStyle;

        public CResTermsSetting_IMG()
        {       
            // In a fresh object _sValue_1 is still null, so this parse always falls back to the
            // defaults and leaves _sValue_1 as "100~2". Stored values arrive later through Fill.
            if (_sValue_1 == null)
                _sValue_1 = "";

            string[] sImgA = _sValue_1.Split(Convert.ToChar("~"));

            // set default value
            try
            {
                // Each part is parsed on its own, so a missing part (index out of range) or
                // non-numeric text falls back to the default for that part only.
                _iWidth = Convert.ToInt32(sImgA[0]);
            }
            catch
            {
                _iWidth = 100;
            }

            try
            {
                _iStyle = Convert.ToInt32(sImgA[1]);
            }
            catch
            {
                _iStyle = 2;
            }

            _sValue_1 = _iWidth.ToString() + "~" + _iStyle.ToString();
        }

        /// <summary>
        /// Loads stored values and normalises _sValue_1. For example, "250" gives width 250 and
        /// style 2, because the second part is missing, and _sValue_1 is rewritten as "250~2". Fill
        /// does not touch bNeedUpdate, so loading a row leaves it clean.
        /// </summary>
        public void Fill(string a_sValue_0, string a_sValue_1)
        {
            _sValue_0 = a_sValue_0;
            _sValue_1 = a_sValue_1;

            if (_sValue_1 == null)
                _sValue_1 = "";

            string[] sImgA = _sValue_1.Split(Convert.ToChar("~"));

            // set default value
            try
            {
                _iWidth = Convert.ToInt32(sImgA[0]);
            }
            catch
            {
                _iWidth = 100;
            }

            try
            {
                _iStyle = Convert.ToInt32(sImgA[1]);
            }
            catch
            {
                _iStyle = 2;
            }

            _sValue_1 = _iWidth.ToString() + "~" + _iStyle.ToString();
        }

        public string LocalPath
        {
            get { return _sValue_0; }
            set
            {
                if (_sValue_0 != value)
                {
                    _sValue_0 = value;
                    _bNeedUpdate = true;
                }
            }
        }

        /// <summary>
        /// The Width and Style setters rebuild _sValue_1 from both fields, which keeps the encoded
        /// text and the parsed fields in step.
        /// </summary>
        public int Width
        {
            get { return _iWidth; }
            set
            {
                if (_iWidth != value)
                {
                    _iWidth = value;
                    _bNeedUpdate = true;
                    _sValue_1 = _iWidth.ToString() + "~" + _iStyle.ToString();
                }
            }
        }

        public eResTermsSettings_Style_t Style
        {
            get { return (eResTermsSettings_Style_t)_iStyle; }
            set
            {
                if (_iStyle != (int)value)
                {
                    _iStyle = (int)value;
                    _bNeedUpdate = true;
                    _sValue_1 = _iWidth.ToString() + "~" + _iStyle.ToString();
                }
            }
        }


    }

    /// <summary>
    /// The logo extends the image encoding to four parts, "width~style~hide~fromSite", with each
    /// flag written as 1 or 0.
    /// </summary>
    public class CResTermsSetting_Logo : CResTermsSetting_IMG
    {
        private bool _bHideHotelName;
        private bool _bLogo_TakeFromSite;

        /// <summary>
        /// Runs after the base constructor has set _sValue_1 to "100~2". Parsing therefore gives
        /// width 100 and style 2, the missing flag parts fall back to false, and _sValue_1 becomes
        /// "100~2~0~0".
        /// </summary>
        public CResTermsSetting_Logo()
        {
            _eLineType = eResTermsSettings_LineType_t.Logo;
            if (_sValue_1 == null)
                _sValue_1 = "";

            string[] sImgA = _sValue_1.Split(Convert.ToChar("~"));

            // set default value
            try
            {
                _iWidth = Convert.ToInt32(sImgA[0]);
            }
            catch
            {
                _iWidth = 100;
            }

            try
            {
                _iStyle = Convert.ToInt32(sImgA[1]);
            }
            catch
            {
                _iStyle = 2;
            }

            try
            {
                // A flag part reads true only when it parses to exactly 1. Values 0 or 2, a
                // missing part and non-numeric text all give false.
                _bHideHotelName = Convert.ToInt16(sImgA[2]) == 1 ? true : false;
            }
            catch
            {
                _bHideHotelName = false;
            }

            try
            {
                _bLogo_TakeFromSite = Convert.ToInt16(sImgA[3]) == 1 ? true : false;
            }
            catch
            {
                _bLogo_TakeFromSite = false;
            }

            _sValue_1 = _iWidth.ToString() + "~" + _iStyle.ToString() + "~" + (_bHideHotelName ? 1 : 0).ToString() + "~" + (_bLogo_TakeFromSite ? 1 : 0).ToString() ;
        }

        /// <summary>
        /// Hides the base Fill rather than overriding it, so a call through a CResTermsSetting_IMG
        /// reference runs the two-part parse and writes back only width and style. Here, "120~1~1"
        /// gives width 120, style 1, hide true and take-from-site false, and _sValue_1 becomes
        /// "120~1~1~0".
        /// </summary>
        public new void Fill(string a_sValue_0, string a_sValue_1)
        {
            _sValue_0 = a_sValue_0;
            _sValue_1 = a_sValue_1;

            if (_sValue_1 == null)
                _sValue_1 = "";

            string[] sImgA = _sValue_1.Split(Convert.ToChar("~"));

            // set default value
            try
            {
                _iWidth = Convert.ToInt32(sImgA[0]);
            }
            catch
            {
                _iWidth = 100;
            }

            try
            {
                _iStyle = Convert.ToInt32(sImgA[1]);
            }
            catch
            {
                _iStyle = 2;
            }

            try
            {
                _bHideHotelName = Convert.ToInt16(sImgA[2]) == 1 ? true : false;
            }
            catch
            {
                _bHideHotelName = false;
            }

            try
            {
                _bLogo_TakeFromSite = Convert.ToInt16(sImgA[3]) == 1 ? true : false;
            }
            catch
            {
                _bLogo_TakeFromSite = false;
            }

            _sValue_1 = _iWidth.ToString() + "~" + _iStyle.ToString() + "~" + (_bHideHotelName ? 1 : 0).ToString() + "~" + (_bLogo_TakeFromSite ? 1 : 0).ToString();
        }

        /// <summary>
        /// Each logo setter rewrites all four parts of _sValue_1, so the flags stay in the stored
        /// text.
        /// </summary>
        public bool bHideHotelName
        {
            get { return _bHideHotelName; }
            set 
            {
                if (_bHideHotelName != value)
                {
                    _bHideHotelName = value;
                    _bNeedUpdate = true;
                    _sValue_1 = _iWidth.ToString() + "~" + _iStyle.ToString() + "~" + (_bHideHotelName ? 1 : 0).ToString() + "~" + (_bLogo_TakeFromSite ? 1 : 0).ToString();
                }
            }
        }

        public bool bLogo_TakeFromSite
        {
            get { return _bLogo_TakeFromSite; }
            set 
            {
                if (_bLogo_TakeFromSite != value)
                {
                    _bLogo_TakeFromSite = value;
                    _bNeedUpdate = true;
                    _sValue_1 = _iWidth.ToString() + "~" + _iStyle.ToString() + "~" + (_bHideHotelName ? 1 : 0).ToString() + "~" + (_bLogo_TakeFromSite ? 1 : 0).ToString();
                }
            }
        }

        /// <summary>
        /// Hides the base Width. Through a CResTermsSetting_IMG reference the base setter runs
        /// instead and writes only "width~style" to _sValue_1.
        /// </summary>
        public new int Width
        {
            get { return _iWidth; }
            set
            {
                if (_iWidth != value)
                {
                    _iWidth = value;
                    _bNeedUpdate = true;
                    _sValue_1 = _iWidth.ToString() + "~" + _iStyle.ToString() + "~" + (_bHideHotelName ? 1 : 0).ToString() + "~" + (_bLogo_TakeFromSite ? 1 : 0).ToString();
                }
            }
        }


        /// <summary>
        /// Hides the base Style in the same way, keeping all four parts when called through a
        /// CResTermsSetting_Logo reference.
        /// </summary>
        public new eResTermsSettings_Style_t Style
        {
            get { return (eResTermsSettings_Style_t)_iStyle; }
            set
            {
                if (_iStyle != (int)value)
                {
                    _iStyle = (int)value;
                    _bNeedUpdate = true;
                    _sValue_1 = _iWidth.ToString() + "~" + _iStyle.ToString() + "~" + (_bHideHotelName ? 1 : 0).ToString() + "~" + (_bLogo_TakeFromSite ? 1 : 0).ToString();
                }
            }
        }
    }

    /// <summary>
    /// Image link line: the link target is in _sValue_0 and the image location in _sValue_1. Unlike
    /// the CResTermsSetting_IMG lines, it does no width or style encoding.
    /// </summary>
    public class CResTermsSetting_ImgLink : BCResTermsSetting
    {
        public CResTermsSetting_ImgLink()
        {
            _eLineType = eResTermsSettings_LineType_t.ImgLink;
        }

        public string LnkUrl
        {
            get { return _sValue_0; }
            set
            {
                if (_sValue_0 != value)
                {
                    _sValue_0 = value;
                    _bNeedUpdate = true;
                }
            }
        }

        public string ImageUrl
        {
            get { return _sValue_1; }
            set
            {
                if (_sValue_1 != value)
                {
                    _sValue_1 = value;
                    _bNeedUpdate = true;
                }
            }
        }
    }


}
