/*
 * Reads the slip printer settings from the station's params in Init, which must run before the
 * fields and bPosPrint reflect them. Each numeric or enum param that is missing or not an integer
 * keeps the field's current value, so the initializers act as the defaults.
 */
using System;
using System.Collections.Generic;
using EldeTro;
using EZdb;

namespace EZMisc
{
    /// <summary>The station's slip (POS) printer settings, read from its params.</summary>
    public class CPrintSettings
    {
        public bool bPosPrinter;
        private readonly Dictionary<ePrnSlipType_t, bool> _dicPosPrint = new Dictionary<ePrnSlipType_t, bool>();
        public ePosPrinter_t ePosPrinter;
        public string sPosPrinterName = "";
        public int iCharsPerLine = 40;
        public int iLeftOffset;
        public int iPageWidth_EposOnly = 512;
        public int iCharSet_OposOnly;

        public void Init(CMdb mdb)
        {
            // Only the exact text "True" turns the slip printer on; a missing param leaves it off.
            bPosPrinter = mdb.GetParam("bPosPrinter") == true.ToString();
            foreach (ePrnSlipType_t e in Enum.GetValues(typeof(ePrnSlipType_t)))
            {
                // The opposite rule applies here: a slip kind prints unless its param is exactly
                // "False", so a missing param means yes.
                _dicPosPrint[e] = mdb.GetParam("bPosPrint_" + ((int)e).ToString()) != false.ToString();
            }
            ePosPrinter = (ePosPrinter_t)ToInt(mdb.GetParam("ePosPrinter"), (int)ePosPrinter);
            sPosPrinterName = mdb.GetParam("sPosPrinterName") ?? "";
            iCharsPerLine = ToInt(mdb.GetParam("iCharsPerLine"), iCharsPerLine);
            iLeftOffset = ToInt(mdb.GetParam("iLeftOffset"), iLeftOffset);
            iPageWidth_EposOnly = ToInt(mdb.GetParam("iPageWidth_EposOnly"), iPageWidth_EposOnly);
            iCharSet_OposOnly = ToInt(mdb.GetParam("iCharSet_OposOnly"), iCharSet_OposOnly);
        }
        /// <summary>True when slips of this kind go to the slip printer (param bPosPrint_n; yes when not set).</summary>
        public bool bPosPrint(ePrnSlipType_t ePrnSlipType)
        {
            bool b;
            // A kind that is not in the dictionary, as before Init has run, also counts as yes.
            return !_dicPosPrint.TryGetValue(ePrnSlipType, out b) || b;
        }
        private static int ToInt(string s, int iDefault)
        {
            int i;
            return int.TryParse(s, out i) ? i : iDefault;
        }
    }
}
