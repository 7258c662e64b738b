/*
 * Tests offline invoice documents against a local database that each test instance creates in its
 * own temporary directory. The constructor points the token at that directory, registers item 1
 * and opens the database through Shared.LocalDb. Dispose closes the database and removes the
 * directory. NewInvoice builds a 234 receipt with two lines and one cash tender. Each test writes
 * that receipt with DBInsert, then reads it back or prints it. The print tests point the static
 * PosExplorer.sDevicesDir into the temporary directory and restore it in finally, so other tests
 * see the old value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using EldeTro;
using EZdb;
using EZMisc;
using GalvaRix.Invoice;
using GarbeZa;
using Microsoft.PointOfService;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>Invoice documents of 008 (CInvoiceOffLine) on a local database made by CMdb.Upgrade4.</summary>
    public class P008_Invoice : IDisposable
    {
        /// <summary>
        /// A Guid makes the directory unique to each test instance. The trailing separator means
        /// names appended to the path land inside the directory.
        /// </summary>
        readonly string _sDir = Path.Combine(Path.GetTempPath(), "P008_Inv_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        readonly CInfoToken _Token = new CInfoToken();
        readonly CMdb _mdb;
        /// <summary>
        /// The token registers this same item, and DBInsert receives it, so the rows carry iItemId
        /// 1 as the queries below expect.
        /// </summary>
        readonly CItem _Item = new CItem { iItemId = 1, iInvoiceItemId = 1, iParentItemId = 1 };

        public P008_Invoice()
        {
            _Token.sDataDir = _sDir;
            _Token.iItemId = 1;
            _Token.AddItem(_Item);
            // The token gets its data directory and item before it is passed to LocalDb.
            _mdb = Shared.LocalDb(_Token);
        }

        public void Dispose()
        {
            _mdb.Dispose();
            // A delete failure is swallowed so that leftover files cannot fail a test that already
            // passed.
            try { Directory.Delete(_sDir, true); } catch { }
        }

        CInvoiceOffLine NewInvoice(eInvoiceType_t eType)
        {
            // The header total matches the lines: 2 × 100 = 200 for the room, plus 34 for dinner,
            // gives 234.
            CInvoiceOffLine Inv = new CInvoiceOffLine(_Token, _mdb) { iClientId = 7, iOrderId = 12, cAmount = 234, cVat = 34, sRemark = "room 4" };
            Inv.InvoiceType = eType;
            // The reservation reference and room 3 on this line are what the read-back test checks
            // for in iRefRoomId.
            Inv.lstInvoiceLines.Add(new CInvoiceLine { sDesc = "Room", iQty = 2, cUnitPrice = 100, cPrice = 200, cVat = 17, eRefType = eRefType_t.ReservationLine, iRefId = 5, iRefRoomId = 3 });
            Inv.lstInvoiceLines.Add(new CInvoiceLine { sDesc = "Dinner", iQty = 1, cUnitPrice = 34, cPrice = 34, cVat = 17 });
            Inv.lstTenderLines.Add(new CInvoiceTenderLine { iTenderId = (short)eTenderType_t.Cash, cAmount = 234, iCurrency = 0, cExchangeRate = 1 });
            return Inv;
        }

        [Fact]
        public void OffLineInvoice_IsWrittenUnderTheNextKeyAndNumber_AndReadsBackAsItsCredit()
        {
            // The first insert takes key 1, so the next insert shows whether keys count up.
            Assert.Equal(1, NewInvoice(eInvoiceType_t.InvoiceReciept).DBInsert(_Item, null));
            CInvoiceOffLine Inv = NewInvoice(eInvoiceType_t.InvoiceReciept);
            // This insert passes its own lines, so InvoiceLines gets two rows under key 2.
            int iKey = Inv.DBInsert(_Item, Inv.lstInvoiceLines);

            Assert.Equal(2, iKey);
            DataRow H = _mdb.ds("select * from InvoiceHeader where iItemId = 1 and iInvoiceInternalKey = 2").Tables[0].Rows[0];
            // The invoice number advances with the key; both are 2 here.
            Assert.Equal(2, Convert.ToInt32(H["iInvoiceId"]));
            Assert.Equal(234m, Convert.ToDecimal(H["cAmount"]));
            Assert.True(Convert.ToBoolean(H["bForceOffLine"]));
            Assert.Equal(2, _mdb.ds("select * from InvoiceLines where iItemId = 1 and iInvoiceInternalKey = 2").Tables[0].Rows.Count);
            // ExecuteScaler's result is compared as the text "234".
            Assert.Equal("234", _mdb.ExecuteScaler("select cAmount from InvoiceTender where iItemId = 1 and iInvoiceInternalKey = 2"));

            // The document read back as a cancellation (the credit of CInvoice.Print) negates the tenders and keeps the lines.
            BCInvoice Credit = new CInvoiceOffLine(_Token, _mdb) { iItemId = 1, iInvoiceInternalKey = iKey };
            // The cast calls CInvoice's Fill, which loads key 2 into the same object through the
            // ref argument.
            Assert.True(((CInvoice)Credit).Fill(iKey, ref Credit));
            Assert.Equal(eInvoiceType_t.InvoiceReciept, Credit.InvoiceType);
            Assert.Equal(3, Credit.lstInvoiceLines[0].iRefRoomId);
            Assert.Equal(234m, Credit.lstTenderLines[0].cAmount);
        }

        [Fact]
        public void PosPrint_OfAnOffLineInvoice_GoesToTheReceiptPrinter()
        {
            // The static device directory is saved here and put back in finally.
            string sOldDir = PosExplorer.sDevicesDir;
            PosExplorer.sDevicesDir = Path.Combine(_sDir, "Pos");
            try
            {
                _Token.PrintSettings.ePosPrinter = ePosPrinter_t.OPOS;
                _Token.PrintSettings.sPosPrinterName = "Receipt1";
                // Character set 40 applies to OPOS printers only.
                _Token.PrintSettings.iCharSet_OposOnly = 40;
                CInvoiceOffLine Inv = NewInvoice(eInvoiceType_t.InvoiceReciept);
                int iKey = Inv.DBInsert(_Item, Inv.lstInvoiceLines);
                CDictionary Dictionary = new CDictionary(new CDBInterface(_mdb), eLang_t.Esh);
                _Token.Dictionary = Dictionary;
                // The business name is set after the insert but before printing, and it is
                // expected in the printed text.
                Assert.True(_mdb.SetParam(1, "InvoiceBusinessName", "Hotel Yam"));

                // A new instance prints by key alone, so the document is loaded from the database
                // rather than from Inv.
                Assert.True(new CInvoiceOffLine(_Token, _mdb).PosPrinterPrint(Dictionary, _Item, iKey, eLang_t.Esh));

                // The OPOS printer named Receipt1 writes its output to Receipt1.txt under
                // sDevicesDir.
                string sPrinted = File.ReadAllText(Path.Combine(PosExplorer.sDevicesDir, "Receipt1.txt"));
                Assert.Contains("Hotel Yam", sPrinted);
                Assert.Contains("Dinner", sPrinted);
                // The 234 total prints with two decimals.
                Assert.Contains("234.00", sPrinted);
            }
            finally
            {
                PosExplorer.sDevicesDir = sOldDir;
            }
        }

        [Fact]
        public void PosPrint_OfAnInvoiceWithoutFixedDetails_NamesItsClient()
        {
            string sOldDir = PosExplorer.sDevicesDir;
            PosExplorer.sDevicesDir = Path.Combine(_sDir, "Pos");
            try
            {
                _Token.PrintSettings.ePosPrinter = ePosPrinter_t.OPOS;
                _Token.PrintSettings.sPosPrinterName = "Receipt1";
                // Here the dictionary comes from the token after Shared.SignIn, rather than being
                // built by hand as in the previous test.
                Shared.SignIn(_Token, _mdb);
                // Client 7 matches the iClientId that NewInvoice sets.
                Shared.Ins(_mdb, "Clients", "iItemId", 1, "iClientId", 7, "sFullName", "Avi Cohen");
                CInvoiceOffLine Inv = NewInvoice(eInvoiceType_t.InvoiceReciept);
                int iKey = Inv.DBInsert(_Item, Inv.lstInvoiceLines);

                Assert.True(new CInvoiceOffLine(_Token, _mdb).PosPrinterPrint((CDictionary)_Token.Dictionary, _Item, iKey, eLang_t.Esh));

                // The document keeps no fixed details, so its client comes from the header's iClientId.
                Assert.Contains("Avi Cohen", File.ReadAllText(Path.Combine(PosExplorer.sDevicesDir, "Receipt1.txt")));
            }
            finally
            {
                PosExplorer.sDevicesDir = sOldDir;
            }
        }
    }
}
