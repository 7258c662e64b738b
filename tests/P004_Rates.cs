using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CalvoNix;
using CentralServer;
using EldeTro;
using EZdb;
using EZMisc;
using GalvaRix.Invoice;
using GarbeZa;
using OutsideServices;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// The bookkeeping export of the invoices, and the exchange rates of an
    /// Israeli station (fetched from the bank pages of the outside-services stand-in, on a free
    /// loopback port, with the central-server stand-in) and their use by the reports.
    /// </summary>
    public class P004_Rates : IDisposable
    {
        readonly string _sDir = Path.Combine(Path.GetTempPath(), "P004_Rates_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        readonly CInfoToken _Token = new CInfoToken();
        readonly CMdb _mdb;
        readonly CItem _Item = new CItem { iItemId = 1, iInvoiceItemId = 1, iParentItemId = 1 };
        readonly string _sIsraelUrl = CBankIsraelRates.sRatesUrl, _sTurkishUrl = CBankITurkish.sRatesUrl, _sServiceUrl = CWebService.sServiceUrl;
        CCentralServer _Central;
        COutsideServices _Outside;

        public P004_Rates()
        {
            _Token.sDataDir = _sDir;
            _Token.iItemId = 1;
            _Token.iLoginItemId = 1;
            _Token.AddItem(_Item);
            _mdb = Shared.LocalDb(_Token);
        }

        public void Dispose()
        {
            CBankIsraelRates.sRatesUrl = _sIsraelUrl;
            CBankITurkish.sRatesUrl = _sTurkishUrl;
            CWebService.sServiceUrl = _sServiceUrl;
            if (_Outside != null) _Outside.Dispose();
            if (_Central != null) _Central.Dispose();
            _mdb.Dispose();
            try { Directory.Delete(_sDir, true); } catch { }
        }

        /// <summary>The stand-ins: the bank pages (shekel rates, and the Turkish page's lira rates) and the central server, with no stored rates.</summary>
        void StartRates()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            string sUrl = "http://127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port + "/";
            l.Stop();
            _Outside = new COutsideServices(sUrl, null, 0);
            _Outside.Start();
            _Outside.Put("Rates", Newtonsoft.Json.Linq.JArray.FromObject(new[] { new { Code = "USD", Rate = 3.712m }, new { Code = "EUR", Rate = 4.015m }, new { Code = "GBP", Rate = 4.702m } }));
            _Outside.Put("TurkishRates", Newtonsoft.Json.Linq.JArray.FromObject(new[] { new { Code = "USD", Name = "ABD DOLARI", Rate = 32.5m }, new { Code = "EUR", Name = "EURO", Rate = 35.1m } }));
            CBankIsraelRates.sRatesUrl = sUrl + "rates/currency.xml";
            CBankITurkish.sRatesUrl = sUrl + "rates/kur_sorgulama";
            Directory.CreateDirectory(_sDir);
            _Central = Shared.StartCentralServer(_sDir + "central.db");
        }

        /// <summary>The start's fill (Form1_Shown): the shekel named "NIS" on screen, as Form1.InitToken_Currencies sets it.</summary>
        void FillAtStart()
        {
            _Token.iCountryCurrency = 0;
            _Token.lstCurrencyInfo.SetShortDesc(0, "NIS");
            new GarbeZa.MyClasses.CExchangeRates().FillToken(_Token, _mdb, _Item);
        }

        [Fact]
        public void BookKeepingExport_WritesTheFileOfTheInvoices()
        {
            Shared.Ins(_mdb, "Items", "iItemId", 1, "iInvoiceItemId", 1, "sName", "Hotel Sunrise");
            // The bookkeeping accounts: clients (with and without VAT), VAT, and the cash desk of shekel cash.
            foreach (string[] a in new[] { new[] { "HashAcc_0", "3001" }, new[] { "HashAcc_1", "3002" }, new[] { "HashAcc_2", "4001" }, new[] { "KupaAcc_1_0", "1001" } })
                _mdb.SetParam(1, a[0], a[1]);
            CInvoiceOffLine Inv = new CInvoiceOffLine(_Token, _mdb) { iClientId = 7, iOrderId = 12, cAmount = 500 };
            Inv.InvoiceType = eInvoiceType_t.Reciept;
            Inv.lstTenderLines.Add(new CInvoiceTenderLine { iTenderId = (short)eTenderType_t.Cash, cAmount = 500, iCurrency = 0, cExchangeRate = 1 });
            Assert.Equal(1, Inv.DBInsert(_Item, null));

            Assert.True(new CBookKeepingExport(_Token, _mdb).MakeFiles(_sDir + "Hash"));
            // The moves file holds the receipt: the cash desk debited, the client credited 500.
            string sMoveIn = File.ReadAllText(Path.Combine(_sDir + "Hash", "MOVEIN.DOC"));
            Assert.Contains("1001", sMoveIn);
            Assert.Contains("3001", sMoveIn);
            Assert.Contains("000000500.00", sMoveIn);
            // The next export has nothing new: its moves file holds no move.
            Assert.True(new CBookKeepingExport(_Token, _mdb).MakeFiles(_sDir + "Hash2"));
            Assert.Equal("", File.ReadAllText(Path.Combine(_sDir + "Hash2", "MOVEIN.DOC")));
        }

        [Fact]
        public void RatesAtStart_OfAnIsraeliStation_AreTheShekelRates()
        {
            StartRates();
            FillAtStart();
            Assert.Equal(new[] { 1m, 3.712m, 4.015m, 4.702m }, _Token.aExchangeRates.Cast<decimal>());
        }

        [Fact]
        public void Reports_UseTheRatesOfTheLastFetch()
        {
            StartRates();
            FillAtStart();
            GalvaRix.CExchangeRates Rates = new GalvaRix.CExchangeRates(new CDBInterface(_mdb));
            Assert.Equal(new[] { 3.712m, 4.015m, 4.702m }, new[] { Rates[1], Rates[2], Rates[3] });
        }

        [Fact]
        public void BankOfIsraelPage_FourFetchesInOneProcess_AllReturn()
        {
            StartRates();
            for (int i = 0; i < 4; i++)
            {
                decimal[] a = { 1, 1, 1, 1 };
                Thread th = new Thread(new CBankIsraelRates(a, 0).Fill) { IsBackground = true };
                th.Start();
                Assert.True(th.Join(15000), "fetch " + (i + 1) + " did not return");
                Assert.Equal(3.712m, a[1]);
            }
        }
    }
}
