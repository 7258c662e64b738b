/*
 * Builds, for one item, the extras, departments and cleaning types the cash register needs.
 * CCashRipo keeps one such bundle per item id: its indexer creates the bundle on first use and
 * returns the same instance afterwards. Bundles are never dropped or reloaded, so later database
 * changes do not show through them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EldeTro;
using EZMisc;
using GalvaRix;

namespace EZdb
{
    /// <summary>What the cash register and boards of one item need at hand: its extras, departments and cleaning types.</summary>
    public class CItemCashRepo
    {
        public CExtrasList ExtrasList;
        public CDeptsList DeptsList;
        public Dictionary<int, CClean> lstCleanings = new Dictionary<int, CClean>();

        public CItemCashRepo(CInfoToken Token, CMdb mdb, short iItemId, eLang_t eLang)
        {
            CItem Itm = Token.GetItem(iItemId);
            // When the token does not know the item, the item itself stands in for its parent.
            ExtrasList = new CExtrasList(new CDBInterface(mdb, null, Token.Cache), iItemId, Itm == null ? iItemId : Itm.iParentItemId, eLang);
            ExtrasList.LoadFromDB(iItemId, eLang);
            DeptsList = new CDeptsList(Token);
            DeptsList.LoadFromDB(iItemId, Itm == null ? iItemId : Itm.iParentItemId, mdb, eLang);
            DataSet oDs = mdb.Fill("select * from CleanTypes where iItemId = @iItemId", new[] { new EzSqlParam(SqlDbType.SmallInt, iItemId, "@iItemId") });
            // With no data set, the cleanings stay empty while the extras and departments are
            // already loaded.
            if (oDs == null) return;
            foreach (DataRow dr in oDs.Tables[0].Rows)
            {
                CClean Cln = new CClean();
                Cln.iCleanId = Convert.ToInt16(dr["iCleanId"]);
                Cln.sDesc = dr["sDesc"].ToString();
                Cln.sShortDesc = dr["sShortDesc"].ToString();
                // A NULL flag reads as false.
                Cln.bCheckIn = !(dr["bCheckIn"] is DBNull) && Convert.ToBoolean(dr["bCheckIn"]);
                Cln.bCheckOut = !(dr["bCheckOut"] is DBNull) && Convert.ToBoolean(dr["bCheckOut"]);
                Cln.bDaily = !(dr["bDaily"] is DBNull) && Convert.ToBoolean(dr["bDaily"]);
                // Rows with the same iCleanId overwrite each other, and the last one read stays.
                lstCleanings[Cln.iCleanId] = Cln;
            }
        }
    }

    /// <summary>The CItemCashRepo of each item, loaded when first asked for.</summary>
    public class CCashRipo
    {
        private readonly CInfoToken _Token;
        private readonly CMdb _mdb;
        private readonly eLang_t _eLang;
        private readonly Dictionary<short, CItemCashRepo> _Repos = new Dictionary<short, CItemCashRepo>();

        public CCashRipo(CInfoToken Token, CMdb mdb, eLang_t eLang)
        {
            _Token = Token;
            _mdb = mdb;
            _eLang = eLang;
        }
        public CItemCashRepo this[short iItemId]
        {
            get
            {
                CItemCashRepo Repo;
                // Only the first request for an id runs the database reads; asking twice for item
                // 5 reads once.
                if (!_Repos.TryGetValue(iItemId, out Repo))
                {
                    Repo = new CItemCashRepo(_Token, _mdb, iItemId, _eLang);
                    _Repos[iItemId] = Repo;
                }
                return Repo;
            }
        }
    }
}
