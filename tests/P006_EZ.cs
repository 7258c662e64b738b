/*
 * Tests CMdb running on SQLite, starting from a zero-byte file in a temp folder that each test
 * instance makes. Covered: the schema build and repair by Upgrade4, parameter storage per item and
 * global, dates and language-suffixed long values, and T-SQL written as the program writes it.
 * Also covered: named query files read by any case, translation and message fallbacks, loading
 * items into the token, and token events. The constructor creates the folder and the empty
 * database file before CMdb opens it, and Dispose closes the database before removing the folder.
 */
using System;
using System.Data;
using System.IO;
using EldeTro;
using EZdb;
using EZMisc;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>The local database (EZdb.CMdb over SQLite) on a zero-byte file in a temp folder, as CSettings.Init opens it.</summary>
    public class P006_EZ_Mdb : IDisposable
    {
        readonly string _sDir = Path.Combine(Path.GetTempPath(), "P006_EZ_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        readonly CInfoToken _Token = new CInfoToken();
        readonly CMdb _mdb;

        public P006_EZ_Mdb()
        {
            // The folder has to exist before the empty database file is written into it.
            Directory.CreateDirectory(_sDir);
            _Token.sDataDir = _sDir;
            // Only the path is set here; the one test that needs the folder creates it itself.
            _Token.sQueriesDir = Path.Combine(_sDir, "Queries");
            // sMdbPath is read after sDataDir is set, so the file lands in this test's folder.
            File.WriteAllBytes(_Token.sMdbPath, new byte[0]);
            _mdb = new CMdb(_Token, _sDir + "log.txt");
        }
        public void Dispose()
        {
            _mdb.Dispose();
            try { Directory.Delete(_sDir, true); } catch { }
        }

        [Fact]
        public void Upgrade4_CreatesTheSchemaOnAnEmptyFile_AndAddsMissingColumns()
        {
            // Before Upgrade4 there is no Items table, and ds returns null instead of throwing.
            Assert.Null(_mdb.ds("select * from Items where 1 = 2"));
            Assert.True(_mdb.Upgrade4());
            Assert.NotNull(_mdb.ds("select iItemId, sName, iChainStatus from Items where 1 = 2"));
            Assert.NotNull(_mdb.ds("select iOrderId, dtStart, cPrice, bPaid from Orders where 1 = 2"));
            // Adds an unrelated table and replaces Users with a single column, to see that a
            // second Upgrade4 copes with both.
            Assert.True(_mdb.ExecuteSQL("create table t2 (x int); drop table Users; create table Users (iItemId smallint)"));
            Assert.True(_mdb.Upgrade4());
            // The second Upgrade4 has added back the columns Users was missing.
            Assert.NotNull(_mdb.ds("select iUserId, sUserName from Users"));
            Assert.True(_mdb.Verify());
        }

        [Fact]
        public void Params_RoundTrip_PerItemGlobalDateAndLong()
        {
            _mdb.Upgrade4();
            // IsFirstRun is true until a parameter has been stored, as the later false shows.
            Assert.True(_mdb.IsFirstRun());
            Assert.Null(_mdb.GetParam("bPosPrinter"));
            Assert.True(_mdb.SetParam("bPosPrinter", true.ToString()));
            Assert.True(_mdb.SetParam(7, "iLang", "1"));
            // Setting the same key again overwrites it, so "2" is read back.
            Assert.True(_mdb.SetParam(7, "iLang", "2"));
            Assert.Equal("True", _mdb.GetParam("bPosPrinter"));
            Assert.Equal("2", _mdb.GetParam(7, "iLang"));
            // Item parameters are kept apart per item, so item 8 does not see item 7's value.
            Assert.Null(_mdb.GetParam(8, "iLang"));
            Assert.False(_mdb.IsFirstRun());

            DateTime dt = new DateTime(2024, 2, 29, 13, 45, 10);
            _mdb.SetParam("dtLastRepl", dt);
            // The date comes back with its seconds intact.
            Assert.Equal(dt, _mdb.GetdtParam("dtLastRepl"));
            // A missing date parameter returns a fixed default, not null.
            Assert.Equal(new DateTime(2000, 1, 1), _mdb.GetdtParam(7, "dtNever"));

            _mdb.SetParamLong(7, "ResForm_sTermLines_0", "plain");
            // The "_2" suffix is what Russian reads, just as iLang 2 returns Russian in the
            // translation test.
            _mdb.SetParamLong(7, "ResForm_sTermLines_0_2", "russian");
            Assert.Equal("russian", _mdb.GetParamLong(7, "ResForm_sTermLines_0", eLang_t.Russian));
            // French has no suffixed entry, so it falls back to the plain key.
            Assert.Equal("plain", _mdb.GetParamLong(7, "ResForm_sTermLines_0", eLang_t.French));
            // A missing long parameter reads as an empty string, not null.
            Assert.Equal("", _mdb.GetParamLong(8, "ResForm_sTermLines_0"));
        }

        [Fact]
        public void TSql_AsTheCodeWritesIt_RunsOnSqlite()
        {
            _mdb.Upgrade4();
            string sToday = DateTime.Today.ToString("yyyy-MM-dd");
            Assert.True(_mdb.ExecuteSQL("insert into Orders (iItemId, iOrderId, dtStart, sRemark) values (1, 10, '" + sToday + " 00:00:00', null)"));
            Assert.True(_mdb.ExecuteSQL("insert into Orders (iItemId, iOrderId, dtStart, sRemark) values (1, 11, '" + sToday + " 10:00:00', 'x')"));
            // dateadd and getdate are T-SQL functions, and here they put order 12 five days in the
            // past.
            Assert.True(_mdb.ExecuteSQL("insert into Orders (iItemId, iOrderId, dtStart, sRemark) values (1, 12, dateadd(d, -5, getdate()), '')"));

            // Order 10, at today's midnight, is after now minus one day and has a null remark.
            // Order 11's remark is "x" and order 12 is too old, so TOP 1 gives 10.
            Assert.Equal(10, _mdb.ExecuteIntScalar("SELECT TOP 1 iOrderId FROM Orders WHERE dtStart >= dateadd(day, -1, getdate()) AND isnull(sRemark, '') = '' ORDER BY iOrderId"));
            // Orders 10 and 11 are under two days old, and each row also runs the correlated TOP 1
            // subquery.
            Assert.Equal(2, _mdb.ds("select iOrderId, (select top 1 O2.iOrderId from Orders O2 where O2.iOrderId > O.iOrderId order by O2.iOrderId) as iNext from Orders O where datediff(dd, O.dtStart, getdate()) < 2").Tables[0].Rows.Count);
            // Counts five date boundaries from five days ago to today, whatever the time of day.
            Assert.Equal(5, _mdb.ExecuteIntScalar("select datediff(d, dtStart, '" + sToday + " 23:59:00') from Orders where iOrderId = 12"));
            // len and convert are T-SQL functions, and only order 11 matches both conditions.
            Assert.Equal("x", _mdb.ExecuteScaler("select sRemark from Orders where len(sRemark) = 1 and convert(int, '11') = iOrderId"));

            DataSet ds = _mdb.Fill("select count(*) as iCount from Orders where dtStart >= @start and iItemId = @iid",
                new[] { new EzSqlParam(SqlDbType.DateTime, DateTime.Today, "@start"), new EzSqlParam(SqlDbType.SmallInt, (short)1, "@iid") });
            // Orders 10 and 11 fall on or after today's midnight on item 1; order 12 is earlier.
            Assert.Equal(2, Convert.ToInt32(ds.Tables[0].Rows[0]["iCount"]));
            // Date columns come back as DateTime, not as text.
            Assert.IsType<DateTime>(_mdb.ds("select dtStart from Orders where iOrderId = 11").Tables[0].Rows[0]["dtStart"]);
            Assert.Null(_mdb.ds("select * from NoSuchTable"));
            // Failures are reported as null from ds and false from ExecuteSQL, not as exceptions.
            Assert.False(_mdb.ExecuteSQL("update NoSuchTable set x = 1"));
        }

        [Fact]
        public void SQLQuery_ReadsTheNamedQuery_WhateverTheCase()
        {
            Directory.CreateDirectory(_Token.sQueriesDir);
            File.WriteAllText(Path.Combine(_Token.sQueriesDir, "CSIVacancy.sql"), "select 1 /*Weekly and 2 Weekly*/ -- note\n~select 3");
            // The name differs in case from the file on disk.
            string sQuery = _mdb.SQLQuery("CSIVAcancy");
            Assert.Equal("select 3", sQuery.Split('~')[1]);
            // RemoveRemarks strips both the block remark and the "--" line remark, leaving "select
            // 1" once trimmed.
            Assert.Equal("select 1", _mdb.RemoveRemarks(sQuery.Split('~')[0]).Trim());
            // An unknown query name gives an empty string.
            Assert.Equal("", _mdb.SQLQuery("NoSuchQuery"));
        }

        [Fact]
        public void TranslateAndMsg_FallBackToEnglishThenTheKey()
        {
            _mdb.Upgrade4();
            _mdb.ExecuteSQL("insert into Dictionary (sKey, iLang, sTranslation) values ('Yes', 1, 'Yes!'), ('Yes', 2, 'Da')");
            _mdb.ExecuteSQL("insert into Msgs (iMsgId, iLang, sMsg) values (12, 1, 'Try again?')");
            // Russian has its own row, French falls back to English, and a key with no row comes
            // back as itself.
            Assert.Equal("Da", _mdb.Translate("Yes", eLang_t.Russian));
            Assert.Equal("Yes!", _mdb.Translate("Yes", eLang_t.French));
            Assert.Equal("Cancel", _mdb.Translate(true, "Cancel", eLang_t.Russian));
            Assert.Equal("Cancel", _mdb.Translate("Cancel", eLang_t.Esh));
            Assert.Equal("Try again?", _mdb.Msg(12, eLang_t.Russian));
            // A message missing in every language comes back as "Msg_" followed by its id.
            Assert.Equal("Msg_13", _mdb.Msg(13, eLang_t.Esh));
        }

        [Fact]
        public void Items_FillTheTokenList_AndItsShortcuts()
        {
            _mdb.Upgrade4();
            // Item 6 is a slave of item 5 with the ChainInvoice flag. Its parent, invoice and mail
            // items all resolve to 5 below.
            _mdb.ExecuteSQL("insert into Items (iItemId, sName, iParentItemId, iChainStatus, iLicenseType) values (5, 'Head', 0, 1, 2), (6, 'Slave', 5, " + (int)(eChainStatus_t.ItemSlave | eChainStatus_t.ChainInvoice) + ", 2)");
            // Logging in on item 5, the head item, makes this a head office station once the list
            // is loaded.
            _Token.iLoginItemId = 5;
            _mdb.RefreshTokenItemsList(_Token);
            Assert.Equal(2, _Token.lstItems.Count);
            Assert.True(_Token.bHeadOfficeStation);

            // Changing iItemId switches Item and the shortcuts derived from it to item 6.
            _Token.iItemId = 6;
            Assert.Equal("Slave", _Token.Item.sName);
            Assert.Equal(5, _Token.iParentItemId);
            Assert.Equal(5, _Token.iInvoiceItemId);
            Assert.Equal(5, _Token.iMailItemId);
            Assert.False(_Token.bHeadOffice);
            // An unknown item returns null from both the token and the database.
            Assert.Null(_Token.GetItem(9));
            Assert.Null(_mdb.GetItem(9));
        }

        [Fact]
        public void TokenEvents_ReachTheirHandlers()
        {
            string sGot = null;
            _Token.GeneralEvent.GeneralEvent_Event += (sDesc, sParam) => sGot = sDesc + "|" + sParam;
            _Token.GeneralEvent.RaiseEvent("btCheckOut", "1;2");
            bool? bShown = null;
            _Token.DisplayConnectToServer_Event.DisplayConnectToServer_Event += (bShow, bError) => bShown = bShow && !bError;
            // The handler stores bShow && !bError, so raising (true, false) gives true.
            _Token.DisplayConnectToServer_Event.RaiseEvent(true, false);
            Assert.Equal("btCheckOut|1;2", sGot);
            Assert.True(bShown);
        }
    }
}
