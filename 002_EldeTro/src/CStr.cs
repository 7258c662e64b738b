using System;
using System.Data;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace EldeTro
{
    public static class CStr
    {

        /// <summary>
        /// Converts the integer to text and pads it through _Format, so a "0" filler pads on the
        /// left and keeps the lowest digits when the value is too long.
        /// </summary>
        public static string Format(int iValue, int iLength, string sFiller){
            return _Format(iValue.ToString(),		                // iValue	    - The value to build.
                           iLength,		                                // iLength	    - The destination length of the object.
                           sFiller);		                                // sFiller	    - The string to concatente when the value is less then destination length.
        }

        /// <summary>
        /// Any other filler than "0" pads on the right and cuts from the right, so text keeps its
        /// first characters.
        /// </summary>
        public static string Format(string sValue, int iLength, string sFiller){
            return _Format(sValue,		                // sValue	    - The value to build.
                           iLength,		                                // iLength	    - The destination length of the object.
                           sFiller);		                                // sFiller	    - The string to concatente when the value is less then destination length.
        }

        /// <summary>
        /// bFillerBefore puts a non-"0" filler on the left; a "0" filler always goes on the left
        /// whatever this flag says.
        /// </summary>
        public static string Format(string sValue, int iLength, string sFiller, bool bFillerBefore){
            return _Format(sValue,		                // sValue	    - The value to build.
                           iLength,		                                // iLength	    - The destination length of the object.
                           sFiller, bFillerBefore);		                                // sFiller	    - The string to concatente when the value is less then destination length.
        }

        /// <summary>
        /// Build a decimal to be in fixed length 
        /// Negative numbes have to be indicate with +- sign.
        /// 
        /// The standart is that positive numbers can use the + sign instead of the - sign.
        /// </summary>
        /// <param name="cValue"></param>
        /// <returns></returns>
        public static string Format(decimal cValue, int iLength){
            // Example: -1234.5 with length 10 gives "N2" text "1,234.50", then "123450", then
            // "-000123450". The last two digits are always the cents.
            string sZADField = Math.Abs(cValue).ToString("N2");//# format first to have the exact .2 decimal values
		    //Varification
		    sZADField = sZADField.Replace(".",  "");
		    // The group separator is stripped as well, so the field holds only digits. This
		    // assumes the current culture uses "." and "," as its separators.
		    sZADField = sZADField.Replace(",",  "");			

		    // The sign takes one of the iLength positions, so the digits are padded to iLength-1.
		    // Zero gets "+".
		    return (cValue >= 0 ? "+" : "-") + 
		            // insert the sign before the amount since sign is part of the total length
		            _Format(sZADField,
				            iLength-1,//# Minus one for the sign character
				            "0");
        }

        /// <summary>
        /// This is not passed through Math.Abs; the signed form takes the "-" out of the digit
        /// text before padding.
        /// </summary>
        public static string Format(decimal cValue, int iLength, bool bNoSign){
            string sZADField = cValue.ToString("N2");//# format first to have the exact .2 decimal values
		    //Varification
		    sZADField = sZADField.Replace(".",  "");
		    sZADField = sZADField.Replace(",",  "");			
            // With bNoSign the whole length is given to the digits. A negative value then still
            // carries "-" somewhere inside the padded field.
            if (bNoSign){
                return _Format(sZADField, iLength, "0");
            }
            return (cValue >= 0 ? "+" : "-") + 
		            _Format(sZADField.Replace("-", ""), iLength - 1, "0");
        }

        public static string Format(decimal cValue, int iLength, int iDecimalFracture){
            // The value is rounded first, so the sign check and the fraction both come from the
            // value that is actually printed.
            cValue = Math.Round(cValue, 2);

            // Example: -1234.567 rounds to -1234.57, giving the parts "1234" and "57".
            string[] sParseParam =  Math.Abs(cValue).ToString("N2").Replace(",", "").Split(Convert.ToChar("."));

            string sDecimalFracture = "";
            sDecimalFracture = sParseParam[1];
            // Pads the fraction on the right to iDecimalFracture digits. It never shortens it
            // below the two digits that "N2" produced.
            for (; sDecimalFracture.Length < iDecimalFracture; sDecimalFracture += "0");

            // Only negative values get a sign, and they give one integer position to it. The
            // decimal point and the fraction are added outside iLength. Example: -1234.57 with
            // length 6 and fraction 3 gives "-01234.570".
            return (cValue >= 0 ? "" : "-") + 
		            // insert - before the amount since sign is part of the total length
		            _Format(sParseParam[0],
				            cValue >= 0 ? iLength : iLength - 1,
				            "0")
                                + "." + sDecimalFracture;

        }



        /// <summary>
        /// Shorthand that always pads after the value when the filler is not "0".
        /// </summary>
        public static string _Format(string sValue, int iLength, string sFiller){
            return _Format(sValue,
				            iLength,
				            sFiller,
				            false);
        }

        /// <summary>
        /// Return a String table built by given length and filled compatible
        /// </summary>
        /// <param name="sValue"></param>
        /// <param name="iLength"></param>
        /// <param name="sFiller"></param>
        /// <param name="bFillerBefore"></param>
        /// <returns></returns>
        public static string _Format(string sValue, int iLength, string sFiller, bool bFillerBefore){
			// A null value is treated as empty, so the result is filler only.
			if(sValue == null){
				sValue = "";
			}
            // Values that are too long are cut to iLength. Numeric ("0") fields keep their
            // rightmost characters and lose the high digits; other fields keep their leftmost
            // characters.
            if (sValue.Length > iLength){
                if (sFiller == "0"){
                    sValue = sValue.Substring(sValue.Length - iLength, iLength);
                } else{
                    sValue = sValue.Substring(0, iLength);
                }
            }
            // The filler is expected to be a single character. A longer filler can overshoot
            // iLength, and an empty filler never ends this loop unless the value is already long
            // enough.
            while (sValue.Length < iLength){
                // Zero padding always goes in front, so numbers stay right-aligned.
                if (sFiller == "0"){
                    sValue = sFiller + sValue;
                }
                else{
                    if (!bFillerBefore){
                        sValue = sValue + sFiller;
                    }
                    else{
                        sValue = sFiller + sValue;
                    }
                }
            }
            return sValue;
        }

        /// <summary>
        /// Return if the char is alphabetic [A-Z,a-z] or number [0-9]
        /// - with one exception!! when char is ~ - known Hebrew space.
        /// </summary>
        /// <param name="ch"></param>
        /// <returns></returns>
        public static bool IsEnglishLetterOrNumber(char ch){
            // '~' counts as a letter here because ReverseHeb uses it to mark spaces inside Latin
            // runs, so those runs are reversed back as one unit.
            if (ch == Convert.ToChar("~") ||
                    (Convert.ToInt32(ch) >= Convert.ToInt32(Convert.ToChar("0")) && Convert.ToInt32(ch) <= Convert.ToInt32(Convert.ToChar("9"))
				    || (Convert.ToInt32(ch) >= Convert.ToInt32(Convert.ToChar("a")) && Convert.ToInt32(ch) <= Convert.ToInt32(Convert.ToChar("z"))
				    || Convert.ToInt32(ch) >= Convert.ToInt32(Convert.ToChar("A")) && Convert.ToInt32(ch) <= Convert.ToInt32(Convert.ToChar("Z"))))){
                return true;
            }else{
                return false;
            }
        }

        /// <summary>
        /// Check if the input is number [0-9
        /// </summary>
        /// <param name="ch"></param>
        /// <returns></returns>
        public static bool IsNumber(char ch){
            if (Convert.ToInt32(ch) >= Convert.ToInt32(Convert.ToChar("0"))
            && Convert.ToInt32(ch) <= Convert.ToInt32(Convert.ToChar("9"))){
                return true;
            }else{
                return false;
            }
        }

        /// <summary>
        /// Check if the input is number [0-9]
        /// </summary>
        /// <param name="ch"></param>
        /// <returns></returns>
        public static bool IsNumber(String s){
            // A null string throws and is caught here, so null returns false. An empty string
            // returns true.
            try{
                for (int i = 0; i < s.Length; i++){
                    if (!IsNumber(Convert.ToChar(s.Substring(i, 1)))){
                        return false;
                    }
                }
            }
            catch{
                return false;
            }
            return true;
        }


        /// <summary>
        /// Return sValue with reverse in case it's Hebrew 
        /// Else - return sValue without changes
        /// </summary>
        /// <param name="sValue"></param>
        /// <returns></returns>
        public static string ReverseHeb(string sValue){
            // Make reverse only if it's hebrew string
            if (!(_bHebExists(sValue))){
                return sValue;
            }

            // These are the start and end of the current run of Latin letters or digits after the
            // whole string has been reversed.
            int iFirstNote = -1;
            int iEndNote = -1;
            string sRetVal = sValue;
            try{
                // The whole string is reversed for right-to-left output, and then each Latin or
                // digit run is reversed again so it reads in its normal order.
                if (sValue.Length > 1){
                    sValue = _Reverse(sValue);

                    //# Replace ' ' with '~' if space between alphabetic [A-Z]
                    //# This is to take care of bad input for English text.
                    int iSpaceIndex = sValue.IndexOf(" ");
                    // A space between two Latin characters becomes '~' so the run-restoring pass
                    // below treats words like "New York" as one run.
                    for (; iSpaceIndex > -1; iSpaceIndex = sValue.IndexOf(" ", iSpaceIndex + 1)){
                        Boolean bPrevIsEnNote = false;
                        Boolean bPostIsEnNote = false;
                        if (iSpaceIndex - 1 >= 0){
                            bPrevIsEnNote = IsEnglishLetterOrNumber(Convert.ToChar(sValue.Substring(iSpaceIndex - 1, 1)));
                        }
                        if (bPrevIsEnNote && (iSpaceIndex + 1 < sValue.Length)){
                            bPostIsEnNote = IsEnglishLetterOrNumber(Convert.ToChar(sValue.Substring(iSpaceIndex + 1, 1)));
                        }
                        if (bPrevIsEnNote && bPostIsEnNote){
                            sValue = sValue.Substring(0, iSpaceIndex) + "~" + sValue.Substring(iSpaceIndex + 1);
                        }
                    }

                    // When a run ends at a non-Latin character, that run is reversed back in
                    // place. A run that reaches the very end of the string is closed after the
                    // loop.
                    for (int i = 0; i < sValue.Length; i++){
                        if (IsEnglishLetterOrNumber(Convert.ToChar(sValue.Substring(i, 1)))){
                            if (iFirstNote == -1){
                                iFirstNote = i;
                            }else {
                                iEndNote = i;
                            }
                        }else if (iFirstNote > -1){
                            sValue = sValue.Substring(0, iFirstNote) + 
                                _Reverse(sValue.Substring(iFirstNote, ((iEndNote == -1 ? iFirstNote : iEndNote) - iFirstNote + 1))) +
                                (sValue.Length > (iEndNote == -1 ? iFirstNote : iEndNote) ? sValue.Substring((iEndNote == -1 ? iFirstNote : iEndNote) + 1) : "");
                            // The '~' markers go back to spaces after each run is handled. Any '~'
                            // that was in the input also turns into a space.
                            sValue = sValue.Replace("~", " ");
                            iFirstNote = iEndNote = -1;
                        }
                    }
                    if (iFirstNote > -1){
                        sValue = sValue.Substring(0, iFirstNote) + _Reverse(sValue.Substring(iFirstNote));
                        sValue = sValue.Replace("~", " ");
                    }
                }
            }catch{
                // Any failure returns the input unchanged instead of a partly reversed string.
                sValue = sRetVal;
            }

            return sValue;
        }

        /// <summary>
        /// Return true if the input string contain Hebrew chars
        /// </summary>
        /// <param name="sValue"></param>
        /// <returns></returns>
        public static bool _bHebExists(string sValue){
            char chCurr;
            for (int i = 0; i < sValue.Length; i++){
                chCurr = Convert.ToChar(sValue.Substring(i, 1));
                // The range is the Hebrew letters from alef to tav, final forms included. Vowel
                // points and other marks fall outside it.
                if (Convert.ToInt32(chCurr) >= Convert.ToInt32(Convert.ToChar("א")) && Convert.ToInt32(chCurr) <= Convert.ToInt32(Convert.ToChar("ת"))){
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Check if note is Hebrew
        /// </summary>
        /// <param name="ch"></param>
        /// <returns></returns>
        public static bool _bIsHebNote(char ch){
            if (Convert.ToInt32(ch) >= Convert.ToInt32(Convert.ToChar("א")) && Convert.ToInt32(ch) <= Convert.ToInt32(Convert.ToChar("ת"))){
                return true;
            }else{
                return false;
            }
        }

        /// <summary>
        /// Return sValue with reverse in case it's Hebrew
        /// Else - return sValue without changes 
        /// </summary>
        /// <param name="sValue"></param>
        /// <returns></returns>
        public static string _ReverseHeb(string sValue){
            string value = "";
            if (sValue == null){
                sValue = "";
            }
            if (sValue.Length > 1){
                char ch1 = Convert.ToChar(sValue.Substring(0, 1));
                char ch2 = Convert.ToChar(sValue.Substring(sValue.Length - 1, 1));
                // Reversal happens only when the first or last character is Hebrew, which is
                // looser than ReverseHeb's whole-string scan. Latin runs are not restored here.
                if (Convert.ToInt32(ch1) >= Convert.ToInt32(Convert.ToChar("א")) && Convert.ToInt32(ch1) <= Convert.ToInt32(Convert.ToChar("ת")) || Convert.ToInt32(ch2) >= Convert.ToInt32(Convert.ToChar("א")) && Convert.ToInt32(ch2) <= Convert.ToInt32(Convert.ToChar("ת"))){
                    for (int i = 0; i < sValue.Length; i++){
                        value = value + sValue.Substring(sValue.Length - 1 - i, 1);
                    }
                    sValue = value;
                }
            }
            return sValue;
        }

        /// <summary>
        /// Return reversed string
        /// </summary>
        /// <param name="sValue"></param>
        /// <returns></returns>
        public static string _Reverse(string sValue){
            // A null input comes back as an empty string.
            string Retval = "";
            if (sValue == null){
                sValue = "";
            }
            if (sValue.Length > 0) {
				for(int i = 0; i < sValue.Length; i++){
					Retval = Retval + sValue.Substring(sValue.Length - 1 - i, 1);
				}
                sValue = Retval;
            }
            return sValue;
        }

        /// <summary>
        /// Summarize : Format the given DateTime to string using YYYYMMDD
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static string FormatDate(DateTime dt){
            // Example: 5 March 2024 gives "20240305".
            string sYear, sMonth, sDay;
            sYear = dt.Year.ToString();
            sMonth = dt.Month.ToString();
            if (sMonth.Length == 1){
                sMonth = "0" + sMonth;
            }
            sDay = dt.Day.ToString();
            if (sDay.Length == 1){
                sDay = "0" + sDay;
            }
            return sYear + sMonth + sDay;
        }

        /// <summary>
        /// Summarize : Format the given DateTime to string using DDMMYY
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static string FormatDate_DDMMYY(DateTime dt){
            string sYear, sMonth, sDay;            
            // The year is taken from its third character onward, which gives two digits for
            // four-digit years. Example: 5 March 2024 gives "050324".
            sYear = dt.Year.ToString().Substring(2);
            sMonth = dt.Month.ToString();
            if (sMonth.Length == 1){
                sMonth = "0" + sMonth;
            }
            sDay = dt.Day.ToString();
            if (sDay.Length == 1){
                sDay = "0" + sDay;
            }
            return sDay + sMonth + sYear;
        }

        /// <summary>
        /// Summarize : Format the given DateTime to string using HHMM
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static string FormatTime(DateTime dt){
            // Uses the 24-hour clock. Example: 9:07 PM gives "2107".
            string sHour, sMinutes;
            sMinutes = dt.Minute.ToString();
            if (sMinutes.Length == 1){
                sMinutes = "0" + sMinutes;
            }
            sHour = dt.Hour.ToString();
            if (sHour.Length == 1){
                sHour = "0" + sHour;
            }
            return sHour + sMinutes;
        }

        /// <summary>
        /// Summarize : Obscure the CC no by inserting a marker after the first 4 digits
        /// </summary>
        /// <param name="sCCNo"></param>
        /// <returns></returns>
        public static string EnCode_CreditCardNo(String sCCNo){
            // Inserts the "#xyz" marker after the fourth character. Numbers of four characters or
            // fewer are returned unchanged, and a null input throws.
            if (sCCNo.Length > 4){
                sCCNo = sCCNo.Substring(0, 4) + "#xyz" + sCCNo.Substring(4);
            }
            return sCCNo;
        }

        /// <summary>
        /// Summarize : For the CC no to return to start
        /// </summary>
        /// <param name="sCCNo"></param>
        /// <returns></returns>
        public static string DeCode_CreditCardNo(String sCCNo){
            // Removes every "#xyz" in the string, not only the one after the first four
            // characters.
            sCCNo = sCCNo.Replace("#xyz", "");
            return sCCNo;
        }

        /// <summary>
        /// ParseXmlCompitible
        /// </summary>
        /// <param name="sInput"></param>
        /// <returns></returns>
        public static string ParseXmlCompitible(string sInput)
        {
            if (sInput == null)
            {
                sInput = "";
            }
            sInput = sInput.Trim();
            // A pre-escaped "&amp;" is unescaped first so it is not escaped a second time by
            // GetXml.
            sInput = sInput.Replace("&amp;", "&");

            if (sInput.Length == 0)
            {
                return "";
            }

            // The DataSet XML writer is used to escape the text for XML. The escaped content is
            // then cut out from between the column tags.
            var ds = new System.Data.DataSet("myDataSet");
            var dt = ds.Tables.Add("tblName");
            dt.Columns.Add("colName", typeof(string));
            var dr = dt.NewRow();
            // "<br />" tags become newlines before escaping, so they are not turned into "&lt;br
            // /&gt;".
            dr["colName"] = sInput.Replace("\n<br />", "\n").Replace("<br />", "\n");
            dt.Rows.Add(dr);
            string sXML = ds.GetXml();

            int xml_start_TAG = sXML.IndexOf("<colName>");
            int xml_end_TAG = sXML.IndexOf("</colName>");
            xml_start_TAG += "<colName>".Length;
            // After escaping, newlines are turned back into "<br />"; "\r\n" is reduced first so
            // it yields a single tag.
            return sXML.Substring(xml_start_TAG, xml_end_TAG - xml_start_TAG).Replace("\r\n", "\n").Replace("\n", "<br />");
        }

        /// <summary>
        /// Replaces each Hebrew letter with its UTF-8 bytes written as "_XX" hex pairs, for
        /// label-printer field data that uses '_' as the hex marker. All other characters pass
        /// through unchanged.
        /// </summary>
        public static string ConvertToHex_ZPL(string sValue)
        {
            string sNewValue = "";
            foreach (char c in sValue.ToCharArray())
            {
                switch (c)
                {
                    case 'א':
                        sNewValue += "_D7_90";
                        break;
                    case 'ב':
                        sNewValue += "_D7_91";
						break;
					case 'ג':
						sNewValue += "_D7_92";
						break;
					case 'ד':
						sNewValue += "_D7_93";
						break;
					case 'ה':
						sNewValue += "_D7_94";
						break;
					case 'ו':
						sNewValue += "_D7_95";
						break;
					case 'ז':
						sNewValue += "_D7_96";
						break;
					case 'ח':
						sNewValue += "_D7_97";
						break;
					case 'ט':
						sNewValue += "_D7_98";
						break;
					case 'י':
						sNewValue += "_D7_99";
						break;
					case 'ך':
						sNewValue += "_D7_9A";
						break;
					case 'כ':
						sNewValue += "_D7_9B";
						break;
					case 'ל':
						sNewValue += "_D7_9C";
						break;
					case 'ם':
						sNewValue += "_D7_9D";
						break;
					case 'מ':
						sNewValue += "_D7_9E";
						break;
					case 'ן':
						sNewValue += "_D7_9F";
						break;
					case 'נ':
						sNewValue += "_D7_A0";
						break;
					case 'ס':
						sNewValue += "_D7_A1";
						break;
					case 'ע':
						sNewValue += "_D7_A2";
						break;
					case 'ף':
						sNewValue += "_D7_A3";
						break;
					case 'פ':
						sNewValue += "_D7_A4";
						break;
					case 'ץ':
						sNewValue += "_D7_A5";
						break;
					case 'צ':
						sNewValue += "_D7_A6";
						break;
					case 'ק':
						sNewValue += "_D7_A7";
						break;
					case 'ר':
						sNewValue += "_D7_A8";
						break;
					case 'ש':
						sNewValue += "_D7_A9";
						break;
					case 'ת':
						sNewValue += "_D7_AA";
						break;
					default:
						sNewValue += c;
						break;
				}

			}

			return sNewValue;
		}
	}
}
