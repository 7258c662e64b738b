/*
 * Holds one payment card and packs it into a single string and back. ToString writes a two-digit
 * card type followed by eleven fields, each prefixed by its length written as at least two digits,
 * and FromString reads them in the same order using fixed two-character prefixes. The sExp setter
 * normalizes expiry input to MM/YY, and FromString routes the stored expiry back through that
 * setter. The bChecked getter switches itself on once an authorization number is present.
 */
using System;

namespace EldeTro
{
	public class CCard
	{ 
		public short iCardType;
		public string sCardNo = "";
		public string sCVV = "";
		public string sID = "";
        public string sAouthorizationNo = "";
		private string _sExp = "";
		public string sToken = "";
		/// <summary>
		/// 2001-01-01 serves as the no-date value: ToString writes an empty field for it.
		/// </summary>
		public DateTime dtAouthorization = Convert.ToDateTime("2001-01-01");
		public decimal cAouthorization = 0m;
        public bool _bChecked = false;
        public bool bHasToken
        {
            get
            {
                return sToken.Length > 0;
            }
        }
        public bool bActive = true;

        public short iAouthorizationCurrency;

        public bool bSolid, bEzToken;

        public string sExp
        {
            get { return _sExp; }
            // Example traces: "1225" has four characters and no separator, so it becomes "12/25";
            // "3.2027" becomes "3/2027", then "03/27" after padding the month and dropping the
            // first two year digits. Input without '/' or '.' that isn't four characters long has
            // no second part, so the exception is swallowed and the previous value stays.
            set {
                string sTmp = value;
                if (sTmp.Length == 4 && sTmp.IndexOf('/') < 0 && sTmp.IndexOf('.') < 0)
                {
                    sTmp = sTmp.Substring(0, 2) + "/" + sTmp.Substring(2);
                }
                sTmp = sTmp.Replace(".", "/");

                string[] strArr = sTmp.Split(Convert.ToChar("/"));
                try {
                    string str0 = strArr[0];
                    string str1 = strArr[1];
                    if (str0.Length < 2) str0 = "0" + str0;
                    if (str1.Length > 2) str1 = str1.Substring(2);
                    _sExp = str0 + "/" + str1;
                }
                catch { }
            } 
        }
        /// <summary>
        /// Example: card type 3 with number "4580123412341234" starts "03164580123412341234", and
        /// an expiry "12/25" is written without its slash as "041225". FromString reads each prefix
        /// as exactly two characters, so every field must stay under 100 characters. A card with an
        /// empty number yields an empty string.
        /// </summary>
        public override string ToString()
        {
            string str="";
            try
            {
                string sTmp, s;
                s = iCardType.ToString(); if (s.Length == 1) s = "0" + s;
                str = s;
                if (sCardNo == null) sCardNo = "";
                if (sCVV == null) sCVV = "";
                if (sID == null) sID = "";
                if (sAouthorizationNo == null) sAouthorizationNo = "";
                if (sExp == null) sExp = "";
                sTmp = sCardNo; s = sTmp.Length.ToString(); if (s.Length == 1) s = "0" + s; str += s; str += sTmp;
                sTmp = sCVV; s = sTmp.Length.ToString(); if (s.Length == 1) s = "0" + s; str += s; str += sTmp;
                sTmp = sID; s = sTmp.Length.ToString(); if (s.Length == 1) s = "0" + s; str += s; str += sTmp;
                sTmp = sAouthorizationNo; s = sTmp.Length.ToString(); if (s.Length == 1) s = "0" + s; str += s; str += sTmp;
                sTmp = sExp.Replace("/", ""); s = sTmp.Length.ToString(); if (s.Length == 1) s = "0" + s; str += s; str += sTmp;
                sTmp = sToken; s = sTmp.Length.ToString(); if (s.Length == 1) s = "0" + s; str += s; str += sTmp;
                sTmp = dtAouthorization == Convert.ToDateTime("2001-01-01") ? "" : dtAouthorization.ToString("yyyy-MM-dd"); s = sTmp.Length.ToString(); if (s.Length == 1) s = "0" + s; str += s; str += sTmp;
                // N2 formatting follows the current culture, and FromString parses it back with
                // Convert.ToDecimal under the culture in effect at that time.
                sTmp = cAouthorization == 0 ? "" : cAouthorization.ToString("N2"); s = sTmp.Length.ToString(); if (s.Length == 1) s = "0" + s; str += s; str += sTmp;
                // Reads the bChecked property, so a non-empty authorization number writes "1" here
                // even when _bChecked was false.
                sTmp = bChecked ? "1" : "0"; s = sTmp.Length.ToString(); if (s.Length == 1) s = "0" + s; str += s; str += sTmp;
                sTmp = iAouthorizationCurrency.ToString(); s = sTmp.Length.ToString(); if (s.Length == 1) s = "0" + s; str += s; str += sTmp; 
                sTmp = bEzToken ? "1" : "0"; s = sTmp.Length.ToString(); if (s.Length == 1) s = "0" + s; str += s; str += sTmp; 
            }
            catch (Exception e) { }
            if (sCardNo.Length <= 0) return "";
            return str;
        }

        /// <summary>
        /// The card type is parsed outside any try, so input shorter than two characters or with a
        /// non-numeric prefix throws to the caller. A failure in a later field stops parsing there;
        /// fields already read keep their new values and fields not yet reached keep their prior
        /// ones.
        /// </summary>
        public void FromString(string sValue)
        {
            if (sValue == null || sValue.Length == 0) return;
            int iStart;
            string s;
            int iLen;
            iStart = 0;
            {
                s = sValue.Substring(iStart, 2);
                iCardType = Convert.ToInt16(s);
                iStart += 2;
            }
            try
            {
                s = sValue.Substring(iStart, 2); iLen = Convert.ToInt32(s); iStart += 2;
                sCardNo = sValue.Substring(iStart, iLen); iStart += iLen;

                s = sValue.Substring(iStart, 2);iLen = Convert.ToInt32(s); iStart += 2;
                sCVV = sValue.Substring(iStart, iLen); iStart += iLen;

                s = sValue.Substring(iStart, 2); iLen = Convert.ToInt32(s); iStart += 2;
                sID = sValue.Substring(iStart, iLen); iStart += iLen;

                s = sValue.Substring(iStart, 2); iLen = Convert.ToInt32(s); iStart += 2;
                sAouthorizationNo = sValue.Substring(iStart, iLen); iStart += iLen;
                
                s = sValue.Substring(iStart, 2); iLen = Convert.ToInt32(s); iStart += 2;
                sExp = sValue.Substring(iStart, iLen); iStart += iLen;
                
                s = sValue.Substring(iStart, 2); iLen = Convert.ToInt32(s); iStart += 2;
                sToken = sValue.Substring(iStart, iLen); iStart += iLen;

                s = sValue.Substring(iStart, 2); iLen = Convert.ToInt32(s); iStart += 2;
                string sDate = sValue.Substring(iStart, iLen); iStart += iLen;
                // An empty date field leaves dtAouthorization as it was rather than resetting it.
                if (sDate.Length > 0) dtAouthorization = Convert.ToDateTime(sDate);

                s = sValue.Substring(iStart, 2); iLen = Convert.ToInt32(s); iStart += 2;
                string sCartChk= sValue.Substring(iStart, iLen); iStart += iLen;
                cAouthorization = sCartChk.Length == 0 ? 0 : Convert.ToDecimal(sCartChk);

                // The last three fields each sit in their own try, so a string that ends after the
                // amount still loads everything before it.
                try
                {
                    s = sValue.Substring(iStart, 2); iLen = Convert.ToInt32(s); iStart += 2;
                    bChecked = Convert.ToInt32(sValue.Substring(iStart, iLen)) == 1;
                    iStart += iLen;
                }
                catch (Exception e) { }

                try
                {
                    s = sValue.Substring(iStart, 2); iLen = Convert.ToInt32(s); iStart += 2;
                    iAouthorizationCurrency = Convert.ToInt16(sValue.Substring(iStart, iLen));
                    iStart += iLen;
                }
                catch (Exception e) { }

                try
                {
                    s = sValue.Substring(iStart, 2); iLen = Convert.ToInt32(s); iStart += 2;
                    bEzToken = Convert.ToInt32(sValue.Substring(iStart, iLen)) == 1;
                    iStart += iLen;
                }
                catch (Exception e) { }
                
            }
            catch (Exception e) { }
        }

        public string sCardNoLastDigits
        {
            get
            {
                // Example: "4580123412341234" gives "1234"; numbers of four characters or fewer
                // come back whole.
                if (sCardNo.Length > 4) return sCardNo.Substring(sCardNo.Length - 4); else return sCardNo;
            }
        }

        public string TokenFormat
        {
            get
            {
                try
                {
                    // Joins the first four and last four digits, e.g. "45801234" for
                    // "4580123412341234"; a number shorter than four characters throws inside and
                    // yields "".
                    return string.Format("{0}{1}", sCardNo.Substring(0, 4), sCardNo.Substring(sCardNo.Length - 4));
                }
                catch { }
                return "";
            }
        }

        /// <summary>
        /// Both assume sExp is in the MM/YY form the setter produces; an empty or malformed sExp
        /// throws here, since nothing catches it.
        /// </summary>
        public int iExpYear { get{ return Convert.ToInt32(sExp.Substring(3)); } }
        public int iExpMonth { get { return Convert.ToInt32(sExp.Substring(0, 2)); } }

        public bool bChecked { 
            get 
            {
                // Once an authorization number exists, the getter sets the flag itself, and it
                // stays true even if the number is later cleared.
                if (!_bChecked && !string.IsNullOrEmpty(sAouthorizationNo))
                    bChecked = true;
                return _bChecked;
            } 
            set {
                _bChecked = value; } }
	}	
}
