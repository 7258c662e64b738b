/*
 * Checks the cash register Z report, its reset and the revenue-by-invoice report on a local
 * database that each test instance builds in its own temp folder. The constructor seeds four
 * documents and their tender lines as raw SQL through Doc, so every test starts from the same
 * rows. RptZ calls EZInvoice.CData.sXmlRptZ and parses its XML so results can be checked with
 * XPath. CRptZResetList and dsRptRevenueByInv read those same rows. Dispose closes the database
 * and then removes the folder, ignoring any error from the delete.
 */
using System;
using System.Data;
using System.IO;
using System.Xml;
using EldeTro;
using EZdb;
using EZMisc;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>The cash register's Z report and Z reset (Form1Ext CashRegRptZ / btRptZReset_Reset hand them to EZInvoice) on a local database made by CMdb.Upgrade4.</summary>
    public class P005_RptZ : IDisposable
    {
        /// <summary>
        /// A new GUID per instance gives each xUnit test, which gets a fresh class instance, its
        /// own folder. The trailing separator lets paths be built by appending names.
        /// </summary>
        readonly string _sDir = Path.Combine(Path.GetTempPath(), "P005_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        readonly CInfoToken _Token = new CInfoToken();
        readonly CMdb _mdb;

        public P005_RptZ()
        {
            _Token.sDataDir = _sDir;
            // sDataDir is set first, so the database helper receives a token that already points
            // at this instance's folder.
            _mdb = Shared.LocalDb(_Token);
            // Register 2: an invoice, a receipt paid with two tenders, an invoice-receipt; register 3: a receipt.
            Doc(1, eInvoiceType_t.Invoice, 100, 2);
            // Each tender string is a "tenderId,amount" pair that Doc splits on the comma. Receipt
            // 2 is paid with 60 in tender 1 and 40 in tender 3, which adds up to its amount of
            // 100.
            Doc(2, eInvoiceType_t.Reciept, 100, 2, "1,60", "3,40");
            Doc(3, eInvoiceType_t.InvoiceReciept, 50, 2, "1,50");
            Doc(4, eInvoiceType_t.Reciept, 70, 3, "1,70");
        }

        /// <summary>
        /// Writes one InvoiceHeader row for item 1, with iKey as both internal key and invoice id,
        /// VAT 0 and the creation time taken from getdate(). It then writes one InvoiceTender row
        /// per tender, with line ids counting from 1 and cAmount equal to cLineAmount.
        /// </summary>
        void Doc(int iKey, eInvoiceType_t eType, decimal cAmount, int iCashRegistrNo, params string[] aTenders)
        {
            // Every insert is asserted, so a failed seed row stops the test in setup instead of
            // showing up later as a wrong total.
            Assert.True(_mdb.ExecuteSQL(string.Format("insert into InvoiceHeader (iItemId, iInvoiceInternalKey, iInvoiceId, iInvoiceType, cAmount, cVat, iCashRegistrNo, iHPIndex, dtCreated) values (1, {0}, {0}, {1}, {2}, 0, {3}, 0, getdate())",
                iKey, (int)eType, cAmount, iCashRegistrNo)));
            for (int i = 0; i < aTenders.Length; i++)
                Assert.True(_mdb.ExecuteSQL(string.Format("insert into InvoiceTender (iItemId, iInvoiceInternalKey, iLineId, iTenderId, iCurrency, cAmount, cLineAmount) values (1, {0}, {1}, {2}, 0, {3}, {3})",
                    iKey, i + 1, aTenders[i].Split(',')[0], aTenders[i].Split(',')[1])));
        }

        public void Dispose()
        {
            _mdb.Dispose();
            // Cleanup errors are swallowed so that removing the folder can never fail a test that
            // passed.
            try { Directory.Delete(_sDir, true); } catch { }
        }

        /// <summary>
        /// The callers vary the first and last key, the register number and the totals-only flag.
        /// Every other argument stays fixed, including the report dates and the Closure action
        /// type.
        /// </summary>
        XmlDocument RptZ(int iKey1, int iKey2, short iCashRegistrNo, bool bTotalOnly)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(EZInvoice.CData.sXmlRptZ(_Token, _mdb, false, 1, 1, 0, "RptZ", new DateTime(2001, 1, 1), new DateTime(2001, 1, 1), false,
                CalvoNix.eLocation_t.eMidaLia, iKey1, iKey2, iCashRegistrNo, GalvaRix.eCashRegHistory_ActionType_t.Closure, 0, bTotalOnly));
            return doc;
        }

        [Fact]
        public void RptZ_TotalsTheRegistersDocumentsAndTenders_AndTheResetClosesThem()
        {
            // Keys 1 to 3 on register 2 are exactly the invoice, the receipt and the
            // invoice-receipt. That gives three DocTypes nodes and three Docs nodes; key 4 belongs
            // to register 3.
            XmlDocument doc = RptZ(1, 3, 2, false);
            Assert.Equal(3, doc.SelectNodes("//DocTypes").Count);
            // Tender 1 totals 60 from key 2 plus 50 from key 3, which is 110. The value is parsed
            // invariantly and formatted with "0", so trailing decimals in the XML do not matter.
            Assert.Equal("110", decimal.Parse(doc.SelectSingleNode("//Tenders[iTenderId=1]/cAmount").InnerText, System.Globalization.CultureInfo.InvariantCulture).ToString("0"));
            // Only receipt 2 uses tender 3, so its total is 40.
            Assert.Equal("40", decimal.Parse(doc.SelectSingleNode("//Tenders[iTenderId=3]/cAmount").InnerText, System.Globalization.CultureInfo.InvariantCulture).ToString("0"));
            Assert.Equal(3, doc.SelectNodes("//Docs").Count);
            // With bTotalOnly set, the per-document Docs nodes are left out while the same range
            // is still reported.
            Assert.Equal(0, RptZ(1, 3, 2, true).SelectNodes("//Docs").Count);

            // The reset records a closure up to key 3; the next X report starts after it.
            EZInvoice.CRptZResetList Lst = new EZInvoice.CRptZResetList(_mdb, 1, 1);
            // No reset has been recorded yet, so the highest closed key is 0.
            Assert.Equal(0, Lst.getiMaxInvoiceInternalKey());
            Assert.True(Lst.ResetBy(null, 3));
            Assert.Equal(3, Lst.getiMaxInvoiceInternalKey());
            // The next report starts at the closed key plus 1, which is 4. SelectSingleNode reads
            // only the first Docs node, and here that is document 4 on register 3.
            XmlDocument docX = RptZ(Lst.getiMaxInvoiceInternalKey() + 1, 0, 0, false);
            Assert.Equal("4", docX.SelectSingleNode("//Docs/iInvoiceInternalKey").InnerText);
        }
        /// <summary>
        /// Invoice 1 gets lines, and credit 5 repeats its room line, so the room line's amounts
        /// cancel out. The exempt extra of 20 has no credit line and stays.
        /// </summary>
        [Fact]
        public void RevenueByInvoice_SplitsTaxableExemptAndVat_AndCreditsTakeItBack()
        {
            // Invoice 1: a room line 117 with VAT 17 and an exempt extra 20; a credit (key 5) of the room line.
            Assert.True(_mdb.ExecuteSQL("insert into InvoiceLines (iItemId, iInvoiceInternalKey, iLineId, iResItemId, iRefType, iItemInternalKey, iQty, cVat, cLineAmount, cLineAmount_NoVat) values (1, 1, 1, 1, 1, 5, 1, 17, 117, 100)"));
            Assert.True(_mdb.ExecuteSQL("insert into InvoiceLines (iItemId, iInvoiceInternalKey, iLineId, iResItemId, iRefType, iItemInternalKey, iQty, cVat, cLineAmount, cLineAmount_NoVat) values (1, 1, 2, 1, 2, 9, 1, 0, 20, 20)"));
            // The credit is created with register 0 and no tenders, so it adds nothing to the Z
            // report rows.
            Doc(5, eInvoiceType_t.InvoiceCredit, 117, 0);
            Assert.True(_mdb.ExecuteSQL("insert into InvoiceLines (iItemId, iInvoiceInternalKey, iLineId, iResItemId, iRefType, iItemInternalKey, iQty, cVat, cLineAmount, cLineAmount_NoVat) values (1, 5, 1, 1, 1, 5, 1, 17, 117, 100)"));

            // The date range is today because Doc stamps dtCreated with getdate().
            DataTable dt = EZInvoice.CData.dsRptRevenueByInv(_Token, _mdb, false, 1, "", DateTime.Today, DateTime.Today, eIncludeCouponsAndMimushim_t.No, false).Tables[0];
            Assert.Equal(3, dt.Rows.Count);
            // For the room line, the invoice's no-VAT 100 is cancelled by the credit's 100,
            // leaving 0. VAT nets the same way, 17 minus 17, on the next line.
            Assert.Equal(0m, Convert.ToDecimal(dt.Compute("sum(cSumHayav)", "iRefType = 1")));
            Assert.Equal(0m, Convert.ToDecimal(dt.Compute("sum(cSumVat)", "")));
            // Item 9 is the exempt line, with cLineAmount equal to cLineAmount_NoVat at 20 and no
            // credit line against it.
            Assert.Equal(20m, Convert.ToDecimal(dt.Compute("sum(cSumPatur)", "iItemInternalKey = 9")));
            Assert.Equal(1, Convert.ToInt32(dt.Select("iRefType = 2")[0]["bCashReg"]));

            // Settled only: documents with tender lines (the invoice-receipt, key 3; not invoice 1 nor the credit).
            Assert.True(_mdb.ExecuteSQL("insert into InvoiceLines (iItemId, iInvoiceInternalKey, iLineId, iResItemId, iRefType, iItemInternalKey, iQty, cVat, cLineAmount, cLineAmount_NoVat) values (1, 3, 1, 1, 2, 9, 1, 0, 50, 50)"));
            // Tender rows already exist from the constructor, so this is true before the report is
            // asked for settled documents only.
            Assert.True(EZInvoice.CData.Calc_bHasTenderLines(_mdb));
            // With the last flag set, only documents that have tender lines are counted. That
            // leaves the single line just added to invoice-receipt 3.
            Assert.Equal(1, EZInvoice.CData.dsRptRevenueByInv(_Token, _mdb, false, 1, "", DateTime.Today, DateTime.Today, eIncludeCouponsAndMimushim_t.No, true).Tables[0].Rows.Count);
        }
    }
}
