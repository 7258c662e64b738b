/*
 * Runs the bookkeeping export from end to end on a fresh local database for each test. Each test
 * seeds an item, account parameters and documents inserted through CInvoiceOffLine.DBInsert, then
 * runs the exporter and looks for fixed-width amount fields in the MOVEIN.DOC file it writes. The
 * constructor and Dispose bracket every test: the token points at a unique temp directory, the
 * database is opened from that token, and it is disposed before the directory is removed. One test
 * drives the CNextERP exporter directly through its parameter object, and another builds a single
 * move line to check its CSV form under a comma-decimal culture.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EldeTro;
using EZdb;
using EZMisc;
using GalvaRix.Invoice;
using GarbeZa;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>The bookkeeping export of an invoice with lines beside a receipt.</summary>
    public class P008_BookKeepingExport : IDisposable
    {
        /// <summary>
        /// A fresh GUID in the name keeps repeated or parallel runs apart. The trailing separator
        /// is needed because later paths are built by plain concatenation, as in _sDir + "Hash".
        /// </summary>
        readonly string _sDir = Path.Combine(Path.GetTempPath(), "P008_BookKeepingExport_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        readonly CInfoToken _Token = new CInfoToken { iItemId = 1, iLoginItemId = 1 };
        /// <summary>
        /// The item's invoice and parent ids point back at item 1 itself, so every document in
        /// these tests belongs to one item.
        /// </summary>
        readonly CItem _Item = new CItem { iItemId = 1, iInvoiceItemId = 1, iParentItemId = 1 };
        readonly CMdb _mdb;

        public P008_BookKeepingExport()
        {
            // The data directory and the item go onto the token before Shared.LocalDb receives it.
            _Token.sDataDir = _sDir;
            _Token.AddItem(_Item);
            _mdb = Shared.LocalDb(_Token);
        }

        public void Dispose()
        {
            // The database is disposed first so its files are released before the directory is
            // deleted; a failed delete is swallowed so cleanup never fails a test.
            _mdb.Dispose();
            try { Directory.Delete(_sDir, true); } catch { }
        }

        [Fact]
        public void BookKeepingExport_WritesTheInvoiceWithLinesAndTheReceipt()
        {
            Shared.Ins(_mdb, "Items", "iItemId", 1, "iInvoiceItemId", 1, "sName", "Hotel Sunrise");
            // Clients, VAT, income and the cash desk of shekel cash.
            foreach (string[] a in new[] { new[] { "HashAcc_0", "3001" }, new[] { "HashAcc_1", "3002" }, new[] { "HashAcc_2", "4001" }, new[] { "sAccIncome_MustVat", "5001" }, new[] { "KupaAcc_1_0", "1001" } })
                _mdb.SetParam(1, a[0], a[1]);
            // The receipt is inserted first, so its DBInsert returns internal key 1 and the
            // invoice that follows gets 2.
            CInvoiceOffLine Rec = new CInvoiceOffLine(_Token, _mdb) { iClientId = 7, iOrderId = 12, cAmount = 500, InvoiceType = eInvoiceType_t.Reciept };
            Rec.lstTenderLines.Add(new CInvoiceTenderLine { iTenderId = (short)eTenderType_t.Cash, cAmount = 500, cExchangeRate = 1 });
            Assert.Equal(1, Rec.DBInsert(_Item, null));
            CInvoiceOffLine Inv = new CInvoiceOffLine(_Token, _mdb) { iClientId = 7, iOrderId = 12, cAmount = 800, cVat = 116.24m, InvoiceType = eInvoiceType_t.Invoice };
            // The line's cVat of 17 is a percentage, and the header's cVat matches it: 800 / 1.17
            // = 683.76 income, leaving 800 - 683.76 = 116.24 VAT.
            Assert.Equal(2, Inv.DBInsert(_Item, new List<CInvoiceLine> { new CInvoiceLine { sDesc = "Room 101", iQty = 2, cUnitPrice = 400, cPrice = 800, cVat = 17, cExchangeRate = 1 } }));

            // MakeFiles writes its files into the Hash subdirectory and returns true when it
            // succeeds.
            Assert.True(new CBookKeepingExport(_Token, _mdb).MakeFiles(_sDir + "Hash"));
            // The invoice's move (800: income 683.76, VAT 116.24 at the line's 17%) beside the receipt's 500.
            string sMoveIn = File.ReadAllText(Path.Combine(_sDir + "Hash", "MOVEIN.DOC"));
            Assert.Contains("Room 101", sMoveIn);
            // Each amount is a 12-character field, zero-padded with two decimals. Read in order,
            // the fields are 800.00, 0.00, 683.76 and 116.24.
            Assert.Contains("000000800.00000000000.00000000683.76000000116.24", sMoveIn);
            Assert.Contains("000000500.00", sMoveIn);
        }

        [Fact]
        public void BookKeepingExport_MergedForeignLines_KeepBothForeignAmounts()
        {
            Shared.Ins(_mdb, "Items", "iItemId", 1, "iInvoiceItemId", 1, "sName", "Hotel Sunrise");
            // Moves of one document with the same accounts are merged into one.
            foreach (string[] a in new[] { new[] { "HashAcc_0", "3001" }, new[] { "HashAcc_1", "3002" }, new[] { "KupaAcc_1_1", "1101" }, new[] { "bHashReductionByAccs", true.ToString() } })
                _mdb.SetParam(1, a[0], a[1]);
            // A dollar receipt at 3.7 paid in two cash tenders of 370 (100 dollars each).
            CInvoiceOffLine Rec = new CInvoiceOffLine(_Token, _mdb) { iClientId = 7, iOrderId = 12, cAmount = 740, iCurrency = 1, cExchangeRate = 3.7m, InvoiceType = eInvoiceType_t.Reciept };
            // Each tender is 370 at a rate of 3.7, which is 100 dollars. Both use the same
            // cash-desk account, so with bHashReductionByAccs set their moves are candidates for
            // merging.
            Rec.lstTenderLines.Add(new CInvoiceTenderLine { iTenderId = (short)eTenderType_t.Cash, cAmount = 370, iCurrency = 1, cExchangeRate = 3.7m });
            Rec.lstTenderLines.Add(new CInvoiceTenderLine { iTenderId = (short)eTenderType_t.Cash, cAmount = 370, iCurrency = 1, cExchangeRate = 3.7m });
            Assert.Equal(1, Rec.DBInsert(_Item, null));

            Assert.True(new CBookKeepingExport(_Token, _mdb).MakeFiles(_sDir + "Hash"));
            // One move: 740 local beside 200 dollars.
            string sMoveIn = File.ReadAllText(Path.Combine(_sDir + "Hash", "MOVEIN.DOC"));
            // The merged move carries the local 740 twice and the foreign 200 (740 / 3.7) twice,
            // separated by zero fields. Keeping only one tender's foreign amount would show 100
            // here.
            Assert.Contains("000000740.00000000000.00000000740.00000000000.00000000200.00000000000.00000000200.00000000000.00", sMoveIn);
        }

        [Fact]
        public void NextERP_ACreditCardPayment_GoesToTheCashDeskOfItsCardType()
        {
            Shared.Ins(_mdb, "Items", "iItemId", 1, "iInvoiceItemId", 1, "sName", "Hotel Sunrise");
            // The cash desk of credit cards of type 2 (the first field of the card details).
            foreach (string[] a in new[] { new[] { "HashAcc_0", "3001" }, new[] { "HashAcc_1", "3002" }, new[] { "KupaAcc_3_2_0", "1302" } })
                _mdb.SetParam(1, a[0], a[1]);
            CInvoiceOffLine Rec = new CInvoiceOffLine(_Token, _mdb) { iClientId = 7, iOrderId = 12, cAmount = 500, InvoiceType = eInvoiceType_t.Reciept };
            Rec.lstTenderLines.Add(new CInvoiceTenderLine { iTenderId = (short)eTenderType_t.CreditCard, cAmount = 500, cExchangeRate = 1, sDetails = "2;1;1;500;0;123456" });
            Assert.Equal(1, Rec.DBInsert(_Item, null));

            // The parameter object is initialised before StartParams hands it to the exporter.
            var Params = new GalvaRix.HashExport.CBookKeepingExportParams(new CDBInterface(_mdb), 1);
            Params.InitParams();
            var Export = new GalvaRix.HashExport.CNextERP();
            Export.StartParams(1, 0, int.MaxValue, 0, new CDBInterface(_mdb), Params);
            string sErr = "";
            // sErr is passed as the assertion message, so a failing Fill reports its own text.
            Assert.True(Export.Fill(ref sErr), sErr);
            object Line = Assert.Single(Export.ResultLines);
            // The line's type is read through reflection for its sAcc field. 1302 is the account
            // stored under KupaAcc_3_2_0, so the card type in the tender details picks the cash
            // desk.
            Assert.Equal("1302", Line.GetType().GetField("sAcc").GetValue(Line));
        }

        [Fact]
        public void MoveInCsv_UnderADecimalCommaCulture_KeepsTheAmountsFractions()
        {
            // The line is built with parameters over a null database interface, and only its
            // formatting is used.
            var ml = new GalvaRix.HashExport.CHash_MoveInLine(new GalvaRix.HashExport.CBookKeepingExportParams(null, 1))
            {
                sMoveType = "HSH", sRef1 = "1", sDetails = "Room 101", sAccDebit1 = "1001", sAccCredit1 = "4000", cAccDebit1 = 12.50m, cAccCredit1 = 12.50m
            };
            // The current culture is saved and replaced by de-DE, whose decimal separator is a
            // comma, then restored in finally so later tests on this thread are unaffected.
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                // The amounts must still print as 12.50 with a point. A comma here would run into
                // the commas that separate the CSV fields.
                Assert.Contains(",1001,,4000,,12.50,0,12.50,0,", ml.To_CSV_String());
            }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
        }
    }
}
