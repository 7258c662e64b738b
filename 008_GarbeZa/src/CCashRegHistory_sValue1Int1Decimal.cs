/*
 * Stores an integer and a decimal together in the inherited _sValue string as "int;decimal" and
 * exposes each half as a typed property. Getters split on ';', parse their own field and return 0
 * when that field is missing or does not parse. Setters rewrite the whole string and keep the
 * other half. Both replace a null _sValue with an empty string first, so even a read can change
 * it.
 */
using System;

using EZMisc;
using EZdb;
using EldeTro;
using GalvaRix;

namespace GarbeZa {
    public class CCashRegHistory_sValue1Int1Decimal : CCashRegHistory {
        public int iInvoiceInternalKey {
            get {
                int iRet = 0;
                try {
                    if (_sValue == null) { _sValue = ""; }                    
                    iRet = Convert.ToInt32(_sValue.Split(Convert.ToChar(";"))[0]);
                }
                catch { }
                return iRet;
            }
            set {
                if (_sValue == null) { _sValue = ""; }
                string[] aTmp = _sValue.Split(Convert.ToChar(";"));
                // With fewer than two fields, such as "" or "5", the setter writes "0" as the
                // decimal half.
                if (aTmp.Length > 1) {
                    _sValue = value.ToString() + ";" + aTmp[1];
                }
                else {
                    _sValue = value.ToString() + ";0"; 
                }
            }
        }

        public decimal cCashAmount {
            get {
                decimal cRet = 0;
                try {
                    if (_sValue == null) { _sValue = ""; }
                    cRet = Convert.ToDecimal(_sValue.Split(Convert.ToChar(";"))[1]);
                }
                catch { }

                return cRet;
            }
            set {
                if (_sValue == null) { _sValue = ""; }
                string[] aTmp = _sValue.Split(Convert.ToChar(";"));
                if (aTmp.Length > 0) {
                    _sValue = aTmp[0] + ";" + value.ToString();
                }
                else {
                    _sValue = "0;" + value.ToString();
                }
            }
        }


    }
}
