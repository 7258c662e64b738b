/*
 * Holds one payment card's details and authorization data, and turns them into one flat string and
 * back. ToString writes a two-digit card type followed by ten length-prefixed fields in a fixed
 * order, and FromString reads them back in the same order, so the two methods must change
 * together. The sExp property normalizes expiry input to MM/YY. This lets the four-digit expiry
 * that ToString writes come back through FromString as MM/YY.
 */
using System;

namespace GarbeZa
{
    /// <summary>
    /// class CCard
    /// </summary>
    public class CCard
    {
        #region "member classes/members"
        public string sCardNo = "";
        public string sCVV = "";
        public string sID = "";
        public string sAouthorizationNo = "";
        private string _sExp = "";
        /// <summary>
        /// use ONLY string format "MM/YY"!!!
        /// </summary>
        public string sExp
        {
            get { return _sExp; }
            set
            {
                // Accepts forms such as MMYY, M/YY and MM.YYYY: 1215 becomes 12/15, and 2.2015
                // becomes 2/2015, then 02/15. Input with no separator that is not four characters
                // long splits into one part. Reading sAr[1] then throws, and the empty catch
                // leaves the previous value in place.
                string sInVal = value;
                if (sInVal.Length == 4 && sInVal.IndexOf('/') < 0 && sInVal.IndexOf('.') < 0)
                {//1215
                    sInVal = sInVal.Substring(0, 2) + "/" + sInVal.Substring(2);
                }

                sInVal = sInVal.Replace(".", "/");
                string[] sAr = sInVal.Split(Convert.ToChar("/"));
                try
                {//02/15
                    string sV1 = sAr[0];
                    string sV2 = sAr[1];

                    if (sV1.Length < 2)
                    {
                        sV1 = "0" + sV1;
                    }
                    if (sV2.Length > 2)
                    {
                        // Keeps only the characters after the first two, so the year 2015 gives
                        // 15, while a three-character part such as 201 gives 1.
                        sV2 = sV2.Substring(2);
                    }

                    _sExp = sV1 + "/" + sV2;
                }
                catch { }
            }
        }

        public string sToken = "";
        /// <summary>
        /// Marks that there is no authorization date: ToString writes an empty date field when the
        /// value equals this date.
        /// </summary>
        public DateTime dtAouthorization = Convert.ToDateTime("2001-01-01");
        public decimal cAouthorization = 0;
        public bool bChecked = false;
        public short iCardType = 0;
        public short iAouthorizationCurrency = 0;
        #endregion//member clases/members

        #region "public methods/properties"
        public bool bHasToken
        {
            get { return sToken.Length > 0; }
        }//bHasToken
        #endregion//public methods/properties

        #region "private methods/properties"

        #endregion//private methods/properties

        #region "public events"

        #endregion//public events

        #region Constructor/Destructor
        public CCard()
        {

        }//CCard

        #endregion//Constructor/Destructor

        #region "private events"

        #endregion//private events

        #region "overrides"
        public override string ToString()
        {//A^B^C^...
            //Format = ss,l1,l2,l3
            string sOut = "";
            try
            {
                // The card type comes first, as two characters with no length prefix, so 3 becomes
                // 03. FromString reads these two characters before anything else, so the value
                // must stay between 0 and 99 for the fixed width to hold.
                string s = iCardType.ToString();
                if (s.Length == 1)
                {
                    s = "0" + s;
                }
                sOut = s;

                if (sCardNo == null)
                {
                    sCardNo = "";
                }
                if (sCVV == null)
                {
                    sCVV = "";
                }
                if (sID == null)
                {
                    sID = "";
                }
                if (sAouthorizationNo == null)
                {
                    sAouthorizationNo = "";
                }
                if (sExp == null)
                {
                    sExp = "";
                }

                s = sCardNo;
                // Each field is written as its length in format 00 followed by its text, so card
                // number 4580 adds 044580 and an empty CVV adds 00. Every field must be at most 99
                // characters, because FromString reads exactly two digits for each prefix.
                sOut += s.Length.ToString("00") + s;
                s = sCVV;
                sOut += s.Length.ToString("00") + s;
                s = sID;
                sOut += s.Length.ToString("00") + s;
                s = sAouthorizationNo;
                sOut += s.Length.ToString("00") + s;
                // The slash is dropped, so 12/15 is stored as 041215. On reading, the sExp setter
                // turns the four digits back into 12/15.
                s = sExp.Replace("/", "");
                sOut += s.Length.ToString("00") + s;
                s = sToken;
                sOut += s.Length.ToString("00") + s;
                s = dtAouthorization == Convert.ToDateTime("2001-01-01") ? "" : dtAouthorization.ToString("yyyy-MM-dd");
                sOut += s.Length.ToString("00") + s;
                // A zero amount is written as an empty field. N2 uses the current culture, so
                // 1234.5 becomes 1,234.50 under en-US. FromString also parses with the current
                // culture, so both ends need the same culture.
                s = cAouthorization == 0 ? "" : cAouthorization.ToString("N2");
                sOut += s.Length.ToString("00") + s;
                s = bChecked ? "1" : "0";
                sOut += s.Length.ToString("00") + s;
                s = iAouthorizationCurrency.ToString();
                sOut += s.Length.ToString("00") + s;
            }
            catch (Exception ex)
            {
                ex = ex;
            }
            // A card without a number gives an empty string, even though sOut was built.
            return sCardNo.Length <= 0 ? "" : sOut;
        }//ToString

        public void FromString(string sValue)
        {
            // Null or empty input leaves every field unchanged.
            if (null == sValue || sValue.Length == 0)
            {
                return;
            }
            string s = "";
            int iSPos = 0;
            // The card type is read outside the try block, so a string that is too short, or whose
            // first two characters are not digits, throws to the caller.
            s = sValue.Substring(iSPos, 2);
            iCardType = Convert.ToInt16(s);
            iSPos += 2;
            // Fields are not reset first: when a read fails partway, every field not yet reached
            // keeps its previous value.
            try
            {
                s = sValue.Substring(iSPos, 2);
                int iLen = Convert.ToInt32(s);
                iSPos += 2;
                sCardNo = sValue.Substring(iSPos, iLen);
                iSPos += iLen;

                s = sValue.Substring(iSPos, 2);
                iLen = Convert.ToInt32(s);
                iSPos += 2;
                sCVV = sValue.Substring(iSPos, iLen);
                iSPos += iLen;

                s = sValue.Substring(iSPos, 2);
                iLen = Convert.ToInt32(s);
                iSPos += 2;
                sID = sValue.Substring(iSPos, iLen);
                iSPos += iLen;

                s = sValue.Substring(iSPos, 2);
                iLen = Convert.ToInt32(s);
                iSPos += 2;
                sAouthorizationNo = sValue.Substring(iSPos, iLen);
                iSPos += iLen;

                s = sValue.Substring(iSPos, 2);
                iLen = Convert.ToInt32(s);
                iSPos += 2;
                // Going through the property reformats the stored digits, turning 1215 back into
                // 12/15.
                sExp = sValue.Substring(iSPos, iLen);
                iSPos += iLen;

                s = sValue.Substring(iSPos, 2);
                iLen = Convert.ToInt32(s);
                iSPos += 2;
                sToken = sValue.Substring(iSPos, iLen);
                iSPos += iLen;

                s = sValue.Substring(iSPos, 2);
                iLen = Convert.ToInt32(s);
                iSPos += 2;
                string s1 = sValue.Substring(iSPos, iLen);
                iSPos += iLen;
                if (s1.Length > 0)
                {
                    dtAouthorization = Convert.ToDateTime(s1);
                }

                s = sValue.Substring(iSPos, 2);
                iLen = Convert.ToInt32(s);
                iSPos += 2;
                s1 = sValue.Substring(iSPos, iLen);
                iSPos += iLen;
                cAouthorization = s1.Length == 0 ? 0 : Convert.ToDecimal(s1);

                // The last two fields each have their own try block. A string that ends after the
                // amount field still parses, and bChecked and the currency keep their current
                // values.
                try
                {
                    s = sValue.Substring(iSPos, 2);
                    iLen = Convert.ToInt32(s);
                    iSPos += 2;
                    bChecked = Convert.ToInt32(sValue.Substring(iSPos, iLen)) == 1;
                    iSPos += iLen;
                }
                catch { }

                try
                {
                    s = sValue.Substring(iSPos, 2);
                    iLen = Convert.ToInt32(s);
                    iSPos += 2;
                    iAouthorizationCurrency = Convert.ToInt16(sValue.Substring(iSPos, iLen));
                    iSPos += iLen;
                }
                catch { }
            }
            catch (Exception ex)
            {

                ex = ex;
            }
        }//FromString
        #endregion//overrides
    }//class CCard
}
