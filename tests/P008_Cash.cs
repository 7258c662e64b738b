/*
 * Drives the cash-desk parts of the application against a fresh local database for each test:
 * restaurant table save and load, coupon checks and receipt, the cash register turning clicks on
 * extras into invoices, the paid-out path, the cash calculator's keying, and coupon import. The
 * constructor builds an offline token for user 3 under a unique temp directory, and Dispose closes
 * the database before deleting that directory. Several tests reach private fields and handlers
 * through reflection so forms can be driven without being shown. Tests that open the cash register
 * first add an item and a dictionary to the token.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using EldeTro;
using EZMisc;
using GarbeZa;
using GarbeZa.Forms;
using GalvaRix.Invoice;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>The cash register, the restaurant and the coupons of 008 (a signed-in token on a fresh local database).</summary>
    public class P008_Cash : IDisposable
    {
        readonly string _sDir = Path.Combine(Path.GetTempPath(), "P008_Cash_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        readonly CInfoToken _Token;
        readonly EZdb.CMdb _mdb;

        public P008_Cash()
        {
            // User 3 is the current user, and it later appears as iCouponRecievedBy on the
            // received order line.
            _Token = new CInfoToken { sDataDir = _sDir, iItemId = 1, iCurrUserId = 3, eAppMode = AppMode.OffLine };
            _mdb = Shared.LocalDb(_Token);
        }

        public void Dispose()
        {
            _mdb.Dispose();
            try { Directory.Delete(_sDir, true); } catch { }
        }

        [Fact]
        public void RestaurantTable_PaidBillIsKeptWithTheTable()
        {
            CRestTable Table = new CRestTable(_Token, _mdb, null) { iItemId = 1, iTableId = 4 };
            Table.Table_Info.iWaiterId = 2;
            Table.Table_Info.iDiners = 3;
            Table.Table_Info.dtCreated = new DateTime(2026, 6, 1, 19, 30, 0);
            // The bill carries one credit dish holding dish 7, so the table's saved form includes
            // nested lists as well as scalars.
            CTableBill Bill = new CTableBill { iClientId = 8, iInvoiceInternalKey = 15, iInvoiceId = 1015, cPaid = 120.5m, bPrinted = true };
            CFixedMenuDish Dish = new CFixedMenuDish();
            Dish.lst_Or_Dishes.Add(7);
            Bill.CreditDishes.lstDishes.Add(Dish);
            Table.Table_Info.Bills.Add(Bill);
            // The first InsUpd writes the table's row.
            Assert.True(Table.InsUpd());
            // Saved again (paid in full): the table's row is updated, not doubled.
            Bill.cPaid = 200m;
            // The second InsUpd on the same table must update that row; the count query below
            // checks that exactly one row exists for item 1, table 4.
            Assert.True(Table.InsUpd());
            Assert.Equal(1, _mdb.ExecuteIntScalar("select count(*) from RestaurantTblsStatus where iItemId = 1 and iTableId = 4"));

            // A separate CRestTable reads the row back, so the asserts check what was stored
            // rather than the in-memory object.
            CRestTable Back = new CRestTable(_Token, _mdb, null);
            Assert.True(Back.LoadFromDB(1, 4));
            Assert.Equal((short)2, Back.Table_Info.iWaiterId);
            Assert.Equal((short)3, Back.Table_Info.iDiners);
            CTableBill BackBill = (CTableBill)Assert.Single(Back.Table_Info.Bills);
            Assert.Equal(200m, BackBill.cPaid);
            Assert.Equal(15, BackBill.iInvoiceInternalKey);
            Assert.True(BackBill.bPrinted);
            // CreditDishes are compared by their string form, which must survive the save and load
            // unchanged.
            Assert.Equal(Bill.CreditDishes.ToString(), BackBill.CreditDishes.ToString());

            // A table with no row is free.
            Assert.True(Back.LoadFromDB(1, 5));
            Assert.Empty(Back.Table_Info.Bills);
        }

        [Fact]
        public void CouponRecieving_OwnCouponCheckedThenOrderLineMarkedReceived()
        {
            Assert.True(_mdb.ExecuteSQL("insert into Adds (iItemId, iLineId, iOrderId, iLineType, iReservationLineId, iExtraId, iQty, cUnitPrice, bCoupon, bCouponRecieved, iLineStatus) values (1, 40, 10, 0, 0, 7, 1, 80, 1, 0, 1)"));
            // The end dates are relative to today so the test does not age: coupon key 7 ends in
            // 30 days and key 8 ended yesterday.
            Assert.True(_mdb.ExecuteSQL(string.Format("insert into CouponLines (iItemId, iCouponInternalKey, iCouponId, sCouponNo, iStatus, dtValidEnd, dtCreated, iCreatedBy, iSeriesId, cValue) values (1, 7, 3, 'A7', 1, '{0:yyyy-MM-dd}', '2026-01-01', 3, 0, 80)", DateTime.Today.AddDays(30))));
            Assert.True(_mdb.ExecuteSQL(string.Format("insert into CouponLines (iItemId, iCouponInternalKey, iCouponId, sCouponNo, iStatus, dtValidEnd, dtCreated, iCreatedBy, iSeriesId, cValue) values (1, 8, 3, 'A8', 1, '{0:yyyy-MM-dd}', '2026-01-01', 3, 0, 80)", DateTime.Today.AddDays(-1))));

            using (CouponRecieving F = new CouponRecieving(_Token, _mdb, 1, 10, 0))
            {
                // Coupon key 7 is active and within its dates, so it passes.
                Assert.True(F.ValidMidaLiaCoupon(1, 7));
                // Past its end date, or already used (status 99), or unknown: refused.
                Assert.False(F.ValidMidaLiaCoupon(1, 8));
                // Key 9 has no row at all.
                Assert.False(F.ValidMidaLiaCoupon(1, 9));
                // Status 99 alone is enough to refuse key 7, even though its dates are still
                // valid.
                Assert.True(_mdb.ExecuteSQL("update CouponLines set iStatus = 99 where iCouponInternalKey = 7"));
                Assert.False(F.ValidMidaLiaCoupon(1, 7));

                Assert.True(F.SetRecieved(new Coupon { Room0_Extra1 = "1", iLineId = 40, iCouponItemId = 1, iCouponId = 3, sCouponNo = "A7" }));

                // A coupon type joined to an outside company (DTS) goes to that company; an own one has none.
                Assert.True(_mdb.ExecuteSQL("insert into tblJoins (iItemId, iLineId, iJoinType, iLeftId, iRightId, bActive) values (1, 1, 15, 5, 10, 1)"));
                // The join row of type 15 has coupon type 5 on its left, so CouponToCompany(5)
                // resolves to the external company value.
                Assert.Equal((int)eExternalCouponCompanies.DTS, F.CouponToCompany(5));
                // Coupon type 3 has no such join, and the call throws instead of returning a
                // value; the test accepts any exception.
                Assert.ThrowsAny<Exception>(() => F.CouponToCompany(3));
            }
            // The received flag, the coupon id and number, and the receiving user (the token's
            // user 3) all have to be stored on the same line.
            Assert.Equal(1, _mdb.ExecuteIntScalar("select count(*) from Adds where iItemId = 1 and iLineId = 40 and bCouponRecieved = 1 and iCouponId = 3 and sCouponNo = 'A7' and iCouponRecievedBy = 3"));
        }

        [Fact]
        public void CashRegister_SaleOfExtras_WritesItsInvoiceAndLines()
        {
            // The register needs the item and a dictionary on the token before it is created.
            CItem Item = new CItem { iItemId = 1, iInvoiceItemId = 1, iParentItemId = 1 };
            _Token.AddItem(Item);
            _Token.Dictionary = new CDictionary(new EZdb.CDBInterface(_mdb), eLang_t.Esh);
            // VAT is set to 17 for item 1.
            Assert.True(_mdb.SetParam(1, "cVat", "17"));
            // Extra 7 is an active coffee priced at 12.
            Assert.True(_mdb.ExecuteSQL("insert into ItemExtrasPriceList (iItemId, iExtraId, sDesc, cPrice, bActive, iDeptId, iSubDeptId, iDebitType, iExtraType) values (1, 7, 'Coffee', 12, 1, 2, 2, 0, 0)"));

            // Inv is typed as BCInvoice because FillInvoice takes the invoice by ref as that base
            // type.
            BCInvoice Inv = new CInvoiceOffLine(_Token, _mdb);
            using (CashRegister Reg = new CashRegister(_Token, 1, _mdb, eCashRegisterForm_t.WalkInCustomer))
            {
                // The department and extras lists are assigned and loaded by hand before any
                // click, so On_Click can find extra 7.
                Reg.lstDepts = new EZdb.CDeptsList(_Token);
                Reg.lstExtras = new GalvaRix.CExtrasList(new EZdb.CDBInterface(_mdb));
                Assert.True(Reg.lstExtras.LoadFromDB(1, 0, 1, eItemsType_t.All, eLang_t.Esh));
                // Two clicks on the extra's button: two lines of one coffee.
                Reg.On_Click("btExtra;7");
                Reg.On_Click("btExtra;7");
                // Each click adds its own line instead of raising the quantity of the first one.
                Assert.Equal(2, Reg.RetVal_ItemsList.Count);

                Inv.InvoiceType = eInvoiceType_t.InvoiceReciept;
                Assert.True(Reg.FillInvoice(Item, ref Inv, eInvoiceType_t.InvoiceReciept));
            }
            // DBInsert returns 1 because this is the first document on the fresh database.
            Assert.Equal(1, Inv.DBInsert(Item, Inv.lstInvoiceLines));
            // Two lines of 12 give a header amount of 24, which ExecuteScaler returns as text.
            Assert.Equal("24", _mdb.ExecuteScaler("select cAmount from InvoiceHeader where iItemId = 1 and iInvoiceInternalKey = 1"));
            // Both lines keep quantity 1 and refer to extra 7 through iItemInternalKey.
            Assert.Equal(2, _mdb.ExecuteIntScalar("select count(*) from InvoiceLines where iItemId = 1 and iInvoiceInternalKey = 1 and iItemInternalKey = 7 and iQty = 1"));
        }

        [Fact]
        public void CashRegister_CouponSale_InvoiceLineRefersToTheExtrasCouponType()
        {
            CItem Item = new CItem { iItemId = 1, iInvoiceItemId = 1, iParentItemId = 1 };
            _Token.AddItem(Item);
            _Token.Dictionary = new CDictionary(new EZdb.CDBInterface(_mdb), eLang_t.Esh);
            // Extra 9 is priced at 300, which lets the zero invoice amount below show that a
            // coupon sale carries no charge.
            Assert.True(_mdb.ExecuteSQL("insert into ItemExtrasPriceList (iItemId, iExtraId, sDesc, cPrice, bActive, iDeptId, iSubDeptId, iDebitType, iExtraType) values (1, 9, 'Spa', 300, 1, 2, 2, 0, 0)"));
            Assert.True(_mdb.ExecuteSQL("insert into CouponTypes (iItemId, iCouponId, sDesc, cCouponValue, bActive, iCouponCompanyId, iCouponType) values (1, 3, 'Spa voucher', 0, 1, 0, 0)"));
            // Coupon type 4 has no join row, so picking it instead of type 3 would fail the test.
            Assert.True(_mdb.ExecuteSQL("insert into CouponTypes (iItemId, iCouponId, sDesc, cCouponValue, bActive, iCouponCompanyId, iCouponType) values (1, 4, 'Other voucher', 0, 1, 0, 0)"));
            // This join of type 26 ties extra 9 on its left to coupon type 3 on its right.
            Assert.True(_mdb.ExecuteSQL("insert into tblJoins (iItemId, iLineId, iJoinType, iLeftId, iRightId, bActive) values (1, 1, 26, 9, 3, 1)"));

            BCInvoice Inv = new CInvoiceOffLine(_Token, _mdb);
            using (CashRegister Reg = new CashRegister(_Token, 1, _mdb, eCashRegisterForm_t.WalkInCustomer))
            {
                Reg.lstDepts = new EZdb.CDeptsList(_Token);
                Reg.lstExtras = new GalvaRix.CExtrasList(new EZdb.CDBInterface(_mdb));
                Assert.True(Reg.lstExtras.LoadFromDB(1, 0, 1, eItemsType_t.All, eLang_t.Esh));
                // A scanned coupon: extra 9, quantity 2, coupon number 5512 (the search).
                Reg.On_Click("btExtra;9;1;FULL;2;USE;5512");
                CCashRegItem Line = Assert.Single(Reg.RetVal_ItemsList);
                // The line takes its coupon type from the join, not from the scanned number.
                Assert.Equal((short)3, Line.iCouponId);
                Assert.Equal((short)2, Line.iQty);
                Assert.True(Reg.FillInvoice(Item, ref Inv, eInvoiceType_t.InvoiceReciept));
            }
            CInvoiceLine InvLine = Assert.Single(Inv.lstInvoiceLines);
            // The invoice line refers to the coupon: iRefId is the coupon type and iRefId2 is the
            // scanned number 5512.
            Assert.Equal(eRefType_t.Coupon, InvLine.eRefType);
            Assert.Equal(3, InvLine.iRefId);
            Assert.Equal(5512, InvLine.iRefId2);
            // The invoice amount is 0 even though extra 9 is priced at 300.
            Assert.Equal(0m, Inv.cAmount);
        }

        [Fact]
        public void CashRegister_PaidOut_OnReplica_LastInvoiceAlreadyLocal_IsNoLongerPending()
        {
            _Token.AddItem(new CItem { iItemId = 1, iInvoiceItemId = 1, iParentItemId = 1 });
            _Token.Dictionary = new CDictionary(new EZdb.CDBInterface(_mdb), eLang_t.Esh);
            // A local invoice header with internal key 6 already exists.
            Shared.Ins(_mdb, "InvoiceHeader", "iItemId", 1, "iInvoiceInternalKey", 6, "iInvoiceId", 6, "iInvoiceType", 1, "cAmount", 10m);
            using (CashRegister Reg = new CashRegister(_Token, 1, _mdb, eCashRegisterForm_t.WalkInCustomer))
            {
                // Setting the private field to 6 makes the register treat invoice 6 as the one it
                // last created.
                FieldInfo Key = typeof(CashRegister).GetField("_iLastCreated_InvoiceInternalKey", BindingFlags.NonPublic | BindingFlags.Instance);
                Key.SetValue(Reg, 6);
                // The mode is switched to online only after the register has been built.
                _Token.eAppMode = AppMode.OnLine;
                // The window paid-out opens (the amount, or the refusal) is closed as it comes.
                System.Windows.Forms.Timer Close = new System.Windows.Forms.Timer { Interval = 50 };
                Close.Tick += (s, e) => { foreach (System.Windows.Forms.Form f in System.Windows.Forms.Application.OpenForms) if (f.Modal) { f.Close(); return; } };
                Close.Start();
                Reg.On_Click("btPaidOut");
                // The timer is disposed once the click returns so it cannot close later forms.
                Close.Dispose();
                // A value of 0 means the register no longer holds invoice 6 as pending.
                Assert.Equal(0, Key.GetValue(Reg));
            }
        }

        /// <summary>
        /// The cash calculator keyed as a cashier keys it: keypad keys through filterKeys (1 = 97,
        /// 2 = 98, 3 = 99, 5 = 101, 7 = 103, + = 107, . = 110), its =, banknote and OK buttons
        /// through their click handlers; dResult is what OK hands the caller.
        /// </summary>
        [Fact]
        public void CashCalculator_ReturnsTheAmountTheCashierMade()
        {
            // A new dialog is made for each sequence so no state carries over between cases.
            // Integer keys go to filterKeys, and each string names a private button field and its
            // "_Click" handler. Those are looked up on DlgCashCalculator, where they are declared.
            Func<object[], decimal> Keyed = aKeys =>
            {
                using (DlgCalculator Dlg = new DlgCalculator(eDlgDigits_t.Calculator))
                {
                    foreach (object o in aKeys)
                    {
                        if (o is int)
                            Dlg.filterKeys((int)o);
                        else
                        {
                            string sButton = (string)o;
                            // The button's own field is passed as the sender, as a real click
                            // would pass it.
                            object Sender = typeof(DlgCashCalculator).GetField(sButton, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Dlg);
                            typeof(DlgCashCalculator).GetMethod(sButton + "_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Dlg, new[] { Sender, EventArgs.Empty });
                        }
                    }
                    // OK is always pressed last, with the dialog as the sender, and dResult is
                    // read after it.
                    typeof(DlgCashCalculator).GetMethod("btOK_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Dlg, new object[] { Dlg, EventArgs.Empty });
                    return Dlg.dResult;
                }
            };
            // 1 + 2 + 3: the second + finishes 1 + 2 first.
            Assert.Equal(6m, Keyed(new object[] { 97, 107, 98, 107, 99 }));
            // 12 + 3 = shows 15; a new number typed after it is the amount, not 12 + 7.
            Assert.Equal(7m, Keyed(new object[] { 97, 98, 107, 99, "bt_Equal", 103 }));
            // Banknotes 100 + 50: the 50 is the second operand, not added onto the 100 shown.
            Assert.Equal(150m, Keyed(new object[] { "bt100NIS", 107, "bt50NIS" }));
            // A lone point then +: the + is ignored and the 5 typed next makes 0.5.
            Assert.Equal(0.5m, Keyed(new object[] { 110, 107, 101 }));
        }

        [Fact]
        public void ImportCoupons_RowsOfOneNewCompany_MakeOneCompanyClient()
        {
            // The item has a parent id but no invoice item, which is enough for SignIn and the
            // import.
            _Token.AddItem(new CItem { iItemId = 1, iParentItemId = 1 });
            Shared.SignIn(_Token, _mdb);
            using (ImportCoupons F = new ImportCoupons { Company = eExternalCouponCompanies.DTS, mdb = _mdb, Token = _Token })
            {
                // Two rows of a DTS file whose company is not yet a client; what btUpdate saves.
                typeof(ImportCoupons).GetField("_ImportCoupon", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(F, new List<ImportCoupon>
                {
                    new ImportCoupon { Row = 0, CompanyName = "Sea Tours", Code = "A1", Desc = "Spa" },
                    new ImportCoupon { Row = 1, CompanyName = "Sea Tours", Code = "B2", Desc = "Dinner" },
                });
                // Import is invoked directly through reflection instead of through the form's
                // update button.
                typeof(ImportCoupons).GetMethod("Import", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(F, null);
            }
            // Two rows naming one new company must produce exactly one client.
            Assert.Equal(1, _mdb.ExecuteIntScalar("select count(*) from Clients where sFullName = 'Sea Tours'"));
            // Both coupon types point to that client through iCouponCompanyId.
            Assert.Equal(2, _mdb.ExecuteIntScalar("select count(*) from CouponTypes C inner join Clients L on L.iClientId = C.iCouponCompanyId where L.sFullName = 'Sea Tours'"));
        }
    }
}
