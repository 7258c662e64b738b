/*
 * Serializes a sequence of values into one string and reads them back in the same order. Each
 * value becomes its character count, a '^', then the text, so a value may itself contain '^' or
 * digits. For example, pushing 42 and then "a^b" gives "2^423^a^b". The reader has no type tags,
 * so callers must pop with the same order and kinds they pushed.
 */
using System;
using System.Collections.Generic;

namespace RalteRia.Data.Types
{
    public class CStringFactory
    {
        private List<string> _lst = new List<string>();

        public void Push(Int64 iInput)
        {
            _lst.Add(iInput.ToString());
        }

        public void Push(Int32 iInput)
        {
            _lst.Add(iInput.ToString());
        }

        /// <summary>
        /// Int16 values are widened and written exactly like Int32.
        /// </summary>
        public void Push(Int16 iInput)
        {
            Push(Convert.ToInt32(iInput));
        }

        public void Push(decimal cInput)
        {
            // Uses the current culture for decimal.ToString. Pop_Decimal parses with the current
            // culture too, so both sides must run under the same culture.
            Push(cInput.ToString());
        }

        public void Push(string sInput)
        {
            // Null becomes "", which is written as "0^" and reads back as an empty string, not
            // null.
            if (sInput == null)
                sInput = "";

            _lst.Add(sInput);
        }

        public void Push(bool bInput)
        {
            // Pop_Bool reads this with Pop_Int, and any nonzero number comes back true.
            _lst.Add(bInput ? "1" : "0");
        }


        public void Push(System.DateTime dtInput)
        {
            // Minutes are the smallest part kept. For example, 2020-01-02 03:04:59 is written as
            // "2020-01-02 03:04".
            Push(dtInput.ToString("yyyy-MM-dd HH:mm"));
        }

        public string GetString()
        {
            string sValue = "";
            foreach (string s in _lst)
            {
                // The length is the UTF-16 character count, and Pop_Str cuts with Substring, which
                // counts the same way.
                sValue += s.Length.ToString() + '^' + s;
            }

            return sValue;
        }

        public override string ToString()
        {
            return GetString();
        }
    }

    public class CStringReader
    {
        private int _iIndex = 0;
        private int[] _intArray;
        private string _sInputString = "";

        public CStringReader(string sInputString)
        {
            _sInputString = sInputString;
        }

        public int Pop_Int()
        {
            return Convert.ToInt32(Pop_Str());
        }

        public Int64 Pop_Int64()
        {
            return Convert.ToInt64(Pop_Str());
        }

        public bool Pop_Bool()
        {
            return Convert.ToBoolean(Pop_Int());
        }

        public Int16 Pop_Short()
        {
            return Convert.ToInt16(Pop_Str());
        }

        public decimal Pop_Decimal()
        {
            return Convert.ToDecimal(Pop_Str());
        }

        public System.DateTime Pop_dt()
        {
            return Convert.ToDateTime(Pop_Str());
        }

        public string Pop_Str()
        {
            // Reads from the current position up to the next '^' as the length, then takes exactly
            // that many characters and moves past them. Reading past the end finds no '^' (-1),
            // and Substring then throws ArgumentOutOfRangeException.
            int iStartIndex = _sInputString.IndexOf('^', _iIndex);
            string sLenCounter = _sInputString.Substring(_iIndex, iStartIndex - _iIndex);
            Int32 iLenCounter = Convert.ToInt32(sLenCounter);
            string sValue = _sInputString.Substring(_iIndex + sLenCounter.Length + 1, iLenCounter);
            _iIndex += sLenCounter.Length + 1 + sValue.Length;
            return sValue;
        }

        public Int64 Pop_BigInt()
        {
            // Same conversion as Pop_Int64.
            return Convert.ToInt64(Pop_Str());
        }
    }
}
