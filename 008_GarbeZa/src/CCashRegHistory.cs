/*
 * Writes and reads cash register history lines, keyed by item and line id, that carry a register
 * number, an action type, an author, a date and a free-text value. In local mode InsUpd inserts a
 * new line numbered one past the item's highest line id. Otherwise it sends the line to the web
 * service and starts replication. FillLastAction and FillCurrentState find a line id with a max
 * query and pass it to FillByLineId, which loads that row into the same instance. The subclass
 * reads _sValue as up to three semicolon-separated fields: start key, end key and cashier amount.
 */
using System;
using EZdb;
using EZMisc;

namespace GarbeZa
{
	public class CCashRegHistory
	{        
        public short _iItemId = 0;
        public short _iCasgRegNo = 0;
        public int _iLineId = 0;
        public int _iUpdateBy = 0;
        public eCashRegHistory_ActionType_t _eActionType;        
        public DateTime _dtCreated;
        /// <summary>
        /// Protected so the subclass can parse and rebuild it; it is written to the sValue column
        /// as it stands.
        /// </summary>
        protected string _sValue;

        public void Clear()
        {
            _iItemId = _iCasgRegNo = 0;
            _iLineId = _iUpdateBy = 0;
            // The date is set to 2001-01-01, and _eActionType is left with whatever value it
            // already had.
            _dtCreated = Convert.ToDateTime("2001-01-01");
            _sValue = "";
        }

        public int iLineId
        {
            get { return _iLineId; }            
        }

        /// <summary>
        /// Returns true only when a row was written. In local mode that happens only when _iLineId
        /// is 0, because an existing line is never updated here. In remote mode it happens when the
        /// service returns a positive count.
        /// </summary>
        public bool InsUpd(CInfoToken _Token, CWebService _Service, CMdb _mdb)
        {                        
            bool bRes = false;

            if (_Token.eAppMode == AppMode.LOCAL)
            {
                // Line ids are numbered per item across all registers, not per register.
                string sQ = string.Format("select max(iLineId) from CashRegisterHistory where iItemId = {0}", _iItemId);

                if (_iLineId == 0)
                {                    
                    _iLineId = _mdb.ExecuteIntScalar(sQ);
                    _iLineId++;
                            
                    sQ = "INSERT INTO CashRegisterHistory (iItemId, iLineId, iCashRegisterNo, iActionType, iUpdateBy, dtCreated, sValue)";
                    // The date and value placeholders sit inside quotes, so their substituted text
                    // lands inside SQL string literals.
                    sQ += " Values(@iItemId, @iLineId, @iCashRegisterNo, @iActionType, @iUpdateBy, '@dtCreated', '@sValue')";
            
                    sQ = sQ.Replace("@iItemId", _iItemId.ToString());
                    sQ = sQ.Replace("@iLineId", _iLineId.ToString());
                    sQ = sQ.Replace("@iCashRegisterNo", _iCasgRegNo.ToString());
                    sQ = sQ.Replace("@iActionType", ((int)_eActionType).ToString());
                    sQ = sQ.Replace("@iUpdateBy", _iUpdateBy.ToString());
                    // The date is written with seconds, unlike the minute-precision dates written
                    // in the activity code.
                    sQ = sQ.Replace("@dtCreated", _dtCreated.ToString("yyyy-MM-dd HH:mm:ss"));
                    // Single quotes are doubled so the value stays inside its literal, and a null
                    // value is written as an empty string.
                    sQ = sQ.Replace("@sValue", (_sValue ?? "").Replace("'", "''"));

                    bRes = _mdb.ExecuteSQL(sQ);
                }
            }
            else
            {
                // The service receives the current _iLineId, which may be 0, and the action type
                // narrowed to a short.
                bRes = _Service.InsUpd_CashRegisterHistory(_iItemId, _iLineId, _iCasgRegNo, Convert.ToInt16((int)_eActionType), _iUpdateBy, _dtCreated, _sValue) > 0;
                // Replication is started whatever the service call returned.
                CDoRepl.ReplOnDiferentThread(_Token);
            }

            return bRes;
        }

        //Busca la última acción de un tipo determinado
        public void FillLastAction(CMdb _mdb, short iItemId, short iCashRegNo, eCashRegHistory_ActionType_t eActionType)
        {
            string sQ;
            int iLineId = 0;

            // Filters on item, register and action type, so it finds the newest line of that one
            // type for that register.
            sQ = string.Format("select max(iLineId) from CashRegisterHistory where iItemId = {0} and iCashRegisterNo = {1} and iActionType = {2}"
                , iItemId, iCashRegNo, (int)eActionType);

            iLineId = _mdb.ExecuteIntScalar(sQ);

            // A result of 0 or less is treated as no matching line.
            if (iLineId > 0)
            {
                FillByLineId(_mdb, iItemId, iCashRegNo, iLineId);                
            }
            else
            {
                // With no match, the object is reset to the requested keys with _iLineId 0, so a
                // later local InsUpd inserts a new line.
                Clear();

                _iItemId = iItemId;
                _eActionType = eActionType;
                _iCasgRegNo = iCashRegNo;
                _iLineId = 0;
            }
        }

        /// <summary>
        /// Only item and line id select the row; the register number is copied from the argument,
        /// not read from the row. When no row matches, every field keeps its previous value.
        /// </summary>
        public void FillByLineId(CMdb _mdb, short iItemId, short iCashRegNo, int iLineId)
        {
            string sQ = string.Format("select * from CashRegisterHistory where iItemId = {0} and iLineId = {1}", iItemId, iLineId);

            System.Data.DataSet dsMgr = _mdb.ds(sQ);
            
            if (dsMgr.Tables.Count > 0 && dsMgr.Tables[0].Rows.Count > 0)
            {
                _iItemId = iItemId;
                _iLineId = iLineId;
                _iCasgRegNo = iCashRegNo;
                _eActionType = (eCashRegHistory_ActionType_t)Convert.ToInt32(dsMgr.Tables[0].Rows[0]["iActionType"]);
                _sValue = dsMgr.Tables[0].Rows[0]["sValue"].ToString();
                _dtCreated = Convert.ToDateTime(dsMgr.Tables[0].Rows[0]["dtCreated"]);
                _iUpdateBy = Convert.ToInt32(dsMgr.Tables[0].Rows[0]["iUpdateBy"]);
            }                
        }

        //trae la información (la línea) de la última acción
        public void FillCurrentState(CMdb _mdb, short iItemId, short iCashRegNo)
        {
            string sQ;
            int iLineId = 0;

            sQ = string.Format("select max(iLineId) from CashRegisterHistory where iItemId = {0} and iCashRegisterNo = {1}"
                , iItemId, iCashRegNo);
            
            iLineId = _mdb.ExecuteIntScalar(sQ);

            // The id is passed on unchecked: if no row carries it, FillByLineId leaves the object
            // unchanged.
            FillByLineId(_mdb, iItemId, iCashRegNo, iLineId);                
        }
    }

    //incluye 2 enteros: control de folio inicio y control de folio fin, y lleva decimal de la caja.
    public class CCashRegHistory_sValue2Ints_1Decimal : CCashRegHistory
    {
        /// <summary>
        /// All three getters return 0 when their field is missing or fails to parse, and they turn
        /// a null _sValue into an empty string as a side effect.
        /// </summary>
        public int iInvoiceInternalKey_Start
        {
            get
            {
                int iRes = 0;

                try
                {
                    if (_sValue == null) { _sValue = ""; }

                    string[] vMn = _sValue.Split(Convert.ToChar(";"));
                    // Example: "12;20;500" gives 12, while "" gives 0 because Convert.ToInt32
                    // throws on an empty string and the catch keeps 0.
                    iRes = Convert.ToInt32(vMn[0]);
                }
                catch
                {

                }

                return iRes;
            }

            set
            {
                if (_sValue == null) { _sValue = ""; }

                string[] vMn = _sValue.Split(Convert.ToChar(";"));

                // Setting the start keeps the existing end, or 0, and any third field (the
                // cashier amount).
                if (vMn.Length > 1)
                {
                    // Example: "3;9;100.5" with value 5 becomes "5;9;100.5"; any fourth or later
                    // field is dropped.
                    _sValue = value.ToString() + ";" + vMn[1] + (vMn.Length > 2 ? ";" + vMn[2] : "");
                }
                else
                {
                    // Example: an empty or single-field value becomes "value;0", so the end key
                    // reads 0.
                    _sValue = value.ToString() + ";" + "0";
                }
            }
        }

        public int iInvoiceInternalKey_End
        {
            get
            {
                int iRes = 0;

                try
                {
                    if (_sValue == null) { _sValue = ""; }

                    string[] vMn = _sValue.Split(Convert.ToChar(";"));

                    // A single-field value has no index 1, so the exception is swallowed and 0 is
                    // returned.
                    iRes = Convert.ToInt32(vMn[1]);
                }
                catch
                {
                    
                }

                return iRes;
            }

            set
            {
                if (_sValue == null) { _sValue = ""; }

                string[] vMn = _sValue.Split(Convert.ToChar(";"));

                // Split always returns at least one element, so the else branch never runs; this
                // setter keeps the amount field if present.
                if (vMn.Length > 0)
                {
                    // Example: "3" with value 9 becomes "3;9", while an empty value becomes ";9",
                    // whose start then reads 0.
                    _sValue = vMn[0] + ";" + value.ToString() + (vMn.Length > 2 ? ";" + vMn[2] : "");
                }
                else
                {
                    _sValue = "0" + ";" + value.ToString();
                }
            }
        }

        //monto para apertura de caja, o "caja registradora".
        public decimal cCashierDeclaration
        {
            get
            {
                decimal cRes = 0.0M;

                try
                {
                    if (_sValue == null) { _sValue = ""; }

                    string[] vMn = _sValue.Split(Convert.ToChar(";"));

                    // Parsed with the current culture, which is the same culture decimal.ToString
                    // uses in the setter.
                    cRes = Convert.ToDecimal(vMn[2]);
                }
                catch
                {

                }

                return cRes;
            }

            set
            {
                if (_sValue == null) { _sValue = ""; }

                string[] vMn = _sValue.Split(Convert.ToChar(";"));

                // There are three cases. An empty value becomes "0;0;amount". A lone start becomes
                // "start;0;amount". Two or more fields keep start and end and replace any third;
                // fields after the third are dropped.
                if (vMn.Length < 2 && vMn[0].Length == 0)
                {
                    _sValue = "0;0;" + value.ToString();
                }
                else if (vMn.Length < 2 && vMn[0].Length > 0)
                {
                    _sValue = vMn[0] + ";0;" + value.ToString();
                }
                else
                {
                    _sValue = vMn[0] + ";" + vMn[1] + ";" + value.ToString();
                }
            }
        }
    }
}
