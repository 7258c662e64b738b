/*
 * Refreshes the token's exchange-rate array and saves it. When the country currency index is 0 and
 * the rates are unset or the last fetch is over four hours old, ILS rates come first from a web
 * service and then from a CBankIsraelRates worker thread, while other currencies come from a
 * CBankITurkish worker thread. A successful fetch may be rebased to the requested currency, and
 * the fetch time is then stored. If element 1 still holds the placeholder 1 after that, recent
 * invoice rows supply the rates before the array is passed to SaveExchangeRates.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Xml.XPath;
using EldeTro;
using EZdb;
using EZMisc;
using CalvoNix;

namespace GarbeZa.MyClasses
{
    public class CExchangeRates
    {
        /// <summary>
        /// Uses the token's own currency code, so the rebasing step further down never runs through
        /// this overload.
        /// </summary>
        public void FillToken(CInfoToken _Token, CMdb _mdb, CItem _Item)
        {
            string sCurrencyShortDesc = _Token.sCurrencyShortDesc;
            FillToken(_Token, _mdb, _Item, sCurrencyShortDesc);
        }

        public void FillToken(CInfoToken _Token, CMdb _mdb, CItem _Item, string sCurrencyShortDesc)
        {
            EZdb.CWebService ws = null;
            Decimal dPennysAddToRate;
            // Fallback when the stored fetch time can't be read: an early fixed date, which makes
            // the four-hour test below true and forces a refresh.
            DateTime dtRate = Convert.ToDateTime("2001-01-01");
            try
            {
                dtRate = _mdb.GetdtParam("dtLastBankIsraelRates");
            }
            catch
            {
            }
            // Only a country currency index of 0 fetches rates online; any other value goes
            // straight to the invoice-based fallback when element 1 is still 1.
            if (_Token.iCountryCurrency == 0)
            {
                // Element 1 equal to 1 marks rates that were never filled. Example: a last fetch
                // at 08:00 with the time now 12:30 is more than four hours old, so a refresh runs.
                if ((Convert.ToDecimal(_Token.aExchangeRates.GetValue(1)) == 1) || dtRate < DateTime.Now.AddHours(-4))
                {
                    // Reset to the placeholder so the later != 1 tests can tell whether any source
                    // actually delivered a rate.
                    _Token.aExchangeRates.SetValue(Convert.ToDecimal(1), 1);

                    dPennysAddToRate = 0;
                    bool bSoapOk = false;

                    if (sCurrencyShortDesc == "ILS")
                    {
                        DateTime dtToday = DateTime.Now.AddDays(0);
                        // Converting to a short date string and back drops the time of day,
                        // leaving midnight of today.
                        DateTime dtLastConversionRate = Convert.ToDateTime(dtToday.ToShortDateString());

                        try
                        {
                            // Picks the rate date. Saturday uses Friday; Friday before 13:00 and
                            // any other day before 16:00 use yesterday, otherwise today. Example:
                            // Tuesday 10:00 asks for Monday, and Tuesday 17:00 asks for Tuesday.
                            if (DateTime.Now.DayOfWeek == DayOfWeek.Saturday)
                            {
                                dtLastConversionRate = Convert.ToDateTime(DateTime.Now.AddDays(-1).ToShortDateString());
                            }
                            else if (DateTime.Now.DayOfWeek == DayOfWeek.Friday)
                            {
                                if (DateTime.Now.Hour < 13)
                                {
                                    dtLastConversionRate = Convert.ToDateTime(DateTime.Now.AddDays(-1).ToShortDateString());
                                }
                                else
                                {
                                    dtLastConversionRate = Convert.ToDateTime(DateTime.Now.AddDays(0).ToShortDateString());
                                }
                            }
                            else
                            {
                                if (DateTime.Now.Hour < 16)
                                {
                                    dtLastConversionRate = Convert.ToDateTime(DateTime.Now.AddDays(-1).ToShortDateString());
                                }
                                else
                                {
                                    dtLastConversionRate = Convert.ToDateTime(DateTime.Now.AddDays(0).ToShortDateString());
                                }
                            }
                            if (ws == null)
                            {
                                ws = new CWebService(_Token);
                            }
                            // Only the first row is used; its columns 1 to 3 map to array elements
                            // 1 to 3.
                            DataSet ds = ws.GetExchangeRates(0, dtLastConversionRate, 0);
                            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                            {
                                try
                                {
                                    // Per-item surcharge in hundredths; a missing or non-numeric
                                    // parameter leaves it at 0.
                                    dPennysAddToRate = Convert.ToDecimal(_mdb.GetParam(_Item.iInvoiceItemId, "cPennysAddToRate"));
                                }
                                catch
                                { }
                                for (int i = 0; i < 3; i++)
                                {
                                    // Example: a column value of 3.6500 with cPennysAddToRate 2
                                    // stores 3.6700.
                                    _Token.aExchangeRates.SetValue(Convert.ToDecimal(ds.Tables[0].Rows[0][i + 1]) + dPennysAddToRate / 100, i + 1);
                                }
                                bSoapOk = true;
                            }
                        }
                        catch (System.Exception)
                        {
                        }

                        // The web service gave nothing or threw, so the same array is filled on a
                        // worker thread. The wait uses 500 ms joins and raises the
                        // connect-to-server display after each missed one; after ten misses the
                        // loop ends, about 5.5 seconds in, and the thread is aborted.
                        if (!bSoapOk)
                        {
                            CBankIsraelRates oIsrael = new CBankIsraelRates(_Token.aExchangeRates, dPennysAddToRate);
                            Thread oTh = new Thread(oIsrael.Fill);
                            oTh.Name = "Fill_BankIsraelRates";
                            oTh.Start();
                            int iCountToJoin = 0;
                            while (!oTh.Join(500) && iCountToJoin < 10)
                            {
                                iCountToJoin++;
                                _Token.DisplayConnectToServer_Event.RaiseEvent(true, false);
                            }

                            if (iCountToJoin >= 10)
                            {
                                oTh.Abort();
                            }
                            else
                            {
                                // Worker results are written back to the web service before the
                                // surcharge is added, so the service receives the plain rates; a
                                // failed call there is ignored.
                                if (Convert.ToDecimal(_Token.aExchangeRates.GetValue(1)) != 1)
                                {
                                    try
                                    {
                                        if (ws == null)
                                        {
                                            ws = new CWebService(_Token);
                                        }
                                        ws.SetExchangeRates(0, dtLastConversionRate
                                            , Convert.ToDecimal(_Token.aExchangeRates.GetValue(1))
                                            , Convert.ToDecimal(_Token.aExchangeRates.GetValue(2))
                                            , Convert.ToDecimal(_Token.aExchangeRates.GetValue(3)));
                                    }
                                    catch
                                    {
                                    }
                                    try
                                    {
                                        dPennysAddToRate = Convert.ToDecimal(_mdb.GetParam(_Item.iInvoiceItemId, "cPennysAddToRate"));
                                    }
                                    catch
                                    { }
                                    // Elements still at 1 are left alone so the placeholder keeps
                                    // its meaning.
                                    if (dPennysAddToRate != Decimal.Zero)
                                    {
                                        if (Convert.ToDecimal(_Token.aExchangeRates.GetValue(1)) != 1)
                                        {
                                            _Token.aExchangeRates.SetValue(Convert.ToDecimal(_Token.aExchangeRates.GetValue(1)) + dPennysAddToRate / 100, 1);
                                        }
                                        if (Convert.ToDecimal(_Token.aExchangeRates.GetValue(2)) != 1)
                                        {
                                            _Token.aExchangeRates.SetValue(Convert.ToDecimal(_Token.aExchangeRates.GetValue(2)) + dPennysAddToRate / 100, 2);
                                        }
                                        if (Convert.ToDecimal(_Token.aExchangeRates.GetValue(3)) != 1)
                                        {
                                            _Token.aExchangeRates.SetValue(Convert.ToDecimal(_Token.aExchangeRates.GetValue(3)) + dPennysAddToRate / 100, 3);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Non-ILS currencies use the CBankITurkish worker with the same
                        // wait-and-abort pattern. Here the surcharge passed in is always 0, and
                        // nothing is sent to the web service.
                        CBankITurkish oTurkey = new CBankITurkish(_Token.aExchangeRates, dPennysAddToRate);
                        Thread oTh = new Thread(oTurkey.Fill);
                        oTh.Name = "Fill_BankIsraelRates";
                        oTh.Start();
                        int iCountToJoin = 0;
                        while (!oTh.Join(500) && iCountToJoin < 10)
                        {
                            iCountToJoin++;
                            _Token.DisplayConnectToServer_Event.RaiseEvent(true, false);
                        }

                        if (iCountToJoin == 10)
                        {
                            oTh.Abort();
                        }


                    }
                    // Ends the connect-to-server display that was raised with true during the
                    // waits.
                    _Token.DisplayConnectToServer_Event.RaiseEvent(false, false);

                    // The fetch time is stored only when a source filled element 1, so a failed
                    // fetch is retried on the next call.
                    if (Convert.ToDecimal(_Token.aExchangeRates.GetValue(1)) != 1)
                    {
                        try
                        {
                            // When the requested currency differs from the token's, every element
                            // is divided by the element at iCountryCurrency (index 0 in this
                            // branch) and rounded to four places; that element itself becomes its
                            // reciprocal. Example: a divisor of 3.5 turns 3.7 into 1.0571. A
                            // divisor of 0 throws, and the error is logged.
                            if (sCurrencyShortDesc != _Token.sCurrencyShortDesc)
                            {
                                Decimal dCurrencyShekelRate = Convert.ToDecimal(_Token.aExchangeRates.GetValue(_Token.iCountryCurrency));
                                for (int i = 0; i < _Token.aExchangeRates.Length; i++)
                                {
                                    Decimal dRate = Convert.ToDecimal(_Token.aExchangeRates.GetValue(i));
                                    if (i == _Token.iCountryCurrency)
                                    {
                                        _Token.aExchangeRates.SetValue(Math.Round(1 / dCurrencyShekelRate, 4), i);
                                    }
                                    else
                                    {
                                        _Token.aExchangeRates.SetValue(Math.Round(dRate / dCurrencyShekelRate, 4), i);
                                    }
                                }
                            }
                        }
                        catch
                        {
                            CLogger.LogErr("Country currency and Additional Countyr Currency are not a major Currencirs");
                        }
                        _mdb.SetParam("dtLastBankIsraelRates", DateTime.Now);
                    }

                }
            }


            // Still the placeholder: each currency 1 to 3 is taken from the newest invoice row
            // created after the dt.Now() date. Invoice lines with headers are tried first, then
            // tender rows with headers.
            if (Convert.ToDecimal(_Token.aExchangeRates.GetValue(1)) == 1)   //CUSD to CIL
            {
                try
                {
                    for (int i = 1; i < 4; i++)
                    {
                        // The placeholders are replaced as text. @dtDate sits inside quotes, so
                        // the date is compared as a yyyy-MM-dd literal, and ORDER BY dtCreated
                        // desc puts the newest rate in the first row.
                        string sSql = @"
                        SELECT	IL.cExchangeRate, IH.dtCreated FROM	InvoiceHeader as IH inner join InvoiceLines as IL on IH.iItemId = IL.iItemId and IH.iInvoiceInternalKey = IL.iInvoiceInternalKey  
                        WHERE     (IL.iCurrency = @iCurrency) AND (IH.dtCreated > '@dtDate')
                        UNION
                        SELECT	IH.cExchangeRate, IH.dtCreated FROM	InvoiceHeader as IH 
                        WHERE     (IH.iCurrency = @iCurrency) AND (IH.dtCreated > '@dtDate')
                        ORDER BY IH.dtCreated desc".Replace("@dtDate", dt.Now().ToString("yyyy-MM-dd")).Replace("@iCurrency",i.ToString());
                       
                        DataSet ds = _mdb.ds(sSql);
                        if (ds.Tables[0].Rows.Count == 0)
                        {
                            sSql = @"
                            SELECT	IL.cExchangeRate, IH.dtCreated FROM	InvoiceHeader as IH inner join InvoiceTender as IL on IH.iItemId = IL.iItemId and IH.iInvoiceInternalKey = IL.iInvoiceInternalKey  
                            WHERE     (IL.iCurrency = @iCurrency) AND (IH.dtCreated > '@dtDate')
                            UNION
                            SELECT	IH.cExchangeRate, IH.dtCreated FROM	InvoiceHeader as IH 
                            WHERE     (IH.iCurrency = @iCurrency) AND (IH.dtCreated > '@dtDate')
                        ORDER BY IH.dtCreated desc".Replace("@dtDate", dt.Now().ToString("yyyy-MM-dd")).Replace("@iCurrency", i.ToString());
 
                            ds = _mdb.ds(sSql);
                        }
                        // A rate that fails to parse or is not positive leaves the element
                        // unchanged.
                        if (ds.Tables[0].Rows.Count > 0)
                        {
                            Decimal dRate;
                            try
                            {
                                dRate = EZMisc.CMisc.ToDecimal(ds.Tables[0].Rows[0][0].ToString());
                            }
                            catch
                            {
                                dRate = 0;
                            }
                            if (dRate > 0)
                            {
                                _Token.aExchangeRates.SetValue(dRate, i);
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    CLogger.LogErr("frmInvoice.GetTodays_ExchengeRates", ex);
                }
            }

            // Reached in every path, including when the country currency index is not 0 or when no
            // source changed anything.
            _mdb.SaveExchangeRates(_Token.aExchangeRates);
        }

        public CExchangeRates()
            : base()
        {
        }
    }
}
