/*
 * Uses the same "int;text" packing of the inherited _sValue as the decimal variant, but keeps the
 * second half as a raw string. Getters return 0 or "" when their field is missing. Setters rebuild
 * the string and keep the other half, and a null _sValue becomes "" first.
 */
using System;

using EZMisc;
using EZdb;
using EldeTro;
using GalvaRix;

namespace GarbeZa {
    public class CCashRegHistory_sValue1Int1String : CCashRegHistory {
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
                if (aTmp.Length > 1) {
                    _sValue = value.ToString() + ";" + aTmp[1];
                }
                else {
                    _sValue = value.ToString() + ";0"; 
                }
            }
        }

        public String sData{
            get {
                String sRet = "";
                try {
                    if (_sValue == null) { _sValue = ""; }
                    // Only the text up to the next ';' is returned, so stored data that contains
                    // ';' reads back cut short: "7;a;b" gives "a".
                    sRet = _sValue.Split(Convert.ToChar(";"))[1];
                }
                catch { }

                return sRet;
            }
            set {
                if (_sValue == null) { _sValue = ""; }
                string[] aTmp = _sValue.Split(Convert.ToChar(";"));
                if (aTmp.Length > 0) {
                    _sValue = aTmp[0] + ";" + value;
                }
                else {
                    _sValue = "0;" + value.ToString();
                }
            }
        }


    }
}
