/*
 * Keeps a list of option strings and a multi-selection flag, and turns them into one string and
 * back. ToString joins the options with semicolons and appends the flag after an XMX separator.
 * FromString splits that text and adds the pieces to the list. BCExtra.sBonCookOptions uses this
 * pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EldeTro
{
    public class CCookOptions
    {
        public List<string> lstOptions = new List<string>();
        public bool bMultiSelection;

        /// <summary>
        /// Options A and B with the flag true give "A;BXMXTrue". An empty list gives an empty
        /// string, so the flag is not written.
        /// </summary>
        public override string ToString()
        {
            string sReturnValue = "";
            if (lstOptions.Count > 0)
            {
                for(int i = 0; i < lstOptions.Count; i++)
                {
                    if (i > 0)
                    {
                        sReturnValue += ";";
                    }
                    sReturnValue += lstOptions[i];
                }
                sReturnValue += "XMX" + bMultiSelection.ToString();
            }
            return sReturnValue;
        }

        /// <summary>
        /// A null argument throws on Length. Option text containing ";", "~" or XMX is split there
        /// as well.
        /// </summary>
        public void FromString(string sValue)
        {
            if(sValue.Length > 0)
            {
                sValue = sValue.Replace("XMX", "~");
                if (sValue.Contains("~"))
                {
                    string[] arr = sValue.Split(Convert.ToChar("~"));
                    try
                    {
                        // Unparseable flag text is ignored and the previous bMultiSelection stays.
                        bMultiSelection = Convert.ToBoolean(arr[1]);
                    }
                    catch
                    {

                    }
                    sValue = arr[0];
                }
                string[] arrValues = sValue.Split(Convert.ToChar(";"));
                for (int i = 0; i < arrValues.Length; i++)
                {
                    // Empty pieces are skipped; lstOptions is not cleared first, so parsing twice
                    // accumulates options.
                    if (arrValues[i].Length > 0)
                    {
                        lstOptions.Add(arrValues[i]);
                    }
                }
            }
        }
    }
}
