/*
 * Fills slots 1, 2 and 3 of a caller-supplied array with USD, EUR and GBP rates, each raised by a
 * surcharge in hundredths. It tries up to three sources in order and stops at the first that
 * succeeds. The first two read the same XML feed, one through HttpWebRequest without redirects and
 * one through WebClient after cutting the text at its currency list. The third scans an HTML page
 * for rates that follow fixed product markers. bOk carries success from each attempt to the next,
 * and slots that no source fills keep their previous values.
 */
using System;
using System.Net;
using System.Data;
using System.Xml;
using System.IO;
using EldeTro;

namespace CalvoNix
{
    public class CBankIsraelRates
    {
        /// <summary>
        /// Hundredths added to every stored rate, so 20 adds 0.20.
        /// </summary>
        private decimal _cPennysAddToRate;
        /// <summary>
        /// Written in place at indexes 1 to 3, so it needs at least four slots; a shorter array
        /// makes SetValue throw, and that attempt counts as failed.
        /// </summary>
        private System.Array _aRates;
        // The rate site and its fallback page; appSettings "BankIsraelRatesUrl" / "BizportalRatesUrl" override.
        public static string sRatesUrl = System.Configuration.ConfigurationManager.AppSettings["BankIsraelRatesUrl"] ?? "https://www.boi.org.il/currency.xml";
        public static string sFallbackUrl = System.Configuration.ConfigurationManager.AppSettings["BizportalRatesUrl"] ?? "http://www.bizportal.co.il/shukhahon/matah.shtml";

        public CBankIsraelRates(System.Array a_aRates, decimal a_cPennysAddToRate)
        {
            _aRates = a_aRates;
            _cPennysAddToRate = a_cPennysAddToRate;
        }

        public void Fill()
        {
            bool bOk = false;
            string sUrl;
            DataSet dsResult = new DataSet();
            DataRow row;
            int i;
            decimal dRate;

            dRate = 0;

            sUrl = sRatesUrl;

            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(sUrl);
                CookieContainer cookies = new CookieContainer();
                request.CookieContainer = cookies;
                // With redirects off, a redirect response brings no XML, the Load fails, and the
                // WebClient attempt below runs.
                request.AllowAutoRedirect = false;
                XmlDocument myDataDOM = new XmlDocument();
                // A null resolver stops the loader from fetching external DTDs or entities.
                myDataDOM.XmlResolver = null;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    myDataDOM.Load(response.GetResponseStream());
                StringReader tSr = new StringReader(myDataDOM.InnerXml);
                dsResult.ReadXml(tSr);
                // ReadXml infers tables from the element nesting; the second table is taken as the
                // one with one row per currency and CURRENCYCODE and RATE columns.
                for (int ix = 0; ix < dsResult.Tables[1].Rows.Count; ix++)
                {
                    row = dsResult.Tables[1].Rows[ix];
                    switch (row["CURRENCYCODE"].ToString())
                    {
                        case "USD":
                            i = 1;
                            break;
                        case "EUR":
                            i = 2;
                            break;
                        case "GBP":
                            i = 3;
                            break;
                        default:
                            i = -1;
                            break;
                    }
                    // The rate is converted for every row, including currencies that are ignored,
                    // so a single unparsable RATE ends the whole attempt.
                    dRate = Convert.ToDecimal(row["RATE"]);
                    if (i >= 0)
                    {
                        _aRates.SetValue((dRate + ((_cPennysAddToRate / 100))), i);
                    }
                }
                // Set even when no USD, EUR or GBP row was found, and that also skips both later
                // attempts.
                bOk = true;
            }
            catch (Exception ex)
            {
                bOk = false;
                // Only this attempt's failure is logged; the two later attempts fail silently.
                CLogger.LogErr("RateFromBankIsrael", ex);
            }
            if (!bOk)
            {
                //******************************************************************************
                // in case 1authontication
                //******************************************************************************
                try
                {
                    WebClient web = new WebClient();
                    // Fetches the same address as the first attempt, as plain text, and WebClient
                    // follows redirects.
                    string s = web.DownloadString(sUrl);
                    dsResult = new DataSet();

                    int i0 = s.IndexOf("<CURRENCIES>");

                    if (i0 >= 0)
                    {
                        // Dropping everything before the currency list lets ReadXml start at that
                        // element, so the table layout matches the first attempt.
                        s = s.Substring(i0);
                        s = s.Replace("\n", "");
                        StringReader tSr = new StringReader(s);
                        dsResult.ReadXml(tSr);
                        for (int ix = 0; ix < dsResult.Tables[1].Rows.Count; ix++)
                        {
                            row = dsResult.Tables[1].Rows[ix];
                            switch (row["CURRENCYCODE"].ToString())
                            {
                                case "USD":
                                    i = 1;
                                    break;
                                case "EUR":
                                    i = 2;
                                    break;
                                case "GBP":
                                    i = 3;
                                    break;
                                default:
                                    i = -1;
                                    break;
                            }
                            dRate = Convert.ToDecimal(row["RATE"]);
                            if (i >= 0)
                            {
                                _aRates.SetValue((dRate + ((_cPennysAddToRate / 100))), i);
                            }

                        }
                        // If the marker is absent, bOk stays false and the HTML page is tried
                        // next.
                        bOk = true;
                    }
                }
                catch (Exception)
                {
                    bOk = false;
                }
            }

            if (!bOk)
            {
                // Reached only when both XML attempts failed or the second one found no currency
                // list.
                sUrl = sFallbackUrl;

                try
                {
                    Uri myUri = new Uri(sUrl);
                    WebClient web = new WebClient();
                    string s = web.DownloadString(myUri);
                    //******************************************************************************
                    // EUR
                    //******************************************************************************
                    i = 2;
                    // The scan starts at the product marker, and the j > 0 test in the loop
                    // condition skips this currency entirely when the marker is missing.
                    int j = s.IndexOf("p_id=1030");
                    bool bFoundRate = false;
                    for (int k = j; (j > 0) && (k < s.Length) && !bFoundRate; k++)
                    {
                        // Looks for an 8-character cell shaped ">d.dddd<", with '>' at 0, '.' at 2
                        // and '<' at 7; for ">3.7520<" the six characters "3.7520" are parsed.
                        string s1 = s.Substring(k, 8);
                        if (s1.Substring(0, 1) == ">" &&
                            s1.Substring(7, 1) == "<" &&
                            s1.Substring(2, 1) == ".")
                        {
                            string s2 = s1.Substring(1, 6);
                            try
                            {
                                dRate = Convert.ToDecimal(s2);
                            }
                            catch
                            {
                                // An unparsable match still stores 1 plus the surcharge and ends
                                // the search for this currency.
                                dRate = 1;
                            }
                            _aRates.SetValue((dRate + ((_cPennysAddToRate / 100))), i);
                            bFoundRate = true;
                        }
                    }
                    //******************************************************************************
                    // $
                    //******************************************************************************
                    i = 1;
                    // Same scan for the dollar, written to slot 1.
                    j = s.IndexOf("p_id=1002");
                    bFoundRate = false;
                    for (int k = j; (j > 0) && (k < s.Length) && !bFoundRate; k++)
                    {
                        string s1 = s.Substring(k, 8);
                        if (s1.Substring(0, 1) == ">" &&
                            s1.Substring(7, 1) == "<" &&
                            s1.Substring(2, 1) == ".")
                        {
                            string s2 = s1.Substring(1, 6);
                            try
                            {
                                dRate = Convert.ToDecimal(s2);
                            }
                            catch
                            {
                                dRate = 1;
                            }
                            _aRates.SetValue((dRate + ((_cPennysAddToRate / 100))), i);
                            bFoundRate = true;
                        }
                    }
                    //******************************************************************************
                    // GBP
                    //******************************************************************************
                    i = 3;
                    // Same scan for the pound, written to slot 3; each currency's loop stops at
                    // its first matching cell.
                    j = s.IndexOf("p_id=1007");
                    bFoundRate = false;
                    for (int k = j; (j > 0) && (k < s.Length) && !bFoundRate; k++)
                    {
                        string s1 = s.Substring(k, 8);
                        if (s1.Substring(0, 1) == ">" &&
                            s1.Substring(7, 1) == "<" &&
                            s1.Substring(2, 1) == ".")
                        {
                            string s2 = s1.Substring(1, 6);
                            try
                            {
                                dRate = Convert.ToDecimal(s2);
                            }
                            catch
                            {
                                dRate = 1;
                            }
                            _aRates.SetValue((dRate + ((_cPennysAddToRate / 100))), i);
                            bFoundRate = true;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
