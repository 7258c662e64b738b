/*
 * Wraps a database back end behind one abstract class: most members are abstract queries that
 * return DataSet or DataView and are supplied by a subclass, while the concrete members turn those
 * rows into entity objects. Nearly every concrete reader follows one pattern: if the Cache
 * property is null, or the matching cache collection has bTrustCache false, it calls the abstract
 * query and fills new objects with Fill; otherwise it returns what that cache collection's Get
 * gives. The Cache property is the only shared state, and it is read again on every call, so
 * setting or swapping it takes effect on the next read. Short overloads fill in default arguments
 * (0, -1, branch 0 or a fixed early date) and forward to the full abstract query.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;

using RalteRia.Data;
using RalteRia.Data.Cache;
using RalteRia.Data.Types;
using RalteRia.Data.Request;
using RalteRia.Data.Response;

namespace EldeTro
{
    /// <summary>
    /// EZDB with more Methods...
    /// </summary>
    public abstract class BCDBInterface
    {
        /// <summary>
        /// Backing store for Cache. When it is null every cache-aware reader below goes straight to
        /// the abstract database queries, so a subclass that never assigns it still works, only
        /// without caching.
        /// </summary>
        protected EldeTro.Cache.BCCache _Cache;
        /// <summary>
        /// Settable at any time with no checks. Each reader tests both this reference and the
        /// per-collection bTrustCache flag, so a cache can be attached while some of its
        /// collections still read from the database.
        /// </summary>
        public EldeTro.Cache.BCCache Cache
        {
            get
            {
                return _Cache;
            }
            set
            {
                _Cache = value;
            }
        }

        public abstract eWhichDB_t eWhichDB();
        /// <summary>
        /// Database fallback for WhoAmI, used whenever the item cache is missing or not trusted.
        /// The cache path in WhoAmI derives the same fields from an item record, so the two paths
        /// should agree.
        /// </summary>
        public abstract CWhoAmI dsWhoAmI(Int16 iItemId);
        public abstract DataSet dsItem(Int16 iItemId);
        /// <summary>
        /// Builds the item's chain role from the cached item record. It tests iChainStatus bits 1,
        /// 2, 4 and 8 together with whether iParentItemId is positive. Example: iItemId 5,
        /// iParentItemId 3, iChainStatus 6 gives bHeadOffice false, bSlave true, iClientsItemId 3,
        /// iParentItemId 3 and iInvoiceItemId 3.
        /// </summary>
        public CWhoAmI WhoAmI(Int16 iItemId)
        {
            // A missing cache or an untrusted item cache means the whole answer comes from the
            // subclass query, and none of the bit logic below runs.
            if (_Cache == null || _Cache.Items.bTrustCache == false)
                return dsWhoAmI(iItemId);

            CWhoAmI r = new CWhoAmI();
            // The cached record is used without a null check, so the item cache must hold an entry
            // for every id passed here.
            EldeTro.Cache.bxItemx it = _Cache.Items.Get(iItemId);

            r.iItemId = it.iItemId;
            // Only bit 1 matters here. A status of 1, 3, 5 and so on gives true, whatever the
            // parent is.
            r.bHeadOffice = (it.iChainStatus & 1) > 0;
            // Both conditions are needed: with a parent of 0, bit 2 alone does not make the item a
            // slave.
            r.bSlave = it.iParentItemId > 0 && (it.iChainStatus & 2) > 0;
            // Slaves report their parent as the clients item, and all other items report
            // themselves. Example: parent 3 with status 2 gives 3, and parent 3 with status 1
            // gives the item's own id.
            r.iClientsItemId = it.iParentItemId > 0 && (it.iChainStatus & 2) > 0 ? it.iParentItemId : it.iItemId;
            // A parent id of 0 is replaced by the item's own id, so callers never see 0 here.
            // iRealParentItemId below keeps the raw value from the record.
            r.iParentItemId = it.iParentItemId == 0 ? it.iItemId : it.iParentItemId;
            r.iRealParentItemId = it.iRealParentItemId;

            // The order matters: bit 8 is tested first, so status 14 (2, 4 and 8) bills to the
            // item itself. With bit 4 and no bit 8, or with bit 2 alone, the parent is used. Any
            // non-slave bills to itself.
            if (it.iParentItemId > 0 && (it.iChainStatus & 2) > 0 && (it.iChainStatus & 8) > 0)
                r.iInvoiceItemId = it.iItemId;
            else if (it.iParentItemId > 0 && (it.iChainStatus & 2) > 0 && (it.iChainStatus & 4) > 0)
                r.iInvoiceItemId = it.iParentItemId;
            else if (it.iParentItemId > 0 && (it.iChainStatus & 2) > 0)
                r.iInvoiceItemId = it.iParentItemId;
            else
                r.iInvoiceItemId = it.iItemId;

            return r;
        }

        /// <summary>
        /// Returns the item record, and on the database path also a Sons dictionary holding the
        /// other item rows that dsItems returns. On the cache path it returns the cached record as
        /// is, and no Sons are built here.
        /// </summary>
        public EldeTro.Cache.bxItemx Item(Int16 iItemId)
        {
            if (_Cache == null || _Cache.Items.bTrustCache == false)
            {
                // dsItems may return several rows: the requested item and other items. Rows are
                // split below into the main record and its sons.
                DataSet ds = dsItems(iItemId);
                // The id is set before any Fill, so an empty result still yields an object that
                // carries the requested iItemId.
                EldeTro.Cache.bxItemx r = new EldeTro.Cache.xItemx();
                r.iItemId = iItemId;

                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    DataView dv = ds.Tables[0].DefaultView;
                    // Sorting by iParentItemId and then iItemId fixes the order in which Fill runs
                    // on r, so the last matching row in that order decides the final field values.
                    dv.Sort = "iParentItemId, iItemId";

                    foreach (DataRowView drv in dv)
                    {
                        Int16 iParentItemId = Convert.ToInt16(drv["iParentItemId"]);
                        Int16 iItemIdDRV = Convert.ToInt16(drv["iItemId"]);

                        // A row fills the main record when it is its own parent or is the
                        // requested item. Each Fill overwrites the previous one, so with two such
                        // rows the later one in sort order wins.
                        if (iParentItemId == iItemIdDRV || iItemId == iItemIdDRV)
                            r.Fill(drv);
                        else
                        {
                            // Sons is created only when the first son row appears, so an item with
                            // no son rows keeps whatever Sons value xItemx starts with.
                            if (r.Sons == null)
                                r.Sons = new Dictionary<Int16, EldeTro.Cache.bxItemx>();

                            // Duplicate son ids are ignored after the first, which avoids the
                            // exception Dictionary.Add would throw on a repeated key.
                            if (r.Sons.ContainsKey(iItemIdDRV) == false)
                            {
                                EldeTro.Cache.bxItemx Son = new EldeTro.Cache.xItemx();
                                Son.iItemId = iItemIdDRV;
                                Son.Fill(drv);
                                r.Sons.Add(Son.iItemId, Son);
                            }
                        }
                    }
                }

                return r;
            }
            else
                return _Cache.Items.Get(iItemId);
        }

        public abstract eDBInterface_UserType_t eUserType { get; }

        public abstract DataSet dsSwitch(Int16 iItemId, String sSwitch, String[] Args);

        public abstract DataSet dsParams(Int16 iItemId, String sParamName);

        /// <summary>
        /// Reads one item parameter. Every failure path (no table, no row, a null sValue, or any
        /// exception from the query or the cache) returns a new empty xParams, which does not carry
        /// the item id or the parameter name.
        /// </summary>
        public EldeTro.Cache.bxParams Params(Int16 ItemId, String Param)
        {
            try
            {
                if (_Cache == null || _Cache.Params.bTrustCache == false)
                {
                    DataSet ds = dsParams(ItemId, Param);

                    // Only the first row is read. Any extra rows for the same parameter are
                    // ignored.
                    if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    {
                        if (ds.Tables[0].Rows[0].IsNull("sValue"))
                            return new EldeTro.Cache.xParams();
                        else
                            return new EldeTro.Cache.xParams { iItemId = ItemId, sParam = Param, sValue = ds.Tables[0].Rows[0]["sValue"].ToString() };
                    }
                    else
                        return new EldeTro.Cache.xParams();

                }
                else
                    return _Cache.Params.Get(ItemId, Param);
            }
            catch { }

            return new EldeTro.Cache.xParams();
        }

        /// <summary>
        /// Returns whatever sValue the Params result holds. For a missing parameter that is the
        /// value an empty xParams starts with.
        /// </summary>
        public String GetParam(Int16 iItemId, String sParamName)
        {
            return Params(iItemId, sParamName).sValue;
        }

        /// <summary>
        /// Builds a per-machine key as name + "_" + machine, cut to 50 characters. Example:
        /// "Printer" and "PC1" give "Printer_PC1". A null or empty machine name returns "" without
        /// any lookup.
        /// </summary>
        public String GetParam(Int16 iItemId, String sMachineName, String sParamName)
        {
            if (String.IsNullOrEmpty(sMachineName) == false)
            {
                String sPar = sParamName + "_" + sMachineName;
                // The cut keeps the first 50 characters, so two long names that differ only after
                // that point map to the same stored key.
                if (sPar.Length > 50)
                    sPar = sPar.Substring(0, 50);

                return GetParam(iItemId, sPar);
            }

            return "";
        }

        public abstract String GetParam(String sParamName);

        public abstract String GetParamLong(Int16 iItemId, String sParamName);

        /// <summary>
        /// A positive branch id adds "(" and the branch number with no closing bracket. Example:
        /// "Title" with branch 3 becomes "Title(3". Branch 0 or a negative branch leaves the name
        /// unchanged. The call then goes to the language overload.
        /// </summary>
        public String GetParamLong(Int16 iItemId, Int16 iItemBranchId, Int16 iLang, String sParam)
        {
            if (iItemBranchId > 0)
                sParam += "(" + iItemBranchId.ToString();

            return GetParamLong(iItemId, iLang, sParam);
        }

        public abstract String GetParamLong(Int16 iItemId, Int16 iLang, String sParamName);

        /// <summary>
        /// Same key building and 50-character cut as the machine overload of GetParam, but it reads
        /// the long form. An empty machine name returns "" and no query runs.
        /// </summary>
        public String GetParamLong(Int16 iItemId, String sMachineName, String sParamName)
        {
            if (String.IsNullOrEmpty(sMachineName) == false)
            {
                String sPar = sParamName + "_" + sMachineName;
                if (sPar.Length > 50)
                    sPar = sPar.Substring(0, 50);

                return GetParamLong(iItemId, sPar);
            }

            return "";
        }

        public abstract void SetParam(Int16 iItemId, String sParamName, String sValue);

        public abstract void SetParamLong(Int16 iItemId, Int16 iLang, String sParamName, String sValue);

        /// <summary>
        /// With a null or empty machine name nothing is written and no error is raised, so callers
        /// get no sign that the value was dropped.
        /// </summary>
        public void SetParam(Int16 iItemId, String sMachineName, String sParamName, String sValue)
        {
            if (String.IsNullOrEmpty(sMachineName) == false)
            {
                String sPar = sParamName + "_" + sMachineName;
                if (sPar.Length > 50)
                    sPar = sPar.Substring(0, 50);

                SetParam(iItemId, sPar, sValue);
            }
        }

        /// <summary>
        /// Builds the same truncated name + "_" + machine key as the getters, so a value written
        /// here can be read back through the matching GetParamLong overload when both use the same
        /// language.
        /// </summary>
        public void SetParamLong(Int16 iItemId, String sMachineName, Int16 iLang, String sParamName, String sValue)
        {
            if (String.IsNullOrEmpty(sMachineName) == false)
            {
                String sPar = sParamName + "_" + sMachineName;
                if (sPar.Length > 50)
                    sPar = sPar.Substring(0, 50);

                SetParamLong(iItemId, iLang, sPar, sValue);
            }
        }

        /// <summary>
        /// Writes with language 0, the same value the machine-less long getter cannot pass in, so
        /// readers must use language 0 to match.
        /// </summary>
        public void SetParamLong(Int16 iItemId, String sParamName, String sValue)
        {
            SetParamLong(iItemId, 0, sParamName, sValue);
        }

        /// <summary>
        /// On the cache path the short language code is cast to eLang_t, so a code with no enum
        /// member still reaches the dictionary as a raw value.
        /// </summary>
        public String Translate(String sKey, Int16 iLang)
        {
            if (_Cache == null || _Cache.Dictionary.bTrustCache == false)
                return _Translate(sKey, iLang);
            else
                return _Cache.Dictionary.Get((eLang_t)iLang, sKey);
        }

        public String Translate(String sKey, eLang_t eLang)
        {
            return Translate(sKey, (Int16)eLang);
        }

        public abstract DataSet dsTranslate(Int16 iLang);
        public abstract String _Translate(String sKey, Int16 iLang);

        public String TranslateSentence(String sKey, eLang_t eLang)
        {
            return TranslateSentence(sKey, (Int16)eLang);
        }

        /// <summary>
        /// Splits the key on '$', trims each piece, skips blank pieces, translates the rest and
        /// joins the results with single spaces. Example: "$Hello$ $World$" gives the pieces "",
        /// "Hello", " ", "World" and "", and the result is the translation of Hello, a space, then
        /// the translation of World. A null key throws.
        /// </summary>
        public String TranslateSentence(String sKey, Int16 iLang)
        {
            String[] aKeys = sKey.Split(Convert.ToChar("$"));
            String r = "";

            foreach (String s in aKeys)
            {
                if (String.IsNullOrEmpty(s.Trim()) == false)
                {
                    if (r.Length > 0)
                        r += " ";

                    r += Translate(s.Trim(), iLang);
                }
            }

            return r;
        }

        /// <summary>
        /// Messages have no cache path. Every call goes to the abstract _Msg.
        /// </summary>
        public String Msg(Int32 iMsgId, Int16 iLang)
        {
            return _Msg(iMsgId, iLang);
        }

        public String Msg(Int32 iMsgId, eLang_t eLang)
        {
            return Msg(iMsgId, (Int16)eLang);
        }

        public abstract String _Msg(Int32 iMsgId, Int16 iLang);

        public abstract DataSet dsExchangeRates(DateTime dtDate);

        public abstract bool UpdateOrder_ExchangeRate(Int16 iResItemId, Int32 iOrderId, Int16 iCurrency, Decimal cExchangeRate);

        public abstract DataSet dsAgents(Int16 iParentItemId, Int16 iAgentId);

        /// <summary>
        /// Passes agent id 0. Agents uses this overload to fetch the list of agents for a parent
        /// item.
        /// </summary>
        public DataSet dsAgents(Int16 iParentItemId)
        {
            return dsAgents(iParentItemId, 0);
        }

        public abstract DataSet dsAdvertisers(Int16 iParentItemId, Int16 iAdvertiserId);

        public abstract DataSet dsAgentsChartIncome(Int16 iItemId, DateTime dtStart, DateTime dtEnd);

        /// <summary>
        /// Sets both ids before Fill, so an empty or failed query still returns an object with
        /// iAgentId and iItemId set. The empty catch covers a missing table or row as well as any
        /// Fill error.
        /// </summary>
        public EldeTro.Cache.bxAgents Agent(Int16 ItemId, Int16 AgentId)
        {
            if (_Cache == null || _Cache.Agents.bTrustCache == false)
            {
                DataSet ds = dsAgents(ItemId, AgentId);
                EldeTro.Cache.xAgents r = new EldeTro.Cache.xAgents();
                r.iAgentId = AgentId;
                r.iItemId = ItemId;

                try { r.Fill(ds.Tables[0].Rows[0]); }
                catch { }

                return r;
            }
            else
                return _Cache.Agents.Get(ItemId, (Int32)AgentId);
        }

        /// <summary>
        /// Indexes Agents by iAgentId. A repeated agent id makes Dictionary.Add throw
        /// ArgumentException, and nothing here catches it.
        /// </summary>
        public Dictionary<int, EldeTro.Cache.bxAgents> Agents_dic(Int16 iItemId)
        {
            List<EldeTro.Cache.bxAgents> lst = Agents(iItemId);
            Dictionary<int, EldeTro.Cache.bxAgents> dic = new Dictionary<int, EldeTro.Cache.bxAgents>();

            foreach (EldeTro.Cache.bxAgents Agent in lst)
                dic.Add(Agent.iAgentId, Agent);

            return dic;
        }

        /// <summary>
        /// Reads every row of the first table, which must exist, or an IndexOutOfRangeException
        /// reaches the caller.
        /// </summary>
        public List<EldeTro.Cache.bxAgents> Agents(Int16 iItemId)
        {
            if (_Cache == null || _Cache.Agents.bTrustCache == false)
            {
                DataSet ds = dsAgents(iItemId);
                List<EldeTro.Cache.bxAgents> lst = new List<EldeTro.Cache.bxAgents>();

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    EldeTro.Cache.bxAgents ag = new EldeTro.Cache.xAgents();
                    ag.Fill(dr);

                    lst.Add(ag);
                }

                return lst;
            }
            else
                return _Cache.Agents.Get(iItemId);
        }

        /// <summary>
        /// Lists users through dsUsers with clerk id 0. Unlike the single overload, it returns an
        /// empty list rather than null when there are no rows.
        /// </summary>
        public List<EldeTro.Cache.bxUsers> Users(Int16 iParentItemId)
        {
            if (_Cache == null || _Cache.Users.bTrustCache == false)
            {
                List<EldeTro.Cache.bxUsers> lst = new List<EldeTro.Cache.bxUsers>();

                DataSet ds = dsUsers(iParentItemId, 0);
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    EldeTro.Cache.bxUsers us = new EldeTro.Cache.xUsers();
                    us.Fill(dr);

                    lst.Add(us);
                }

                return lst;
            }
            else
                return _Cache.Users.Get(iParentItemId);
        }

        /// <summary>
        /// Fills a new object for each row and keeps only the last one. No rows gives null, unlike
        /// most single readers here, which return an empty object.
        /// </summary>
        public EldeTro.Cache.bxUsers Users(Int16 iParentItemId, Int32 iClerkId)
        {
            if (_Cache == null || _Cache.Users.bTrustCache == false)
            {
                DataSet ds = dsUsers(iParentItemId, iClerkId);
                EldeTro.Cache.bxUsers User = null;
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    User = new EldeTro.Cache.xUsers();
                    User.Fill(dr);
                }

                return User;
            }
            else
                return _Cache.Users.Get(iParentItemId, (Int16)iClerkId);
        }

        public DataSet dsUsers(Int16 iParentItemId)
        {
            return dsUsers(iParentItemId, 0);
        }

        public abstract DataSet dsUsers(Int16 iParentItemId, Int32 iClerkId);

        public DataSet dsCountries(Int16 iLang)
        {
            return dsCountries(iLang, 0);
        }
        public abstract DataSet dsCountries(Int16 iLang, Int16 iCountryId);

        /// <summary>
        /// Presets the three key fields and fills from the first row only if one exists, so a
        /// missing status still returns an object that carries its keys.
        /// </summary>
        public EldeTro.Cache.bxtblStatus tblStatus(Int16 iItemId, String sTblName, Int32 iStatusId)
        {
            if (_Cache == null || _Cache.tblStatus.bTrustCache == false)
            {
                EldeTro.Cache.bxtblStatus r = new EldeTro.Cache.xtblStatus();
                DataSet ds = dstblStatus(iItemId, sTblName, iStatusId);

                r.iItemId = iItemId;
                r.sTblName = sTblName;
                // The Int32 status id is narrowed to Int16 on both paths. Ids above 32767 wrap in
                // the default unchecked context.
                r.iStatusId = (Int16)iStatusId;

                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    r.Fill(ds.Tables[0].Rows[0]);

                return r;
            }
            else
                return _Cache.tblStatus.Get(iItemId, sTblName, (Int16)iStatusId);
        }

        /// <summary>
        /// Status id 0 is used by the list overload of tblStatus to fetch all statuses of the
        /// table.
        /// </summary>
        public DataSet dstblStatus(Int16 iItemId, String sTblName)
        {
            return dstblStatus(iItemId, sTblName, 0);
        }

        /// <summary>
        /// Sets iItemId from the argument before Fill, so the item id is known even if the row
        /// lacks that column. sTblName is left to Fill.
        /// </summary>
        public List<EldeTro.Cache.bxtblStatus> tblStatus(Int16 iItemId, String sTblName)
        {
            if (_Cache == null || _Cache.tblStatus.bTrustCache == false)
            {
                List<EldeTro.Cache.bxtblStatus> lst = new List<EldeTro.Cache.bxtblStatus>();
                DataSet ds = dstblStatus(iItemId, sTblName);

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    EldeTro.Cache.bxtblStatus tb = new EldeTro.Cache.xtblStatus();
                    tb.iItemId = iItemId;
                    tb.Fill(dr);

                    lst.Add(tb);
                }

                return lst;
            }
            else
                return _Cache.tblStatus.Get(iItemId, sTblName);
        }

        public abstract DataSet dstblStatus(Int16 iItemId, String sTblName, Int32 iStatusId);

        public DataSet dsCurrency(Int16 iItemId)
        {
            return dsCurrency(iItemId, 0);
        }
        /// <summary>
        /// The result always begins with the four fixed currencies, ids 0 to 3 in that order.
        /// Entries from the database or the cache follow, with no merging or removal of duplicates.
        /// </summary>
        public List<EldeTro.Cache.bxCurrencies> Currencies(Int16 iItemId)
        {
            List<EldeTro.Cache.bxCurrencies> Currencies = new List<EldeTro.Cache.bxCurrencies>();

            // Add The Const Currencies...
            for (Int16 i = 0; i < 4; i++)
                Currencies.Add(GetConstCurrency(iItemId, i));

            // Only the additional currencies depend on cache trust. The four fixed ones are built
            // the same way on both paths.
            if (_Cache == null || _Cache.Currencies.bTrustCache == false)
            {
                // Add Reset (in DataBase)
                DataSet ds = dsCurrency(iItemId);
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    EldeTro.Cache.bxCurrencies cur = new EldeTro.Cache.xCurrencies();
                    cur.iItemId = iItemId;
                    cur.Fill(dr);

                    Currencies.Add(cur);
                }
            }
            else
            {
                foreach (EldeTro.Cache.bxCurrencies c in _Cache.Currencies.Get(iItemId))
                    Currencies.Add(c);
            }

            return Currencies;
        }

        /// <summary>
        /// Any id below 4, including negative ids, is answered by GetConstCurrency without touching
        /// the database or the cache. Example: -1 returns an object with only its ids set.
        /// </summary>
        public EldeTro.Cache.bxCurrencies Currencies(Int16 iItemId, Int16 iCurrency)
        {
            if (iCurrency < 4) // Const Currency
                return GetConstCurrency(iItemId, iCurrency);

            if (_Cache == null || _Cache.Currencies.bTrustCache == false)
            {
                EldeTro.Cache.bxCurrencies r = new EldeTro.Cache.xCurrencies();
                DataSet ds = dsCurrency(iItemId, iCurrency);

                r.iItemId = iItemId;
                r.iCurrencyId = iCurrency;

                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    r.Fill(ds.Tables[0].Rows[0]);

                return r;
            }
            else
                return _Cache.Currencies.Get(iItemId, iCurrency);
        }

        /// <summary>
        /// Builds a currency object in memory. Ids 0 to 3 get a fixed short description and symbol,
        /// and any other id keeps the text defaults of xCurrencies with only the two ids set.
        /// </summary>
        private EldeTro.Cache.bxCurrencies GetConstCurrency(Int16 iItemId, Int16 iCurrency)
        {
            EldeTro.Cache.bxCurrencies Cur = new EldeTro.Cache.xCurrencies();
            Cur.iItemId = iItemId;
            Cur.iCurrencyId = iCurrency;

            switch (iCurrency)
            {
                case 0:
                    Cur.sShortDesc = "NIS";
                    Cur.sCurrencySymbol = "₪";
                    break;

                case 1:
                    Cur.sShortDesc = "USD";
                    Cur.sCurrencySymbol = "$";
                    break;

                case 2:
                    Cur.sShortDesc = "EURO";
                    Cur.sCurrencySymbol = "€";
                    break;

                case 3:
                    Cur.sShortDesc = "GBP";
                    Cur.sCurrencySymbol = "£";
                    break;
            }

            return Cur;
        }

        public abstract DataSet dsCurrency(Int16 iItemId, Int16 iCurrency);

        /// <summary>
        /// Always queries the database. Each column goes through Convert, so a DBNull in any of
        /// these columns throws InvalidCastException. Rows are keyed by CCouponType.sKey, and for a
        /// repeated key the first row is kept.
        /// </summary>
        public Dictionary<String, CCouponType> dicCouponTypes(Int16 iCouponItemId, Int16 iCouponId)
        {
            DataSet ds = dsCouponTypes(iCouponItemId, iCouponId);
            Dictionary<String, CCouponType> dicTypes = new Dictionary<string, CCouponType>();
            CCouponType Type;

            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                Type = new CCouponType();
                Type.bActive = Convert.ToBoolean(dr["bActive"]);
                Type.bMyCoupons = Convert.ToBoolean(dr["bMyCoupon"]);
                Type.cCouponValue = Convert.ToDecimal(dr["cCouponValue"]);
                Type.iCouponCompanyId = Convert.ToInt32(dr["iCouponCompanyId"]);
                Type.iCouponId = Convert.ToInt32(dr["iCouponId"]);
                Type.iItemId = Convert.ToInt16(dr["iItemId"]);
                Type.sDesc = Convert.ToString(dr["sDesc"]);
                Type.iFlag = Convert.ToInt32(dr["iFlag"]);
                Type.iCouponType = Convert.ToInt16(dr["iCouponType"]);

                if (dicTypes.ContainsKey(Type.sKey) == false)
                    dicTypes.Add(Type.sKey, Type);
            }

            return dicTypes;
        }

        /// <summary>
        /// Single coupon type with ids preset and the first row filled when present. The cache key
        /// widens the coupon id to Int32.
        /// </summary>
        public EldeTro.Cache.bxCouponTypes CouponType(Int16 iCouponItemId, Int16 iCouponId)
        {
            if (_Cache == null || _Cache.CouponTypes.bTrustCache == false)
            {
                EldeTro.Cache.bxCouponTypes r = new EldeTro.Cache.xCouponTypes();
                DataSet ds = dsCouponTypes(iCouponItemId, iCouponId);

                r.iItemId = iCouponItemId;
                r.iCouponId = iCouponId;

                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    r.Fill(ds.Tables[0].Rows[0]);

                return r;
            }
            else
                return _Cache.CouponTypes.Get(iCouponItemId, (Int32)iCouponId);
        }

        /// <summary>
        /// Uses the one-argument dsCouponTypes query, and sets iItemId from the argument before
        /// each Fill.
        /// </summary>
        public List<EldeTro.Cache.bxCouponTypes> CouponTypes(Int16 iCouponItemId)
        {
            if (_Cache == null || _Cache.CouponTypes.bTrustCache == false)
            {
                List<EldeTro.Cache.bxCouponTypes> lst = new List<EldeTro.Cache.bxCouponTypes>();
                DataSet ds = dsCouponTypes(iCouponItemId);

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    EldeTro.Cache.bxCouponTypes tb = new EldeTro.Cache.xCouponTypes();
                    tb.iItemId = iCouponItemId;
                    tb.Fill(dr);

                    lst.Add(tb);
                }

                return lst;
            }
            else
                return _Cache.CouponTypes.Get(iCouponItemId);
        }

        public abstract DataSet dsCouponTypes(Int16 iItemId);
        
        public abstract DataSet dsCouponTypes(Int16 iCouponItemId, Int16 iCouponId);
        public abstract DataSet dsCouponTypes_2(Int16 iCouponItemId, Int16 iCouponId);

        /// <summary>
        /// Lists price levels for a parent item. Fill supplies every field, including the item id,
        /// from the row.
        /// </summary>
        public List<EldeTro.Cache.bxPriceLevels> PriceLevels(Int16 iParentItemId)
        {
            if (_Cache == null || _Cache.PriceLevels.bTrustCache == false)
            {
                List<EldeTro.Cache.bxPriceLevels> lst = new List<EldeTro.Cache.bxPriceLevels>();
                DataSet ds = dsPriceLevels(iParentItemId);

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    EldeTro.Cache.bxPriceLevels r = new EldeTro.Cache.xPriceLevels();
                    r.Fill(dr);
                    lst.Add(r);
                }

                return lst;
            }
            else
                return _Cache.PriceLevels.Get(iParentItemId);
        }

        /// <summary>
        /// Presets iItemId and iPriceLevel, so an empty query result still returns an object that
        /// identifies the requested level.
        /// </summary>
        public EldeTro.Cache.bxPriceLevels PriceLevels(Int16 iParentItemId, Int16 iPriceLevel)
        {
            if (_Cache == null || _Cache.PriceLevels.bTrustCache == false)
            {
                EldeTro.Cache.bxPriceLevels r = new EldeTro.Cache.xPriceLevels();
                DataSet ds = dsPriceLevels(iParentItemId, iPriceLevel);

                r.iItemId = iParentItemId;
                r.iPriceLevel = iPriceLevel;

                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    r.Fill(ds.Tables[0].Rows[0]);

                return r;
            }
            else
                return _Cache.PriceLevels.Get(iParentItemId, iPriceLevel);
        }

        public abstract DataSet dsPriceLevels(Int16 iParentItemId);
        public abstract DataSet dsPriceLevels(Int16 iParentItemId, Int16 iPriceLevel);

        public abstract DataSet dsTaxSettings(Int16 iItemId, Int32 iLineId);

        /// <summary>
        /// Presets both ids, and fills from the first row only when a row exists.
        /// </summary>
        public EldeTro.Cache.bxPackageHeader PackageHeader(Int16 iItemId, Int16 iPackageId)
        {
            if (_Cache == null || _Cache.PackageHeader.bTrustCache == false)
            {
                EldeTro.Cache.bxPackageHeader r = new EldeTro.Cache.xPackageHeader();
                DataSet ds = dsPackageHeader(iItemId, iPackageId);

                r.iItemId = iItemId;
                r.iPackageId = iPackageId;

                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    r.Fill(ds.Tables[0].Rows[0]);

                return r;
            }
            else
                return _Cache.PackageHeader.Get(iItemId, iPackageId);
        }

        /// <summary>
        /// Package id 0 is passed to dsPackageHeader to get every package header of the item.
        /// </summary>
        public List<EldeTro.Cache.bxPackageHeader> PackageHeader(Int16 iItemId)
        {
            if (_Cache == null || _Cache.PackageHeader.bTrustCache == false)
            {
                List<EldeTro.Cache.bxPackageHeader> lst = new List<EldeTro.Cache.bxPackageHeader>();
                DataSet ds = dsPackageHeader(iItemId, 0);

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    EldeTro.Cache.bxPackageHeader r = new EldeTro.Cache.xPackageHeader();
                    r.Fill(dr);
                    lst.Add(r);
                }

                return lst;
            }
            else
                return _Cache.PackageHeader.Get(iItemId);
        }

        /// <summary>
        /// The cache key widens the package id to Int32. The database path passes it as Int16.
        /// </summary>
        public List<EldeTro.Cache.bxPackageLines> PackageLines(Int16 iItemId, Int16 iPackageId)
        {
            if (_Cache == null || _Cache.PackageLines.bTrustCache == false)
            {
                List<EldeTro.Cache.bxPackageLines> lst = new List<EldeTro.Cache.bxPackageLines>();
                DataSet ds = dsPackageLines(iItemId, iPackageId);

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    EldeTro.Cache.bxPackageLines r = new EldeTro.Cache.xPackageLines();
                    r.Fill(dr);
                    lst.Add(r);
                }

                return lst;
            }
            else
                return _Cache.PackageLines.Get(iItemId, (Int32)iPackageId);
        }

        /// <summary>
        /// Always reads the database. It returns false when there is no table or row, when bVirtual
        /// is DBNull, or when the value cannot be converted.
        /// </summary>
        public bool IsVirtualPackage(Int16 iItemId, Int16 iPackageId)
        {
            DataSet ds = dsPackageHeader(iItemId, iPackageId);
            bool r = false;

            try { r = Convert.ToBoolean(ds.Tables[0].Rows[0]["bVirtual"]); }
            catch { }

            return r;
        }

        public abstract DataSet dsPackageHeader(Int16 iItemId, Int16 iPackageId);
        public abstract DataSet dsPackageLines(Int16 iItemId, Int16 iPackageId);

        public abstract DataSet dsCouponLines(Int16 iItemId, Int16 iCouponId, String sCouponNo);

        public abstract DataSet dsCouponLines(Int16 iItemId, String sCouponNo);

        public abstract DataSet dsCouponLines(Int16 iItemId, Int32 iCouponInternalKey);

        public abstract DataSet dsCouponLines_By_AddsLineId(Int16 iItemId, Int32 iAddsLineId);

        public abstract DataSet dsCouponLinesLines(Int16 iItemId, Int32 iCouponInternalKey);

        public abstract String GetCurrencySymbol(Int16 iCurrency);

        /// <summary>
        /// Ids 0 to 3 map to fixed codes without a query. The code for 0 here is not the one
        /// GetConstCurrency sets, so the two methods return different text for that currency. Other
        /// ids scan the rows, and the last row whose iCurrencyId matches wins. Any exception
        /// returns what has been set so far, usually "".
        /// </summary>
        public String GetCurrencyShortDesc(Int16 iItemId, Int16 iCurrency)
        {
            String sCurrency = "";
            try
            {
                switch (iCurrency)
                {
                    case 0:
                        sCurrency = "ILS";
                        break;

                    case 1:
                        sCurrency = "USD";
                        break;

                    case 2:
                        sCurrency = "EURO";
                        break;

                    case 3:
                        sCurrency = "GBP";
                        break;

                    default:
                        DataSet ds = dsCurrency(iItemId, iCurrency);
                        // The loop condition guards against a null set and a set with no tables,
                        // so neither reaches the row indexer.
                        for (int i = 0; ds != null && ds.Tables.Count > 0 && i < ds.Tables[0].Rows.Count; i++)
                            if (iCurrency == Convert.ToInt16(ds.Tables[0].Rows[i]["iCurrencyId"]))
                                sCurrency = ds.Tables[0].Rows[i]["sShortDesc"].ToString();
                        break;
                }
            }
            catch { }

            return sCurrency;
        }

        /// <summary>
        /// Uses a fixed early replication date, so the abstract query gets a cut-off earlier than
        /// any normal record's date.
        /// </summary>
        public DataSet dsExtraInfo(Int16 iItemId, Int16 iExtraId)
        {
            DateTime dtRepl = Convert.ToDateTime("2000-01-01");
            return dsExtraInfo(iItemId, iExtraId, dtRepl);
        }
        public abstract DataSet dsExtraInfo(Int16 iItemId, Int16 iExtraId, DateTime dtRepl);

        /// <summary>
        /// Presets iItemId and iExtraId, and fills from the first row only when one exists.
        /// </summary>
        public EldeTro.Cache.bxItemExtrasPriceList ItemExtrasPriceList(Int16 iItemId, Int32 iExtraId)
        {
            if (_Cache == null || _Cache.ItemExtrasPriceList.bTrustCache == false)
            {
                DataSet ds = dsItemExtrasPriceList(iItemId, iExtraId);
                EldeTro.Cache.bxItemExtrasPriceList IList = new EldeTro.Cache.xItemExtrasPriceList();

                IList.iItemId = iItemId;
                IList.iExtraId = iExtraId;

                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    IList.Fill(ds.Tables[0].Rows[0]);

                return IList;
            }
            else
                return _Cache.ItemExtrasPriceList.Get(iItemId, iExtraId);
        }

        public List<EldeTro.Cache.bxItemExtrasPriceList> ItemExtrasPriceList(Int16 iItemId)
        {
            if (_Cache == null || _Cache.ItemExtrasPriceList.bTrustCache == false)
            {
                List<EldeTro.Cache.bxItemExtrasPriceList> lst = new List<EldeTro.Cache.bxItemExtrasPriceList>();
                DataSet ds = dsItemExtrasPriceList(iItemId);

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    EldeTro.Cache.bxItemExtrasPriceList r = new EldeTro.Cache.xItemExtrasPriceList();
                    r.Fill(dr);
                    lst.Add(r);
                }

                return lst;
            }
            else
                return _Cache.ItemExtrasPriceList.Get(iItemId);
        }

        /// <summary>
        /// On the database path the flag is passed through to the query. On the cache path
        /// bOnlineSelling is not read at all: items are always filtered to those whose iFlag has
        /// bit 9 (value 512) set.
        /// </summary>
        public List<EldeTro.Cache.bxItemExtrasPriceList> ItemExtrasPriceList(Int16 iItemId, bool bOnlineSelling)
        {
            if (_Cache == null || _Cache.ItemExtrasPriceList.bTrustCache == false)
            {
                List<EldeTro.Cache.bxItemExtrasPriceList> lst = new List<EldeTro.Cache.bxItemExtrasPriceList>();
                DataSet ds = dsItemExtrasPriceList(iItemId, bOnlineSelling);

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    EldeTro.Cache.bxItemExtrasPriceList r = new EldeTro.Cache.xItemExtrasPriceList();
                    r.Fill(dr);
                    lst.Add(r);
                }

                return lst;
            }
            else
                return _Cache.ItemExtrasPriceList.Get(iItemId).Where(t => (t.iFlag & (int)Math.Pow(2, 9)) > 0).ToList(); // Show in Online Selling...
        }

        public abstract DataSet dsItemExtrasPriceList(Int16 iItemId);

        public abstract DataSet dsItemExtrasPriceList(Int16 iItemId, Int32 iExtraId);

        public abstract DataSet dsItemExtrasPriceList(Int16 iItemId, bool bOnlineSelling);

        public abstract DataSet dsExtrasList(Int16 iItemId, Int32 iExtraId);

        public abstract Int16 InsUpdExtra(BCExtra Extra);

        public abstract Int32 InsUpd_CouponType(CCouponType CouponType);

        /// <summary>
        /// Reads from the _2 variant of the departments query, not from dsExtrasDepartments.
        /// </summary>
        public List<EldeTro.Cache.bxExtrasDepartments> ExtrasDepartments(Int16 iItemId)
        {
            if (_Cache == null || _Cache.ExtrasDepartments.bTrustCache == false)
            {
                List<EldeTro.Cache.bxExtrasDepartments> lst = new List<EldeTro.Cache.bxExtrasDepartments>();
                DataSet ds = dsExtrasDepartments_2(iItemId);

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    EldeTro.Cache.bxExtrasDepartments r = new EldeTro.Cache.xExtrasDepartments();
                    r.Fill(dr);
                    lst.Add(r);
                }

                return lst;
            }
            else
                return _Cache.ExtrasDepartments.Get(iItemId);
        }

        public abstract DataSet dsExtrasDepartments_2(Int16 iItemId);

        public abstract bool Res_Mark_Paid(Int16 iItemId, String sWhatToDo, Int32 iOrderId, Int32 iReservationsLineId, Int32[] aPaid_ReservationsLineIds);

        public abstract DataSet dsResLines_Paid(String sSwitch, Int16 iItemId, Int32 iOrderId, Int16 iCountryCurrency, Decimal cResDiscountPercent);
        
        /// <summary>
        /// Branch 0 is passed as the default branch.
        /// </summary>
        public DataSet dsResItemInfo(Int16 iItemId, Int16 iLang)
        {
            return dsResItemInfo(iItemId, 0, iLang);
        }

        public abstract DataSet dsResItemInfo(Int16 iItemId, Int16 iItemBranchId, Int16 iLang);

        /// <summary>
        /// Presets the three key fields, so an order that is not found still comes back as an
        /// object carrying the requested ids.
        /// </summary>
        public EldeTro.Cache.bxOrders ResHeader(Int16 iItemId, Int32 iOrderId, Int16 iLineType)
        {
            if (_Cache == null || _Cache.Orders.bTrustCache == false)
            {
                EldeTro.Cache.bxOrders Res = new EldeTro.Cache.xOrders();
                Res.iItemId = iItemId;
                Res.iOrderId = iOrderId;
                Res.iLineType = iLineType;
                DataSet ds = dsResHeader(iItemId, iOrderId, iLineType);

                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    Res.Fill(ds.Tables[0].Rows[0]);

                return Res;
            }
            else
                return _Cache.Orders.Get(iItemId, iOrderId, iLineType);
        }

        /// <summary>
        /// Returns the orders from dsResHeader for the given start date. Each object is filled
        /// entirely from its row.
        /// </summary>
        public List<EldeTro.Cache.bxOrders> ResHeader(Int16 iItemId, DateTime dtStart)
        {
            if (_Cache == null || _Cache.Orders.bTrustCache == false)
            {
                List<EldeTro.Cache.bxOrders> lst = new List<EldeTro.Cache.bxOrders>();

                DataSet ds = dsResHeader(iItemId, dtStart);
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    EldeTro.Cache.bxOrders res = new EldeTro.Cache.xOrders();
                    res.Fill(dr);

                    lst.Add(res);
                }

                return lst;
            }
            else
                return _Cache.Orders.Get(iItemId, dtStart);
        }

        public abstract DataSet dsResHeader(Int16 iItemId, Int32 iOrderId, Int16 iLineType);

        public abstract DataSet dsResHeader(Int16 iItemId, DateTime dtStart);

        public abstract DataSet dsResHeader(Int16 iItemId, DateTime dtStart, DateTime dtEnd);

        /// <summary>
        /// Another name for ResLine, with the same behaviour and result.
        /// </summary>
        public EldeTro.Cache.bxReservations ResLines(Int16 iItemId, Int32 iLineId)
        {
            return ResLine(iItemId, iLineId);
        }

        /// <summary>
        /// Presets iItemId and iLineId, and fills from the first row only when present.
        /// </summary>
        public EldeTro.Cache.bxReservations ResLine(Int16 iItemId, Int32 iLineId)
        {
            if (_Cache == null || _Cache.ResLines.bTrustCache == false)
            {
                EldeTro.Cache.bxReservations Res = new EldeTro.Cache.xReservations();
                Res.iItemId = iItemId;
                Res.iLineId = iLineId;
                DataSet ds = dsResLine(iItemId, iLineId);

                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    Res.Fill(ds.Tables[0].Rows[0]);

                return Res;
            }
            else
                return _Cache.ResLines.Get(iItemId, iLineId);
        }

        public List<EldeTro.Cache.bxReservations> ResLines(Int16 iItemId, DateTime dtStart, DateTime dtEnd)
        {
            if (_Cache == null || _Cache.ResLines.bTrustCache == false)
            {
                List<EldeTro.Cache.bxReservations> lst = new List<EldeTro.Cache.bxReservations>();

                DataSet ds = dsResLines(iItemId, dtStart, dtEnd);
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    EldeTro.Cache.bxReservations res = new EldeTro.Cache.xReservations();
                    res.Fill(dr);

                    lst.Add(res);
                }

                return lst;
            }
            else
                return _Cache.ResLines.Get(iItemId, dtStart, dtEnd);
        }

        /// <summary>
        /// Lists the reservation lines of one order and line type. An empty result gives an empty
        /// list.
        /// </summary>
        public List<EldeTro.Cache.bxReservations> ResLines(Int16 iItemId, Int32 iOrderId, Int16 iLineType)
        {
            if (_Cache == null || _Cache.ResLines.bTrustCache == false)
            {
                List<EldeTro.Cache.bxReservations> lst = new List<EldeTro.Cache.bxReservations>();

                DataSet ds = dsResLines(iItemId, iOrderId, iLineType);
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    EldeTro.Cache.bxReservations res = new EldeTro.Cache.xReservations();
                    res.Fill(dr);

                    lst.Add(res);
                }

                return lst;
            }
            else
                return _Cache.ResLines.Get(iItemId, iOrderId, iLineType);
        }

        /// <summary>
        /// On the database path each joined row fills both an order header and a reservation line.
        /// On the cache path only lines with iLineStatus 1 are kept, and each one's header is
        /// fetched from the Orders cache. Only the ResLines trust flag is tested, yet the cache
        /// path also reads Orders.
        /// </summary>
        public List<EldeTro.Cache.bxResHeaderLines> ResHeaderLines(Int16 iItemId, DateTime dtStart, DateTime dtEnd)
        {
            List<EldeTro.Cache.bxResHeaderLines> lst = new List<EldeTro.Cache.bxResHeaderLines>();

            if (_Cache == null || _Cache.ResLines.bTrustCache == false)
            {
                DataSet ds = dsResHeaderLines(iItemId, dtStart, dtEnd);
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    EldeTro.Cache.bxOrders Res = new EldeTro.Cache.xOrders();
                    Res.Fill(dr);

                    EldeTro.Cache.bxReservations Line = new EldeTro.Cache.xReservations();
                    Line.Fill(dr);

                    EldeTro.Cache.bxResHeaderLines r = new EldeTro.Cache.bxResHeaderLines();
                    r.Header = Res;
                    r.Line = Line;

                    lst.Add(r);
                }
            }
            else
            {
                foreach (EldeTro.Cache.bxReservations Line in _Cache.ResLines.Get(iItemId, dtStart, dtEnd).Where(t => t.iLineStatus == 1).ToList())
                {
                    // One Orders lookup runs for each kept line, and no null check is made on the
                    // header it returns.
                    EldeTro.Cache.bxOrders Res = _Cache.Orders.Get(Line.iItemId, Line.iOrderId, Line.iLineType);

                    EldeTro.Cache.bxResHeaderLines r = new EldeTro.Cache.bxResHeaderLines();
                    r.Header = Res;
                    r.Line = Line;

                    lst.Add(r);
                }
            }

            return lst;
        }

        public abstract DataSet dsResLines(Int16 iItemId, Int32 iOrderId, Int16 iLineType);

        public abstract DataSet dsResLine(Int16 iItemId, Int32 iLineId);

        public abstract DataSet dsResLines(Int16 iItemId, DateTime dtStart, DateTime dtEnd);

        public abstract DataSet dsResHeaderLines(Int16 iItemId, DateTime dtStart, DateTime dtEnd);

        public abstract DataSet dsResLines(Int16 iItemId, Int32 iSubItemId, DateTime dtStart, DateTime dtEnd);

        public List<EldeTro.Cache.bxAdds> Adds(Int16 iItemId, Int32 iOrderId, Int16 iLineType)
        {
            if (_Cache == null || _Cache.Adds.bTrustCache == false)
            {
                List<EldeTro.Cache.bxAdds> lst = new List<EldeTro.Cache.bxAdds>();

                DataSet ds = dsAdds(iItemId, iOrderId, iLineType);
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    EldeTro.Cache.bxAdds Add = new EldeTro.Cache.xAdds();
                    Add.Fill(dr);

                    lst.Add(Add);
                }

                return lst;
            }
            else
                return _Cache.Adds.Get(iItemId, iOrderId, iLineType);
        }

        /// <summary>
        /// Returns the first row as an object. With no rows the result is a new empty xAdds without
        /// the requested ids.
        /// </summary>
        public EldeTro.Cache.bxAdds Adds(Int16 iItemId, Int32 iLineId)
        {
            if (_Cache == null || _Cache.Adds.bTrustCache == false)
            {
                List<EldeTro.Cache.bxAdds> lst = new List<EldeTro.Cache.bxAdds>();

                DataSet ds = dsAdds(iItemId, iLineId);
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    EldeTro.Cache.bxAdds Add = new EldeTro.Cache.xAdds();
                    Add.Fill(dr);

                    lst.Add(Add);
                }

                if (lst.Count > 0)
                    return lst[0];
                else
                    return new EldeTro.Cache.xAdds();
            }
            else
                return _Cache.Adds.Get(iItemId, iLineId);
        }

        /// <summary>
        /// Lists the adds for one date. The date is passed to the query unchanged, time of day
        /// included.
        /// </summary>
        public List<EldeTro.Cache.bxAdds> Adds(Int16 iItemId, DateTime dtValue)
        {
            if (_Cache == null || _Cache.Adds.bTrustCache == false)
            {
                List<EldeTro.Cache.bxAdds> lst = new List<EldeTro.Cache.bxAdds>();

                DataSet ds = dsAdds(iItemId, dtValue);
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    EldeTro.Cache.bxAdds Res = new EldeTro.Cache.xAdds();
                    Res.Fill(dr);

                    lst.Add(Res);
                }

                return lst;
            }
            else
                return _Cache.Adds.Get(iItemId, dtValue);
        }

        public abstract DataSet dsAdds(Int16 iItemId, Int32 iOrderId, Int16 iLineType);

        public abstract DataSet dsAdds(Int16 iItemId, Int32 iLineId);

        public abstract DataSet dsAdds(Int16 iItemId, DateTime dtValue);

        public abstract DataSet dsAdds(Int16 iItemId, DateTime dtStart, DateTime dtEnd);

        /// <summary>
        /// Maps each row by hand instead of calling Fill. A null column keeps the default of
        /// xResLinesLines, except bCouponRecieved, which is set to false. iItemId, iLineType and
        /// iReservationLineId come from the arguments, not from the row.
        /// </summary>
        public List<EldeTro.Cache.bxResLinesLines> ResLinesLines(Int16 ItemId, Int32 ReservationsLineId, Int16 RLLLineType)
        {
            if (_Cache == null || _Cache.ResLinesLines.bTrustCache == false)
            {
                List<EldeTro.Cache.bxResLinesLines> lst = new List<EldeTro.Cache.bxResLinesLines>();

                DataSet ds = dsResLinesLines(ItemId, ReservationsLineId, RLLLineType);
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    EldeTro.Cache.xResLinesLines XResLineLine = new EldeTro.Cache.xResLinesLines();

                    XResLineLine.bCouponRecieved = dr.IsNull("bCouponRecieved") ? false : Convert.ToBoolean(dr["bCouponRecieved"]);
                    XResLineLine.dtCouponRecieved = dr.IsNull("dtCouponRecieved") ? XResLineLine.dtCouponRecieved : Convert.ToDateTime(dr["dtCouponRecieved"]);
                    XResLineLine.iCouponInvoiceId = dr.IsNull("iCouponInvoiceId") ? XResLineLine.iCouponInvoiceId : Convert.ToInt32(dr["iCouponInvoiceId"]);
                    XResLineLine.iCouponItemId = dr.IsNull("iCouponItemId") ? XResLineLine.iCouponItemId : Convert.ToInt16(dr["iCouponItemId"]);
                    XResLineLine.iCouponRecievedBy = dr.IsNull("iCouponRecievedBy") ? XResLineLine.iCouponRecievedBy : Convert.ToInt32(dr["iCouponRecievedBy"]);
                    XResLineLine.iItemId = ItemId;
                    XResLineLine.iLineId = dr.IsNull("iLineId") ? XResLineLine.iLineId : Convert.ToInt32(dr["iLineId"]);
                    XResLineLine.iLineType = RLLLineType;
                    XResLineLine.iReservationLineId = ReservationsLineId;
                    XResLineLine.iValue = dr.IsNull("iValue") ? XResLineLine.iValue : Convert.ToInt32(dr["iValue"]);
                    XResLineLine.sValue = dr.IsNull("sValue") ? XResLineLine.sValue : dr["sValue"].ToString();
                    XResLineLine.sValue2 = dr.IsNull("sValue2") ? XResLineLine.sValue2 : dr["sValue2"].ToString();

                    lst.Add(XResLineLine);
                }

                return lst;
            }
            else
                return _Cache.ResLinesLines.Get(ItemId, ReservationsLineId, RLLLineType);
        }

        public abstract DataSet dsResLinesLines(Int16 iItemId, Int32 iOrderId, eOrderLineType_t eLineType, Int16 iRLLLineType);

        public abstract DataSet dsResLinesLines(Int16 iItemId, Int32 iReservationsLineId, Int16 iRLLLineType);

        public abstract DataSet dsResLinesLines(Int16 iItemId, Int32 iReservationsLineId);

        /// <summary>
        /// Always queries the database. It keys rooms by iCntrRoomId, so a repeated id throws from
        /// Dictionary.Add.
        /// </summary>
        public Dictionary<int, RalteRia.Data.Cache.bxCntrRoom> CntrRooms(Int16 iItemId)
        {
            Dictionary<int, RalteRia.Data.Cache.bxCntrRoom> lst = new Dictionary<int, RalteRia.Data.Cache.bxCntrRoom>();

            DataSet ds = dsCntrRooms(iItemId);
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                RalteRia.Data.Cache.bxCntrRoom cr = new EldeTro.Cache.xCntrRoom();
                cr.Fill(dr);

                lst.Add(cr.iCntrRoomId, cr);
            }

            return lst;
        }

        public abstract DataSet dsItems(Int16 iItemId);

        public abstract DataSet dsCntrRooms(Int16 iItemId);

        /// <summary>
        /// Branch 0 and sub-item 0 are the defaults used here.
        /// </summary>
        public DataSet dsSubItems(Int16 iItemId)
        {
            // Default as Branch 0 ...
            Int32 iSubItemId = 0;
            Int16 iItemBranchId = 0;
            return dsSubItems(iItemId, iItemBranchId, iSubItemId);
        }

        /// <summary>
        /// Both paths key by iSubItemId and call Dictionary.Add, so a repeated sub-item id from
        /// either source throws.
        /// </summary>
        public Dictionary<int, RalteRia.Data.Cache.bxSubItems> SubItems(Int16 iItemId)
        {
            Dictionary<int, RalteRia.Data.Cache.bxSubItems> lst = new Dictionary<int, bxSubItems>();

            if (_Cache == null || _Cache.SubItems.bTrustCache == false)
            {
                DataSet ds = dsSubItems(iItemId);
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    RalteRia.Data.Cache.bxSubItems si = new EldeTro.Cache.xSubItems();
                    si.Fill(dr);

                    lst.Add(si.iSubItemId, si);
                }
            }
            else
            {
                foreach (RalteRia.Data.Cache.bxSubItems si in _Cache.SubItems.Get(iItemId))
                    lst.Add(si.iSubItemId, si);
            }

            return lst;
        }

        /// <summary>
        /// Same sources as SubItems, but keeps rows in their order as a list and accepts duplicate
        /// ids.
        /// </summary>
        public List<RalteRia.Data.Cache.bxSubItems> SubItemAsList(Int16 iItemId)
        {
            List<RalteRia.Data.Cache.bxSubItems> lst = new List<bxSubItems>();

            if (_Cache == null || _Cache.SubItems.bTrustCache == false)
            {
                DataSet ds = dsSubItems(iItemId);
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    RalteRia.Data.Cache.bxSubItems si = new EldeTro.Cache.xSubItems();
                    si.Fill(dr);

                    lst.Add(si);
                }

                return lst;
            }
            else
            {
                return _Cache.SubItems.Get(iItemId);
            }
        }

        public DataSet dsSubItems(Int16 iItemId, Int32 iSubItemId)
        {
            Int16 iItemBranchId = 0;
            return dsSubItems(iItemId, iItemBranchId, iSubItemId);
        }

        /// <summary>
        /// No ids are preset. Each row calls Fill on the same object, so the last row wins, and no
        /// rows gives an unfilled xSubItems.
        /// </summary>
        public RalteRia.Data.Cache.bxSubItems SubItems(Int16 iItemId, Int32 iSubItemId)
        {
            if (_Cache == null || _Cache.SubItems.bTrustCache == false)
            {
                RalteRia.Data.Cache.bxSubItems SI = new EldeTro.Cache.xSubItems();
                DataSet ds = dsSubItems(iItemId, iSubItemId);
                foreach (DataRow dr in ds.Tables[0].Rows)
                    SI.Fill(dr);

                return SI;
            }
            else
                return _Cache.SubItems.Get(iItemId, iSubItemId);
        }

        public abstract DataSet dsSubItems(Int16 iItemId, Int16 iItemBranchId, Int32 iSubItemId);

        /// <summary>
        /// The database path goes through the four-argument overload, which drops room ids of 0 or
        /// less. The cache path adds every cached room, with no such filter, and a repeated iRoomId
        /// throws.
        /// </summary>
        public Dictionary<int, EldeTro.Cache.bxtblSIRoomsNames> Rooms(Int16 iItemId)
        {
            if (_Cache == null || _Cache.tblSIRoomsNames.bTrustCache == false)
            {
                return Rooms(iItemId, 0, 0, 0);
            }
            else
            {
                List<EldeTro.Cache.bxtblSIRoomsNames> aRoomsNames = _Cache.tblSIRoomsNames.Get(iItemId);
                Dictionary<int, EldeTro.Cache.bxtblSIRoomsNames> lst = new Dictionary<int, EldeTro.Cache.bxtblSIRoomsNames>();

                foreach (EldeTro.Cache.bxtblSIRoomsNames Room in aRoomsNames)
                {
                    lst.Add(Room.iRoomId, Room);
                }

                return lst;
            }
        }

        /// <summary>
        /// Always reads the database. Rows with iRoomId of 0 or less are skipped, and a repeated
        /// positive room id throws from Dictionary.Add.
        /// </summary>
        public Dictionary<int, EldeTro.Cache.bxtblSIRoomsNames> Rooms(Int16 iItemId, Int16 iItemBranchId, Int32 iSubItemId, Int16 iRoomId)
        {
            DataSet ds = dsRooms(iItemId, iItemBranchId, iSubItemId, iRoomId);
            Dictionary<int, EldeTro.Cache.bxtblSIRoomsNames> lst = new Dictionary<int, EldeTro.Cache.bxtblSIRoomsNames>();

            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                EldeTro.Cache.bxtblSIRoomsNames room = new EldeTro.Cache.xtblSIRoomsNames();
                room.Fill(dr);

                if (room.iRoomId > 0)
                    lst.Add(room.iRoomId, room);
            }

            return lst;
        }

        public abstract String SubItemName(Int16 iItemId, Int32 iSubItemId, eLang_t eLang);

        public abstract Int32 Upsert_SubItem(CSubItemDetails SI);

        /// <summary>
        /// All filters are 0, so the query returns the item's rooms with no branch, sub-item or
        /// room restriction.
        /// </summary>
        public DataSet dsRooms(Int16 iItemId)
        {
            // Default as Branch 0 ...
            Int32 iSubItemId = 0;
            Int16 iItemBranchId = 0;
            Int16 iRoomId = 0;
            return dsRooms(iItemId, iItemBranchId, iSubItemId, iRoomId);
        }

        public DataSet dsRooms_Branch(Int16 iItemId, Int16 iItemBranchId)
        {
            Int32 iSubItemId = 0;
            Int16 iRoomId = 0;
            return dsRooms(iItemId, iItemBranchId, iSubItemId, iRoomId);
        }

        public DataSet dsRooms_SubItem(Int16 iItemId, Int32 iSubItemId)
        {
            Int16 iItemBranchId = 0;
            Int16 iRoomId = 0;
            return dsRooms(iItemId, iItemBranchId, iSubItemId, iRoomId);
        }

        public DataSet dsRooms_Room(Int16 iItemId, Int16 iRoomId)
        {
            // Default as SubItem 0 ...
            Int32 iSubItemId = 0;
            Int16 iItemBranchId = 0;
            return dsRooms(iItemId, iItemBranchId, iSubItemId, iRoomId);
        }

        public abstract DataSet dsRooms(Int16 iItemId, Int16 iItemBranchId, Int32 iSubItemId, Int16 iRoomId);

        /// <summary>
        /// Maps columns by hand. Nullable text columns become null, while iFlag, iItemBranchId and
        /// iItemId must be non-null. iItemBranchId goes through Convert.ToByte, so a value above
        /// 255 throws OverflowException.
        /// </summary>
        public List<EldeTro.Cache.bxItemBranchx> Branches(Int16 ItemId)
        {
            if (_Cache == null || _Cache.ItemBranches.bTrustCache == false)
            {
                List<EldeTro.Cache.bxItemBranchx> r = new List<EldeTro.Cache.bxItemBranchx>();

                // Branch id 0 asks the query for every branch of the item.
                DataSet ds = dsItemBranches(ItemId, 0);
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    EldeTro.Cache.bxItemBranchx Branch = new EldeTro.Cache.xItemBranchx()
                    {
                        iFlag = Convert.ToInt32(dr["iFlag"]),
                        iItemBranchId = Convert.ToByte(dr["iItemBranchId"]),
                        iItemId = Convert.ToInt16(dr["iItemId"]),
                        sCityName = dr.IsNull("sCityName") ? null : dr["sCityName"].ToString(),
                        sFax = dr.IsNull("sFax") ? null : dr["sFax"].ToString(),
                        sName = dr.IsNull("sName") ? null : dr["sName"].ToString(),
                        sTel1 = dr.IsNull("sTel1") ? null : dr["sTel1"].ToString(),
                        sTel2 = dr.IsNull("sTel2") ? null : dr["sTel2"].ToString()
                    };

                    r.Add(Branch);
                }

                return r;
            }
            else
                return _Cache.ItemBranches.Get(ItemId);
        }

        public abstract DataView dvItemBranches(Int16 iItemId, Int16 iItemBranchId);

        public abstract bool UpdReservation_iRoomStatus(Int16 iItemId, Int32 iReservationsLineId, eOrderLineType_t eLineType, Int32 iOrderId, Int32 iResLineId, Int16 iRoomStatus, bool bHistory, Int16 iUpdateBy);

        public abstract bool SetRoomReceptionStatus(Int16 iItemId, Int32 iReservationsLineId, Int16 iRoomId, eRoomReceptionStatus_t eRoomReceptionStatus, DateTime dtNow);

        public abstract DataSet dsReceptionStatus(Int16 iItemId, Int16 iRoomId);

        public abstract DataSet dsPaidPerOrderByLine(String sSwitch, Int16 iInvoiceItemId, Int16 iItemId, Int32 iOrderId);

        /// <summary>
        /// Collects two inputs before the report query. The country currency comes from the
        /// "iCountryCurrency" parameter, and the discount from cDiscount in the order header with
        /// line type 0. Either one falls back to 0 on any failure. Both go to dsResLines_Paid with
        /// the "Paid_Per_Order" switch.
        /// </summary>
        public DataSet dsPaidPerOrder(Int16 iItemId, Int32 iOrderId)
        {
            Int16 iCountryCurrency = 0;
            try { iCountryCurrency = Convert.ToInt16(GetParam(iItemId, "iCountryCurrency")); }
            catch { }

            Decimal cResDiscountPercent = 0;
            DataSet dsHeader = dsResHeader(iItemId, iOrderId, (Int16)0);
            try { cResDiscountPercent = Convert.ToDecimal(dsHeader.Tables[0].Rows[0]["cDiscount"]); }
            catch { }

            return dsResLines_Paid("Paid_Per_Order", iItemId, iOrderId, iCountryCurrency, cResDiscountPercent);
        }

        /// <summary>
        /// Runs the rooms and the extras variants of the paid query and merges them. If the room
        /// result has no rows the extras result is returned as is. If the extras result has no rows
        /// the room result is returned. Otherwise the first extras row is copied column by column
        /// into a new row at the end of the rooms table. Any failure in that copy returns null.
        /// </summary>
        public DataSet dsReservationAmount_ToPay(Int16 iItemId, Int32 iOrderId)
        {
            Int16 iCountryCurrency = 0;
            try { iCountryCurrency = Convert.ToInt16(GetParam(iItemId, "iCountryCurrency")); }
            catch { }

            Decimal cResDiscountPercent = 0;
            DataSet dsHeader = dsResHeader(iItemId, iOrderId, (Int16)0);
            try { cResDiscountPercent = Convert.ToDecimal(dsHeader.Tables[0].Rows[0]["cDiscount"]); }
            catch { }

            DataSet dsRoomLines = null;
            DataSet dsAddLines = null;

            try { dsRoomLines = dsResLines_Paid("Paid_Per_Order_Rooms", iItemId, iOrderId, iCountryCurrency, cResDiscountPercent); }
            catch { }

            try { dsAddLines = dsResLines_Paid("Paid_Per_Order_Adds", iItemId, iOrderId, iCountryCurrency, cResDiscountPercent); }
            catch { }

            // A null room result skips this test, so control falls through. With both results
            // null, the copy below throws and the method returns null.
            if (dsRoomLines != null && dsRoomLines.Tables != null && (dsRoomLines.Tables.Count == 0 || dsRoomLines.Tables[0].Rows.Count == 0))
                return dsAddLines;

            if (dsAddLines != null && dsAddLines.Tables != null && (dsAddLines.Tables.Count == 0 || dsAddLines.Tables[0].Rows.Count == 0))
                return dsRoomLines;

            // Append the extras total as a row of the rooms table
            try
            {
                DataRow drAdds = dsRoomLines.Tables[0].NewRow();
                // Copying by column index needs the extras table to have at least as many columns
                // as the rooms table, in the same order. Only its first row is used.
                for (int i = 0; i < dsRoomLines.Tables[0].Columns.Count; i++)
                    drAdds[i] = dsAddLines.Tables[0].Rows[0][i];

                dsRoomLines.Tables[0].Rows.Add(drAdds);
                return dsRoomLines;
            }
            catch { }

            return null;
        }

        public DataSet dsPaidPerOrderByLine(Int16 iInvoiceItemId, Int16 iItemId, Int32 iOrderId)
        {
            return dsPaidPerOrderByLine("Paid_Per_Order_ByLine", iInvoiceItemId, iItemId, iOrderId);
        }

        /// <summary>
        /// Reservation line id 0 is passed to the abstract overload.
        /// </summary>
        public Decimal cPaidSoFar(Int16 iItemId, Int32 iOrderId)
        {
            int iReservationLineId = 0;
            return cPaidSoFar(iItemId, iOrderId, iReservationLineId);
        }

        public abstract Decimal cPaidSoFar(Int16 iItemId, Int32 iOrderId, Int32 iReservationLineId);

        public abstract DataSet dsRoomsPaid(Int16 iInvoiceItemId, Int16 iItemId, Int32 iOrderId);

        public abstract DataSet dsOrder_InvoiceLines(Int16 iInvoiceItemId, Int16 iItemId, Int32 iOrderId, Int32 iAttribution, Int16 iRefType, Int32 iRefId);

        public abstract DataSet dsOrder_SubInfo(String sInfoType, Int16 iItemId, Int32 iOrderId, Int16 iLineType);

        public abstract Int16 InsUpdMealsPlan(Int16 iItemId, CMealPlanLine MealPlanLine);

        /// <summary>
        /// Lists the night prices of one reservation line. An empty result gives an empty list.
        /// </summary>
        public List<EldeTro.Cache.bxResNightPrice> ResNightPrice(Int16 iItemId, Int32 iReservationsLineId)
        {
            if (_Cache == null || _Cache.ResNightPrice.bTrustCache == false)
            {
                List<EldeTro.Cache.bxResNightPrice> lst = new List<EldeTro.Cache.bxResNightPrice>();

                DataSet ds = dsResNightPrice(iItemId, iReservationsLineId);
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    EldeTro.Cache.bxResNightPrice npl = new EldeTro.Cache.xResNightPrice();
                    npl.Fill(dr);

                    lst.Add(npl);
                }

                return lst;
            }
            else
                return _Cache.ResNightPrice.Get(iItemId, iReservationsLineId);
        }

        public abstract DataView dvResNightPrice(Int16 iItemId, Int32 iReservationsLineId);

        public abstract DataSet dsResNightPrice(Int16 iItemId, Int32 iReservationsLineId);

        public abstract DataSet dsResNightPrice_FirstTime(Int16 iItemId);

        public abstract bool InsUpd_ResNightPrice(Int16 iItemId, Int32 iReservationsLineId, Int32 iOrderId, Int16 iResLineId, ArrayList aNightPriceList);

        /// <summary>
        /// A reservation line id of -1 is forwarded as the default.
        /// </summary>
        public DataSet dsReservationFormLines(Int16 iItemId, eOrderLineType_t eLineType, Int32 iOrderId, Int16 iLang)
        {
            Int32 iReservationsLineId = -1;
            return dsReservationFormLines(iItemId, eLineType, iOrderId, iLang, iReservationsLineId);
        }

        /// <summary>
        /// Defaults are: no paid column, invoice type Invoice, and no rooming list details.
        /// </summary>
        public DataSet dsReservationFormLines(Int16 iItemId, eOrderLineType_t eLineType, Int32 iOrderId, Int16 iLang, Int32 iReservationsLineId)
        {
            bool bWithCPaid = false;
            eInvoiceType_t eInvoiceType = eInvoiceType_t.Invoice;
            bool bWithRoomingListDetails = false;

            return dsReservationFormLines(iItemId, eLineType, iOrderId, iLang, iReservationsLineId, bWithCPaid, eInvoiceType, bWithRoomingListDetails);
        }

        public abstract DataSet dsReservationFormLines(Int16 iItemId, eOrderLineType_t eLineType, Int32 iOrderId, Int16 iLang, Int32 iReservationsLineId, bool bWithCPaid, eInvoiceType_t eInvoiceType, bool bWithRoomingListDetails);

        /// <summary>
        /// bCycleRes defaults to false.
        /// </summary>
        public DataSet dsReservationFormLines_GroupBy(Int16 iItemId, eOrderLineType_t eLineType, Int32 iOrderId, Int16 iLang, eResFill_t eResFillType)
        {
            bool bCycleRes = false;

            return dsReservationFormLines_GroupBy(iItemId, eLineType, iOrderId, iLang, bCycleRes, eResFillType);
        }

        public abstract DataSet dsReservationFormLines_GroupBy(Int16 iItemId, eOrderLineType_t eLineType, Int32 iOrderId, Int16 iLang, bool bCycleRes, eResFill_t eResFillType);

        /// <summary>
        /// A reservation line id of -1 is forwarded as the default.
        /// </summary>
        public DataView dvReservationFormAdds(Int16 iItemId, eOrderLineType_t eLineType, Int32 iOrderId, bool bIsConfirmation)
        {
            Int32 iReservationLineId = -1;

            return dvReservationFormAdds(iItemId, eLineType, iOrderId, iReservationLineId, bIsConfirmation);
        }

        /// <summary>
        /// Defaults are: no paid column and invoice type Invoice.
        /// </summary>
        public DataView dvReservationFormAdds(Int16 iItemId, eOrderLineType_t eLineType, Int32 iOrderId, Int32 iReservationLineId, bool bIsConfirmation)
        {
            bool bWithCPaid = false;

            eInvoiceType_t eInvoiceType = eInvoiceType_t.Invoice;

            return dvReservationFormAdds(iItemId, eLineType, iOrderId, iReservationLineId, bIsConfirmation, bWithCPaid, eInvoiceType);
        }

        public abstract DataView dvReservationFormAdds(Int16 iItemId, eOrderLineType_t eLineType, Int32 iOrderId, Int32 iReservationLineId, bool bIsConfirmation, bool bWithCPaid, eInvoiceType_t eInvoiceType);

        public abstract DataSet dsReservationFormHeader(Int16 iItemId, eOrderLineType_t eLineType, Int32 iOrderId, Int16 iLang);

        public abstract DataSet dsReservationFormCoupons(Int16 iItemId, Int32 iReservationsLineId);

        public abstract DataSet dsClientDetails(Int16 iItemId, Int32 iClientId);

        public abstract DataSet dsClientStatistics(Int16 iItemId, Int32 iClientId);

        public abstract DataSet dsClientLight(Int16 iItemId, Int32 iClientId);

        public abstract DataSet dsClientLight_FirstTime(Int16 iItemId);

        /// <summary>
        /// The database path reads dsClientDetails, not dsClientLight, and calls Fill for every
        /// row, so the last row wins. No rows gives an unfilled xClientLight.
        /// </summary>
        public EldeTro.Cache.bxClientLight ClientLight(Int16 iItemId, Int32 iClientId)
        {
            if (_Cache == null || _Cache.Clients.bTrustCache == false)
            {
                DataSet ds = dsClientDetails(iItemId, iClientId);
                EldeTro.Cache.bxClientLight ClientLight = new EldeTro.Cache.xClientLight();

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    ClientLight.Fill(dr);
                }

                return ClientLight;
            }
            else
                return _Cache.Clients.Get(iItemId, iClientId);
        }

        /// <summary>
        /// Looks up the order header to find its client, then reads the client under the item's
        /// iParentItemId, not under iItemId. Each step uses its own cache check.
        /// </summary>
        public EldeTro.Cache.bxClientLight ClientLight(Int16 iItemId, Int32 iOrderId, Int16 iLineType)
        {
            EldeTro.Cache.bxOrders Order = ResHeader(iItemId, iOrderId, iLineType);
            EldeTro.Cache.bxItemx ItemX = Item(iItemId);

            return ClientLight(ItemX.iParentItemId, Order.iClientId);
        }

        public abstract DataSet dsReservationFormAddsTiming(Int16 iItemId, Int32 iAddsLineId);

        /// <summary>
        /// Left id 0 and right id 0 are passed to the combined query. TblJoins uses this to fetch
        /// every join of a type.
        /// </summary>
        public DataSet dsTblJoin(Int16 iItemId, eJoinType_t eJoinType)
        {
            int iRightId = 0;
            int iLeftId = 0;
            return dsTblJoin_ByLeftId_n_RightId(iItemId, eJoinType, iLeftId, iRightId);
        }

        /// <summary>
        /// iJoinType and iLeftId are taken from the arguments and not from the row. iItemId,
        /// iRightId and bActive must be non-null in every row.
        /// </summary>
        public List<EldeTro.Cache.bxtblJoins> TblJoins(Int16 ItemId, eJoinType_t eJoinType, Int32 LeftId)
        {
            if (_Cache == null || _Cache.tblJoins.bTrustCache == false)
            {
                List<EldeTro.Cache.bxtblJoins> lst = new List<EldeTro.Cache.bxtblJoins>();

                DataSet ds = dsTblJoin_ByLeftId(ItemId, eJoinType, LeftId);
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    EldeTro.Cache.xtblJoins r = new EldeTro.Cache.xtblJoins()
                    {
                        iItemId = Convert.ToInt16(dr["iItemId"]),
                        iJoinType = (Int16)eJoinType,
                        iLeftId = LeftId,
                        iRightId = Convert.ToInt32(dr["iRightId"]),
                        bActive = Convert.ToBoolean(dr["bActive"]),
                        sText = dr.IsNull("sText") ? null : dr["sText"].ToString()
                    };

                    lst.Add(r);
                }

                return lst;
            }
            else
                return _Cache.tblJoins.Get(ItemId, eJoinType, LeftId);
        }

        /// <summary>
        /// On the database path, Tables[0] is read without a count check, and the first row is
        /// returned. On the cache path the joins for the left id are filtered by right id and the
        /// first match is returned. A miss on either path returns a new empty xtblJoins.
        /// </summary>
        public EldeTro.Cache.bxtblJoins TblJoins(Int16 ItemId, eJoinType_t eJoinType, Int32 LeftId, Int32 iRightId)
        {
            if (_Cache == null || _Cache.tblJoins.bTrustCache == false)
            {

                List<EldeTro.Cache.bxtblJoins> lst = new List<EldeTro.Cache.bxtblJoins>();

                DataSet ds = dsTblJoin_ByLeftId_n_RightId(ItemId, eJoinType, LeftId, iRightId);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataRow dr = ds.Tables[0].Rows[0];

                    return new EldeTro.Cache.xtblJoins()
                    {
                        iItemId = Convert.ToInt16(dr["iItemId"]),
                        iJoinType = (Int16)eJoinType,
                        iLeftId = LeftId,
                        iRightId = Convert.ToInt32(dr["iRightId"]),
                        bActive = Convert.ToBoolean(dr["bActive"]),
                        sText = dr.IsNull("sText") ? null : dr["sText"].ToString()
                    };
                }
                else
                    return new EldeTro.Cache.xtblJoins();
            }
            else
            {
                List<EldeTro.Cache.bxtblJoins> lst = _Cache.tblJoins.Get(ItemId, eJoinType, LeftId);
                // The cached list is filtered here because the cache exposes lookups by left id,
                // not by the left and right pair.
                lst = lst.Where(t => t.iRightId == iRightId).ToList();

                if (lst.Count > 0)
                    return lst.First();
                else
                    return new EldeTro.Cache.xtblJoins();
            }
        }

        public abstract DataSet dsTblJoin_ByLeftId(Int16 iItemId, eJoinType_t eJoinType, Int32 iLeftId);
        public abstract DataView dvTblJoin_ByLeftId(Int16 iItemId, eJoinType_t eJoinType, Int32 iLeftId);
        public abstract DataView dvTblJoin_ByLeftId(Int16 iItemId, eJoinType_t eJoinType, Int32 iLeftId, DateTime dtRepl);
        public abstract DataSet dsTblJoin_ByRightId(Int16 iItemId, eJoinType_t eJoinType, Int32 iRightId);
        public abstract DataView dvTblJoin_ByRightId(Int16 iItemId, eJoinType_t eJoinType, Int32 iRightId);
        public abstract DataSet dsTblJoin_ByLeftId_n_RightId(Int16 iItemId, eJoinType_t eJoinType, Int32 iLeftId, Int32 iRightId);
        public abstract DataView dvTblJoin_ByLeftId_n_RightId(Int16 iItemId, eJoinType_t eJoinType, Int32 iLeftId, Int32 iRightId);

        public abstract bool tblJoinLine_Del(Int16 iItemId, eJoinType_t eJoinType, Int32 iLeftId, Int32 iRightId, String sText);
        public abstract bool tblJoinLine_InsUpd(Int16 iItemId, eJoinType_t eJoinType, Int32 iLeftId, Int32 iRightId, String sText, bool bActive);

        /// <summary>
        /// iLeftId comes from each row here, while the join type is taken from the argument.
        /// </summary>
        public List<EldeTro.Cache.bxtblJoins> TblJoins_ByRightId(Int16 ItemId, eJoinType_t eJoinType, Int32 iRightId)
        {
            if (_Cache == null || _Cache.tblJoins.bTrustCache == false)
            {
                List<EldeTro.Cache.bxtblJoins> lst = new List<EldeTro.Cache.bxtblJoins>();

                DataSet ds = dsTblJoin_ByRightId(ItemId, eJoinType, iRightId);
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    EldeTro.Cache.xtblJoins r = new EldeTro.Cache.xtblJoins()
                    {
                        iItemId = Convert.ToInt16(dr["iItemId"]),
                        iJoinType = (Int16)eJoinType,
                        iLeftId = Convert.ToInt32(dr["iLeftId"]),
                        iRightId = Convert.ToInt32(dr["iRightId"]),
                        bActive = Convert.ToBoolean(dr["bActive"]),
                        sText = dr.IsNull("sText") ? null : dr["sText"].ToString()
                    };

                    lst.Add(r);
                }

                return lst;
            }
            else
                return _Cache.tblJoins.Get_ByRightId(ItemId, eJoinType, iRightId);
        }

        /// <summary>
        /// Every join of the type for the item, with both ids read from each row.
        /// </summary>
        public List<EldeTro.Cache.bxtblJoins> TblJoins(Int16 ItemId, eJoinType_t eJoinType)
        {
            if (_Cache == null || _Cache.tblJoins.bTrustCache == false)
            {
                List<EldeTro.Cache.bxtblJoins> lst = new List<EldeTro.Cache.bxtblJoins>();

                DataSet ds = dsTblJoin(ItemId, eJoinType);
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    EldeTro.Cache.xtblJoins r = new EldeTro.Cache.xtblJoins()
                    {
                        iItemId = Convert.ToInt16(dr["iItemId"]),
                        iJoinType = (Int16)eJoinType,
                        iLeftId = Convert.ToInt32(dr["iLeftId"]),
                        iRightId = Convert.ToInt32(dr["iRightId"]),
                        bActive = Convert.ToBoolean(dr["bActive"]),
                        sText = dr.IsNull("sText") ? null : dr["sText"].ToString()
                    };

                    lst.Add(r);
                }

                return lst;
            }
            else
                return _Cache.tblJoins.Get(ItemId, eJoinType);
        }

        /// <summary>
        /// Keys joins by iLeftId. Positive ids are always added, so a repeat throws. For id 0 only
        /// the first is kept, and negative ids are skipped. Any exception, including that duplicate
        /// throw, makes the method return null instead of a partial dictionary.
        /// </summary>
        public Dictionary<int, EldeTro.Cache.bxtblJoins> TblJoins_dic_byLeft(Int16 ItemId, eJoinType_t eJoinType)
        {
            try
            {
                Dictionary<int, EldeTro.Cache.bxtblJoins> dic = new Dictionary<int, EldeTro.Cache.bxtblJoins>();

                foreach (EldeTro.Cache.bxtblJoins join in TblJoins(ItemId, eJoinType))
                {
                    if ((join.iLeftId > 0) || (join.iLeftId == 0 && dic.ContainsKey((int)join.iLeftId) == false))
                        dic.Add(join.iLeftId, join);
                }

                return dic;
            }
            catch { return null; }
        }

        /// <summary>
        /// Mirror of TblJoins_dic_byLeft, keyed by iRightId, with the same rules for 0, negative
        /// and repeated ids, and null on any exception.
        /// </summary>
        public Dictionary<int, EldeTro.Cache.bxtblJoins> TblJoins_dic_byRight(Int16 ItemId, eJoinType_t eJoinType)
        {
            try
            {
                Dictionary<int, EldeTro.Cache.bxtblJoins> dic = new Dictionary<int, EldeTro.Cache.bxtblJoins>();

                foreach (EldeTro.Cache.bxtblJoins join in TblJoins(ItemId, eJoinType))
                {
                    if ((join.iRightId > 0) || (join.iRightId == 0 && dic.ContainsKey((int)join.iRightId) == false))
                        dic.Add(join.iRightId, join);
                }

                return dic;
            }
            catch { return null; }
        }

        /// <summary>
        /// Room id 0 and reference line id 0 are passed, so the query is limited by order only.
        /// </summary>
        public DataSet dsRoomCleanings(Int16 iItemId, Int32 iOrderId)
        {
            Int16 iRoomId = 0;
            Int32 iRefLineId = 0;
            return dsRoomCleanings(iItemId, iOrderId, iRoomId, iRefLineId);
        }

        public abstract DataSet dsRoomCleanings(Int16 iItemId, Int32 iOrderId, Int16 iRoomId, Int32 iRefLineId);

        public abstract DataSet dsOrderBills(Int16 iItemId, Int32 iOrderId, Int16 iRoomId);

        public abstract DataSet dsRoomMealsPlan(Int16 iItemId, Int32 iReservationsLineId);

        public abstract DataSet dsRoomMonthlyPayments(Int16 iItemId, Int32 iReservationsLineId, eInvoiceType_t eInvoiceType);

        public abstract DataSet dsRoomMonthlyPayments_RoomExtras(Int16 iItemId, int iAddsLineId, eInvoiceType_t eInvoiceType);

        public abstract DataSet dsRoomMonthlyPayments_ResExtras(Int16 iItemId, int iAddsLineId, eInvoiceType_t eInvoiceType);

        public abstract int iActvQty(Int16 iActivityItemId, Int16 iActivityId);

        public abstract int iActvVacancyCheck(Int16 iItemId, Int16 iActivityItemId, Int16 iActivityId, Int32 iAddsLineId, Int32 iIgnore_AddsLineId, DateTime dtDate);

        public abstract int iActvVacancyCheck(Int16 iItemId, Int16 iActivityItemId, Int16 iActivityId, Int32 iAddsLineId, Int32 iIgnore_AddsLineId, Int16 iIgnore_Index, DateTime dtDate);

        public abstract int iServiceWorkersCount_ByTreat(Int16 iActivityItemId, Int16 iWorkerId, int iTreatId);

        public abstract DataSet dsActivityTiming_WorkerVacancy(Int16 iActivityItemId, Int32 iAddsLineId, Int32 iIgnore_AddsLineId, Int16 iIndex, Int16 iWorkerId, DateTime dtDate);

        public abstract DataSet dsActivityTiming_WorkerVacancy(Int16 iActivityItemId, Int32 iAddsLineId, Int32 iIgnore_AddsLineId, Int16 iIgnore_Index, Int16 iIndex, Int16 iWorkerId, DateTime dtDate);

        public abstract DataSet dsActivityTiming_GuideVacancy(Int16 iActivityItemId, Int16 iActivityId, Int32 iAddsLineId, Int32 iIgnore_AddsLineId, Int16 iIgnore_Index, Int16 iIndex, Int16 iWorkerId, DateTime dtDate);

        public abstract DataSet dsWorkersScheduler_byRange(Int16 iActivityItemId, Int16 iWorkerId, DateTime dtStart, DateTime dtEnd);

        /// <summary>
        /// Index -1 is the default passed to the full query.
        /// </summary>
        public DataSet dsActivities_ByAddsLine(Int16 iItemId, Int32 iAddsLineId)
        {
            Int16 iIndex = -1;
            return dsActivities_ByAddsLine(iItemId, iAddsLineId, iIndex);
        }

        public abstract DataSet dsActivities_ByAddsLine(Int16 iItemId, Int32 iAddsLineId, Int16 iIndex);

        /// <summary>
        /// Calls Fill for every row on one object, so the last row wins. No rows gives an unfilled
        /// xActivities.
        /// </summary>
        public EldeTro.Cache.bxActivities Activities(Int16 iItemId, Int32 iAddsLineId, Int16 iIndex)
        {
            if (_Cache == null || _Cache.Activities.bTrustCache == false)
            {
                EldeTro.Cache.bxActivities r = new EldeTro.Cache.xActivities();
                DataSet ds = dsActivities(iItemId, iAddsLineId, iIndex);


                foreach (DataRow dr in ds.Tables[0].Rows)
                    r.Fill(dr);

                return r;
            }
            else
                return _Cache.Activities.Get(iItemId, iAddsLineId, iIndex);
        }

        public abstract DataSet dsActivities(Int16 iItemId, Int32 iAddsLineId, Int16 iIndex);

        /// <summary>
        /// Worker id 0 means the cache path below applies no worker filter.
        /// </summary>
        public List<EldeTro.Cache.bxActivities> Activities(Int16 iItemId, DateTime dtDate)
        {
            Int16 iWorkerId = 0;
            return Activities(iItemId, iWorkerId, dtDate);
        }

        /// <summary>
        /// The database query receives the worker id. On the cache path, activities for the date
        /// are filtered only when iWorkerId is positive, so 0 or a negative id returns all of them.
        /// </summary>
        public List<EldeTro.Cache.bxActivities> Activities(Int16 iItemId, Int16 iWorkerId, DateTime dtDate)
        {
            if (_Cache == null || _Cache.Activities.bTrustCache == false)
            {
                List<EldeTro.Cache.bxActivities> lst = new List<EldeTro.Cache.bxActivities>();

                DataSet ds = dsActivities(iItemId, iWorkerId, dtDate);
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    EldeTro.Cache.bxActivities r = new EldeTro.Cache.xActivities();
                    r.Fill(dr);
                    lst.Add(r);
                }

                return lst;
            }
            else
            {
                if (iWorkerId > 0)
                    return _Cache.Activities.Get(iItemId, dtDate).Where(t => t.iWorkerId == iWorkerId).ToList();
                else
                    return _Cache.Activities.Get(iItemId, dtDate);
            }
        }

        /// <summary>
        /// Relies on the two-argument dsActivities helper, which supplies index -1.
        /// </summary>
        public List<EldeTro.Cache.bxActivities> Activities(Int16 iItemId, Int32 iAddsLineId)
        {
            if (_Cache == null || _Cache.Activities.bTrustCache == false)
            {
                List<EldeTro.Cache.bxActivities> lst = new List<EldeTro.Cache.bxActivities>();
                DataSet ds = dsActivities(iItemId, iAddsLineId);

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    EldeTro.Cache.bxActivities r = new EldeTro.Cache.xActivities();
                    r.Fill(dr);
                    lst.Add(r);
                }

                return lst;
            }
            else
                return _Cache.Activities.Get(iItemId, iAddsLineId);
        }

        public abstract DataSet dsActivitiesTypes(Int16 iItemId, Int16 iActivityId);

        public abstract DataSet dsActvTreatTypes(Int16 iItemId, Int64 iTreatId);

        /// <summary>
        /// The last row wins, because each row is filled into the same object.
        /// </summary>
        public EldeTro.Cache.bxActivitiesTypes ActivitiesType(Int16 iItemId, Int16 iActivityId)
        {
            if (_Cache == null || _Cache.ActivitiesTypes.bTrustCache == false)
            {
                EldeTro.Cache.bxActivitiesTypes r = new EldeTro.Cache.xActivitiesTypes();
                DataSet ds = dsActivitiesTypes(iItemId, iActivityId);

                foreach (DataRow dr in ds.Tables[0].Rows)
                    r.Fill(dr);

                return r;
            }
            else
                return _Cache.ActivitiesTypes.Get(iItemId, iActivityId);
        }

        /// <summary>
        /// Both paths key by iActivityId with Dictionary.Add, so a repeated activity id throws.
        /// </summary>
        public Dictionary<int, EldeTro.Cache.bxActivitiesTypes> ActivitiesTypes(Int16 iItemId)
        {
            Dictionary<int, EldeTro.Cache.bxActivitiesTypes> lst = new Dictionary<int, EldeTro.Cache.bxActivitiesTypes>();
            if (_Cache == null || _Cache.ActivitiesTypes.bTrustCache == false)
            {
                DataSet ds = dsActivitiesTypes(iItemId);
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    EldeTro.Cache.bxActivitiesTypes r = new EldeTro.Cache.xActivitiesTypes();
                    r.Fill(dr);
                    lst.Add(r.iActivityId, r);
                }
            }
            else
            {
                foreach (EldeTro.Cache.bxActivitiesTypes r in _Cache.ActivitiesTypes.Get(iItemId))
                    lst.Add(r.iActivityId, r);
            }

            return lst;
        }

        /// <summary>
        /// Treat id 0 is passed to fetch every treatment type of the item.
        /// </summary>
        public List<EldeTro.Cache.bxActvTreatTypes> ActvTreatTypes(Int16 iItemId)
        {
            if (_Cache == null || _Cache.ActvTreatTypes.bTrustCache == false)
            {
                List<EldeTro.Cache.bxActvTreatTypes> lst = new List<EldeTro.Cache.bxActvTreatTypes>();
                DataSet ds = dsActvTreatTypes(iItemId, 0);

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    EldeTro.Cache.bxActvTreatTypes r = new EldeTro.Cache.xActvTreatTypes();
                    r.Fill(dr);
                    lst.Add(r);
                }

                return lst;
            }
            else
                return _Cache.ActvTreatTypes.Get(iItemId);
        }

        /// <summary>
        /// Fills from the first row. A missing table or row, or a Fill error, is swallowed, and an
        /// unfilled object is returned.
        /// </summary>
        public EldeTro.Cache.bxActvTreatTypes ActvTreatTypes(Int16 iItemId, Int64 iTreatId)
        {
            if (_Cache == null || _Cache.ActvTreatTypes.bTrustCache == false)
            {
                EldeTro.Cache.bxActvTreatTypes r = new EldeTro.Cache.xActvTreatTypes();
                DataSet ds = dsActvTreatTypes(iItemId, iTreatId);

                try
                {
                    DataRow dr = ds.Tables[0].Rows[0];
                    r.Fill(dr);
                }
                catch { }

                return r;
            }
            else
                return _Cache.ActvTreatTypes.Get(iItemId, iTreatId);
        }

        public abstract DataSet dsCleanTypes(Int16 iItemId);

        /// <summary>
        /// Activity id 0 is the default passed to the full query.
        /// </summary>
        public DataSet dsActivitiesTypes(Int16 iItemId)
        {
            return dsActivitiesTypes(iItemId, 0);
        }

        public abstract DataSet dsCleanTypes(Int16 iItemId, Int16 iCleanId);

        /// <summary>
        /// The second argument is passed as dsCleanTypes' second parameter. Rows[0] is read without
        /// a count check, so no rows throws. Null columns keep the defaults of xCleanTypes, and
        /// iItemId comes from the argument.
        /// </summary>
        public EldeTro.Cache.bxCleanTypes CleanType(Int16 ItemId, Int16 RoomId)
        {
            if (_Cache == null || _Cache.CleanTypes.bTrustCache == false)
            {
                DataSet ds = dsCleanTypes(ItemId, RoomId);
                EldeTro.Cache.xCleanTypes r = new EldeTro.Cache.xCleanTypes();
                DataRow dr = ds.Tables[0].Rows[0];

                r.bCheckIn = dr.IsNull("bCheckIn") ? r.bCheckIn : Convert.ToBoolean(dr["bCheckIn"]);
                r.bCheckOut = dr.IsNull("bCheckOut") ? r.bCheckOut : Convert.ToBoolean(dr["bCheckOut"]);
                r.bDaily = dr.IsNull("bDaily") ? r.bDaily : Convert.ToBoolean(dr["bDaily"]);
                r.iCleanId = dr.IsNull("iCleanId") ? r.iCleanId : Convert.ToInt16(dr["iCleanId"]);
                r.iFrequency = dr.IsNull("iFrequency") ? r.iFrequency : Convert.ToInt32(dr["iFrequency"]);
                r.iItemId = ItemId;
                r.sDesc = dr.IsNull("sDesc") ? r.sDesc : dr["sDesc"].ToString();
                r.sShortDesc = dr.IsNull("sShortDesc") ? r.sShortDesc : dr["sShortDesc"].ToString();

                return r;
            }
            else
                return _Cache.CleanTypes.Get(ItemId, RoomId);
        }

        /// <summary>
        /// Lists reception info for the item's rooms. Each object is filled from its own row.
        /// </summary>
        public List<EldeTro.Cache.bxRoomReceptionInfo> RoomReceptionInfo(Int16 iItemId)
        {
            if (_Cache == null || _Cache.RoomReceptionInfo.bTrustCache == false)
            {
                DataSet ds = dsRoomReceptionInfo(iItemId);
                List<EldeTro.Cache.bxRoomReceptionInfo> lst = new List<EldeTro.Cache.bxRoomReceptionInfo>();

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    EldeTro.Cache.bxRoomReceptionInfo rri = new EldeTro.Cache.xRoomReceptionInfo();
                    rri.Fill(dr);

                    lst.Add(rri);
                }

                return lst;
            }
            else
                return _Cache.RoomReceptionInfo.Get(iItemId);
        }

        /// <summary>
        /// Calls Fill for every returned row, so the last one wins. No rows gives an unfilled
        /// object.
        /// </summary>
        public EldeTro.Cache.bxRoomReceptionInfo RoomReceptionInfo(Int16 iItemId, Int16 iRoomId)
        {
            if (_Cache == null || _Cache.RoomReceptionInfo.bTrustCache == false)
            {
                DataSet ds = dsRoomReceptionInfo(iItemId, iRoomId);
                EldeTro.Cache.bxRoomReceptionInfo rri = new EldeTro.Cache.xRoomReceptionInfo();

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    rri.Fill(dr);
                }

                return rri;
            }
            else
                return _Cache.RoomReceptionInfo.Get(iItemId, iRoomId);
        }

        public abstract DataSet dsRoomReceptionInfo(Int16 iItemId);

        public abstract DataSet dsRoomReceptionInfo(Int16 iItemId, Int16 iRoomId);

        public List<EldeTro.Cache.bxRoomsCleanTime> RoomsCleanTime(Int16 iItemId)
        {
            if (_Cache == null || _Cache.RoomsCleanTime.bTrustCache == false)
            {
                List<EldeTro.Cache.bxRoomsCleanTime> lst = new List<EldeTro.Cache.bxRoomsCleanTime>();
                DataSet ds = dsRoomsCleanTime(iItemId);

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    EldeTro.Cache.bxRoomsCleanTime rct = new EldeTro.Cache.xRoomsCleanTime();
                    rct.Fill(dr);

                    lst.Add(rct);
                }

                return lst;
            }
            else
                return _Cache.RoomsCleanTime.Get(iItemId);
        }

        public abstract DataSet dsRoomsCleanTime(Int16 iItemId);
        public abstract DataSet dsRoomsCleanTime(Int16 iItemId, Int32 iLineId);

        /// <summary>
        /// Lists the cleaning lines for one date. The date goes to the query unchanged.
        /// </summary>
        public List<EldeTro.Cache.bxCleaningsLines> CleaningsLines(Int16 iItemId, DateTime dtDate)
        {
            if (_Cache == null || _Cache.CleaningsLines.bTrustCache == false)
            {
                List<EldeTro.Cache.bxCleaningsLines> lst = new List<EldeTro.Cache.bxCleaningsLines>();
                DataSet ds = dsCleaningsLines(iItemId, dtDate);

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    EldeTro.Cache.bxCleaningsLines cl = new EldeTro.Cache.xCleaningsLines();
                    cl.Fill(dr);

                    lst.Add(cl);
                }

                return lst;
            }
            else
                return _Cache.CleaningsLines.Get(iItemId, dtDate);
        }

        /// <summary>
        /// Calls the single-date overload once for each day from dtStart to dtEnd, both included,
        /// and stepping keeps dtStart's time of day. Example: the 1st to the 3rd makes three calls.
        /// A start after the end returns an empty list.
        /// </summary>
        public List<EldeTro.Cache.bxCleaningsLines> CleaningsLines(Int16 iItemId, DateTime dtStart, DateTime dtEnd)
        {
            List<EldeTro.Cache.bxCleaningsLines> lst = new List<EldeTro.Cache.bxCleaningsLines>();

            for (DateTime dt = dtStart; dt <= dtEnd; dt = dt.AddDays(1))
            {
                foreach (EldeTro.Cache.bxCleaningsLines cl in CleaningsLines(iItemId, dt))
                {
                    lst.Add(cl);
                }
            }

            return lst;
        }

        public abstract DataSet dsCleaningsLines(Int16 iItemId);
        public abstract DataSet dsCleaningsLines(Int16 iItemId, DateTime dtDate);

        public abstract DataSet dsCleaningsReservations(Int16 iItemId, DateTime Start);
        public abstract DataSet dsCheckouts(Int16 iItemId, DateTime Date);

        /// <summary>
        /// bHeadOffice is false by default.
        /// </summary>
        public DataSet dsReservations(Int16 iItemId, DateTime dtStart, DateTime dtEnd)
        {
            bool bHeadOffice = false;
            return dsReservations(bHeadOffice, iItemId, dtStart, dtEnd);
        }

        /// <summary>
        /// Shares the ResLines cache with ResLines, so on the cache path both methods return the
        /// same date-range lookup.
        /// </summary>
        public List<EldeTro.Cache.bxReservations> Reservations(Int16 iItemId, DateTime dtStart, DateTime dtEnd)
        {
            if (_Cache == null || _Cache.ResLines.bTrustCache == false)
            {
                List<EldeTro.Cache.bxReservations> lst = new List<EldeTro.Cache.bxReservations>();

                DataSet ds = dsReservations(iItemId, dtStart, dtEnd);
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    EldeTro.Cache.bxReservations res = new EldeTro.Cache.xReservations();
                    res.Fill(dr);

                    lst.Add(res);
                }

                return lst;
            }
            else
                return _Cache.ResLines.Get(iItemId, dtStart, dtEnd);
        }

        public abstract DataSet dsReservations(bool bHeadOffice, Int16 iItemId, DateTime dtStart, DateTime dtEnd);

        public abstract DataSet dsReservations_2(Int16 iItemId, Int16 iItemBranchId, DateTime dtStart, DateTime dtEnd);

        public abstract DataSet dsReservations_3(bool bHeadOffice, Int16 iItemId, DateTime dtStart, DateTime dtEnd);

        public abstract DataSet dsNightPrice(Int16 iItemId, DateTime dtDate);

        public abstract DataSet dsRoomsAutoCleanings(Int16 iItemId, DateTime dtStart, DateTime dtEnd);

        public abstract DataSet dsActvAutoCleanings(Int16 iItemId, DateTime dtStart, DateTime dtEnd);

        public abstract DataSet dsRoomsManualCleanings(Int16 iItemId, DateTime dtStart, DateTime dtEnd);

        /// <summary>
        /// Always queries the database. It reads every row of the first table.
        /// </summary>
        public List<EldeTro.Cache.bxHolidays> Holidays(Int16 iParentItemId, DateTime dtStart, DateTime dtEnd)
        {
            List<EldeTro.Cache.bxHolidays> lst = new List<EldeTro.Cache.bxHolidays>();

            DataSet ds = dsHolidays(iParentItemId, dtStart, dtEnd);
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                EldeTro.Cache.bxHolidays hol = new EldeTro.Cache.xHolidays();
                hol.Fill(dr);

                lst.Add(hol);
            }

            return lst;
        }

        public abstract DataSet dsHolidays(Int16 iParentItemId, DateTime dtStart, DateTime dtEnd);
        public abstract DataSet dsHolidays(Int16 iParentItemId, DateTime dtDate);

        /// <summary>
        /// Keys rooms by iRoomId with Dictionary.Add, so repeats throw. On the cache path room id 0
        /// returns every cached room, and any other id wraps the single cached room in a list.
        /// </summary>
        public Dictionary<short, EldeTro.Cache.bxtblSIRoomsNames> tblSIRoomsNames(Int16 iItemId, Int16 iRoomId)
        {
            Dictionary<short, EldeTro.Cache.bxtblSIRoomsNames> dic = new Dictionary<short, EldeTro.Cache.bxtblSIRoomsNames>();

            if (_Cache == null || _Cache.tblSIRoomsNames.bTrustCache == false)
            {
                DataSet ds = dstblSIRoomsNames(iItemId, iRoomId);
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    EldeTro.Cache.bxtblSIRoomsNames rm = new EldeTro.Cache.xtblSIRoomsNames();
                    rm.Fill(dr);

                    dic.Add(rm.iRoomId, rm);
                }
            }
            else
            {
                List<EldeTro.Cache.bxtblSIRoomsNames> lst = new List<EldeTro.Cache.bxtblSIRoomsNames>();
                if (iRoomId == 0)
                    lst = _Cache.tblSIRoomsNames.Get(iItemId);
                else
                {
                    lst = new List<EldeTro.Cache.bxtblSIRoomsNames>();
                    lst.Add(_Cache.tblSIRoomsNames.Get(iItemId, iRoomId));
                }

                foreach (EldeTro.Cache.bxtblSIRoomsNames rm in lst)
                {
                    dic.Add(rm.iRoomId, rm);
                }
            }

            return dic;
        }

        /// <summary>
        /// Rows[0] is read without a count check, so an unknown room throws on the database path.
        /// </summary>
        public EldeTro.Cache.bxtblSIRoomsNames RoomName(Int16 ItemId, Int16 RoomId)
        {
            if (_Cache == null || _Cache.tblSIRoomsNames.bTrustCache == false)
            {
                DataSet ds = dstblSIRoomsNames(ItemId, RoomId);
                EldeTro.Cache.xtblSIRoomsNames rm = new EldeTro.Cache.xtblSIRoomsNames();
                rm.Fill(ds.Tables[0].Rows[0]);

                return rm;
            }
            else
                return _Cache.tblSIRoomsNames.Get(ItemId, RoomId);
        }

        public abstract DataSet dsRoomNames(Int16 iItemId, Int16 iItemBranchId);

        public abstract DataSet dstblSIRoomsNames(Int16 iItemId, Int16 iRoomId);

        public abstract DataSet dsCleaningRooms(Int16 iItemId, Int16 iItemBranchId);

        public abstract DataSet dsReservationsToday(Int16 iItemId, DateTime dtDate);

        /// <summary>
        /// The database path queries only for a positive worker id and returns the first row. No
        /// rows, or a worker id of 0 or less, returns a new empty xServiceWorkers. The cache path
        /// passes every id to Get.
        /// </summary>
        public EldeTro.Cache.bxServiceWorkers ServiceWorkers(Int16 iItemId, Int16 iWorkerId)
        {
            if (_Cache == null || _Cache.ServiceWorkers.bTrustCache == false)
            {
                if (iWorkerId > 0)
                {
                    DataSet ds = dsServiceWorkers(iItemId, iWorkerId);

                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        EldeTro.Cache.xServiceWorkers Ser = new EldeTro.Cache.xServiceWorkers();
                        Ser.Fill(dr);

                        return Ser;
                    }
                }
            }
            else
                return _Cache.ServiceWorkers.Get(iItemId, iWorkerId);

            return new EldeTro.Cache.xServiceWorkers();
        }

        /// <summary>
        /// Worker id 0 asks for every worker. Both paths key by iWorkerId with Dictionary.Add, so a
        /// repeated id throws.
        /// </summary>
        public Dictionary<short, EldeTro.Cache.bxServiceWorkers> ServiceWorkers(Int16 iItemId)
        {
            Dictionary<short, EldeTro.Cache.bxServiceWorkers> dic = new Dictionary<short, EldeTro.Cache.bxServiceWorkers>();

            if (_Cache == null || _Cache.ServiceWorkers.bTrustCache == false)
            {
                DataSet ds = dsServiceWorkers(iItemId, 0);

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    EldeTro.Cache.bxServiceWorkers Ser = new EldeTro.Cache.xServiceWorkers();
                    Ser.Fill(dr);

                    dic.Add(Ser.iWorkerId, Ser);
                }
            }
            else
            {
                foreach (EldeTro.Cache.bxServiceWorkers Ser in _Cache.ServiceWorkers.Get(iItemId))
                    dic.Add(Ser.iWorkerId, Ser);
            }

            return dic;
        }

        public abstract DataSet dsServiceWorkers(Int16 iItemId, Int32 iWorkerType, Int32 iActive);

        public abstract DataSet dsServiceWorkers(Int16 iItemId);

        public abstract DataSet dsServiceWorkers(Int16 iItemId, Int16 iWorkerId);

        public abstract DataSet dstblRemarks(Int16 iItemId, etblTextRefType_t etblTextRefType, Int32 iRefId);

        /// <summary>
        /// Calls Fill for every row on one remarks object, so the last row wins. The cache key
        /// narrows the reference type enum to Int16.
        /// </summary>
        public EldeTro.Cache.bxtblRemarks tblRemarks(Int16 iItemId, etblTextRefType_t etblTextRefType, Int32 iRefId)
        {
            if (_Cache == null || _Cache.tblRemarks.bTrustCache == false)
            {
                EldeTro.Cache.bxtblRemarks Remarks = new EldeTro.Cache.xtblRemarks();

                DataSet ds = dstblRemarks(iItemId, etblTextRefType, iRefId);
                foreach (DataRow dr in ds.Tables[0].Rows)
                    Remarks.Fill(dr);

                return Remarks;
            }
            else
                return _Cache.tblRemarks.Get(iItemId, (Int16)etblTextRefType, iRefId);
        }

        public abstract bool InsUpdtblRemarks(Int16 iItemId, etblTextRefType_t etblTextRefType, Int32 iRefId, String sRemark);

        public abstract DataSet dstblTexts(Int16 iItemId, etblTextRefType_t etblTextRefType, Int32 iRefId);

        public abstract bool InsUpdtblTexts(Int16 iItemId, etblTextRefType_t etblTextRefType, Int32 iRefId, String sText);

        public abstract DataView MarketingHeader(Int16 iItemId, Int32 iMarketingLineId);

        /// <summary>
        /// Lists the scheduler lines for one date. Each object is filled from its own row.
        /// </summary>
        public List<EldeTro.Cache.bxWorkersScheduler> WorkersScheduler(Int16 iItemId, DateTime dtDate)
        {
            if (_Cache == null || _Cache.WorkersScheduler.bTrustCache == false)
            {
                DataSet ds = dsWorkersScheduler(iItemId, dtDate);
                List<EldeTro.Cache.bxWorkersScheduler> lst = new List<EldeTro.Cache.bxWorkersScheduler>();

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    EldeTro.Cache.bxWorkersScheduler ws = new EldeTro.Cache.xWorkersScheduler();
                    ws.Fill(dr);

                    lst.Add(ws);
                }

                return lst;
            }
            else
                return _Cache.WorkersScheduler.Get(iItemId, dtDate);
        }

        public abstract DataSet dsWorkersScheduler(Int16 iItemId, Int32 iLineId);

        /// <summary>
        /// Worker id 0 means no worker filter.
        /// </summary>
        public List<EldeTro.Cache.bxWorkersScheduler> WorkersScheduler(Int16 iItemId, DateTime dtStart, DateTime dtEnd)
        {
            Int16 iWorkerId = 0;
            return WorkersScheduler(iItemId, iWorkerId, dtStart, dtEnd);
        }

        /// <summary>
        /// The database path runs one range query. The cache path collects day by day from dtStart
        /// up to but not including dtEnd; the 1st to the 3rd reads the 1st and 2nd only, unlike
        /// CleaningsLines, which includes the end day. A positive worker id then filters the
        /// collected lines.
        /// </summary>
        public List<EldeTro.Cache.bxWorkersScheduler> WorkersScheduler(Int16 iItemId, Int16 iWorkerId, DateTime dtStart, DateTime dtEnd)
        {
            if (_Cache == null || _Cache.WorkersScheduler.bTrustCache == false)
            {
                DataSet ds = dsWorkersScheduler(iItemId, iWorkerId, dtStart, dtEnd);
                List<EldeTro.Cache.bxWorkersScheduler> lst = new List<EldeTro.Cache.bxWorkersScheduler>();

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    EldeTro.Cache.bxWorkersScheduler ws = new EldeTro.Cache.xWorkersScheduler();
                    ws.Fill(dr);

                    lst.Add(ws);
                }

                return lst;
            }
            else
            {
                List<EldeTro.Cache.bxWorkersScheduler> lst = new List<EldeTro.Cache.bxWorkersScheduler>();

                for (DateTime dt = dtStart; dt < dtEnd; dt = dt.AddDays(1))
                {
                    if (lst == null)
                        lst = _Cache.WorkersScheduler.Get(iItemId, dt);
                    else
                        foreach (EldeTro.Cache.bxWorkersScheduler ws in _Cache.WorkersScheduler.Get(iItemId, dt))
                            lst.Add(ws);
                }

                if (iWorkerId > 0)
                    return lst.Where(t => t.iWorkerId == iWorkerId).ToList();
                else
                    return lst;
            }
        }

        public abstract DataSet dsWorkersScheduler(Int16 iItemId, Int16 iWorkerId, DateTime dtStart, DateTime dtEnd);

        public abstract Int32 InsUpdWorkersScheduler(BCWorkerSchudelerLine Line);

        public abstract DataSet dsWorkersScheduler(Int16 iItemId, DateTime dtDate);

        public abstract DataSet dsWorkersScheduler(Int16 iItemId, DateTime dtStart, DateTime dtEnd);
        
        /// <summary>
        /// Index -1 is the default passed to the full query.
        /// </summary>
        public DataSet dsActivities(Int16 iItemId, Int32 iAddsLineId)
        {
            Int16 iIndex = -1;
            return dsActivities(iItemId, iAddsLineId, iIndex);
        }

        public abstract DataSet dsActivities(Int16 iItemId);

        public abstract DataSet dsActivities(Int16 iItemId, DateTime dtDate);

        public abstract DataSet dsActivities(Int16 iItemId, Int16 iWorkerId, DateTime dtDate);

        public abstract DataSet dsActivities(Int16 iItemId, DateTime dtStart, DateTime dtEnd);

        public abstract DataSet dsActivities(Int16 iItemId, Int16 iWorkerId, DateTime dtStart, DateTime dtEnd);

        /// <summary>
        /// Lists the activities in a date range. The cache path returns the range lookup as is.
        /// </summary>
        public List<EldeTro.Cache.bxActivities> Activities(Int16 iItemId, DateTime dtStart, DateTime dtEnd)
        {
            if (_Cache == null || _Cache.Activities.bTrustCache == false)
            {
                List<EldeTro.Cache.bxActivities> lst = new List<EldeTro.Cache.bxActivities>();

                DataSet ds = dsActivities(iItemId, dtStart, dtEnd);
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    EldeTro.Cache.bxActivities r = new EldeTro.Cache.xActivities();
                    r.Fill(dr);
                    lst.Add(r);
                }

                return lst;
            }
            else
                return _Cache.Activities.Get(iItemId, dtStart, dtEnd);
        }

        /// <summary>
        /// The database query filters by worker. On the cache path the filter runs only for a
        /// positive worker id.
        /// </summary>
        public List<EldeTro.Cache.bxActivities> Activities(Int16 iItemId, Int16 iWorkerId, DateTime dtStart, DateTime dtEnd)
        {
            if (_Cache == null || _Cache.Activities.bTrustCache == false)
            {
                List<EldeTro.Cache.bxActivities> lst = new List<EldeTro.Cache.bxActivities>();

                DataSet ds = dsActivities(iItemId, iWorkerId, dtStart, dtEnd);
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    EldeTro.Cache.bxActivities r = new EldeTro.Cache.xActivities();
                    r.Fill(dr);
                    lst.Add(r);
                }

                return lst;
            }
            else
            {
                if (iWorkerId > 0)
                    return _Cache.Activities.Get(iItemId, dtStart, dtEnd).Where(t => t.iWorkerId == iWorkerId).ToList();
                else
                    return _Cache.Activities.Get(iItemId, dtStart, dtEnd);
            }
        }

        public abstract DataSet dsMeals_InPrice(Int16 iItemId);

        public abstract DataSet dsMeals_NotInPrice(Int16 iItemId);

        public abstract DataSet dsMealsCode(Int16 iItemId);

        /// <summary>
        /// Order id 0 and reservation line id 0 are passed as defaults.
        /// </summary>
        public DataSet dsMealsRpt_Step(Int16 iItemId, eMealsRpt_Fill_t eMealsRpt_Fill, DateTime dtDate)
        {
            Int32 iOrderId = 0;
            Int32 iReservationsLineId = 0;
            return dsMealsRpt_Step(iItemId, eMealsRpt_Fill, dtDate, iOrderId, iReservationsLineId);
        }

        public abstract DataSet dsMealsRpt_Step(Int16 iItemId, eMealsRpt_Fill_t eMealsRpt_Fill, DateTime dtDate, Int32 iOrderId, Int32 iReservationsLineId);

        public abstract DataSet dsKitchenRpt_Step(Int16 iItemId, eMealsRpt_Fill_t eMealsRpt_Fill, DateTime dtDate, bool bBreakFastOfTommorow, Int32 iOrderId, Int32 iReservationsLineId, String sCaller);

        public abstract DataSet dsKitchenRemarks(Int16 iItemId, DateTime dtStart, DateTime dtEnd);

        public abstract Int32 InsUpdActivity(Int16 iItemId, Int32 iAddsLineId, Int16 iIndex, Int16 iActivityItemId, Int16 iActivityId, DateTime dtStart, DateTime dtEnd, Int16 iQty, Int64 iTreatId, Int16 iWorkerId, String sRemark, String sGuestName, Byte iGender);

        public abstract bool UpdActivity_RoomStatus(Int16 iItemId, Int32 iAddsLineId, Int16 iIndex, Int16 iRoomStatus);

        public abstract bool InsUpdAddsMealsTiming(BCMealTimingLine MealTimingLine, Int32 iIndexOnList);

        /// <summary>
        /// If either the extras price list cache or the meals timing cache is untrusted, one joined
        /// query is used. Otherwise each cached meals timing line is combined with its Adds record
        /// and that record's price list entry. Timing fields come from the timing line, order and
        /// status fields from the Adds record, and eExtraType from the price list.
        /// </summary>
        public List<EldeTro.Cache.bxAddsMealsTiming_PlusExtraType> AddsMealsTiming_PlusExtraType(Int16 iItemId, DateTime dtStart, DateTime dtEnd)
        {
            if (_Cache == null || _Cache.ItemExtrasPriceList.bTrustCache == false || _Cache.AddsMealsTiming.bTrustCache == false)
            {
                List<EldeTro.Cache.bxAddsMealsTiming_PlusExtraType> lst = new List<EldeTro.Cache.bxAddsMealsTiming_PlusExtraType>();

                DataSet ds = dsAddsMealsTiming_PlusExtraType(iItemId, dtStart, dtEnd);
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    EldeTro.Cache.bxAddsMealsTiming_PlusExtraType r = new EldeTro.Cache.bxAddsMealsTiming_PlusExtraType();
                    r.Fill(dr);

                    lst.Add(r);
                }

                return lst;
            }
            else
            {
                // This call checks cache trust again. That check passes here, since the trust of
                // AddsMealsTiming was tested above.
                List<EldeTro.Cache.bxAddsMealsTiming> AddsTiming = AddsMealsTiming(iItemId, dtStart, dtEnd);
                List<EldeTro.Cache.bxAddsMealsTiming_PlusExtraType> lst = new List<EldeTro.Cache.bxAddsMealsTiming_PlusExtraType>();

                foreach (EldeTro.Cache.bxAddsMealsTiming AddTime in AddsTiming)
                {
                    EldeTro.Cache.bxAdds Add = _Cache.Adds.Get(AddTime.iItemId, AddTime.iAddsLineId);
                    // The extra id is widened to Int32 for the cache key. Neither this lookup nor
                    // the Adds lookup is checked for null.
                    EldeTro.Cache.bxItemExtrasPriceList Item = _Cache.ItemExtrasPriceList.Get(Add.iItemId, (Int32)Add.iExtraId);

                    EldeTro.Cache.bxAddsMealsTiming_PlusExtraType r = new EldeTro.Cache.bxAddsMealsTiming_PlusExtraType();
                    r.bUsed = AddTime.bUsed;
                    r.dtDate = AddTime.dtDate;
                    r.iAddsLineId = AddTime.iAddsLineId;
                    r.iAdults = AddTime.iAdults;
                    r.iChilds = AddTime.iChilds;
                    r.iItemId = AddTime.iItemId;
                    r.iSeat = AddTime.iSeat;

                    r.eExtraType = (eExtraType_t)Item.iExtraType;

                    r.iLineStatus = Add.iLineStatus;
                    r.iLineType = Add.iLineType;
                    r.iOrderId = Add.iOrderId;
                    r.iReservationLineId = Add.iReservationLineId;
                    r.iResLineId = Add.iResLineId;
                    r.iExtraId = Add.iExtraId;
                    r.iStatus = Add.iStatus;
                    r.sRemark = Add.sRemark;

                    lst.Add(r);
                }

                return lst;
            }
        }

        public abstract DataSet dsAddsMealsTiming_PlusExtraType(Int16 iItemId, DateTime dtStart, DateTime dtEnd);

        /// <summary>
        /// Passing the same date as both start and end asks the range query for that one day.
        /// </summary>
        public DataSet dsAddsMealsTiming_PlusExtraType(Int16 iItemId, DateTime dtDate)
        {
            return dsAddsMealsTiming_PlusExtraType(iItemId, dtDate, dtDate);
        }

        /// <summary>
        /// Fetches every timing row of the adds line, and keeps only the rows whose dtDate equals
        /// dtDate exactly, time of day included. The result is a new DataSet whose one table has
        /// the original schema. When the source has no rows, the original set is returned.
        /// </summary>
        public DataSet dsAddsMealsTiming(Int16 iItemId, Int32 iAddsLineId, DateTime dtDate)
        {
            DataSet ds = dsAddsMealsTiming(iItemId, iAddsLineId);
            if (ds.Tables[0].Rows.Count > 0)
            {
                DataSet dsResult = new DataSet();
                DataTable dtResult = new DataTable();
                // Clone copies the schema only. ImportRow then copies the matching rows with their
                // values.
                dtResult = ds.Tables[0].Clone();

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    if (Convert.ToDateTime(dr["dtDate"]) == dtDate)
                        dtResult.ImportRow(dr);
                }

                dsResult.Tables.Add(dtResult);
                return dsResult;
            }
            else
                return ds;
        }

        public abstract DataSet dsAddsMealsTiming(Int16 iItemId, DateTime dtStart, DateTime dtEnd);

        /// <summary>
        /// The cache path reads each day from dtStart to dtEnd inclusive through Get_ByPk2, so a
        /// range of three days makes three cache lookups.
        /// </summary>
        public List<EldeTro.Cache.bxAddsMealsTiming> AddsMealsTiming(Int16 iItemId, DateTime dtStart, DateTime dtEnd)
        {
            if (_Cache == null || _Cache.AddsMealsTiming.bTrustCache == false)
            {
                List<EldeTro.Cache.bxAddsMealsTiming> lst = new List<EldeTro.Cache.bxAddsMealsTiming>();
                DataSet ds = dsAddsMealsTiming(iItemId, dtStart, dtEnd);

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    EldeTro.Cache.bxAddsMealsTiming rct = new EldeTro.Cache.xAddsMealsTiming();
                    rct.Fill(dr);

                    lst.Add(rct);
                }

                return lst;
            }
            else
            {
                List<EldeTro.Cache.bxAddsMealsTiming> lst = new List<EldeTro.Cache.bxAddsMealsTiming>();

                for (DateTime dt = dtStart; dt <= dtEnd; dt = dt.AddDays(1))
                {
                    foreach (EldeTro.Cache.bxAddsMealsTiming AddMeals in _Cache.AddsMealsTiming.Get_ByPk2(iItemId, dt))
                        lst.Add(AddMeals);
                }

                return lst;
            }
        }

        public abstract DataSet dsAddsMealsTiming(Int16 iItemId, Int32 iAddsLineId);

        public abstract DataSet dsSales(Int16 iItemId);

        public abstract DataSet dsOpeningCredits(Int16 iItemId, Int32 iClientId, Int32 iOrderId);

        /// <summary>
        /// Lists the meals plan of one reservation line. An empty result gives an empty list.
        /// </summary>
        public List<EldeTro.Cache.bxMealsPlan> MealsPlan(Int16 iItemId, Int32 iReservationsLineId)
        {
            if (_Cache == null || _Cache.MealsPlan.bTrustCache == false)
            {
                List<EldeTro.Cache.bxMealsPlan> lst = new List<EldeTro.Cache.bxMealsPlan>();

                DataSet ds = dsMealsPlan(iItemId, iReservationsLineId);
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    EldeTro.Cache.bxMealsPlan r = new EldeTro.Cache.xMealsPlan();
                    r.Fill(dr);

                    lst.Add(r);
                }

                return lst;
            }
            else
                return _Cache.MealsPlan.Get(iItemId, iReservationsLineId);
        }

        public abstract DataSet dsMealsPlan(Int16 iItemId, Int32 iReservationsLineId);

        /// <summary>
        /// Line id -1 is passed. ItemPrice uses the same value to list every price line.
        /// </summary>
        public DataSet dsItemPrice(Int16 iItemId)
        {
            int iLineId = -1;
            return dsItemPrice(iItemId, iLineId);
        }

        public List<EldeTro.Cache.bxItemPrice> ItemPrice(Int16 iItemId)
        {
            if (_Cache == null || _Cache.ItemPrice.bTrustCache == false)
            {
                List<EldeTro.Cache.bxItemPrice> lst = new List<EldeTro.Cache.bxItemPrice>();

                DataSet ds = dsItemPrice(iItemId, -1);
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    EldeTro.Cache.bxItemPrice ItemPrice = new EldeTro.Cache.xItemPrice();
                    ItemPrice.Fill(dr);

                    lst.Add(ItemPrice);
                }

                return lst;
            }
            else
                return _Cache.ItemPrice.Get(iItemId);
        }

        /// <summary>
        /// Calls Fill for each row on one object, so the last row wins. No rows gives an unfilled
        /// xItemPrice.
        /// </summary>
        public EldeTro.Cache.bxItemPrice ItemPrice(Int16 iItemId, int iLineId)
        {
            if (_Cache == null || _Cache.ItemPrice.bTrustCache == false)
            {
                EldeTro.Cache.bxItemPrice ItemPrice = new EldeTro.Cache.xItemPrice();

                DataSet ds = dsItemPrice(iItemId, iLineId);
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    ItemPrice.Fill(dr);
                }

                return ItemPrice;
            }
            else
                return _Cache.ItemPrice.Get(iItemId, iLineId);
        }

        public abstract DataSet dsItemPrice(Int16 iItemId, Int32 iLineId);

        public abstract Tuple<Decimal, String> GetSIInternetPrice(Int32 iItemId, Int32 iSubItemId, Int16 iAdults, Int16 iChilds, Int16 iInfants, Int16 iBoardBase, DateTime dtStart, Int32 iNights, Int16 iCurrency);

        public abstract wsSIPrice_Response GetSIInternetPrice_2(Int32 iItemId, Int32 iSubItemId, Int16 iAdults, Int16 iChilds, Int16 iInfants, Int16 iBoardBase, DateTime dtStart, Int32 iNights, Int16 iCurrency);

        /// <summary>
        /// Always queries the database. It lists the maintenance records for one date.
        /// </summary>
        public List<EldeTro.Cache.bxRoomMaintenance> RoomMaintenance(Int16 iItemId, DateTime dtDate)
        {
            List<EldeTro.Cache.bxRoomMaintenance> lst = new List<EldeTro.Cache.bxRoomMaintenance>();

            DataSet ds = dsRoomMaintenance(iItemId, dtDate);
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                EldeTro.Cache.bxRoomMaintenance rm = new EldeTro.Cache.xRoomMaintenance();
                rm.Fill(dr);

                lst.Add(rm);
            }

            return lst;
        }

        public abstract DataSet dsRoomMaintenance(Int16 iItemId, DateTime dtDate);

        public abstract DataSet dsRptOrdersDebits_Res(bool bMonthly, Int16 iItemId, DateTime dtStart, DateTime dtEnd, bool bPayOnCheckIn, Int32 iOrderId);

        public abstract DataSet dsRptOrdersDebits_Adds(bool bMonthly, Int16 iItemId, DateTime dtStart, DateTime dtEnd, bool bPayOnCheckIn, Int32 iOrderId);

        public abstract DataSet dsRptOrdersDebits_Inv(bool bMonthly, bool bRecieptsOnly, Int16 iItemId, DateTime dtStart, DateTime dtEnd, bool bPayOnCheckIn, Int32 iOrderId);

        public abstract DataSet dsRptOrdersDebits_InvMerakez(Int16 iItemId, DateTime dtStart, DateTime dtEnd, bool bPayOnCheckIn, Int32 iOrderId);

        public abstract DataSet dsRptOrdersDebits_OneInvMerakez(Int16 iItemId, Int16 iResItemId, Int32 iInvoiceInternalKey, Int32 iOrderId);

        public abstract DataSet dsRptOrdersDebits_Coupons(Int16 iItemId, DateTime dtStart, DateTime dtEnd, bool bPayOnCheckIn, Int32 iOrderId);

        public abstract Tuple<DataSet, DataSet> dsRptOrdersDebits_Coupons_2(Int16 iItemId, DateTime dtStart, DateTime dtEnd, bool bPayOnCheckIn, Int32 iOrderId);

        public abstract DataSet dsRptOrdersDebits_OpeningCredits(bool bRecieptsOnly, Int16 iItemId, DateTime dtStart, DateTime dtEnd, bool bPayOnCheckIn, Int32 iOrderId);

        public abstract DataSet dsRptOrdersDebits_CouponCompany(Int16 iItemId, DateTime dtStart, DateTime dtEnd);

        public abstract String ItemName(Int16 iItemId, eLang_t eLang);

        public abstract String ItemBranchName(Int16 iItemId, Int16 iItemBranchId, eLang_t eLang);

        public abstract String ItemBranchCityName(Int16 iItemId, Int16 iItemBranchId, eLang_t eLang);

        public abstract DataSet dsUnPaidOrders(Int16 iItemId, Int32 iClientId, DateTime dtMinInvoiceCreated);

        public abstract bool InsUpd_CashRegisterHistory(Int16 iResItemId, int iLineId, Int16 iCashRegisterNo, Int16 iActionType, Int32 iUpdateBy, DateTime dtCreated, String sValue);

        public abstract DataSet dsRegActions(Int16 iItemId, Int16 iCashRegNo, int iActionType);

        public abstract DataSet dsRegAction(Int16 iItemId, int iLineId);

        public abstract DataSet dsRegActions(Int16 iItemId, Int16 iCashRegNo);

        public abstract wsSearchHorels_Response AgencyChannels_SearchHotels(wsSearchHorels_Request Request);

        public abstract DataSet ResEngine(Int16 iItemId, Int16 iItemBranchId, String sAction, DateTime dtStart, Int16 iNights, Int16 iCurrency);

        public abstract DataSet dsIIExt(Int16 iItemId, Int16 iItemBranchId);

        /// <summary>
        /// Reads the "CheckOutTime" parameter. Null, empty and "00:00" are ignored, and any other
        /// value is parsed after a fixed date prefix and returned as a short time string in the
        /// current culture. Example: "10:30" gives "10:30", or "10:30 AM" under a 12-hour culture.
        /// Text that cannot be parsed, or no value, gives "11:00".
        /// </summary>
        public String sCheckOutTime_Default(Int16 iItemId)
        {
            String sTime = GetParam(iItemId, "CheckOutTime");
            if (sTime != null && sTime.Length > 0 && sTime != "00:00")
            {
                try
                {
                    DateTime dt = Convert.ToDateTime("2001-01-01 " + sTime);
                    return dt.ToShortTimeString();
                }
                catch { }
            }

            return "11:00";
        }

        /// <summary>
        /// Same parsing as sCheckOutTime_Default, but reads "CheckInTime" and falls back to
        /// "15:00".
        /// </summary>
        public String sCheckInTime_Default(Int16 iItemId)
        {
            String sTime = GetParam(iItemId, "CheckInTime");
            if (sTime != null && sTime.Length > 0 && sTime != "00:00")
            {
                try
                {
                    DateTime dt = Convert.ToDateTime("2001-01-01 " + sTime);
                    return dt.ToShortTimeString();
                }
                catch { }
            }

            return "15:00";
        }

        public abstract DataSet dsInvoiceTender(Int16 iItemId, Int32 iInvoiceInternalKey);

        public abstract DataSet dsInvoiceTender(Int16 iItemId, Int32 iInvoiceInternalKey, bool bTempInvoice);

        public abstract DataSet dsInvoiceHeaderLines(Int16 iItemId, DateTime dtStart, DateTime dtEnd, Int16 iResItemId, Int16 iExtraId);

        public abstract DataSet dsInvoiceHeaderLines_BydtValue(Int16 iItemId, DateTime dtStart, DateTime dtEnd, Int16 iResItemId, Int16 iExtraId);

        public abstract DataSet dsInvoiceHeaderLines(Int16 iItemId, Int32 iMinInvoiceInternalKey, Int32 iMaxInvoiceInternalKey, Int16 iResItemId, Int16 iExtraId);

        public abstract DataSet dsInvoiceHeaderLines(Int16 iItemId, Int16 iResItemId, Int32 iOrderId);

        public abstract DataSet dsInvoiceHeaderLines_ByRefTypeId(Int16 iItemId, Int16 iResItemId, Int16 iRefType, Int32 iRefId);

        public abstract DataSet dsInvoiceHeaderTender(Int16 iItemId, DateTime dtStart, DateTime dtEnd);

        public abstract DataSet dsInvoiceHeaderTender_BydtValue(Int16 iItemId, DateTime dtStart, DateTime dtEnd);

        public abstract DataSet dsInvoiceHeaderTender(Int16 iItemId, Int32 iMinInvoiceInternalKey, Int32 iMaxInvoiceInternalKey);

        public abstract DataSet dsInvoiceHeaderTender(Int16 iItemId, Int32 iTenderLineId);

        public abstract DataSet dsInvoiceHeaderTender(Int16 iItemId, Int16 iResItemId, Int32 iOrderId);

        public abstract DataSet dsInvoiceHeader(Int16 iItemId, DateTime dtStart, DateTime dtEnd, Int16 iResItemId);

        public abstract DataSet dsInvoiceHeader_BydtValue(Int16 iItemId, DateTime dtStart, DateTime dtEnd, Int16 iResItemId);

        public abstract DataSet dsInvoiceHeader(Int16 iItemId, Int32 iMinInvoiceInternalKey, Int32 iMaxInvoiceInternalKey, Int16 iResItemId);

        public abstract DataSet dsInvoiceHeader(Int16 iItemId, Int32 iInvoiceInternalKey);

        public abstract DataSet dsInvoiceHeaderStatus(Int16 iItemId, Int16 iResItemId, DateTime dtStart, DateTime dtEnd, Int16 iHPIndex, Int32 iClientId, Int32 iOrderId, Int16 iInvoiceType);

        public abstract DataSet dsInvoiceHeaderLinesRpt(Int16 iItemId, Int16 iResItemId, DateTime dtStart, DateTime dtEnd, Int16 iHPIndex, Int32 iClientId, Int32 iOrderId, Int16 iInvoiceType);

        public abstract DataSet dsInvoicesRpt_ExchangeRates(Int16 iItemId, Int16 iResItemId, DateTime dtStart, DateTime dtEnd, Int16 iHPIndex, Int32 iClientId, Int32 iOrderId);

        public abstract DataSet dsInvoiceHeader(Int16 iItemId, Int32 iInvoiceInternalKey, bool bTempInvoice);

        public abstract bool Upd_InvoiceHeader_bPrint(Int16 iItemId, Int32 iInvoiceInternalKey);

        public abstract DataSet dsInvoiceLines(Int16 iItemId, Int32 iInvoiceInternalKey);

        public abstract DataSet dsInvoiceLines(Int16 iItemId, Int32 iInvoiceInternalKey, bool bTempInvoice);

        public abstract DataSet dsInvoiceJoin(Int16 iItemId, Int32 iBaseInvInternalKey, Int16 iLineStatus);

        public abstract DataSet dsInvoiceJoin(Int16 iItemId);

        public abstract DataSet dsInvoiceJoin(Int16 iItemId, Int32 iMinBaseInvInternalKey, Int32 iMaxBaseInvInternalKey);

        public abstract DataSet dsInvoiceJoin_2(Int16 iItemId, Int32 iInvInternalKey);

        public abstract bool InvoiceJoin_InsUpdLine(Int16 iItemId, Int32 iLineId, Int32 iBaseInvInternalKey, Int32 iInvInternalKey, Decimal cAmount);

        public abstract bool UpdAfterInvoiceCanceled(Int16 iItemId, Int32 iBaseInvInternalKey);

        public abstract bool UpdAfterRecieptCanceled(Int16 iItemId, Int32 iInvInternalKey);

        public abstract bool InvoiceJoin_UpdLine(Int16 iItemId, Int32 iLineId);

        public abstract bool InvoiceJoin_UpdKey(Int16 iItemId, Int32 iInvInternalKey);

        public abstract DataSet dsCharts(Int16 iItemId, Int16 iItemBranchId, Int16 iChartType, DateTime dtStart, DateTime dtEnd);

        public abstract bool Upsert_tblCharts(Int16 iItemId, Int16 iItemBranchId, Int16 iChartType, DateTime dtDate, String sColumn, Decimal cValue);

        public abstract DataSet dsDeposits(Int16 iItemId, DateTime dtStart, DateTime dtEnd);

        public abstract DataSet dsDeposits(Int16 iItemId, Int32 iMinDepositId, Int32 iMaxDepositId);

        public abstract Int32 dsDeposits_MaxDepositId(Int16 iItemId);

        public abstract DataSet dsDepositsLines(Int16 iItemId, DateTime dtStart, DateTime dtEnd);

        public abstract DataSet dsDepositsLines(Int16 iItemId, Int32 iMinDepositId, Int32 iMaxDepositId);

        public abstract DataSet dstblBarcodes(Int16 iItemId);

        public abstract DataSet dsAttractionsBoard_RoomExtras(Int16 iItemId, DateTime dtStart, DateTime dtEnd);

        public abstract DataSet dsAttractionsBoard_ResExtras(Int16 iItemId, DateTime dtStart, DateTime dtEnd);

        public abstract DataSet dsItemBranches(Int16 iItemId, Int16 iItemBranchId);

        public abstract DataSet dsExtrasDepartments(Int16 iItemId, Int16 iDeptId);

        /// <summary>
        /// The cache path looks entries up by extra id through Get_ByExtraId.
        /// </summary>
        public List<EldeTro.Cache.bxActivitiesJoinExtras> ActivitiesJoinExtras(Int16 iItemId, Int16 iExtraId)
        {
            if (_Cache == null || _Cache.ActivitiesJoinExtras.bTrustCache == false)
            {
                List<EldeTro.Cache.bxActivitiesJoinExtras> lst = new List<EldeTro.Cache.bxActivitiesJoinExtras>();
                DataSet ds = dsActivitiesJoinExtras(iItemId, iExtraId);

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    EldeTro.Cache.bxActivitiesJoinExtras r = new EldeTro.Cache.xActivitiesJoinExtras();
                    r.Fill(dr);
                    lst.Add(r);
                }

                return lst;
            }
            else
                return _Cache.ActivitiesJoinExtras.Get_ByExtraId(iItemId, iExtraId);
        }

        public abstract DataSet dsActivitiesJoinExtras(Int16 iItemId, Int16 iExtraId);

        public abstract DataSet dsItemOverBooking(Int16 iItemId, DateTime dtDate);

        public abstract DataSet dsItemOverBooking(Int16 iItemId, DateTime dtStart, DateTime dtEnd);

        /// <summary>
        /// Always queries the database. A start earlier than a fixed early date sets both start and
        /// end to that date, so a default DateTime start asks for that one day's default data.
        /// Entries are keyed by dtDate, and a repeated date throws from Dictionary.Add.
        /// </summary>
        public Dictionary<DateTime, EldeTro.Cache.bxItemOverBooking> ItemOverBooking(Int16 iItemId, DateTime dtStart, DateTime dtEnd)
        {
            //For Default Data ...
            if (dtStart < Convert.ToDateTime("2001-01-01"))
                dtStart = dtEnd = Convert.ToDateTime("2001-01-01");

            DataSet ds = dsItemOverBooking(iItemId, dtStart, dtEnd);
            Dictionary<DateTime, EldeTro.Cache.bxItemOverBooking> dic = new Dictionary<DateTime, EldeTro.Cache.bxItemOverBooking>();

            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                EldeTro.Cache.bxItemOverBooking r = new EldeTro.Cache.xItemOverBooking();
                r.Fill(dr);
                dic.Add(r.dtDate, r);
            }

            return dic;
        }

        /// <summary>
        /// Calls Fill for each row, so the last row wins. No rows gives an unfilled
        /// xItemOverBooking.
        /// </summary>
        public EldeTro.Cache.bxItemOverBooking ItemOverBooking(Int16 ItemId, DateTime Date)
        {
            if (_Cache == null || _Cache.ItemOverBooking.bTrustCache == false)
            {
                DataSet ds = dsItemOverBooking(ItemId, Date);
                EldeTro.Cache.xItemOverBooking r = new EldeTro.Cache.xItemOverBooking();

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    r.Fill(dr);
                }

                return r;
            }
            else
                return _Cache.ItemOverBooking.Get(ItemId, Date);
        }

        public abstract DataSet dsSurveyHeader(Int16 iItemId, Int16 iSurveyId);

        public abstract bool InsUpdRoomingListLine(CRoomingListLine Line, int LicenseType, eOrderLineType_t eLineType, Int32 iOrderId, Int32 CurrUserId, IRoomingListLine User);

        public abstract DataSet dsRoomingListHeader(Int16 iItemId, Int32 iOrderId, eOrderLineType_t eLineType);

        public abstract DataSet dsRoomingList(Int16 iItemId, Int32 iOrderId, eOrderLineType_t eLineType);

        public abstract int Locker_Hold(String RangeDesc, DateTime dtCheckout, CtblJoinLine Line);

        public abstract int Locker_Assign(Int32 iOrderId, Int32 iReservationsLineId, DateTime dtCheckout, CtblJoinLine Line);

        public abstract int Locker_Release(CtblJoinLine Line);

        public abstract DataSet dsRptPropOwner(Int16 iItemId, DateTime dtStart, DateTime dtEnd, Int32 iPropertyOwnerId, Int16 iCountryCurrency, Decimal cVat, Decimal cExchangeRate_1, Decimal cExchangeRate_2);

        public abstract DataSet dstblJoins_BydtRepl(Int16 iItemId, eJoinType_t eJoinType, DateTime dtRepl);

        public abstract DataSet dstblRemarks_BydtRepl(Int16 iItemId, etblTextRefType_t etblTextRefType, DateTime dtRepl);

        public abstract DataSet dsRptAgents(Int16 iItemId, DateTime dtStart, DateTime dtEnd, Int16 bByCheckOut, int iIndex);

        public abstract bool InsUpdItemOverBooking(Int16 iResItemId, DateTime dtDate, Int16 iStatus);

        public abstract int MoveRoom_OffLine(Int16 iItemId, int iReservationsLineId, int iOrderId, Int32 iSubItemId_Source, Int32 iResLineId_Source, DateTime dtStart_Source, Int32 iSubItemId_New, Int16 iRoomId_New, DateTime dtStart_New, Int16 iNights, bool bSaveHistory);

        public abstract Int32 MoveRoom_OnLine(Int16 iResItemId, Int32 iUserId, Int32 iLineId, Int32 iSubItemId_New, Int16 iRoomId_New, DateTime dtStart_New, Int16 iNights, bool bSaveHistory);

        public abstract Int32 SplitRoom_OffLine(Int16 iItemId, Int32 iOrderId, Int32 iSubItemId, Int32 iResLineId, DateTime dtStart, Int16 iNights, Int16 iRoomId, DateTime dtSplit);

        public abstract Int32 SplitRoom_OnLine(Int16 iResItemId, Int32 iReservationsLineId, Int32 iUserId, Int16 iLineType, Int32 iOrderId, Int32 iSubItemId, Int16 iResLineId, DateTime dtStart, Int16 iRoomId, Int16 iNights, DateTime dtSplit);

        public abstract int MoveDayUseRoom_OffLine(Int16 iItemId, int iReservationLineId, int iSubItemId_New, Int16 iRoomId_New);

        public abstract int MoveDayUseRoom_RoomOnly_OnLine(Int16 iResItemId, int iReservationLineId, int iSubItemId_New, Int16 iRoomId_New, bool bSaveHistory, int iUserId);

        public abstract int RemRoomBlock_OnLine(Int16 iResItemId, int iUserId, Int32 iLineId, bool bSaveHistory);

        public abstract int MoveRoom_ByLineId2_OnLine(Int16 iResItemId, Int32 iUserId, Int32 iLineId, Int32 iSubItemId_New, Int16 iRoomId_New, DateTime dtCheckIn_New, DateTime dtCheckOut_New, bool bSaveHistory);

        public abstract Int32 UpdReservation_TryMergeRoom_OnLine(Int16 iResItemId, Int32 iUserId, Int16 iLineType, Int32 iLineId);

        public abstract DataSet dsRptOrders(Int16 iItemId, Int16 iItemBranchId, RptOrders_ByWhat_e eByWhat, eOrderLineType_t eOrderLineType, DateTime dtStart, DateTime dtEnd, Int16 iOrderStatus, Int32 iClientId, Int32 iOrderId, List<int> lstOrderIds);

        public abstract DataSet dsRoomStatus(Int16 iItemId);

        /// <summary>
        /// Sub-item 0 is passed, limiting the query by branch only.
        /// </summary>
        public DataSet dsSubItems(Int16 iItemId, Int16 iItemBranchId)
        {
            Int32 iSubItemId = 0;
            return dsSubItems(iItemId, iItemBranchId, iSubItemId);
        }

        public abstract bool SchedAutoRoomCleanings_OffLine(Int16 iItemId, Int32 a_iRefLineId);

        public abstract int TryMergeRoom_OffLine(Int16 iItemId, Int32 iLineId);

        public abstract DataSet dsRptCoupons_Rooms(Int16 iItemId, Int16 iInvoiceItemId, DateTime dtStart, DateTime dtEnd);

        public abstract DataSet dsRptCoupons_Adds(Int16 iItemId, Int16 iInvoiceItemId, DateTime dtStart, DateTime dtEnd);

        public abstract DataSet dsRptCoupons_CashRegistr(Int16 iItemId, Int16 iInvoiceItemId, DateTime dtStart, DateTime dtEnd);

        public abstract DataSet dsInvoiceLines_By_iBaseDocType_dtCreated(Int16 iInvoiceItemId, Int16 iBaseDocType, DateTime dtCreated);

        public abstract DataSet dsItemSalePrice(Int16 iItemId, bool bNextYear, int iFlag);

        public abstract DataSet IIGeneral(Int16 iItemId, Int16 iItemBranchId, Int16 iLang);

        /// <summary>
        /// A fixed early start date and extra id 0 are passed as defaults.
        /// </summary>
        public DataSet dsActvRistrictions(Int16 iItemId)
        {
            DateTime dtStart = new DateTime(2001, 1, 1);
            Int16 iExtraId = 0;

            return dsActvRistrictions(iItemId, dtStart, iExtraId);
        }

        /// <summary>
        /// Extra id 0 is the default passed with the given start date.
        /// </summary>
        public DataSet dsActvRistrictions(Int16 iItemId, DateTime dtStart)
        {
            Int16 iExtraId = 0;

            return dsActvRistrictions(iItemId, dtStart, iExtraId);
        }

        public abstract DataSet dsActvRistrictions(Int16 iItemId, DateTime dtStart, Int16 iExtraId);

        public abstract DataSet Proc_Calendar(Int16 iItemId, String sToken, Int16 iMonth, Int16 iYear, Int16 iChnlMgrRoomType, Int32 iSubItemId, List<int> lstSubItems, bool bWithLasyDayOfPrevMonth, Int16 iItemBranchId);

        public abstract DataSet dsSearch_Orders(Int16 iItemId, eSearchEntity_t eSearchEntity, String sValue);

        public abstract DataSet dsAddsFormCoupon(Int16 ItemId, Int16 CouponId, String CouponNo);

        public abstract DataSet dsCouponHeader(Int16 ItemId, Int16 CouponId);

        public abstract DataSet dsMealsSeatsRestrictions(Int16 iItemId, DateTime dtDate, Int16 iMealType);

        public abstract DataSet dsRptIncome_Lina(Int16 iItemId, bool bHeadOffice, cStat2_ReportType_e eReportType, DateTime dtStart, DateTime dtEnd, DateTime dtTimePoint, bool bByPackages, bool bIncludeCancelaed, bool bIgnoreProfitCenters, Int16 iExtraId, Int32 iOrderId);

        public abstract DataSet dsRptIncome_RoomExtras(Int16 iItemId, bool bHeadOffice, cStat2_ReportType_e eReportType, DateTime dtStart, DateTime dtEnd, DateTime dtTimePoint, bool bByPackages, bool bIncludeCancelaed, bool bIgnoreProfitCenters, Int16 iExtraId, Int32 iOrderId);

        public abstract DataSet dsRptIncome_ResExtras(Int16 iItemId, bool bHeadOffice, cStat2_ReportType_e eReportType, DateTime dtStart, DateTime dtEnd, DateTime dtTimePoint, bool bByPackages, bool bIncludeCancelaed, bool bIgnoreProfitCenters, Int16 iExtraId, Int32 iOrderId);

        /// <summary>
        /// The base version returns false and writes nothing. Only a subclass that overrides it
        /// performs the insert or update.
        /// </summary>
        public virtual bool InsUpdResLine(CSubItem SI, Int16 iItemId, Int32 iOrderId, String[] sSQLs, bool bSaveHistory, IRoomingListLine User)
        {
            return false;
        }

        #region Coordinator...

        public abstract bool UpdResLinesLines_iCouponInvoiceId(Int16 ItemId, Int16 iCouponType, Int32 iTblLineId, Int16 iTblIndex, Int32 iInvoiceInternalKey);

        #endregion
    }
}
