using System;
using System.Collections.Generic;
using System.Data;

using EldeTro;

namespace EZdb
{
    /// <summary>
    /// The data access of the business jobs: EldeTro.BCDBInterface over the local database (CMdb).
    /// Reads are queries on the local database; writes go to the central server (CWebService) when
    /// one was given and the application is on line, and to the local database otherwise.
    /// This piece holds the members of BCDBInterface.cs up to dsPaidPerOrderByLine.
    /// </summary>
    public partial class CDBInterface : BCDBInterface
    {
        /// <summary>
        /// Runs every query and every offline write. Its Token also decides bOnLine and gives
        /// GetCurrencySymbol its item id, so it must not be null once those are used.
        /// </summary>
        private CMdb _mdb;
        /// <summary>
        /// May be null. When it is, bOnLine is false and every write goes to the local tables.
        /// </summary>
        private CWebService _Service;

        /// <summary>
        /// Local-only use: with no service, bOnLine is always false.
        /// </summary>
        public CDBInterface(CMdb mdb) : this(mdb, null, null) { }

        public CDBInterface(CMdb mdb, CWebService Service) : this(mdb, Service, null) { }

        /// <summary>
        /// Only stores its arguments and checks nothing. The cache may be null.
        /// </summary>
        public CDBInterface(CMdb mdb, CWebService Service, EldeTro.Cache.BCCache Cache)
        {
            _mdb = mdb;
            _Service = Service;
            _Cache = Cache;
        }

        #region helpers

        /// <summary>True when writes go to the central server.</summary>
        private bool bOnLine
        {
            // All three must hold. A missing token or any mode other than OnLine means offline, so
            // writes go to the local database.
            get { return _Service != null && _mdb.Token != null && _mdb.Token.eAppMode == AppMode.OnLine; }
        }

        /// <summary>
        /// Picks the column type from the runtime value. Byte and short map to SmallInt, and
        /// decimal maps to Money. Any other type, including null, string and double, falls through
        /// to NVarChar.
        /// </summary>
        private static SqlDbType SqlType(object v)
        {
            if (v is DateTime) return SqlDbType.DateTime;
            if (v is bool) return SqlDbType.Bit;
            if (v is short || v is byte) return SqlDbType.SmallInt;
            if (v is int || v is Enum) return SqlDbType.Int;
            if (v is long) return SqlDbType.BigInt;
            if (v is decimal) return SqlDbType.Money;
            return SqlDbType.NVarChar;
        }

        /// <summary>Parameters from pairs: "@name", value, "@name2", value2 ...</summary>
        private static EzSqlParam[] Prms(object[] a)
        {
            // Integer division pairs the items up. Six items give three parameters, and a fifth
            // item without a partner is dropped.
            EzSqlParam[] p = new EzSqlParam[a.Length / 2];
            for (int i = 0; i < p.Length; i++)
            {
                object v = a[2 * i + 1];
                // Enum values are sent as their Int32 number, so SqlType then sees an int and
                // gives Int.
                if (v is Enum) v = Convert.ToInt32(v);
                // The type is chosen before null becomes DBNull.Value, so a null value goes as
                // NVarChar. A name slot that holds something other than a string throws
                // InvalidCastException.
                p[i] = new EzSqlParam(SqlType(v), v ?? DBNull.Value, (String)a[2 * i]);
            }
            return p;
        }

        /// <summary>A query; a failed one gives an empty table, as an empty result.</summary>
        private DataSet Q(String sql, params object[] a)
        {
            // If Fill gives null, or a set with no tables, one empty table is added. Callers can
            // then read Tables[0] and its Rows without a check, and get zero rows.
            DataSet ds = _mdb.Fill(sql, Prms(a));
            if (ds == null)
                ds = new DataSet();
            if (ds.Tables.Count == 0)
                ds.Tables.Add(new DataTable());
            return ds;
        }

        /// <summary>
        /// The caches take a row's key from its second column (and a second key from the third),
        /// typed as the key: the key columns are put there, as pairs "column", type.
        /// </summary>
        private static DataSet Keyed(DataSet ds, params object[] a)
        {
            // Only the first table is changed, in place, and the same DataSet is returned.
            DataTable t = ds.Tables[0];
            for (int i = 0; i < a.Length / 2; i++)
            {
                String sCol = (String)a[2 * i];
                Type tKey = (Type)a[2 * i + 1];
                // Work stops at the first pair whose column is absent, so later pairs are left out
                // too.
                if (!t.Columns.Contains(sCol))
                    break;
                // The copy is named after the source with "_Key" added; iAgentId gives
                // iAgentId_Key. Convert.ChangeType turns each value to the key type, so an Int64
                // id becomes Int32. A null stays DBNull, and a value that won't convert throws.
                DataColumn c = t.Columns.Add(sCol + "_Key", tKey);
                foreach (DataRow dr in t.Rows)
                    dr[c] = dr.IsNull(sCol) ? DBNull.Value : Convert.ChangeType(dr[sCol], tKey);
                // The first pair's column moves to index 1 and the second to index 2. For
                // dstblStatus that gives sTblName_Key at 1 and iStatusId_Key at 2, with the
                // original columns after them.
                c.SetOrdinal(i + 1);
            }
            return ds;
        }

        /// <summary>
        /// Gives the default view of the first table from Q, which always exists.
        /// </summary>
        private DataView V(String sql, params object[] a)
        {
            return Q(sql, a).Tables[0].DefaultView;
        }

        /// <summary>
        /// Returns whatever ExecuteSQL reports, passed on unchanged as the write methods' success
        /// flag.
        /// </summary>
        private bool X(String sql, params object[] a)
        {
            return _mdb.ExecuteSQL(sql, Prms(a));
        }

        private object S(String sql, params object[] a)
        {
            return _mdb.ExecuteScaler(sql, Prms(a));
        }

        private Int32 I(String sql, params object[] a)
        {
            object o = S(sql, a);
            // Both null and DBNull read as 0. A query that finds no row and a sum over nothing
            // look the same to callers.
            return (o == null || o is DBNull) ? 0 : Convert.ToInt32(o);
        }

        private Decimal C(String sql, params object[] a)
        {
            object o = S(sql, a);
            // Decimal version of I. No value, or a null sum, gives 0m.
            return (o == null || o is DBNull) ? 0m : Convert.ToDecimal(o);
        }

        /// <summary>Next free line id of a table for an item.</summary>
        private Int32 NextId(String sTbl, String sCol, Int16 iItemId)
        {
            // The next id is one more than the item's highest id, or 1 when it has none; ids 3, 4
            // and 9 give 10. Table and column names go into the SQL text, so callers pass fixed
            // names.
            return I("select ifnull(max(" + sCol + "), 0) + 1 from " + sTbl + " where iItemId = @iItemId", "@iItemId", iItemId);
        }

        /// <summary>
        /// A date range as [first day, day after the last day). A reservation line stays from dtStart
        /// to its last night dtEnd; a day use has dtEnd before dtStart, hence max(dtEnd, dtStart).
        /// </summary>
        private static DateTime D0(DateTime dt) { return dt.Date; }
        /// <summary>
        /// D0 gives the first day's midnight and D1 the next midnight after the last day. A start
        /// at 14:30 and an end at 09:00 three days later give [start day 00:00, day four 00:00), so
        /// every touched day counts whatever the time.
        /// </summary>
        private static DateTime D1(DateTime dt) { return dt.Date.AddDays(1); }

        #endregion helpers

        public override eWhichDB_t eWhichDB()
        {
            // Always reports the local database, whether or not writes go to the service.
            return eWhichDB_t.LocalDB;
        }

        /// <summary>
        /// Builds the item's place in a chain from its Items row. Bits of iChainStatus decide the
        /// flags; when no row is found every value stays 0.
        /// </summary>
        public override CWhoAmI dsWhoAmI(Int16 iItemId)
        {
            CWhoAmI r = new CWhoAmI();
            DataSet ds = dsItem(iItemId);
            Int16 iParent = 0, iRealParent = 0;
            Int32 iChain = 0;
            if (ds.Tables[0].Rows.Count > 0)
            {
                DataRow dr = ds.Tables[0].Rows[0];
                // A null parent or real parent reads as 0, meaning none. Convert.ToInt16 throws on
                // a value out of Int16 range.
                iParent = dr.IsNull("iParentItemId") ? (Int16)0 : Convert.ToInt16(dr["iParentItemId"]);
                iRealParent = dr.IsNull("iRealParentItemId") ? (Int16)0 : Convert.ToInt16(dr["iRealParentItemId"]);
                iChain = dr.IsNull("iChainStatus") ? 0 : Convert.ToInt32(dr["iChainStatus"]);
            }
            // An item counts as a son only when it has a parent and bit 2 of iChainStatus is set.
            // A parent without bit 2 gives a stand-alone item.
            bool bSon = iParent > 0 && (iChain & 2) > 0;
            r.iItemId = iItemId;
            // Bit 1 alone marks head office, whether or not there is a parent.
            r.bHeadOffice = (iChain & 1) > 0;
            r.bSlave = bSon;
            // A son takes its clients from the parent. With parent 7 and iChainStatus 2, the
            // clients item is 7.
            r.iClientsItemId = bSon ? iParent : iItemId;
            // With no parent, the item counts as its own parent, so this is never 0 unless iItemId
            // is 0.
            r.iParentItemId = iParent == 0 ? iItemId : iParent;
            r.iRealParentItemId = iRealParent;
            // A son invoices through its parent unless bit 8 is set. With parent 7, iChainStatus 2
            // gives 7, and iChainStatus 10 gives the item's own id.
            r.iInvoiceItemId = bSon && (iChain & 8) == 0 ? iParent : iItemId;
            return r;
        }

        public override DataSet dsItem(Int16 iItemId)
        {
            // Gives the item's row, or an empty table when it has none.
            return Q("select * from Items where iItemId = @iItemId", "@iItemId", iItemId);
        }

        public override eDBInterface_UserType_t eUserType
        {
            // Always Desktop for this class.
            get { return eDBInterface_UserType_t.Desktop; }
        }

        /// <summary>
        /// Only two switch names are known here. Both read the number from Args[1], so Args needs
        /// at least two elements, except for ResTerms, which takes null as "all terms".
        /// </summary>
        public override DataSet dsSwitch(Int16 iItemId, String sSwitch, String[] Args)
        {
            switch (sSwitch)
            {
                case "Sum_PackageLines":
                    // Gives one row with one column: price times quantity over the package's
                    // active lines, or 0 when there are none.
                    return Q("select ifnull(sum(cPrice * iQty), 0) from PackageLines where iItemId = @iItemId and iPackageId = @iPackageId and bActive = 1", "@iItemId", iItemId, "@iPackageId", Convert.ToInt32(Args[1]));
                case "ResTerms":
                    if (Args == null)
                        return Q("select * from ResTerms where iItemId = @iItemId", "@iItemId", iItemId);
                    return Q("select * from ResTerms where iItemId = @iItemId and ieLineType = @v", "@iItemId", iItemId, "@v", Convert.ToInt32(Args[1]));
            }
            // Any other switch name throws, so a misspelt name fails at once instead of giving an
            // empty table.
            throw new EzException("dsSwitch: unknown switch " + sSwitch);
        }

        public override DataSet dsParams(Int16 iItemId, String sParamName)
        {
            // A null or empty name becomes "", and the "@sParam = ''" test then returns every
            // parameter of the item. Columns are renamed to sParam, sValue and dtValue, and Keyed
            // puts sParam_Key at index 1.
            return Keyed(Q("select iItemId, sName as sParam, sValue, dtRepl as dtValue from Params where iItemId = @iItemId and (@sParam = '' or sName = @sParam)", "@iItemId", iItemId, "@sParam", sParamName ?? ""), "sParam", typeof(String));
        }

        public override String GetParam(String sParamName)
        {
            // Reads through CMdb, whatever the online state. Only the writes below look at
            // bOnLine.
            return _mdb.GetParam(sParamName);
        }

        public override String GetParamLong(Int16 iItemId, String sParamName)
        {
            return _mdb.GetParamLong(iItemId, sParamName);
        }

        public override String GetParamLong(Int16 iItemId, Int16 iLang, String sParamName)
        {
            // The Int16 language is cast to eLang_t before the CMdb call. The other long-parameter
            // overload passes no language.
            return _mdb.GetParamLong(iItemId, sParamName, (eLang_t)iLang);
        }

        public override void SetParam(Int16 iItemId, String sParamName, String sValue)
        {
            // Online, the service stores the parameter. Offline, CMdb writes it to the local
            // database.
            if (bOnLine)
                _Service.InsUpdItemParam(iItemId, sParamName, sValue);
            else
                _mdb.SetParam(iItemId, sParamName, sValue);
        }

        public override void SetParamLong(Int16 iItemId, Int16 iLang, String sParamName, String sValue)
        {
            // Same split as SetParam, with the language cast to eLang_t on the local path.
            if (bOnLine)
                _Service.InsUpdItemParamLong(iItemId, iLang, sParamName, sValue);
            else
                _mdb.SetParamLong(iItemId, sParamName, sValue, (eLang_t)iLang);
        }

        public override DataSet dsTranslate(Int16 iLang)
        {
            // Gives all key/translation pairs of one language. _Translate below looks up a single
            // key through CMdb instead.
            return Q("select sKey, sTranslation from Dictionary where iLang = @iLang", "@iLang", iLang);
        }

        public override String _Translate(String sKey, Int16 iLang)
        {
            // Single-key lookup through CMdb; the Int16 language is cast to eLang_t.
            return _mdb.Translate(sKey, (eLang_t)iLang);
        }

        public override String _Msg(Int32 iMsgId, Int16 iLang)
        {
            return _mdb.Msg(iMsgId, (eLang_t)iLang);
        }

        /// <summary>
        /// The three rate rows of item 0 are joined into one row and cast to real. If any of the
        /// three is missing, the inner joins give no row. dtDate only limits rows to those stored
        /// before the day after it; it does not pick older rates.
        /// </summary>
        public override DataSet dsExchangeRates(DateTime dtDate)
        {
            // The rates last fetched, as CMdb.SaveExchangeRates keeps them (Params cExchangeRate_1..3 of item 0).
            return Q("select cast(R1.sValue as real) as cExchangeRate_1, cast(R2.sValue as real) as cExchangeRate_2, cast(R3.sValue as real) as cExchangeRate_3 from Params R1 "
                + "inner join Params R2 on R2.iItemId = 0 and R2.sName = 'cExchangeRate_2' inner join Params R3 on R3.iItemId = 0 and R3.sName = 'cExchangeRate_3' "
                + "where R1.iItemId = 0 and R1.sName = 'cExchangeRate_1' and R1.dtRepl < @dtEnd", "@dtEnd", D1(dtDate));
        }

        public override bool UpdateOrder_ExchangeRate(Int16 iResItemId, Int32 iOrderId, Int16 iCurrency, Decimal cExchangeRate)
        {
            if (bOnLine)
                return _Service.UpdateOrder_ExchangeRate(iResItemId, iOrderId, iCurrency, cExchangeRate);
            // Offline, both currency and rate are written together. dtRepl and bForceOffLine are
            // set, as in the other local order and reservation updates here.
            return X("update Orders set iCurrency = @iCurrency, cExchangeRate = @cExchangeRate, dtRepl = @dtNow, bForceOffLine = 1 where iItemId = @iItemId and iOrderId = @iOrderId",
                "@iCurrency", iCurrency, "@cExchangeRate", cExchangeRate, "@dtNow", DateTime.Now, "@iItemId", iResItemId, "@iOrderId", iOrderId);
        }

        public override DataSet dsAgents(Int16 iParentItemId, Int16 iAgentId)
        {
            // Agent 0 lists every agent of the item. The left join keeps agents with no client
            // row, whose names then come back null. The client's full name appears twice, as
            // sFullName and as sName, and iAgentId_Key is Int32.
            return Keyed(Q("select A.*, C.sFullName, C.sFullName as sName from Agents A left join Clients C on C.iItemId = A.iItemId and C.iClientId = A.iClientId where A.iItemId = @iItemId and (@iAgentId = 0 or A.iAgentId = @iAgentId) order by C.sFullName",
                "@iItemId", iParentItemId, "@iAgentId", iAgentId), "iAgentId", typeof(Int32));
        }

        public override DataSet dsAdvertisers(Int16 iParentItemId, Int16 iAdvertiserId)
        {
            return Q("select * from Advertisers where iItemId = @iItemId and (@iAdvertiserId = 0 or iAdvertiserId = @iAdvertiserId) order by sDesc",
                "@iItemId", iParentItemId, "@iAdvertiserId", iAdvertiserId);
        }

        public override DataSet dsAgentsChartIncome(Int16 iItemId, DateTime dtStart, DateTime dtEnd)
        {
            // Counts and sums only orders with an agent and status 1 whose start falls in the day
            // range. The end day is included through D1.
            return Q("select O.iAgentId, sum(O.cPrice) as cPrice, count(*) as iOrders from Orders O where O.iItemId = @iItemId and O.iAgentId > 0 and O.iStatus = 1 and O.dtStart >= @dtStart and O.dtStart < @dtEnd group by O.iAgentId",
                "@iItemId", iItemId, "@dtStart", D0(dtStart), "@dtEnd", D1(dtEnd));
        }

        public override DataSet dsUsers(Int16 iParentItemId, Int32 iClerkId)
        {
            // The clerk id is matched against iUserId, and 0 lists all users. The key column is
            // Int16.
            return Keyed(Q("select * from Users where iItemId = @iItemId and (@iUserId = 0 or iUserId = @iUserId) order by sFullName",
                "@iItemId", iParentItemId, "@iUserId", iClerkId), "iUserId", typeof(Int16));
        }

        public override DataSet dsCountries(Int16 iLang, Int16 iCountryId)
        {
            // Country 0 lists every country of the language, sorted by description.
            return Q("select * from Countries where iLang = @iLang and (@iCountryId = 0 or iCountryId = @iCountryId) order by sDesc",
                "@iLang", iLang, "@iCountryId", iCountryId);
        }

        public override DataSet dstblStatus(Int16 iItemId, String sTblName, Int32 iStatusId)
        {
            // Two keys are added: sTblName_Key at index 1 and iStatusId_Key (Int16) at index 2.
            // Status 0 lists every status of the table.
            return Keyed(Q("select * from tblStatus where iItemId = @iItemId and sTblName = @sTblName and (@iStatusId = 0 or iStatusId = @iStatusId) order by iStatusId",
                "@iItemId", iItemId, "@sTblName", sTblName, "@iStatusId", iStatusId), "sTblName", typeof(String), "iStatusId", typeof(Int16));
        }

        public override DataSet dsCurrency(Int16 iItemId, Int16 iCurrency)
        {
            // Currency 0 lists all; iCurrencyId_Key is Int16.
            return Keyed(Q("select * from Currencies where iItemId = @iItemId and (@iCurrencyId = 0 or iCurrencyId = @iCurrencyId) order by iCurrencyId",
                "@iItemId", iItemId, "@iCurrencyId", iCurrency), "iCurrencyId", typeof(Int16));
        }

        public override DataSet dsCouponTypes(Int16 iItemId)
        {
            // Coupon id 0 means all coupon types of the item.
            return dsCouponTypes(iItemId, 0);
        }

        public override DataSet dsCouponTypes(Int16 iCouponItemId, Int16 iCouponId)
        {
            return Keyed(Q("select * from CouponTypes where iItemId = @iItemId and (@iCouponId = 0 or iCouponId = @iCouponId) order by sDesc",
                "@iItemId", iCouponItemId, "@iCouponId", iCouponId), "iCouponId", typeof(Int32));
        }

        public override DataSet dsCouponTypes_2(Int16 iCouponItemId, Int16 iCouponId)
        {
            // Same result as dsCouponTypes with the same arguments.
            return dsCouponTypes(iCouponItemId, iCouponId);
        }

        public override DataSet dsPriceLevels(Int16 iParentItemId)
        {
            // Price level 0 lists every level of the item.
            return dsPriceLevels(iParentItemId, 0);
        }

        public override DataSet dsPriceLevels(Int16 iParentItemId, Int16 iPriceLevel)
        {
            // iPriceLevel_Key is Int16, sorted by level.
            return Keyed(Q("select * from PriceLevels where iItemId = @iItemId and (@iPriceLevel = 0 or iPriceLevel = @iPriceLevel) order by iPriceLevel",
                "@iItemId", iParentItemId, "@iPriceLevel", iPriceLevel), "iPriceLevel", typeof(Int16));
        }

        public override DataSet dsTaxSettings(Int16 iItemId, Int32 iLineId)
        {
            return Q("select * from TaxSettings where iItemId = @iItemId and (@iLineId = 0 or iLineId = @iLineId) order by iLineId",
                "@iItemId", iItemId, "@iLineId", iLineId);
        }

        public override DataSet dsPackageHeader(Int16 iItemId, Int16 iPackageId)
        {
            // Package 0 lists every header; iPackageId_Key is Int16.
            return Keyed(Q("select * from PackageHeader where iItemId = @iItemId and (@iPackageId = 0 or iPackageId = @iPackageId)",
                "@iItemId", iItemId, "@iPackageId", iPackageId), "iPackageId", typeof(Int16));
        }

        public override DataSet dsPackageLines(Int16 iItemId, Int16 iPackageId)
        {
            // Two keys: iPackageId_Key as Int32 at index 1 and iIndex_Key as Int16 at index 2.
            // Lines are ordered by package, then index.
            return Keyed(Q("select * from PackageLines where iItemId = @iItemId and (@iPackageId = 0 or iPackageId = @iPackageId) order by iPackageId, iIndex",
                "@iItemId", iItemId, "@iPackageId", iPackageId), "iPackageId", typeof(Int32), "iIndex", typeof(Int16));
        }

        /// <summary>
        /// The base query ends inside its where clause, so each overload below appends " and ..."
        /// conditions. The left join keeps lines with no client, giving a null sFullName.
        /// </summary>
        private const String sCouponLines = "select CL.*, C.sFullName from CouponLines CL left join Clients C on C.iItemId = CL.iItemId and C.iClientId = CL.iClientId where CL.iItemId = @iItemId";

        public override DataSet dsCouponLines(Int16 iItemId, Int16 iCouponId, String sCouponNo)
        {
            // Both coupon type and number must match. The number is compared as given, as
            // NVarChar.
            return Q(sCouponLines + " and CL.iCouponId = @iCouponId and CL.sCouponNo = @sCouponNo", "@iItemId", iItemId, "@iCouponId", iCouponId, "@sCouponNo", sCouponNo);
        }

        public override DataSet dsCouponLines(Int16 iItemId, String sCouponNo)
        {
            return Q(sCouponLines + " and CL.sCouponNo = @sCouponNo", "@iItemId", iItemId, "@sCouponNo", sCouponNo);
        }

        public override DataSet dsCouponLines(Int16 iItemId, Int32 iCouponInternalKey)
        {
            // Finds a coupon line by its internal key.
            return Q(sCouponLines + " and CL.iCouponInternalKey = @iKey", "@iItemId", iItemId, "@iKey", iCouponInternalKey);
        }

        public override DataSet dsCouponLines_By_AddsLineId(Int16 iItemId, Int32 iAddsLineId)
        {
            // Finds the coupon lines tied to one extras line.
            return Q(sCouponLines + " and CL.iAddsLineId = @iAddsLineId", "@iItemId", iItemId, "@iAddsLineId", iAddsLineId);
        }

        public override DataSet dsCouponLinesLines(Int16 iItemId, Int32 iCouponInternalKey)
        {
            // Gives the sub-lines of one coupon line, ordered by iIndex.
            return Q("select * from CouponLinesLines where iItemId = @iItemId and iCouponInternalKey = @iKey order by iIndex", "@iItemId", iItemId, "@iKey", iCouponInternalKey);
        }

        public override String GetCurrencySymbol(Int16 iCurrency)
        {
            // Uses the token's item, so it needs _mdb.Token. The currency record from Currencies
            // gives the symbol.
            return Currencies(_mdb.Token.iItemId, iCurrency).sCurrencySymbol;
        }

        // An extra with its department, sub department and, for a package, the package's flags.
        private const String sExtraInfo = "select E.*, D.iParentDeptId, ifnull(SD.sDesc, '') as sSubDeptDesc, ifnull(P.bWithLina, 0) as bPackageWithRoom, ifnull(P.bVirtual, 0) as bPackageVirtual, "
            + "ifnull(P.bDynamic, 0) as bPackageDynamic, ifnull(P.bTicket, 0) as bPackageTicket from ItemExtrasPriceList E left join ExtrasDepartments D on D.iItemId = E.iItemId and D.iDeptId = E.iDeptId "
            + "left join ExtrasDepartments SD on SD.iItemId = E.iItemId and SD.iDeptId = E.iSubDeptId left join PackageHeader P on P.iItemId = E.iItemId and P.iPackageId = E.iPackageId and E.iPackageId > 0 where E.iItemId = @iItemId";

        public override DataSet dsExtraInfo(Int16 iItemId, Int16 iExtraId, DateTime dtRepl)
        {
            // Extra 0 lists all. A row with null dtRepl is compared as equal to dtRepl and so
            // always passes. Other rows pass only when changed at or after dtRepl.
            return Q(sExtraInfo + " and (@iExtraId = 0 or E.iExtraId = @iExtraId) and ifnull(E.dtRepl, @dtRepl) >= @dtRepl", "@iItemId", iItemId, "@iExtraId", iExtraId, "@dtRepl", dtRepl);
        }

        public override DataSet dsItemExtrasPriceList(Int16 iItemId)
        {
            // Ordered by iSort, then description; iExtraId_Key is Int32.
            return Keyed(Q(sExtraInfo + " order by E.iSort, E.sDesc", "@iItemId", iItemId), "iExtraId", typeof(Int32));
        }

        public override DataSet dsItemExtrasPriceList(Int16 iItemId, Int32 iExtraId)
        {
            return Keyed(Q(sExtraInfo + " and (@iExtraId = 0 or E.iExtraId = @iExtraId)", "@iItemId", iItemId, "@iExtraId", iExtraId), "iExtraId", typeof(Int32));
        }

        /// <summary>
        /// The flag goes as a Bit parameter. False lists active and inactive extras alike. No key
        /// column is added here.
        /// </summary>
        public override DataSet dsItemExtrasPriceList(Int16 iItemId, bool bOnlineSelling)
        {
            // Online selling offers the active extras only.
            return Q(sExtraInfo + " and (@b = 0 or E.bActive = 1) order by E.iSort, E.sDesc", "@iItemId", iItemId, "@b", bOnlineSelling);
        }

        public override DataSet dsExtrasList(Int16 iItemId, Int32 iExtraId)
        {
            // Same rows as dsItemExtrasPriceList for one extra, including the key column.
            return dsItemExtrasPriceList(iItemId, iExtraId);
        }

        /// <summary>
        /// Online, the service does the whole save and gives the id. Offline, the row is created if
        /// needed and then updated with only the flagged fields.
        /// </summary>
        public override Int16 InsUpdExtra(BCExtra Extra)
        {
            if (bOnLine)
                return _Service.InsUpdExtra(Extra);

            // An id of 0 or less asks for a new extra. With extras up to 12 for the item, the new
            // one gets 13.
            Int16 iExtraId = Extra.iExtraId > 0 ? Extra.iExtraId : (Int16)NextId("ItemExtrasPriceList", "iExtraId", Extra.iItemId);
            // The new row starts active with an empty description. The update below fills in
            // whatever the caller flagged.
            if (Extra.iExtraId <= 0)
                X("insert into ItemExtrasPriceList (iItemId, iExtraId, bActive, sDesc) values (@iItemId, @iExtraId, 1, '')", "@iItemId", Extra.iItemId, "@iExtraId", iExtraId);

            // Only the fields the caller set are written.
            List<object> a = new List<object> { "@iItemId", Extra.iItemId, "@iExtraId", iExtraId, "@dtNow", DateTime.Now };
            String sSet = "dtRepl = @dtNow";
            // Each flagged field adds ", col = @col" and its pair. Flags for sDesc and cPrice
            // alone give "dtRepl = @dtNow, sDesc = @sDesc, cPrice = @cPrice". Unflagged columns
            // keep their stored values.
            Action<bool, String, object> Set = (b, col, v) => { if (b) { sSet += ", " + col + " = @" + col; a.Add("@" + col); a.Add(v); } };
            Set(Extra.bSet_iDeptId, "iDeptId", Extra.iDeptId);
            Set(Extra.bSet_bActive, "bActive", Extra.bActive);
            Set(Extra.bSet_sDesc, "sDesc", Extra.sDesc);
            // Enum fields are stored as Int16 numbers.
            Set(Extra.bSet_eDebitType, "iDebitType", (Int16)Extra.eDebitType);
            // The cPrice column takes cBasePrice, and cChildPrice takes cBaseChildPrice.
            Set(Extra.bSet_cPrice, "cPrice", Extra.cBasePrice);
            Set(Extra.bSet_cChildPrice, "cChildPrice", Extra.cBaseChildPrice);
            Set(Extra.bSet_cWeekendDiff, "cWeekendDiff", Extra.cWeekendDiff);
            Set(Extra.bSet_eExtraType, "iExtraType", (Int16)Extra.eExtraType);
            Set(Extra.bSet_bIsActivity, "bIsActivity", Extra.bIsActivity);
            Set(Extra.bSet_iPackageId, "iPackageId", Extra.iPackageId);
            Set(Extra.bSet_cCost, "cCost", Extra.cCost);
            Set(Extra.bSet_bCostOnly, "bCostOnly", Extra.bCostOnly);
            Set(Extra.bSet_sRemark, "sRemark", Extra.sRemark);
            Set(Extra.bSet_bCPI, "bCPI", Extra.bCPI);
            Set(Extra.bSet_bTuristNoVat, "bTuristNoVat", Extra.bTuristNoVat);
            Set(Extra.bSet_iSubDeptId, "iSubDeptId", Extra.iSubDeptId);
            Set(Extra.bSet_sBarcode, "sBarcode", Extra.sBarcode);
            Set(Extra.bSet_iSort, "iSort", Extra.iSort);
            // The column is sCookOptions although the field is sBonCookOptions.
            Set(Extra.bSet_sBonCookOptions, "sCookOptions", Extra.sBonCookOptions);
            Set(Extra.bSet_iBonType, "iBonType", Extra.iBonType);
            Set(Extra.bSet_bFixedMenu, "bFixedMenu", Extra.bFixedMenu);
            Set(Extra.bSet_bNoCommissionToClerk, "bNoCommissionToClerk", Extra.bNoCommissionToClerk);
            Set(Extra.bSet_bByCouponOnly, "bByCouponOnly", Extra.bByCouponOnly);
            Set(Extra.bSet_bTiming, "bTiming", Extra.bTiming);
            Set(Extra.bSet_bProfitCenters, "bProfitCenters", Extra.bProfitCenters);
            Set(Extra.bSet_bPriceCategory, "bPriceCategory", Extra.bPriceCategory);

            // The update's success decides the result: the id, or 0. With no flags set, only
            // dtRepl changes.
            return X("update ItemExtrasPriceList set " + sSet + " where iItemId = @iItemId and iExtraId = @iExtraId", a.ToArray()) ? iExtraId : (Int16)0;
        }

        public override Int32 InsUpd_CouponType(EldeTro.CCouponType CouponType)
        {
            // Online, the service gets the fields one by one and its result is returned as is.
            if (bOnLine)
                return _Service.InsUpdCouponTypes(CouponType.iItemId, CouponType.iCouponId, CouponType.iCouponCompanyId, CouponType.sDesc, CouponType.cCouponValue, CouponType.bMyCoupons, CouponType.bActive,
                    CouponType.iCouponType, CouponType.iFlag, CouponType.sCouponCode, CouponType.dtStart, CouponType.dtEnd, CouponType.sBenefitId);

            // An id of 0 or less takes the next free id for the item.
            Int32 iCouponId = CouponType.iCouponId > 0 ? CouponType.iCouponId : NextId("CouponTypes", "iCouponId", CouponType.iItemId);
            // Deleting and then inserting replaces the whole row. Every column takes the object's
            // current value, not only changed ones.
            X("delete from CouponTypes where iItemId = @iItemId and iCouponId = @iCouponId", "@iItemId", CouponType.iItemId, "@iCouponId", iCouponId);
            bool b = X("insert into CouponTypes (iItemId, iCouponId, iCouponType, iCouponCompanyId, sDesc, bActive, cCouponValue, bMyCoupon, iFlag, dtStart, dtEnd, sCouponCode, sBenefitId, dtRepl) values (@iItemId, @iCouponId, @iCouponType, @iCouponCompanyId, @sDesc, @bActive, @cCouponValue, @bMyCoupon, @iFlag, @dtStart, @dtEnd, @sCouponCode, @sBenefitId, @dtNow)",
                "@iItemId", CouponType.iItemId, "@iCouponId", iCouponId, "@iCouponType", CouponType.iCouponType, "@iCouponCompanyId", CouponType.iCouponCompanyId, "@sDesc", CouponType.sDesc,
                "@bActive", CouponType.bActive, "@cCouponValue", CouponType.cCouponValue, "@bMyCoupon", CouponType.bMyCoupons, "@iFlag", CouponType.iFlag, "@dtStart", CouponType.dtStart,
                "@dtEnd", CouponType.dtEnd, "@sCouponCode", CouponType.sCouponCode, "@sBenefitId", CouponType.sBenefitId, "@dtNow", DateTime.Now);
            // Returns the id when the insert succeeded, else 0. The delete's result is not part of
            // this.
            return b ? iCouponId : 0;
        }

        public override DataSet dsExtrasDepartments_2(Int16 iItemId)
        {
            // Departments come sorted by parent first, so sub departments follow their parent's
            // group.
            return Q("select * from ExtrasDepartments where iItemId = @iItemId order by iParentDeptId, iSort, sDesc", "@iItemId", iItemId);
        }

        public override bool Res_Mark_Paid(Int16 iItemId, String sWhatToDo, Int32 iOrderId, Int32 iReservationsLineId, Int32[] aPaid_ReservationsLineIds)
        {
            // Online, success means the service returned a count above zero.
            if (bOnLine)
                return _Service.Res_Mark_Paid(iItemId, sWhatToDo, iOrderId, iReservationsLineId, aPaid_ReservationsLineIds) > 0;

            // Zero_ROOM: the line is unpaid; Zero_ALL_ROOMS: every line; Zero_RES: the order itself;
            // SET_PAID_RES: every line is paid; BY_ARRAY: the lines named (by iLineId) are paid, the others
            // not. The order is paid when all its active lines are.
            object[] a = { "@iItemId", iItemId, "@iOrderId", iOrderId, "@iLineId", iReservationsLineId, "@dtNow", DateTime.Now };
            // The shared tail ends inside the where clause and limits every update to the order's
            // room lines (iLineType 0). Cases add further " and ..." conditions after it.
            String sSet = "dtRepl = @dtNow, bForceOffLine = 1 where iItemId = @iItemId and iOrderId = @iOrderId and iLineType = 0";
            bool b = true;
            // Zero_RES, and any name not listed, leaves the lines alone with b still true. Only
            // the order update below then runs.
            switch (sWhatToDo)
            {
                case "Zero_ROOM": b = X("update Reservations set bPaid = 0, " + sSet + " and iLineId = @iLineId", a); break;
                case "Zero_ALL_ROOMS": b = X("update Reservations set bPaid = 0, " + sSet, a); break;
                // Only active lines (iLineStatus 1) are set paid; inactive ones keep their flag.
                case "SET_PAID_RES": b = X("update Reservations set bPaid = 1, " + sSet + " and iLineStatus = 1", a); break;
                case "BY_ARRAY":
                    // Every line is cleared first, so only the lines in the array end up paid.
                    // With a null or empty array, all lines stay unpaid.
                    b = X("update Reservations set bPaid = 0, " + sSet, a);
                    if (aPaid_ReservationsLineIds != null && aPaid_ReservationsLineIds.Length > 0)
                        b &= X("update Reservations set bPaid = 1, " + sSet + " and iLineId in (" + String.Join(",", Array.ConvertAll(aPaid_ReservationsLineIds, x => x.ToString())) + ")", a);
                    break;
            }
            // Zero_RES sets the order unpaid. Otherwise the count of active unpaid lines is
            // compared to 0, giving 1 or 0; an order with no active lines counts as paid. The
            // non-short-circuit & makes this update run even after a failed line update.
            return b & X("update Orders set bPaid = case when @sWhat = 'Zero_RES' then 0 else (select count(*) from Reservations R where R.iItemId = Orders.iItemId and R.iOrderId = Orders.iOrderId "
                + "and R.iLineType = Orders.iLineType and R.iLineStatus = 1 and ifnull(R.bPaid, 0) = 0) = 0 end, " + sSet, "@sWhat", sWhatToDo, "@iItemId", iItemId, "@iOrderId", iOrderId, "@dtNow", DateTime.Now);
        }

        // What an order needs (its room lines and extras, less the order's discount) and what its
        // invoices paid, in the shapes the payment marking reads; iResLineId 0 is the order's own
        // extras (no room line).
        private const String sNeedRooms = "select R.iResLineId, O.iCurrency, O.bPriceWithNoVat, ifnull(R.cPrice, 0) * (1 - @cDisc / 100) as cAmount from Reservations R "
            + "inner join Orders O on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType where R.iItemId = @iItemId and R.iOrderId = @iOrderId and R.iLineType = 0 and R.iLineStatus = 1";
        /// <summary>
        /// A null extra currency falls back to the order's currency. iReservationLineId 0 marks
        /// extras on the order itself. Unlike room lines, extras get no order discount.
        /// </summary>
        private const String sNeedAdds = "select ifnull(A.iResLineId, 0) as iResLineId, ifnull(A.iCurrency, O.iCurrency) as iCurrency, O.bPriceWithNoVat, ifnull(A.cAdds, 0) as cAmount, ifnull(A.iReservationLineId, 0) as iReservationLineId from Adds A "
            + "inner join Orders O on O.iItemId = A.iItemId and O.iOrderId = A.iOrderId and O.iLineType = A.iLineType where A.iItemId = @iItemId and A.iOrderId = @iOrderId and A.iLineType = 0 and A.iLineStatus = 1";
        // Invoice lines of the order; iRefType 1 is a room line, 2 an extra.
        private const String sPaid = "select IH.iInvoiceType, IH.iCurrency, IL.iRefType, ifnull(R.iResLineId, ifnull(A.iResLineId, 0)) as iResLineId, "
            + "ifnull(IL.cAmount, 0) * (case when IH.bPriceWithNoVat = 1 then 1 + ifnull(IH.cVat, 0) / 100 else 1 end) as cAmountIncVat, "
            + "ifnull(IL.cAmount, 0) / (case when IH.bPriceWithNoVat = 1 then 1 else 1 + ifnull(IH.cVat, 0) / 100 end) as cAmountNoVat "
            + "from InvoiceHeader IH inner join InvoiceLines IL on IL.iItemId = IH.iItemId and IL.iInvoiceInternalKey = IH.iInvoiceInternalKey "
            + "left join Reservations R on IL.iRefType = 1 and R.iItemId = IH.iResItemId and R.iLineId = IL.iRefId left join Adds A on IL.iRefType = 2 and A.iItemId = IH.iResItemId and A.iLineId = IL.iRefId "
            + "where IH.iResItemId = @iItemId and IH.iOrderId = @iOrderId and IH.bStatus = 1";

        /// <summary>
        /// Each switch name picks one query over the order's room lines, extras or invoices, all
        /// with the same parameter array. Names not listed throw EzException.
        /// </summary>
        public override DataSet dsResLines_Paid(String sSwitch, Int16 iItemId, Int32 iOrderId, Int16 iCountryCurrency, Decimal cResDiscountPercent)
        {
            // @cDisc is a percentage taken off room prices in sNeedRooms: cPrice 200 with 10 gives
            // 180. The receipt enum value splits receipts from other invoice types.
            object[] a = { "@iItemId", iItemId, "@iOrderId", iOrderId, "@cDisc", cResDiscountPercent, "@iReciept", (Int16)eInvoiceType_t.Reciept };
            // Totals over sPaid rows. cAmount repeats cAmountIncVat. When min and max currency are
            // equal, all invoices share one currency. With no rows, every column reads 0.
            String sTotal = "ifnull(sum(cAmountIncVat), 0) as cAmountIncVat, ifnull(sum(cAmountNoVat), 0) as cAmountNoVat, ifnull(sum(cAmountIncVat), 0) as cAmount, ifnull(min(iCurrency), 0) as iMinCurrency, ifnull(max(iCurrency), 0) as iMaxCurrency ";
            switch (sSwitch)
            {
                case "Order_iResLineId_List":
                    {
                        // One row per room line of the order, to add up into.
                        DataTable t = new DataTable();
                        t.Columns.Add("iResLineId", typeof(Int32));
                        t.Columns.Add("cInv", typeof(Decimal));
                        t.Columns.Add("cNeed", typeof(Decimal));
                        t.Columns.Add("bPaid", typeof(Boolean));
                        t.Columns.Add("iLineId", typeof(Int32));
                        // Gives one row per active room line, with zero amounts and bPaid false,
                        // for the caller to fill. No amounts are read here.
                        foreach (DataRow dr in Q("select iResLineId, iLineId from Reservations where iItemId = @iItemId and iOrderId = @iOrderId and iLineType = 0 and iLineStatus = 1 order by iResLineId", a).Tables[0].Rows)
                            t.Rows.Add(Convert.ToInt32(dr[0]), 0m, 0m, false, Convert.ToInt32(dr[1]));
                        DataSet ds = new DataSet();
                        ds.Tables.Add(t);
                        return ds;
                    }
                case "Need_Per_Order_Rooms":
                case "Paid_Per_Order_Rooms":
                    // Both names give the needed room amount after the discount, summed per
                    // currency and VAT mode.
                    return Q("select iCurrency, bPriceWithNoVat, ifnull(sum(cAmount), 0) as cAmount from (" + sNeedRooms + ") group by iCurrency, bPriceWithNoVat", a);
                case "Need_Per_Order_Adds":
                case "Paid_Per_Order_Adds":
                    // Splits the extras total into extras tied to a room line
                    // (cAmount_RoomsExtras) and extras on the order itself (cAmount_ResExtras);
                    // the two add up to cAmount.
                    return Q("select iCurrency, bPriceWithNoVat, ifnull(sum(cAmount), 0) as cAmount, ifnull(sum(case when iReservationLineId > 0 then cAmount else 0 end), 0) as cAmount_RoomsExtras, "
                        + "ifnull(sum(case when iReservationLineId > 0 then 0 else cAmount end), 0) as cAmount_ResExtras from (" + sNeedAdds + ") group by iCurrency, bPriceWithNoVat", a);
                case "Need_Per_Order_Group_by_Currency":
                    return Q("select iCurrency, ifnull(sum(cAmount), 0) as cAmount from (" + sNeedRooms + ") group by iCurrency", a);
                case "Adds_Group_by_Currency":
                    return Q("select iCurrency, ifnull(sum(cAmount), 0) as cAmount from (" + sNeedAdds + ") group by iCurrency", a);
                case "Paid_Per_Order":
                    // Only live invoices (bStatus 1) of the order, without receipts. A
                    // price-without-VAT invoice line of 100 at cVat 17 gives 117 with VAT and 100
                    // without. A VAT-included line of 117 gives 117 and 100.
                    return Q("select " + sTotal + "from (" + sPaid + " and IH.iInvoiceType <> @iReciept)", a);
                case "Paid_Per_Order_by_Reciepts":
                    // Same totals, from receipts only.
                    return Q("select " + sTotal + "from (" + sPaid + " and IH.iInvoiceType = @iReciept)", a);
                case "Paid_Per_Order_Group_by_Currency":
                    // Sums amounts with VAT per invoice currency, without receipts.
                    return Q("select iCurrency, ifnull(sum(cAmountIncVat), 0) as cAmount from (" + sPaid + " and IH.iInvoiceType <> @iReciept) group by iCurrency", a);
                case "dsInvRes":
                case "PaidPerRoom_by_Reciepts":
                case "dsInvAdds":
                case "Paid_Per_Adds_by_Reciepts":
                    {
                        // Two flags cover four names. dsInvAdds gives extras (iRefType 2) without
                        // receipts, and PaidPerRoom_by_Reciepts gives room lines (iRefType 1) from
                        // receipts only.
                        bool bRooms = sSwitch == "dsInvRes" || sSwitch == "PaidPerRoom_by_Reciepts";
                        bool bReciepts = sSwitch.EndsWith("_by_Reciepts");
                        return Q("select iResLineId, ifnull(sum(cAmountNoVat), 0) as cAmountNoVat, ifnull(sum(cAmountIncVat), 0) as cAmountIncVat from (" + sPaid
                            + " and IL.iRefType = " + (bRooms ? 1 : 2) + " and IH.iInvoiceType " + (bReciepts ? "=" : "<>") + " @iReciept) group by iResLineId", a);
                    }
                case "dsRes":
                    // Gives the need per room line, after the order discount.
                    return Q("select iResLineId, ifnull(sum(cAmount), 0) as cAmount from (" + sNeedRooms + ") group by iResLineId", a);
                case "dsAdds":
                    // Gives the need per room line for extras. Extras of the order itself gather
                    // under iResLineId 0.
                    return Q("select iResLineId, ifnull(sum(cAmount), 0) as cAmount from (" + sNeedAdds + ") group by iResLineId", a);
            }
            throw new EzException("dsResLines_Paid: unknown switch " + sSwitch);
        }

        public override DataSet dsResItemInfo(Int16 iItemId, Int16 iItemBranchId, Int16 iLang)
        {
            // Names fall back from branch, to the item's row in the requested language, to the
            // item's own row. sItemName_1 uses language 1. The branch join applies only when the
            // branch id is above 0. Phones, fax and iFlag skip the language row.
            return Q("select I.*, ifnull(B.sName, ifnull(L.sName, I.sName)) as sItemName, ifnull(L1.sName, I.sName) as sItemName_1, ifnull(B.sCityName, ifnull(L.sCityName, I.sCityName)) as sCityName, "
                + "ifnull(B.sTel1, I.sTel1) as sTel1, ifnull(B.sTel2, I.sTel2) as sTel2, ifnull(B.sFax, I.sFax) as sFax, ifnull(B.iFlag, I.iFlag) as iFlag "
                + "from Items I left join ItemsLang L on L.iItemId = I.iItemId and L.iLang = @iLang left join ItemsLang L1 on L1.iItemId = I.iItemId and L1.iLang = 1 "
                + "left join ItemBranches B on B.iItemId = I.iItemId and B.iItemBranchId = @iBranch and @iBranch > 0 where I.iItemId = @iItemId",
                "@iItemId", iItemId, "@iBranch", iItemBranchId, "@iLang", iLang);
        }

        public override DataSet dsResHeader(Int16 iItemId, Int32 iOrderId, Int16 iLineType)
        {
            // The full key is item, order and line type. Gives one row or an empty table.
            return Q("select * from Orders where iItemId = @iItemId and iOrderId = @iOrderId and iLineType = @iLineType", "@iItemId", iItemId, "@iOrderId", iOrderId, "@iLineType", iLineType);
        }

        public override DataSet dsResHeader(Int16 iItemId, DateTime dtStart)
        {
            // Gives orders touching one day: the whole of dtStart's day.
            return dsResHeader(iItemId, dtStart, dtStart);
        }

        public override DataSet dsResHeader(Int16 iItemId, DateTime dtStart, DateTime dtEnd)
        {
            // An order is kept when any of its lines overlaps the day range or its own start falls
            // inside it. For a range of days 5 to 7, a line from day 7 to day 9 overlaps, since it
            // starts before day 8's midnight and ends on or after day 5's.
            return Q("select O.* from Orders O where O.iItemId = @iItemId and exists (select 1 from Reservations R where R.iItemId = O.iItemId and R.iOrderId = O.iOrderId and R.iLineType = O.iLineType and R.dtStart < @dtEnd and max(R.dtEnd, R.dtStart) >= @dtStart) "
                + "or (O.iItemId = @iItemId and O.dtStart >= @dtStart and O.dtStart < @dtEnd)",
                "@iItemId", iItemId, "@dtStart", D0(dtStart), "@dtEnd", D1(dtEnd));
        }

        public override DataSet dsResLines(Int16 iItemId, Int32 iOrderId, Int16 iLineType)
        {
            // Lines are ordered by room line, then start.
            return Q("select * from Reservations where iItemId = @iItemId and iOrderId = @iOrderId and iLineType = @iLineType order by iResLineId, dtStart",
                "@iItemId", iItemId, "@iOrderId", iOrderId, "@iLineType", iLineType);
        }

        public override DataSet dsResLine(Int16 iItemId, Int32 iLineId)
        {
            // Finds a single reservation line by its id within the item.
            return Q("select * from Reservations where iItemId = @iItemId and iLineId = @iLineId", "@iItemId", iItemId, "@iLineId", iLineId);
        }

        public override DataSet dsResLines(Int16 iItemId, DateTime dtStart, DateTime dtEnd)
        {
            // Uses the same overlap test as dsResHeader, with lines of every status included.
            return Q("select * from Reservations where iItemId = @iItemId and dtStart < @dtEnd and max(dtEnd, dtStart) >= @dtStart order by dtStart",
                "@iItemId", iItemId, "@dtStart", D0(dtStart), "@dtEnd", D1(dtEnd));
        }

        /// <summary>
        /// Only active lines (iLineStatus 1) are given. The inner join drops lines whose order
        /// header is missing.
        /// </summary>
        public override DataSet dsResHeaderLines(Int16 iItemId, DateTime dtStart, DateTime dtEnd)
        {
            // Header and line come in one row: the line's columns, then the header's that the line lacks.
            return Q("select R.*, O.iPayClientId, O.iAgentId, O.iCurrency, O.iNights, O.iRooms, O.iPriceLevel, O.iResMode, O.cAgent, O.cAgentFixed, O.cAdds, O.sAdds, O.cVat, O.cExchangeRate, O.bPriceWithNoVat, O.bMonthly, O.iSalesSegment, O.iAdvertiserId, "
                + "O.iTariffType, O.iClerkId, O.iMarketingLineId, O.iOTH_HU, O.sAgentOrderId, O.sCCard, O.sPrivateRemark, O.sChnlRemark, O.sChnlInfoExt, O.iContactId, O.iCompanyId, O.iAgentContact, O.iActiveDays, O.cCommission, O.cCPI, O.cPropertyOwnerFixed, "
                + "O.cTax_0, O.cTax_1, O.cTax_2, O.iSelfCustFld_0, O.iSelfCustFld_1, O.iSelfCustFld_2 "
                + "from Reservations R inner join Orders O on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType "
                + "where R.iItemId = @iItemId and R.dtStart < @dtEnd and max(R.dtEnd, R.dtStart) >= @dtStart and R.iLineStatus = 1 order by R.dtStart",
                "@iItemId", iItemId, "@dtStart", D0(dtStart), "@dtEnd", D1(dtEnd));
        }

        public override DataSet dsResLines(Int16 iItemId, Int32 iSubItemId, DateTime dtStart, DateTime dtEnd)
        {
            // Sub item 0 lists lines of every sub item in the range.
            return Q("select * from Reservations where iItemId = @iItemId and (@iSubItemId = 0 or iSubItemId = @iSubItemId) and dtStart < @dtEnd and max(dtEnd, dtStart) >= @dtStart order by dtStart",
                "@iItemId", iItemId, "@iSubItemId", iSubItemId, "@dtStart", D0(dtStart), "@dtEnd", D1(dtEnd));
        }

        /// <summary>
        /// The base query ends inside its where clause for the overloads to extend. The left join
        /// keeps extras lines whose extra was removed, with null type and description.
        /// </summary>
        private const String sAdds = "select A.*, E.iExtraType, E.sDesc as sExtraDesc from Adds A left join ItemExtrasPriceList E on E.iItemId = A.iItemId and E.iExtraId = A.iExtraId where A.iItemId = @iItemId";

        public override DataSet dsAdds(Int16 iItemId, Int32 iOrderId, Int16 iLineType)
        {
            // Extras of one order and line type, ordered by value date and then line id.
            return Q(sAdds + " and A.iOrderId = @iOrderId and A.iLineType = @iLineType order by A.dtValue, A.iLineId", "@iItemId", iItemId, "@iOrderId", iOrderId, "@iLineType", iLineType);
        }

        public override DataSet dsAdds(Int16 iItemId, Int32 iLineId)
        {
            // A single extras line by its line id.
            return Q(sAdds + " and A.iLineId = @iLineId", "@iItemId", iItemId, "@iLineId", iLineId);
        }

        public override DataSet dsAdds(Int16 iItemId, DateTime dtValue)
        {
            // Gives extras valued on one whole day.
            return dsAdds(iItemId, dtValue, dtValue);
        }

        public override DataSet dsAdds(Int16 iItemId, DateTime dtStart, DateTime dtEnd)
        {
            // dtValue must fall in the half-open day range, so the whole end day counts.
            return Q(sAdds + " and A.dtValue >= @dtStart and A.dtValue < @dtEnd order by A.dtValue, A.iLineId", "@iItemId", iItemId, "@dtStart", D0(dtStart), "@dtEnd", D1(dtEnd));
        }

        public override DataSet dsResLinesLines(Int16 iItemId, Int32 iOrderId, eOrderLineType_t eLineType, Int16 iRLLLineType)
        {
            // The order is reached through the reservation line each sub-line belongs to.
            // Sub-lines of one kind are given.
            return Q("select RLL.* from ResLinesLines RLL inner join Reservations R on R.iItemId = RLL.iItemId and R.iLineId = RLL.iReservationLineId where RLL.iItemId = @iItemId and R.iOrderId = @iOrderId and R.iLineType = @iLineType and RLL.iLineType = @iRLLLineType order by RLL.iLineId",
                "@iItemId", iItemId, "@iOrderId", iOrderId, "@iLineType", (Int16)eLineType, "@iRLLLineType", iRLLLineType);
        }

        public override DataSet dsResLinesLines(Int16 iItemId, Int32 iReservationsLineId, Int16 iRLLLineType)
        {
            // Gives sub-lines of one kind for a single reservation line.
            return Q("select * from ResLinesLines where iItemId = @iItemId and iReservationLineId = @iResLineId and iLineType = @iRLLLineType order by iLineId",
                "@iItemId", iItemId, "@iResLineId", iReservationsLineId, "@iRLLLineType", iRLLLineType);
        }

        public override DataSet dsResLinesLines(Int16 iItemId, Int32 iReservationsLineId)
        {
            // Gives every kind for the line, grouped by kind.
            return Q("select * from ResLinesLines where iItemId = @iItemId and iReservationLineId = @iResLineId order by iLineType, iLineId",
                "@iItemId", iItemId, "@iResLineId", iReservationsLineId);
        }

        public override DataSet dsItems(Int16 iItemId)
        {
            // Gives the item's own row together with the rows of items whose parent it is.
            return Q("select * from Items where iItemId = @iItemId or iParentItemId = @iItemId", "@iItemId", iItemId);
        }

        public override DataSet dsCntrRooms(Int16 iItemId)
        {
            // The left join keeps rooms with no pricing sub item, with a null sSubItemName.
            return Q("select C.*, S.sName as sSubItemName from CntrRooms C left join SubItems S on S.iItemId = C.iItemId and S.iSubItemId = C.iPriceSubItemId where C.iItemId = @iItemId order by C.iSort", "@iItemId", iItemId);
        }

        public override DataSet dsSubItems(Int16 iItemId, Int16 iItemBranchId, Int32 iSubItemId)
        {
            // Branch 0 and sub item 0 each mean any. iSubItemId_Key is Int32.
            return Keyed(Q("select S.* from SubItems S where S.iItemId = @iItemId and (@iBranch = 0 or S.iItemBranchId = @iBranch) and (@iSubItemId = 0 or S.iSubItemId = @iSubItemId) order by S.iSort, S.iSubItemId",
                "@iItemId", iItemId, "@iBranch", iItemBranchId, "@iSubItemId", iSubItemId), "iSubItemId", typeof(Int32));
        }

        public override String SubItemName(Int16 iItemId, Int32 iSubItemId, eLang_t eLang)
        {
            // The name in the requested language wins, else the sub item's own name.
            object o = S("select ifnull(L.sName, S.sName) from SubItems S left join SubItemsLang L on L.iItemId = S.iItemId and L.iSubItemId = S.iSubItemId and L.iLang = @iLang where S.iItemId = @iItemId and S.iSubItemId = @iSubItemId",
                "@iItemId", iItemId, "@iSubItemId", iSubItemId, "@iLang", (Int16)eLang);
            // An unknown sub item gives an empty string, not null.
            return o == null || o is DBNull ? "" : o.ToString();
        }

        public override Int32 Upsert_SubItem(CSubItemDetails SI)
        {
            if (bOnLine)
                return _Service.Upsert_SubItem(SI);

            // An id of 0 or less takes the next free id for the item.
            Int32 iSubItemId = SI.iSubItemId > 0 ? SI.iSubItemId : NextId("SubItems", "iSubItemId", SI.iItemId);
            // Like the coupon types, the row is deleted and inserted again with every column from
            // SI.
            X("delete from SubItems where iItemId = @iItemId and iSubItemId = @iSubItemId", "@iItemId", SI.iItemId, "@iSubItemId", iSubItemId);
            bool b = X("insert into SubItems (iItemId, iSubItemId, iStandardPersons, iMaxPersons, iMaxAdults, iMaxChilds, iMaxInfants, iResFormDefaultAdults, iSort, iItemBranchId, sName, sResFormName, sColor, bAllowOverBooking, cPropertyOwnerPercent, bHide, bDorm, bMngByBed, bExcStat, iQty, iFlag, sName_1, dtRepl) "
                + "values (@iItemId, @iSubItemId, @iStandardPersons, @iMaxPersons, @iMaxAdults, @iMaxChilds, @iMaxInfants, @iResFormDefaultAdults, @iSort, @iItemBranchId, @sName, @sResFormName, @sColor, @bAllowOverBooking, @cPropertyOwnerPercent, @bHide, @bDorm, @bMngByBed, @bExcStat, @iQty, @iFlag, @sName_1, @dtNow)",
                "@iItemId", SI.iItemId, "@iSubItemId", iSubItemId, "@iStandardPersons", SI.iStandardPersons, "@iMaxPersons", SI.iMaxPersons, "@iMaxAdults", SI.iMaxAdults, "@iMaxChilds", SI.iMaxChilds,
                "@iMaxInfants", SI.iMaxInfants, "@iResFormDefaultAdults", SI.iResFormDefaultAdults, "@iSort", SI.iSort, "@iItemBranchId", SI.iItemBranchId, "@sName", SI.sName, "@sResFormName", SI.sResFormName,
                "@sColor", SI.sColor, "@bAllowOverBooking", SI.bAllowOverBooking, "@cPropertyOwnerPercent", SI.cPropertyOwnerPercent, "@bHide", SI.bHide, "@bDorm", SI.bDorm, "@bMngByBed", SI.bMngByBed,
                "@bExcStat", SI.bExcStat, "@iQty", SI.iQty, "@iFlag", SI.iFlag, "@sName_1", SI.sName_1, "@dtNow", DateTime.Now);
            // Returns the id on a successful insert, else 0.
            return b ? iSubItemId : 0;
        }

        public override DataSet dsRooms(Int16 iItemId, Int16 iItemBranchId, Int32 iSubItemId, Int16 iRoomId)
        {
            // The inner join drops room names whose sub item is missing. The sub item's name
            // appears as both sName and sDesc. Zero filters mean any.
            return Q("select N.*, S.sName, S.bDorm, S.bMngByBed, S.iQty, S.iItemBranchId, S.sName as sDesc from tblSIRoomsNames N inner join SubItems S on S.iItemId = N.iItemId and S.iSubItemId = N.iSubItemId "
                + "where N.iItemId = @iItemId and (@iBranch = 0 or S.iItemBranchId = @iBranch) and (@iSubItemId = 0 or N.iSubItemId = @iSubItemId) and (@iRoomId = 0 or N.iRoomId = @iRoomId) order by S.iSort, N.iSort, N.iRoomId",
                "@iItemId", iItemId, "@iBranch", iItemBranchId, "@iSubItemId", iSubItemId, "@iRoomId", iRoomId);
        }

        public override DataView dvItemBranches(Int16 iItemId, Int16 iItemBranchId)
        {
            // Gives the default view of the first table from dsItemBranches.
            return dsItemBranches(iItemId, iItemBranchId).Tables[0].DefaultView;
        }

        public override bool UpdReservation_iRoomStatus(Int16 iItemId, Int32 iReservationsLineId, eOrderLineType_t eLineType, Int32 iOrderId, Int32 iResLineId, Int16 iRoomStatus, bool bHistory, Int16 iUpdateBy)
        {
            if (bOnLine)
                return _Service.UpdReservation_iRoomStatus(iItemId, iReservationsLineId, iOrderId, eLineType, iResLineId, iRoomStatus, iUpdateBy, bHistory) > 0;
            // A zero line id or room line id widens the update. Both zero marks every line of the
            // order and line type.
            return X("update Reservations set iRoomStatus = @iRoomStatus, iUpdateBy = @iUpdateBy, dtUpdate = @dtNow, dtRepl = @dtNow, bForceOffLine = 1 where iItemId = @iItemId and iOrderId = @iOrderId and iLineType = @iLineType "
                + "and (@iLineId = 0 or iLineId = @iLineId) and (@iResLineId = 0 or iResLineId = @iResLineId)",
                "@iRoomStatus", iRoomStatus, "@iUpdateBy", iUpdateBy, "@dtNow", DateTime.Now, "@iItemId", iItemId, "@iOrderId", iOrderId, "@iLineType", (Int16)eLineType, "@iLineId", iReservationsLineId, "@iResLineId", iResLineId);
        }

        public override bool SetRoomReceptionStatus(Int16 iItemId, Int32 iReservationsLineId, Int16 iRoomId, eRoomReceptionStatus_t eRoomReceptionStatus, DateTime dtNow)
        {
            if (bOnLine)
                return _Service.SetRoomReceptionStatus(iItemId, iReservationsLineId, iRoomId, eRoomReceptionStatus, dtNow);

            // One row per room keeps its last reception action and when each action happened.
            String sCol = eRoomReceptionStatus == eRoomReceptionStatus_t.CheckIn ? "dtCheckIn" : eRoomReceptionStatus == eRoomReceptionStatus_t.CheckOut ? "dtCheckOut" : "dtMarkReception";
            object[] a = { "@iItemId", iItemId, "@iRoomId", iRoomId, "@iLineId", iReservationsLineId, "@iLastAction", (Int16)eRoomReceptionStatus, "@dtNow", dtNow };
            // Creates the room's row first when it is absent, so the update below always has a
            // row. Columns not set here keep their earlier values.
            if (I("select count(*) from RoomReceptionInfo where iItemId = @iItemId and iRoomId = @iRoomId", a) == 0)
                X("insert into RoomReceptionInfo (iItemId, iRoomId) values (@iItemId, @iRoomId)", a);
            // Success follows the update alone. The count and insert results do not enter it.
            return X("update RoomReceptionInfo set iReservationsLineId = @iLineId, iLastAction = @iLastAction, " + sCol + " = @dtNow, dtRepl = @dtNow where iItemId = @iItemId and iRoomId = @iRoomId", a);
        }

        public override DataSet dsReceptionStatus(Int16 iItemId, Int16 iRoomId)
        {
            // Gives the room's reception row with iRoomId_Key (Int16) at index 1, or an empty
            // table.
            return Keyed(Q("select * from RoomReceptionInfo where iItemId = @iItemId and iRoomId = @iRoomId", "@iItemId", iItemId, "@iRoomId", iRoomId), "iRoomId", typeof(Int16));
        }

        /// <summary>
        /// sSwitch does not change the query here.
        /// </summary>
        public override DataSet dsPaidPerOrderByLine(String sSwitch, Int16 iInvoiceItemId, Int16 iItemId, Int32 iOrderId)
        {
            // What the invoices of the order paid, per invoice line kind and line.
            return Q("select IL.iRefType, IL.iRefId, IH.iCurrency, ifnull(sum(IL.cAmount), 0) as cAmount from InvoiceHeader IH inner join InvoiceLines IL on IL.iItemId = IH.iItemId and IL.iInvoiceInternalKey = IH.iInvoiceInternalKey "
                + "where IH.iItemId = @iInvItemId and IH.iResItemId = @iItemId and IH.iOrderId = @iOrderId and IH.bStatus = 1 group by IL.iRefType, IL.iRefId, IH.iCurrency",
                "@iInvItemId", iInvoiceItemId, "@iItemId", iItemId, "@iOrderId", iOrderId);
        }
    }
}
