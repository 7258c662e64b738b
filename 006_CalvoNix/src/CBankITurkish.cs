/*
 * Downloads a rates web page, cuts out the table that follows a fixed marker text, strips its
 * HTML, and writes the USD, EUR and GBP rates into slots 1, 2 and 3 of a caller-supplied array.
 * Each rate is raised by a surcharge given in hundredths. The constructor stores the array and the
 * surcharge, and Fill does all the work, overwriting only the slots it manages to parse. Every
 * failure is swallowed, so any slot it cannot fill keeps whatever the caller put there.
 */
using System;
using System.Net;
using System.Data;

namespace CalvoNix
{
    public class CBankITurkish
    {
        /// <summary>
        /// Surcharge in hundredths of a unit, which Fill divides by 100, so a value of 5 adds 0.05
        /// to each stored rate.
        /// </summary>
        private decimal _cPennysAddToRate;
        /// <summary>
        /// Shared with the caller and written in place; it needs at least four slots because index
        /// 3 is written, and slot 0 is never touched.
        /// </summary>
        private System.Array _aRates;
        // The rate page; appSettings "TurkishRatesUrl" overrides.
        public static string sRatesUrl = System.Configuration.ConfigurationManager.AppSettings["TurkishRatesUrl"] ?? "http://www.kktcmerkezbankasi.org/veriler/doviz_kurlari/kur_sorgulama";

        public CBankITurkish(System.Array a_aRates, decimal a_cPennysAddToRate)
        {
            _aRates = a_aRates;
            _cPennysAddToRate = a_cPennysAddToRate;
        }

        public void Fill()
        {
            DataSet dsResult = new DataSet();
            string sUrl;
            int i;
            decimal dRate;

            dRate = 0;

            sUrl = sRatesUrl;
            try
            {
                WebClient web = new WebClient();
                string s = web.DownloadString(sUrl);

                int i2;

                // The table is only looked for after this marker; a result of -1 or 0 skips all
                // parsing and leaves the array unchanged.
                int i0 = s.IndexOf("Olan Resmi Kurlar");
                if (i0 > 0)
                {
                    i0 = s.IndexOf("<tbody>", i0);
                    // If either tag is missing the index is -1 and Substring throws, which the
                    // outer catch absorbs silently.
                    i2 = s.IndexOf("</tbody>", i0);
                    string s2 = s.Substring(i0, i2 - i0);
                    s2 = s2.Replace("\n", "");
                    // Markers go in front of row and cell tags so that row and column boundaries
                    // survive the tag stripping that follows.
                    s2 = s2.Replace("<tr", "~<tr");
                    s2 = s2.Replace("<td", "^<td");
                    string s1;
                    bool bIsHTML = false;

                    string sFinal = "";
                    // Keeps only text outside angle brackets and trims each kept character, so
                    // whitespace vanishes: "~<tr><td>A</td><td>1.5</td>" becomes "~^A^1.5".
                    for (i0 = 0; i0 < s2.Length; i0++)
                    {
                        s1 = s2.Substring(i0, 1);
                        if (!bIsHTML)
                        {
                            if (s1 == "<")
                            {
                                bIsHTML = true;
                            }
                            else
                            {
                                sFinal += s1.Trim();
                            }
                        }
                        else
                        {
                            if (s1 == ">")
                            {
                                bIsHTML = false;
                            }
                        }
                    }
                    string[] aTokens = sFinal.Split(Convert.ToChar("~"));
                    string[] aCols;
                    // 7/2 is 3.5, formatted as "3.50" or "3,50" under the current culture, so the
                    // second character is that culture's decimal separator, which lets the dotted
                    // rate text parse.
                    string cDelemiter = ((Convert.ToDecimal(7) / Convert.ToDecimal(2))).ToString("N2").Substring(1, 1);
                    for (i0 = 0; i0 < aTokens.Length; i0++)
                    {
                        // Each row starts with "^", so aCols[0] is empty and aCols[5] is the fifth
                        // cell of the row.
                        aCols = aTokens[i0].Split(Convert.ToChar("^"));
                        if (aTokens[i0].IndexOf("(USD)") > 0)
                        {
                            i = 1;
                            try
                            {
                                dRate = Convert.ToDecimal(aCols[5].Replace(".", cDelemiter));
                            }
                            catch
                            {
                                // A row whose fifth cell is missing or not numeric is skipped, and
                                // that slot keeps its earlier value.
                                continue;
                            }
                            // For example, a cell of 32.50 with a surcharge of 10 stores 32.60.
                            _aRates.SetValue((dRate + ((_cPennysAddToRate / 100))), i);
                        }
                        else if (aTokens[i0].IndexOf("(EUR)") > 0)
                        {
                            i = 2;
                            try
                            {
                                dRate = Convert.ToDecimal(aCols[5].Replace(".", cDelemiter));
                            }
                            catch
                            {
                                continue;
                            }
                            _aRates.SetValue((dRate + ((_cPennysAddToRate / 100))), i);
                        }
                        else if (aTokens[i0].IndexOf("(GBP)") > 0)
                        {
                            i = 3;
                            try
                            {
                                dRate = Convert.ToDecimal(aCols[5].Replace(".", cDelemiter));
                            }
                            catch
                            {
                                continue;
                            }
                            _aRates.SetValue((dRate + ((_cPennysAddToRate / 100))), i);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
