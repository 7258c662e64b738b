/*
 * Reads and writes cash-register history entries keyed by item, register and line id.
 * CCashRegHistory loads the newest entry of one action type, or of any type, by taking the highest
 * iLineId from the action list and then fetching that line. InsUpd saves the current fields back.
 * The subclass packs two integers and a decimal into the single _sValue string as
 * start;end;declaration, and its getters return 0 for any missing or unparsable part.
 */
using EldeTro;
using System;

namespace GalvaRix
{
    public class CCashRegHistory
    {
        protected string _sValue;
        public short _iItemId;
        public short _iCasgRegNo;
        public int _iLineId;
        public int _iUpdateBy;
        public eCashRegHistory_ActionType_t _eActionType;
        public DateTime _dtCreated;

        public CCashRegHistory()
        {

        }

        /// <summary>
        /// Resets keys, user and value to blanks and the creation time to a fixed date;
        /// _eActionType keeps its old value.
        /// </summary>
        public void Clear()
        {
            _iItemId = _iCasgRegNo = 0;
            _iLineId = _iUpdateBy = 0;
            _dtCreated = Convert.ToDateTime("2001-01-01");
            _sValue = "";
        }

        public int iLineId
        {
            get { return _iLineId; }
        }

        public bool InsUpd(BCDBInterface Data)
        {
            return Data.InsUpd_CashRegisterHistory(_iItemId, _iLineId, _iCasgRegNo, Convert.ToInt16(_eActionType), _iUpdateBy,
                                                     _dtCreated, _sValue);
        }

        public void FillLastAction(BCDBInterface Data, short iItemId, short iCashRegNo, eCashRegHistory_ActionType_t eActionType)
        {
            var ds = Data.dsRegActions(iItemId, iCashRegNo, (int)eActionType);
            // DataTable.Compute finds the highest iLineId among the rows; an empty table gives 0.
            int i = ds.Tables[0].Rows.Count == 0 ? 0 : Convert.ToInt32(ds.Tables[0].Compute("max([iLineId])", string.Empty));
            // With no earlier line, the object is reset but keeps the requested item, register and
            // action type, with line id 0.
            if (i > 0)
                FillByLineId(Data, iItemId, iCashRegNo, i);
            else
            {
                Clear();
                _iItemId = iItemId;
                _eActionType = eActionType;
                _iCasgRegNo = iCashRegNo;

                _iLineId = 0;
            }
        }

        public void FillByLineId(BCDBInterface Data, short iItemId, short iCashRegNo, int iLineId)
        {
            var ds = Data.dsRegAction(iItemId, iLineId);
            // If the line is not found, nothing is assigned and the object keeps whatever it held
            // before.
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                _iItemId = iItemId;
                _iLineId = iLineId;
                _iCasgRegNo = iCashRegNo;
                _eActionType = (eCashRegHistory_ActionType_t)Convert.ToInt32(ds.Tables[0].Rows[0]["iActionType"]);
                _sValue = ds.Tables[0].Rows[0]["sValue"].ToString();
                _dtCreated = Convert.ToDateTime(ds.Tables[0].Rows[0]["dtCreated"]);
                _iUpdateBy = Convert.ToInt32(ds.Tables[0].Rows[0]["iUpdateBy"]);
            }
        }
        public void FillCurrentState(BCDBInterface Data, short iItemId, short iCashRegNo)
        {
            // Unlike FillLastAction, this ignores the action type, and with no rows it still calls
            // FillByLineId with line id 0.
            var ds = Data.dsRegActions(iItemId, iCashRegNo);
            int i = ds.Tables[0].Rows.Count == 0
                ? 0
                : Convert.ToInt32(ds.Tables[0].Compute("max([iLineId])", string.Empty));
            FillByLineId(Data, iItemId, iCashRegNo, i);
        }
    }

    public class CCashRegHistory_sValue2Ints_1Decimal : CCashRegHistory
    {
        public int iInvoiceInternalKey_Start
        {
            get
            {
                int i = 0;
                try
                {
                    if (_sValue == null)
                        _sValue = "";
                    // Reads part 0 of start;end;declaration; the catch turns a missing or
                    // non-numeric part into 0.
                    i = Convert.ToInt32(_sValue.Split(Convert.ToChar(";"))[0]);
                }
                catch
                {
                }
                return i;
            }
            set
            {
                if (_sValue == null)
                    _sValue = "";
                string[] s = _sValue.Split(Convert.ToChar(";"));
                // Example: 5;9;100 set to 7 gives 7;9;100, while an empty or single-part value
                // becomes 7;0 and drops the old first part.
                if (s.Length > 1)
                    _sValue = value.ToString() + ";" + s[1] + (s.Length > 2 ? ";" + s[2] : "");
                else
                    _sValue = value.ToString() + ";0";
            }
        }

        public int iInvoiceInternalKey_End
        {
            get
            {
                int i = 0;
                try
                {
                    if (_sValue == null)
                        _sValue = "";
                    i = Convert.ToInt32(_sValue.Split(Convert.ToChar(";"))[1]);
                }
                catch
                {

                }
                return i;
            }
            set
            {
                if (_sValue == null)
                    _sValue = "";
                var s = _sValue.Split(Convert.ToChar(";"));
                // Example: 5 set to 9 gives 5;9, and 5;0;100 gives 5;9;100, keeping the
                // declaration part.
                if (s.Length > 0)
                    _sValue = s[0] + ";" + value + (s.Length > 2 ? ";" + s[2] : "");
                else
                    _sValue = "0;" + value;
            }
        }

        public decimal cCashierDeclaration
        {
            get
            {
                decimal i = 0;
                try
                {
                    if (_sValue == null)
                        _sValue = "";
                    i = Convert.ToDecimal(_sValue.Split(Convert.ToChar(";"))[2]);
                }
                catch
                {

                }
                return i;
            }
            set
            {
                if (_sValue == null)
                    _sValue = "";

                string[] s = _sValue.Split(Convert.ToChar(";"));
                // Example with 50: empty gives 0;0;50, 7 gives 7;0;50, and 7;9 or 7;9;20 gives
                // 7;9;50. The decimal is written and read with the current culture.
                if (s.Length < 2 && s[0].Length == 0)
                    _sValue = "0;0;" + value.ToString();
                else if (s.Length < 2 && s[0].Length > 0)
                    _sValue = s[0] + ";0;" + value.ToString();
                else
                    _sValue = s[0] + ";" + s[1] + ";" + value.ToString();
            }
        }
    }
}
