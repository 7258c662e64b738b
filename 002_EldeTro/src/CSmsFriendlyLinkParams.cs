/*
 * Builds short, checksummed parameter strings for orders, invoices, coupons and similar records,
 * puts them after fixed link prefixes, and parses them back. ChangeBase writes numbers in base 62:
 * digits 0-9, then A-Z for 10-35, then a-z for 36-61. ReverseBase reads them back. Parts are
 * joined with dots, and CheckSum appends one base-62 character computed from every letter and
 * digit before it. The Decrypt methods drop that last character and recompute the checksum,
 * returning zeros when it differs or parsing throws. Static helpers test a phone number's form and
 * pack ticket codes as plain decimal digits.
 */
using System;

namespace EldeTro
{
    public class CSmsFriendlyLinkParams
    {
        #region Methods
        /// <summary>
        /// Both short overloads pass 0 as the reservation line id. Encrypt_OrderId leaves that part
        /// out of the string unless a signature is requested.
        /// </summary>
        public string OrderUrl(short iItemId, int iOrderId, short iLineType)
        {
            return OrderUrl(iItemId, iOrderId, iLineType, 0, false);
        }

        public string OrderUrl(short iItemId, int iOrderId, short iLineType, bool bSignature)
        {
            return OrderUrl(iItemId, iOrderId, iLineType, 0, bSignature);
        }

        /// <summary>
        /// The URL builders that take an order differ only in the path placed before the same
        /// encoded order parameter.
        /// </summary>
        public string OrderUrl(short iItemId, int iOrderId, short iLineType, int iReservationsLineId)
        {
            return "https://secure.linkhost.example/O?" + Encrypt_OrderId(iItemId, iOrderId, iLineType, iReservationsLineId, false);
        }

        public string OrderUrl(short iItemId, int iOrderId, short iLineType, int iReservationsLineId, bool bSignature)
        {
            return "https://secure.linkhost.example/O?" + Encrypt_OrderId(iItemId, iOrderId, iLineType, iReservationsLineId, bSignature);
        }

        public string ArrivalConfirmation(short iItemId, int iOrderId, short iLineType)
        {
            return "https://secure.linkhost.example/A?" + Encrypt_OrderId(iItemId, iOrderId, iLineType, 0);
        }

        public string AddToTab(short iItemId, int iOrderId, short iLineType, int iReservationsLineId)
        {
            return "https://secure.linkhost.example/TAB?" + Encrypt_OrderId(iItemId, iOrderId, iLineType, iReservationsLineId);
        }

        public string InvoiceUrl(short iItemId, int iInvoiceInternalKey)
        {
            return "https://secure.linkhost.example/I?" + Encrypt_InvoiceId(iItemId, iInvoiceInternalKey);
        }

        public string BonUrl(short iItemId, int iInvoiceInternalKey)
        {
            // The "i" here and the "r" in the order overload sit in front of the encoded parameter
            // and mark which kind of key follows.
            return "https://secure.linkhost.example/BON?i" + Encrypt_InvoiceId(iItemId, iInvoiceInternalKey);
        }

        public string BonUrl(short iItemId, int iOrderId, short iLineType)
        {
            return "https://secure.linkhost.example/BON?r" + Encrypt_OrderId(iItemId, iOrderId, iLineType);
        }

        /// <summary>
        /// Property owner and service worker links get a random dotted suffix after the checksum.
        /// Decrypt_InvoiceId(string, bool) cuts it off at the last dot.
        /// </summary>
        public string PropOwner(short iItemId, int iPropertyOwnerId)
        {
            return "https://secure.linkhost.example/Main/PropOwner?" + Encrypt_InvoiceId(iItemId, iPropertyOwnerId, true);
        }

        public string ServiceWorker(short iItemId, int iWorkerId)
        {
            return "https://secure.linkhost.example/Main/ServiceWorker?" + Encrypt_InvoiceId(iItemId, iWorkerId, true);
        }

        public string CouponUrl(short iItemId, int iCouponInternalKey)
        {
            return "https://secure.linkhost.example/C?" + Encrypt_InvoiceId(iItemId, iCouponInternalKey);
        }

        public string Encrypt_OrderId(short iItemId, int iOrderId, short iLineType)
        {
            return Encrypt_OrderId(iItemId, iOrderId, iLineType, 0);
        }

        public string Encrypt_OrderId(short iItemId, int iOrderId, short iLineType, int iReservtionsLineId)
        {
            return Encrypt_OrderId(iItemId, iOrderId, iLineType, iReservtionsLineId, false);
        }

        /// <summary>
        /// The order id is followed directly by the line type with no separator, and decoding takes
        /// the last character of that part as the line type. The line type must therefore be 0..61
        /// to round-trip. Example: (3, 125, 1) gives "3" + "." + "21" + "1" = "3.211". The digit
        /// sum is 3+2+1+1 = 7, so the result is "3.2117".
        /// </summary>
        public string Encrypt_OrderId(short iItemId, int iOrderId, short iLineType, int iReservtionsLineId, bool bSignature)
        {
            string sResult = ChangeBase(iItemId) + "." + ChangeBase(iOrderId) + ChangeBase(iLineType);
            if (iReservtionsLineId > 0 || bSignature)
            {
                sResult = sResult + "." + ChangeBase(iReservtionsLineId);
            }
            // The signature part is present only when the flag is true, so its absence decodes as
            // false.
            if (bSignature)
            {
                sResult = sResult + "." + ChangeBase(bSignature ? 1 : 0);
            }
            // The checksum character is appended without a dot, and the dots themselves do not
            // count toward it.
            sResult += CheckSum(sResult);
            return sResult;
        }

        public string Encrypt_InvoiceId(short iItemId, int iInvoiceInternalKey)
        {
            string sResult = ChangeBase(iItemId) + "." + ChangeBase(iInvoiceInternalKey);
            sResult += CheckSum(sResult);
            return sResult;
        }

        /// <summary>
        /// With the flag set, the checksum still covers only the item and the key. The random
        /// suffix can differ on every call without invalidating the link.
        /// </summary>
        public string Encrypt_InvoiceId(short iItemId, int iInvoiceInternalKey, bool bWithFakeExtention)
        {
            string sResult = ChangeBase(iItemId) + "." + ChangeBase(iInvoiceInternalKey);
            sResult += CheckSum(sResult);
            if (bWithFakeExtention)
            {
                // The decoder cuts at the last dot, which works because the suffix characters
                // contain no dot.
                sResult = sResult + "." + RandomDigits(7);
            }
            return sResult;
        }

        /// <summary>
        /// Picks each character from the 62 letters and digits using a Random created on this call.
        /// A zero or negative length returns "".
        /// </summary>
        private string RandomDigits(int iLength)
        {
            string sResult = "";
            char[] arrChars = "abcdefghijklmnopqrstuvwxyz1234567890ABCDEFGHIJKLMNOPQRSTUVWXYZ".ToCharArray();
            Random Rnd = new Random();
            for (int iPos = 0; iPos < iLength; iPos++)
            {
                int iIndex = Rnd.Next(arrChars.Length);
                sResult += arrChars[iIndex].ToString();
            }
            return sResult;
        }

        /// <summary>
        /// Anything from the first "&amp;" on is dropped, so trailing query parameters are
        /// tolerated. A null input throws, because the "&amp;" test runs before the try. On a
        /// checksum mismatch or a malformed or empty string, the returned OrderKeyPlus holds zeros
        /// and false.
        /// </summary>
        public OrderKeyPlus Decrypt_OrderId(string sInput)
        {
            short iItemId = 0;
            short iLineType = 0;
            int iOrderId = 0;
            int iReservationLineId = 0;
            bool bSignature = false;
            if (sInput.Contains("&"))
            {
                sInput = sInput.Substring(0, sInput.IndexOf("&"));
            }
            try
            {
                // An empty string makes Substring throw here, and the outer catch returns the zero
                // result.
                string sCheckSum = sInput.Substring(sInput.Length - 1, 1);
                sInput = sInput.Substring(0, sInput.Length - 1);
                if (CheckSum(sInput) == sCheckSum)
                {
                    string[] arrParts = sInput.Split(new char[] { '.' });
                    string sItemId = arrParts[0];
                    string sOrderAndType = arrParts[1];
                    // Example: "3.211" splits into "3" and "211". The last character "1" is the
                    // line type, and "21" decodes to 2*62+1 = 125.
                    string sLineType = sOrderAndType.Substring(sOrderAndType.Length - 1, 1);
                    string sOrderId = sOrderAndType.Substring(0, sOrderAndType.Length - 1);
                    iItemId = (short)ReverseBase(sItemId);
                    iOrderId = ReverseBase(sOrderId);
                    iLineType = (short)ReverseBase(sLineType);
                    // A failure in the optional parts only resets the reservation line id. The
                    // item, order and line type already decoded are kept.
                    try
                    {
                        if (arrParts.Length > 2)
                        {
                            string sReservationLineId = arrParts[2];
                            iReservationLineId = ReverseBase(sReservationLineId);
                        }
                        if (arrParts.Length > 3)
                        {
                            string sSignature = arrParts[3];
                            bSignature = ReverseBase(sSignature) == 1;
                        }
                    }
                    catch
                    {
                        iReservationLineId = 0;
                    }
                }
            }
            catch
            {
            }
            return new OrderKeyPlus() { iItemId = iItemId, iOrderId = iOrderId, iLineType = iLineType, iReservationLineId = iReservationLineId, bSignature = bSignature };
        }

        /// <summary>
        /// Cuts at the last dot whatever the flag says. A string without the suffix loses its key
        /// part here and decodes to (0, 0). A string with no dot makes Substring throw outside any
        /// try.
        /// </summary>
        public Tuple<short, int> Decrypt_InvoiceId(string sInput, bool bWithFakeExtention)
        {
            int iPos = sInput.LastIndexOf(".");
            string sWithoutExtention = sInput.Substring(0, iPos);
            return Decrypt_InvoiceId(sWithoutExtention);
        }

        /// <summary>
        /// Expects "item.keyC", where C is the checksum character. Example: item 3 and key 125
        /// encode as "3.21" with checksum 3+2+1 = 6, giving "3.216". Here "216" yields checksum "6"
        /// and key "21". Returns (0, 0) on a mismatch or any parse failure.
        /// </summary>
        public Tuple<short, int> Decrypt_InvoiceId(string sInput)
        {
            short iItemId = 0;
            int iKey = 0;
            try
            {
                string[] arrParts = sInput.Split(new char[] { '.' });
                string sItemId = arrParts[0];
                string sKeyAndCheckSum = arrParts[1];
                string sCheckSum = sKeyAndCheckSum.Substring(sKeyAndCheckSum.Length - 1, 1);
                string sKey = sKeyAndCheckSum.Substring(0, sKeyAndCheckSum.Length - 1);
                // The checksum is recomputed over the whole input except its final character.
                if (CheckSum(sInput.Substring(0, sInput.Length - 1)) == sCheckSum)
                {
                    iItemId = (short)ReverseBase(sItemId);
                    iKey = ReverseBase(sKey);
                }
            }
            catch
            {
            }
            return new Tuple<short, int>(iItemId, iKey);
        }

        public Tuple<short, int> Decrypt_Coupon(string sInput)
        {
            return Decrypt_InvoiceId(sInput);
        }

        /// <summary>
        /// Adds the base-62 value of every ASCII letter and digit, skipping other characters such
        /// as dots. It returns the sum modulo 62 as one base-62 digit. Example: "3.211" sums to 7
        /// and returns "7"; a sum of 70 gives 70 mod 62 = 8, returned as "8".
        /// </summary>
        private string CheckSum(string s)
        {
            int iChar;
            int iSum = 0;
            int iRemainder;
            for (int iPos = 0; iPos < s.Length; iPos++)
            {
                iChar = Convert.ToChar(s.Substring(iPos, 1));
                if ((48 <= iChar && iChar <= 57) || (65 <= iChar && iChar <= 90) || (97 <= iChar && iChar <= 122))
                {
                    iSum += ReverseBase(s.Substring(iPos, 1));
                }
            }
            iRemainder = 0;
            Math.DivRem(iSum, 62, out iRemainder);
            return ChangeBase(iRemainder);
        }

        /// <summary>
        /// Recursing on the quotient puts the most significant digit first. Example: 125 = 2*62 + 1
        /// gives "21", 61 gives "z" and 62 gives "10". Zero is handled before the recursion, which
        /// would otherwise return an empty string.
        /// </summary>
        public string ChangeBase(int i)
        {
            if (i == 0)
            {
                return "0";
            }
            int iRemainder = 0;
            int iQuotient = Math.DivRem(i, 62, out iRemainder);
            return (iQuotient > 0 ? ChangeBase(iQuotient) : "") + ConvertDigit(iRemainder);
        }

        /// <summary>
        /// Takes the value of the last character plus 62 times the value of the rest, with an empty
        /// string counting as 0. Example: "21" gives 1 + 62*2 = 125. Characters outside 0-9, A-Z
        /// and a-z count as 0 through ConvertChars.
        /// </summary>
        public int ReverseBase(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return 0;
            }
            return ConvertChars(s.Substring(s.Length - 1)) + 62 * ReverseBase(s.Substring(0, s.Length - 1));
        }

        private int ConvertChars(string s)
        {
            int iValue = 0;
            int iChar = Convert.ToChar(s);
            if (48 <= iChar && iChar <= 57)
            {
                iValue = iChar - 48;
            }
            else if (65 <= iChar && iChar <= 90)
            {
                iValue = iChar - 65 + 10;
            }
            else if (97 <= iChar && iChar <= 122)
            {
                iValue = iChar - 97 + 10 + 26;
            }
            return iValue;
        }

        /// <summary>
        /// Maps 0-9 to their digit, 10-35 to 'A'-'Z' and 36-61 to 'a'-'z'. Any other value,
        /// including a negative remainder, becomes "?".
        /// </summary>
        private string ConvertDigit(int i)
        {
            char cChar;
            string sResult = "";
            int iUpperA = 65;
            int iLowerA = 97;
            if (0 <= i && i < 10)
            {
                sResult = i.ToString();
            }
            else if (10 <= i && i < 36)
            {
                cChar = Convert.ToChar(i - 10 + iUpperA);
                sResult = cChar.ToString();
            }
            else if (36 <= i && i < 62)
            {
                cChar = Convert.ToChar(i - 26 - 10 + iLowerA);
                sResult = cChar.ToString();
            }
            else
            {
                sResult = "?";
            }
            return sResult;
        }

        /// <summary>
        /// Trims the number, removes every "-" and "+", then picks one character to test. It takes
        /// index 3 when the number starts with "9", index 1 when it starts with "0", and otherwise
        /// the first character. The result is true only if that character is "5". Example:
        /// "050-1234567" becomes "0501234567", index 1 is "5", so it returns true. Null or empty
        /// input returns false. A number too short for the chosen position also returns false,
        /// through the catch.
        /// </summary>
        public static bool CheckCellNo(string sCellNo)
        {
            try
            {
                bool bResult = false;
                if (sCellNo == null || sCellNo.Length == 0)
                {
                    return false;
                }
                sCellNo = sCellNo.Trim();
                sCellNo = sCellNo.Replace("-", "");
                sCellNo = sCellNo.Replace("+", "");
                string sDigit = sCellNo.Substring(0, 1);
                switch (sDigit)
                {
                    case "+":
                        sDigit = sCellNo.Substring(4, 1);
                        break;
                    case "9":
                        sDigit = sCellNo.Substring(3, 1);
                        if (!(sDigit == "-"))
                        {
                            break;
                        }
                        sDigit = sCellNo.Substring(4, 1);
                        break;
                    case "0":
                        sDigit = sCellNo.Substring(1, 1);
                        break;
                }
                if (sDigit == "5")
                {
                    bResult = true;
                }
                return bResult;
            }
            catch
            {
            }
            return false;
        }

        public static string Encrypt_TicketCode(short iItemId, int iLineId, int iOrderId)
        {
            string sItemPart = iItemId.ToString().Length.ToString() + iItemId.ToString();
            string sOrderPart;
            if (iOrderId.ToString().Length == 1)
            {
                sOrderPart = "0" + iOrderId.ToString();
            }
            else if (iOrderId.ToString().Length == 2)
            {
                sOrderPart = iOrderId.ToString();
            }
            else
            {
                sOrderPart = iOrderId.ToString().Substring(iOrderId.ToString().Length - 2);
            }
            return string.Concat(sItemPart + sOrderPart, iLineId.ToString());
        }

        public static Tuple<short, int, short> Decrypt_TicketCode(string sTicketCode)
        {
            int iItemIdLength = Convert.ToInt32(sTicketCode.Substring(0, 1));
            short iItemId = Convert.ToInt16(sTicketCode.Substring(1, iItemIdLength));
            short iOrderDigits = Convert.ToInt16(sTicketCode.Substring(iItemIdLength + 1, 2));
            int iLineId = Convert.ToInt32(sTicketCode.Substring(iItemIdLength + 1 + 2));
            return new Tuple<short, int, short>(iItemId, iLineId, iOrderDigits);
        }
        #endregion  //- Methods
    }
}
