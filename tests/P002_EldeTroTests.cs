/*
 * Unit tests pin down observable behaviour of the shared helper library. They cover fixed-width
 * text and amount formatting, coupon and ticket codes, flag-backed boolean properties, and round
 * trips through saved text, XML and encryption. The cache tests are the exception: one class
 * builds a throwaway local database, wires a database interface and a cache to each other, and
 * checks what the cache returns after rows are inserted or changed behind its back. Each test
 * class is independent and needs no call order beyond that constructor wiring.
 */
using System;
using System.Collections;
using EldeTro;
using Xunit;

namespace Enterprise.Tests
{
    public class P002_CStr
    {
        [Fact]
        public void Format_PadsZeroLeftAndTextRight_AndCutsToLength()
        {
            // Numbers are padded on the left with the fill text and strings on the right. Text
            // longer than the width keeps only its first characters, so "abcdef" at width 3
            // becomes "abc".
            Assert.Equal("00042", CStr.Format(42, 5, "0"));
            Assert.Equal("ab   ", CStr.Format("ab", 5, " "));
            Assert.Equal("abc", CStr.Format("abcdef", 3, " "));
        }

        [Fact]
        public void CreditCardNo_EncodeDecode_RoundTrip()
        {
            // The expected text is the input with a fixed marker inserted after the first four
            // digits. Decoding must strip exactly that marker to get the original number back.
            string s = CStr.EnCode_CreditCardNo("4580123412341234");
            Assert.Equal("4580#xyz123412341234", s);
            Assert.Equal("4580123412341234", CStr.DeCode_CreditCardNo(s));
        }

        [Fact]
        public void Format_NegativeAmountWithSign_HasItsSignOnlyInFront()
        {
            // The amount is written in hundredths: 12.5 becomes 1250, and a sign always takes the
            // first of the 8 places. That leaves 7 digits, so 1250 is zero-padded to 0001250
            // behind either '-' or '+'.
            Assert.Equal("-0001250", CStr.Format(-12.5m, 8, false));
            Assert.Equal("+0001250", CStr.Format(12.5m, 8, false));
        }

        [Fact]
        public void ParseXmlCompitible_EscapesForXml()
        {
            // The surrounding spaces are trimmed and &, < and > become entities. A null input
            // yields an empty string rather than an exception.
            Assert.Equal("a &amp; b &lt;c&gt;", CStr.ParseXmlCompitible(" a & b <c> "));
            Assert.Equal("", CStr.ParseXmlCompitible(null));
        }
    }

    public class P002_CMisc
    {
        [Fact]
        public void CouponSaleNumber_SplitsBackToItemRefAndValue()
        {
            string s = CMisc.CouponSaleNumber(12, eRefType_t2.AddsLine, 3456);
            // A suffix is appended before splitting, so the split must still recover the item, the
            // reference type and the value when extra text follows the number.
            var t = CMisc.CouponSaleSplit(s + "-1");
            Assert.Equal((short)12, t.Item1);
            Assert.Equal(eRefType_t2.AddsLine, t.Item2);
            Assert.Equal(3456, t.Item3);
        }

        [Fact]
        public void SetiMonthiDays_CountsWholeMonthsThenDays()
        {
            int iMonth = 0, iDays = 0;
            // Starting on 10 January, one whole month reaches 10 February, which is 31 days. That
            // leaves 45 - 31 = 14 days, hence 1 month and 14 days.
            CMisc.SetiMonthiDays(new DateTime(2024, 1, 10), 45, ref iMonth, ref iDays);
            Assert.Equal(1, iMonth);
            Assert.Equal(14, iDays);
        }

        [Fact]
        public void FillActiveDaysPeriods_JoinsConsecutiveActiveDays()
        {
            // Both lists go in as null by ref, so the method itself must create them.
            ArrayList lstStart = null, lstEnd = null;
            // Bit 1 + DayOfWeek: Friday (6) and Saturday (7).
            int iActive = (1 << 6) | (1 << 7);
            // 1 March 2024 is a Friday and 10 March a Sunday. Active Friday–Saturday pairs give
            // two periods, 1–2 March and 8–9 March; the trailing Sunday is not active.
            CMisc.FillActiveDaysPeriods(new DateTime(2024, 3, 1), new DateTime(2024, 3, 10), iActive, ref lstStart, ref lstEnd);
            Assert.Equal(2, lstStart.Count);
            Assert.Equal(new DateTime(2024, 3, 1), lstStart[0]);
            Assert.Equal(new DateTime(2024, 3, 2), lstEnd[0]);
            Assert.Equal(new DateTime(2024, 3, 8), lstStart[1]);
        }
    }

    public class P002_EzSerializer
    {
        public class Sample { public int Id; public string Name; }

        [Fact]
        public void SerializeDeserialize_RoundTrip()
        {
            var ser = new EzSerializer<Sample>();
            // Non-Latin text checks that characters survive the round trip under the UTF-8
            // declaration asserted next.
            string xml = ser.Serialize(new Sample { Id = 7, Name = "שלום" });
            Assert.Contains("utf-8", xml);
            var back = ser.Deserialize(xml) as Sample;
            Assert.Equal(7, back.Id);
            Assert.Equal("שלום", back.Name);
        }
    }

    public class P002_CCouponType
    {
        [Fact]
        public void WeekendAndMidWeek_AreExclusive_BothMeanAllWeek()
        {
            var c = new CCouponType();
            // Setting the weekend after mid-week clears mid-week, so the two never hold together.
            // The flag then equals the weekend bit alone.
            c.bMidWeek = true;
            c.bWeekend = true;
            Assert.True(c.bWeekend);
            Assert.False(c.bMidWeek);
            Assert.Equal((int)RalteRia.Data.Types.eCouponType_Flag_t.Weekend, c.iFlag);
            // All-week clears the weekend flag. Setting the weekend afterwards wins again, showing
            // the three are mutually exclusive.
            c.bAllWeek = true;
            Assert.True(c.bAllWeek);
            Assert.False(c.bWeekend);
            c.bWeekend = true;
            Assert.True(c.bWeekend);
        }

        [Fact]
        public void LinaAndExtra_FlagBits()
        {
            var c = new CCouponType();
            // The combined flag reads as its own state; it is not reported as the plain variant.
            c.bLina_And_Extra = true;
            Assert.True(c.bLina_And_Extra);
            Assert.False(c.bLina);
            c.bQuantitative = true;
            Assert.True((c.iFlag & (int)RalteRia.Data.Types.eCouponType_Flag_t.Quantitative) > 0);
        }
    }

    public class P002_CClient
    {
        [Fact]
        public void GenderFlags_UseClientFlagBits()
        {
            // Each boolean maps onto one bit of iFlag. Clearing the female bit leaves the
            // club-member bit untouched.
            var c = new CClient();
            c.bFemale = true;
            c.bClubMember = true;
            Assert.Equal((int)(eClientFlag.Female | eClientFlag.ClubMember), c.iFlag);
            c.bFemale = false;
            Assert.False(c.bFemale);
            Assert.True(c.bClubMember);
        }
    }

    public class P002_CResNightPriceList
    {
        [Fact]
        public void FromString_OfAnEmptyListsText_HasNoNights()
        {
            // The list is built with a null argument. The text of an empty list must parse back,
            // report success and leave no nights.
            var l = new CResNightPriceList(null);
            Assert.True(l.FromString(l.ToString()));
            Assert.Empty(l.lst);
        }
    }

    public class P002_CItem
    {
        [Fact]
        public void ChainStatus_SlaveUsesParentForClients_SelfMailKeepsOwnMail()
        {
            // As a slave, the item takes client data from its parent (1). With the self-mail bit,
            // mail and invoices stay on its own id (5).
            var i = new CItem { iItemId = 5, iParentItemId = 1, iChainStatus = (int)(eChainStatus_t.ItemSlave | eChainStatus_t.SelfEMailAddOnSlave) };
            Assert.True(i.bSlave);
            Assert.Equal((short)1, i.iClientItemId);
            Assert.Equal((short)5, i.iMailItemId);
            Assert.Equal((short)5, i.iInvoiceItemId);
            // Swapping the self-mail bit for chain invoicing moves both invoice and mail to the
            // parent.
            i.iChainStatus = (int)(eChainStatus_t.ItemSlave | eChainStatus_t.ChainInvoice);
            Assert.Equal((short)1, i.iInvoiceItemId);
            Assert.Equal((short)1, i.iMailItemId);
        }
    }

    public class P002_CMyEncryptString
    {
        [Fact]
        public void EncryptDecrypt_RoundTrip_AndKeyMatters()
        {
            string enc = CMyEncryptString.Encrypt("key-1", "4580 1234");
            Assert.NotEqual("4580 1234", enc);
            Assert.Equal("4580 1234", CMyEncryptString.Decrypt("key-1", enc));
            string wrong = null;
            // A wrong key may throw the caught cryptographic exception, which leaves null, or may
            // return other text. Either outcome passes the inequality below.
            try { wrong = CMyEncryptString.Decrypt("key-2", enc); } catch (System.Security.Cryptography.CryptographicException) { }
            Assert.NotEqual("4580 1234", wrong);
        }
    }

    public class P002_CSmsFriendlyLinkParams
    {
        [Fact]
        public void TicketCode_RoundTrip()
        {
            string s = CSmsFriendlyLinkParams.Encrypt_TicketCode(123, 4567, 98765);
            // The expected code holds the digits of 123 and 4567 but only 65 of the third
            // argument. That is why the third value decodes as 65, not 98765.
            Assert.Equal("3123654567", s);
            var t = CSmsFriendlyLinkParams.Decrypt_TicketCode(s);
            Assert.Equal((short)123, t.Item1);
            Assert.Equal(4567, t.Item2);
            Assert.Equal((short)65, t.Item3);
        }

        [Fact]
        public void OrderAndInvoiceIds_RoundTrip_ChecksumRejectsTampering()
        {
            var p = new CSmsFriendlyLinkParams();
            // The order id, line type, reservation line and signature flag must all survive one
            // encrypt/decrypt pass.
            var o = p.Decrypt_OrderId(p.Encrypt_OrderId(12, 98765, 1, 4321, true));
            Assert.Equal((short)12, o.iItemId);
            Assert.Equal(98765, o.iOrderId);
            Assert.Equal((short)1, o.iLineType);
            Assert.Equal(4321, o.iReservationLineId);
            Assert.True(o.bSignature);
            string inv = p.Encrypt_InvoiceId(12, 555, true);
            // The invoice is encrypted and decrypted with the same boolean option set to true, and
            // both ids come back as a tuple.
            Assert.Equal(Tuple.Create((short)12, 555), p.Decrypt_InvoiceId(inv, true));
            string bad = p.Encrypt_InvoiceId(12, 555);
            // Only the second-to-last character is flipped between 'a' and 'b'. Decryption must
            // then reject the text and return 0 as the invoice id.
            bad = bad.Substring(0, bad.Length - 2) + (bad[bad.Length - 2] == 'a' ? "b" : "a") + bad.Substring(bad.Length - 1);
            Assert.Equal(0, p.Decrypt_InvoiceId(bad).Item2);
        }
    }
    public class P002_BCExtra
    {
        /// <summary>
        /// Empty subclass that gives the test an instance of the base pricing type.
        /// </summary>
        class Extra : BCExtra { }

        [Fact]
        public void GetPrice_CategoryThenWeekendThenDiscount_ChildFallsBackToAdult()
        {
            var e = new Extra { cPrice = 100M, cWeekendDiff = 130M, eDebitType = eDebitType_t.PerPerson };
            e.lstPriceCategorys = new System.Collections.Generic.Dictionary<int, CExtraPriceCategory>
            {
                { 2, new CExtraPriceCategory { iCategoryId = 2, cPrice = 120M, cWeekendPrice = 150M } }
            };
            // Here a day's bit is 1 << DayOfWeek, so Saturday is bit 6. This differs from the 1 +
            // DayOfWeek convention used in the active-days test.
            int iSat = 1 << (int)DayOfWeek.Saturday;
            var sat = new DateTime(2024, 3, 2);
            // Category 2 on a weekend Saturday gives its weekend price 150. A discount of 10 then
            // yields 150 × 0.9 = 135.
            Assert.Equal(135M, e.GetPrice(2, 10, sat, iSat));
            // Sunday is not in the weekend mask, so category 2's weekday price 120 applies. The
            // child price falls back to this adult price.
            Assert.Equal(120M, e.GetChildPrice(2, 0, sat.AddDays(1), iSat));
            // Category 1 is not in the dictionary, so the item's own weekend price 130 is used.
            Assert.Equal(130M, e.GetPrice(1, 0, sat, iSat));
            // Without a date or weekend mask, the plain base price 100 applies.
            Assert.Equal(100M, e.GetPrice(1, 0));
        }
    }

    public class P002_SavedTexts
    {
        [Fact]
        public void Activity_RestoredFromItsText_KeepsALongTreatIdAndTheFieldsAfterIt()
        {
            // A treat id of 70000 is above the 16-bit range. The test checks that it and the
            // fields written after it survive the text round trip.
            var A = new EldeTro.Cache.xActivities { iItemId = 1, iAddsLineId = 5, dtStart = new DateTime(2026, 5, 10, 11, 0, 0), dtEnd = new DateTime(2026, 5, 10, 12, 0, 0),
                iTreatId = 70000, iWorkerId = 7, sRemark = "late", sGuestName = "Ruth Cohen" };
            var B = new EldeTro.Cache.xActivities();
            B.FromString(A.ToString());
            Assert.Equal(70000L, B.iTreatId);
            Assert.Equal((short)7, B.iWorkerId);
            Assert.Equal("Ruth Cohen", B.sGuestName);
        }

        [Fact]
        public void ManualPriceList_SavedWithoutLines_ReloadsWithoutLines()
        {
            var L = new CManualResPrice_List { lst = new ArrayList(), sGroupName = "Choir" };
            var Back = new CManualResPrice_List { lst = new ArrayList() };
            // A list saved with no lines must reload with no lines while still restoring the group
            // name.
            Back.FromString(L.ToString());
            Assert.Empty(Back.lst);
            Assert.Equal("Choir", Back.sGroupName);
        }
    }

    /// <summary>
    /// The caches of 002 as the program builds them (GalvaRix.Cache.CCache) over a local database.
    /// </summary>
    public class P002_Caches : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own temporary directory, named with a GUID and ending in a
        /// separator, so parallel runs do not share database files.
        /// </summary>
        readonly string _sDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "P002_Caches_" + Guid.NewGuid().ToString("N")) + System.IO.Path.DirectorySeparatorChar;
        readonly EZdb.CMdb _mdb;
        readonly EZdb.CDBInterface _dbi;
        readonly GalvaRix.Cache.CCache _Cache;

        public P002_Caches()
        {
            // Order matters: the cache needs the interface, and the interface is handed the cache
            // only after both exist. Its own queries can then go through the cache.
            _mdb = Shared.LocalDb(new EZMisc.CInfoToken { sDataDir = _sDir, iItemId = 1 });
            _dbi = new EZdb.CDBInterface(_mdb);
            _Cache = new GalvaRix.Cache.CCache(_dbi);
            _dbi.Cache = _Cache;
        }

        public void Dispose()
        {
            // The database is disposed before the directory is deleted so its files are released.
            // Any delete failure is ignored.
            _mdb.Dispose();
            try { System.IO.Directory.Delete(_sDir, true); } catch { }
        }

        [Fact]
        public void MealsPlan_OfALineWithoutPlan_HasNoLines()
        {
            Assert.Empty(_dbi.MealsPlan(1, 77));
        }

        [Fact]
        public void CleaningsLines_ALineCancelledAndMarkedDirty_IsGoneFromItsDay()
        {
            DateTime dt = DateTime.Today.AddDays(1);
            Shared.Ins(_mdb, "CleaningsLines", "iItemId", (short)1, "iLineId", 3, "dtDate", dt, "iLineStatus", 1, "iRoomId", 101, "iCleanId", 1);
            Assert.Single(_dbi.CleaningsLines(1, dt));

            // The row is changed directly in SQL, bypassing the cache. Only the MarkDirty call
            // that follows lets the next read drop the cancelled line.
            Assert.True(_mdb.ExecuteSQL("update CleaningsLines set iLineStatus = 0 where iLineId = 3"));
            _Cache.CleaningsLines.MarkDirty(1, 3, dt);
            Assert.Empty(_dbi.CleaningsLines(1, dt));
        }

        [Fact]
        public void Orders_AnOrderIdNotInTheDatabase_IsNoOrderOfToday()
        {
            // Asking for an unknown order id still returns an object. That order must not then
            // appear among today's orders.
            Assert.NotNull(_Cache.Orders.Get(1, 99, 0));
            Assert.Empty(_Cache.Orders.Get(1, DateTime.Today));
        }

        [Fact]
        public void ClientLight_OfAClientWithNoVatUnset_PaysVat()
        {
            // A database null in the no-VAT column must read as false, so the client pays VAT.
            Shared.Ins(_mdb, "Clients", "iItemId", (short)1, "iClientId", 5, "sFullName", "Guest", "bNoVat", DBNull.Value);
            Assert.False(_dbi.ClientLight(1, 5).bClientNoVat);
        }

        [Fact]
        public void GetCurrencyShortDesc_OfAnItemsOwnCurrency_IsItsCode()
        {
            Shared.Ins(_mdb, "Currencies", "iItemId", (short)1, "iCurrencyId", 5, "sShortDesc", "CHF");
            Assert.Equal("CHF", _dbi.GetCurrencyShortDesc(1, 5));
        }
    }

    public class P002_EzBarcode
    {
        [Fact]
        public void Generate_GivesJpegQrOf20PixelModules()
        {
            var b = new EzBarcode();
            b.Generate("https://secure.linkhost.example/C?1.2a");
            // The image width must be a whole number of 20-pixel modules.
            Assert.Equal(0, b.Image.Width % 20);
            byte[] jpg = Convert.FromBase64String(b.ImageAsString());
            // 0xFF 0xD8 is the JPEG start-of-image marker, proving the base64 text holds JPEG
            // data.
            Assert.Equal(0xFF, jpg[0]);
            Assert.Equal(0xD8, jpg[1]);
        }
    }
}
