/*
 * Holds per-item online-booking options. Init loads them from the first row of a DataSet, and
 * ToString/FromString move them through CStringFactory and CStringReader text. The kiosk flag,
 * fixed in the constructor or restored by FromString, overrides several getters with fixed values
 * while the setters still store the given value. Serialization writes the stored backing fields,
 * not the getter results, so a round trip keeps the raw settings and the kiosk flag together.
 */
using System;
using System.Text;
using System.Data;

namespace RalteRia.Data.Types
{
    public class CItemOptions
    {
        /// <summary>
        /// Set only by the constructor and by FromString. The bKiosk property exposes it read-only.
        /// </summary>
        private bool _bKiosk;
        public CItemOptions(bool bKiosk)
        {
            _bKiosk = bKiosk;
        }
        public bool biNightsChangedByCallCenter;
        public bool bOnLineRes_NotSendResConfirm;
        private bool _bOnLineRes_NotTakeDownPayment;
        private  bool _bOnLineRes_NotDisplayDownPayment;
        private bool _bHideCCDetails;
        /// <summary>
        /// This backing field is public, so code can bypass the kiosk override by reading it
        /// directly instead of bOnLineRes_ItemCCClear.
        /// </summary>
        public bool _bOnLineRes_ItemCCClear;
        public bool  bOnLineRes_ItemCCClear_NIS_Only;
        public bool bOnLineRes_ItemCCClear_Receipt_Only;
        private decimal _cOnLineRes_Commission;
        private decimal _cItemDownPayment;
        public int iEngineResFrm_MandatoryFields;
        public int iEngineFlag;
        public bool bPCISupport;
        public bool bEngine_NIS_AllwaysIncVat;

        #region Derivedvalues
        public bool bKiosk { get { return _bKiosk; } }

        public bool bOnLineRes_NotTakeDownPayment
        {
            // Under kiosk this reads false whatever was stored, and the stored value still
            // round-trips through ToString.
            get
            {
                if (_bKiosk)
                    return false;
                else
                    return _bOnLineRes_NotTakeDownPayment;
            }
            set
            {
                _bOnLineRes_NotTakeDownPayment = value;
            }
        }

        public bool bOnLineRes_NotDisplayDownPayment
        {
            get
            {
                if (_bKiosk)
                    return false;
                else
                    return _bOnLineRes_NotDisplayDownPayment;
            }
            set
            {
                _bOnLineRes_NotDisplayDownPayment = value;
            }
        }

        public bool bHideCCDetails
        {
            get
            {
                if (_bKiosk)
                    return false;
                else
                    return _bHideCCDetails;
            }
            set
            {
                _bHideCCDetails = value;
            }
        }

        public bool bOnLineRes_ItemCCClear
        {
            get
            {
                // This is the one bool getter that kiosk forces to true rather than false.
                if (_bKiosk)
                    return true;
                else
                    return _bOnLineRes_ItemCCClear;
            }
            set
            {
                _bOnLineRes_ItemCCClear = value;
            }
        }

        public decimal cOnLineRes_Commission
        {
            // Under kiosk this reads 100, whatever was stored.
            get
            {
                if (_bKiosk)
                    return 100;
                else
                    return _cOnLineRes_Commission;
            }
            set
            {
                _cOnLineRes_Commission = value;
            }
        }

        /// <summary>
        /// Set-only property. The value is read back through GetItemDownPayment, which can
        /// substitute 100.
        /// </summary>
        public decimal cItemDownPayment
        {
            set
            {
                _cItemDownPayment = value;
            }
        }

        public decimal GetItemDownPayment(bool bShowCase)
        {
            // Returns 100 under kiosk, or when bShowCase is true and bit 2 of iEngineFlag is set.
            // Otherwise it returns the stored value. For example, with iEngineFlag 2 and bShowCase
            // true the result is 100, and with bShowCase false it is the stored value.
            if (_bKiosk)
                return 100;

            if (bShowCase && b100PercentOnShowCase)
                return 100;

            return _cItemDownPayment;
        }

        #endregion

        #region Init
        /// <summary>
        /// Reads only row 0 of table 0, so an empty DataSet throws and the method returns false.
        /// Columns read outside the inner try blocks are required: a missing column or a DBNull in
        /// a bool or number column fails the whole call. Fields set before that failure keep their
        /// new values.
        /// </summary>
        public bool Init(DataSet dsItem, Int16 iLang, bool a_bEngine_NIS_AllwaysIncVat)
        {
            bool b = true;
            try
            {
                DataRow row = dsItem.Tables[0].Rows[0];
                bOnLineRes_NotSendResConfirm = Convert.ToBoolean(row["bOnLineRes_NotSendResConfirm"]);
                bOnLineRes_NotTakeDownPayment = Convert.ToBoolean(row["bOnLineRes_NotTakeDownPayment"]);
                bOnLineRes_NotDisplayDownPayment = Convert.ToBoolean(row["bOnLineRes_NotDisplayDownPayment"]);
                // The condition uses the getters, so under kiosk it is false and the
                // hide-card-details column is never read. Outside kiosk a missing or unconvertible
                // column is ignored and the previous value stays.
                if (bOnLineRes_NotTakeDownPayment && bOnLineRes_NotDisplayDownPayment)
                {
                    try
                    {
                        bHideCCDetails = Convert.ToBoolean(row["bOnLineRes_bHideCCDetails"]);
                    }
                    catch
                    { }
                }


                // Convert.ToString turns a DBNull into an empty string, so these three columns do
                // not fail on null.
                sEZCredit_TermId = Convert.ToString(row["sEZCredit_TermId"]);
                sEZCredit_TermPwd = Convert.ToString(row["sEZCredit_TermPwd"]);
                sEZCredit_UsrName = Convert.ToString(row["sEZCredit_UsrName"]);

                bOnLineRes_ItemCCClear = Convert.ToBoolean(row["bOnLineRes_ItemCCClear"]);
                bOnLineRes_ItemCCClear_NIS_Only = Convert.ToBoolean(row["bOnLineRes_ItemCCClear_NIS_Only"]);
                bOnLineRes_ItemCCClear_Receipt_Only = Convert.ToBoolean(row["bOnLineRes_ItemCCClear_Receipt_Only"]);

                iEngineResFrm_MandatoryFields = Convert.ToInt32(row["iEngineResFrm_MandatoryFields"]);

                try
                {
                    // Optional column: when it is missing or unconvertible, iEngineFlag keeps its
                    // previous value, which is 0 on a new object.
                    iEngineFlag = Convert.ToInt32(row["iEngineFlag"]);
                }
                catch
                { }

                // The getter is forced true under kiosk, so kiosk items always take this branch.
                // Here the commission is read from the cItemDownPayment column and falls back to
                // 100. In the other branch it is read from cCommission and falls back to 3.
                if (bOnLineRes_ItemCCClear)
                {
                    try
                    {
                        cOnLineRes_Commission = Convert.ToDecimal(row["cItemDownPayment"]);
                    }
                    catch
                    {
                        cOnLineRes_Commission = 100;
                    }
                }
                else
                {
                    try
                    {
                        cOnLineRes_Commission = Convert.ToDecimal(row["cCommission"]);
                    }
                    catch
                    {
                        cOnLineRes_Commission = 3;
                    }
                }

                try
                {
                    // The same column as the commission branch above. Its fallback of 100 applies
                    // when the column is missing or null.
                    cItemDownPayment = Convert.ToDecimal(row["cItemDownPayment"]);
                }
                catch
                {
                    cItemDownPayment = 100;
                }



                //handle PCI
                Int16 iPCISupportRedirect = Convert.ToInt16(row["iPCIRedirect"]);
                // Bit 1 of iPCIRedirect enables this for iLang 0 and bit 2 enables it for iLang 1;
                // any other language leaves it false. For example, a value of 2 gives true for
                // iLang 1 and false for iLang 0.
                bool bPCISupport_temp = false;
                if ((iLang == 0) && ((iPCISupportRedirect & 1) > 0))
                    bPCISupport_temp = true;
                else if ((iLang == 1) && ((iPCISupportRedirect & 2) > 0))
                    bPCISupport_temp = true;
                else
                    bPCISupport_temp = false;
                bPCISupport = bPCISupport_temp;



                // Comes straight from the caller argument, not from the row.
                this.bEngine_NIS_AllwaysIncVat = a_bEngine_NIS_AllwaysIncVat;
            }
            catch
            {
                b = false;
            }
            return b;
        }

        public bool b100PercentOnShowCase
        {
            get
            {
                // Bit 2 of iEngineFlag. An iEngineFlag of 3 or 6 reads true, and 1 or 4 reads
                // false.
                return (this.iEngineFlag & 2) > 0;
            }
        }
        #endregion

        #region Fields
        public string sEZCredit_TermId = "";
        public string sEZCredit_TermPwd = "";
        public string sEZCredit_UsrName = "";
        #endregion

        #region Serialize
        public override string ToString()
        {
            // Writes 18 values in a fixed order, and FromString pops them in exactly that order.
            // Any new field must be added at the same position in both methods.
            CStringFactory c = new CStringFactory();
            c.Push(this._bKiosk);
            c.Push(this.biNightsChangedByCallCenter);
            c.Push(this.bOnLineRes_NotSendResConfirm);
            c.Push(this._bOnLineRes_NotTakeDownPayment);
            c.Push(this._bOnLineRes_NotDisplayDownPayment);
            c.Push(this._bHideCCDetails);
            c.Push(this._bOnLineRes_ItemCCClear);
            c.Push(this.bOnLineRes_ItemCCClear_NIS_Only);
            c.Push(this.bOnLineRes_ItemCCClear_Receipt_Only);
            c.Push(this._cOnLineRes_Commission);
            c.Push(this._cItemDownPayment);
            c.Push(this.sEZCredit_TermId);
            c.Push(this.sEZCredit_TermPwd);
            c.Push(this.sEZCredit_UsrName);
            c.Push(this.iEngineResFrm_MandatoryFields);
            c.Push(iEngineFlag);
            c.Push(this.bPCISupport);
            c.Push(this.bEngine_NIS_AllwaysIncVat);
            return c.GetString();

        }

        public void FromString(string sValue)
        {
            // A null or empty string changes nothing. Any other failure is swallowed partway
            // through, so the fields read before it are updated and the rest are left as they
            // were.
            if (!string.IsNullOrEmpty(sValue))
            {
                CStringReader r = new CStringReader(sValue);
                try
                {
                    // Replaces the kiosk flag set by the constructor, so the getters follow the
                    // serialized value from here on.
                    this._bKiosk = r.Pop_Bool();
                    this.biNightsChangedByCallCenter = r.Pop_Bool();
                    this.bOnLineRes_NotSendResConfirm = r.Pop_Bool();
                    this._bOnLineRes_NotTakeDownPayment = r.Pop_Bool();
                    this._bOnLineRes_NotDisplayDownPayment = r.Pop_Bool();
                    this._bHideCCDetails = r.Pop_Bool();
                    this._bOnLineRes_ItemCCClear = r.Pop_Bool();
                    this.bOnLineRes_ItemCCClear_NIS_Only = r.Pop_Bool();
                    this.bOnLineRes_ItemCCClear_Receipt_Only = r.Pop_Bool();
                    this._cOnLineRes_Commission = r.Pop_Decimal();
                    this._cItemDownPayment = r.Pop_Decimal();
                    this.sEZCredit_TermId = r.Pop_Str();
                    this.sEZCredit_TermPwd = r.Pop_Str();
                    this.sEZCredit_UsrName = r.Pop_Str();
                    this.iEngineResFrm_MandatoryFields = r.Pop_Int();
                    this.iEngineFlag = r.Pop_Int();
                    this.bPCISupport = r.Pop_Bool();
                    this.bEngine_NIS_AllwaysIncVat = r.Pop_Bool();
                }
                catch { }
            }
        }

        #endregion
    }



}
