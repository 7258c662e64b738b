/*
 * Turns credential strings into a token by hashing their UTF-16 bytes with MD5 and writing each
 * hash byte as a decimal number. Both public overloads only differ in how they build the string
 * they hand to _CreateToken.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace MidaLia
{
    public static class CSecretCode
    {
        #region EXTERNAL METHODS -----------------------------
        public static string CreateToken
            (
            string sAccessCode,
            string sUsrName,
            string sPwd,
            string sServiceName
            )
        {
            // Plain concatenation with no separator, so different splits of the same characters
            // give the same token.
            return _CreateToken
                (
                sAccessCode + sUsrName + sPwd + sServiceName
                );
        }
        //-------------------------------------------------------
        public static string CreateToken
            (
            short iItemId,
            bool bOnLine,
            string sUsrName,
            string sPwd,
            string sServiceName
            )
        {
            // Online adds 1 to the item id before the id and its remainder by 7 are prefixed. E.g.
            // id 20 online becomes 21, remainder 0, prefix "021"; offline it stays 20, remainder
            // 6, prefix "620". Adding 1 to 32767 wraps to -32768, whose remainder is -1.
            if (bOnLine == false)
            {
            }
            else
            {
                iItemId = (short)(iItemId + 1);
            }
            int Rem;
            Math.DivRem((int)iItemId, 7, out Rem);
            return _CreateToken
                (
                Rem.ToString() +
                iItemId.ToString() +
                sUsrName +
                sPwd +
                sServiceName
                );
        }
        #endregion ------------------------------------------

        #region INTERNAL METHODS -----------------------------
        /// <summary>
        /// Encodes the string as UTF-16 (two bytes per char), takes the 16-byte MD5 digest, and
        /// appends each byte as 0-255 in decimal without padding or separators, so the result is 16
        /// to 48 digits long.
        /// </summary>
        private static string _CreateToken(string sPreToken)
        {
            System.Text.Encoder en = System.Text.Encoding.Unicode.GetEncoder();
            // Two bytes per UTF-16 code unit, so the buffer exactly fits the encoded string,
            // including surrogate pairs.
            byte[] unicodeBytes = new byte[(sPreToken.Length) * 2];
            en.GetBytes(sPreToken.ToCharArray(), 0, sPreToken.Length, unicodeBytes, 0, true);
            MD5CryptoServiceProvider x = new MD5CryptoServiceProvider();
            byte[] bs = x.ComputeHash(unicodeBytes);
            System.Text.StringBuilder s = new System.Text.StringBuilder();
            for (int i = 0; i < bs.Length; i++)
            {
                s.Append(bs[i].ToString());
            }
            return (s.ToString());
        }
        #endregion ------------------------------------------
    }
}
