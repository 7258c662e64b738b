/*
 * Loads the department rows of an item and its parent item from ExtrasDepartments into CDept
 * objects in lstDepts, then answers lookups by id. The short LoadFromDB overload passes eItemsType
 * All, so it also loads inactive departments. Rows come back ordered by iSort, then iDeptId.
 */
using System;
using System.Collections;
using System.Data;
using EldeTro;
using EZMisc;

namespace EZdb
{
    /// <summary>An extras department (ExtrasDepartments row); iParentDeptId &gt; 0 for a sub department.</summary>
    public class CDept
    {
        public short iDeptId;
        public short iParentDeptId;
        public string sDesc = "";
        public string sColor = "";
        public bool bActive;
        public int iFlag;
        public short iBonType;
        public short iFireType;
    }

    /// <summary>The extras departments of an item (and of its parent item), in the language.</summary>
    public class CDeptsList
    {
        private readonly CInfoToken _Token;
        public ArrayList lstDepts = new ArrayList();

        public CDeptsList(CInfoToken Token)
        {
            _Token = Token;
        }
        public bool LoadFromDB(short iItemId, short iParentItemId, CMdb mdb, eLang_t eLang)
        {
            return LoadFromDB(iItemId, iParentItemId, mdb, eItemsType_t.All, eLang);
        }
        /// <summary>With eItemsType All or EditMode_All every department, else the active ones.</summary>
        public bool LoadFromDB(short iItemId, short iParentItemId, CMdb mdb, eItemsType_t eItemsType, eLang_t eLang)
        {
            // Only when bAll is false is the bActive = 1 filter added to the query.
            bool bAll = eItemsType == eItemsType_t.All || eItemsType == eItemsType_t.EditMode_All;
            DataSet oDs = mdb.Fill("select * from ExtrasDepartments where iItemId in (@iItemId, @iParentItemId)" + (bAll ? "" : " and bActive = 1") + " order by iSort, iDeptId",
                new[] { new EzSqlParam(SqlDbType.SmallInt, iItemId, "@iItemId"), new EzSqlParam(SqlDbType.SmallInt, iParentItemId, "@iParentItemId") });
            // The list is cleared before the null check, so a failed fill returns false with an
            // empty list rather than stale departments.
            lstDepts.Clear();
            if (oDs == null) return false;
            DataTable t = oDs.Tables[0];
            // The column name comes from the numeric value of eLang, e.g. value 2 gives sDesc_2.
            // When that column is missing or its text is empty, sDesc is used instead.
            string sLangCol = "sDesc_" + ((int)eLang).ToString();
            foreach (DataRow dr in t.Rows)
            {
                CDept Dept = new CDept();
                Dept.iDeptId = Convert.ToInt16(dr["iDeptId"]);
                Dept.iParentDeptId = ToShort(dr["iParentDeptId"]);
                Dept.sDesc = t.Columns.Contains(sLangCol) && dr[sLangCol].ToString().Length > 0 ? dr[sLangCol].ToString() : dr["sDesc"].ToString();
                Dept.sColor = dr["sColor"].ToString();
                // A DBNull bActive counts as inactive.
                Dept.bActive = !(dr["bActive"] is DBNull) && Convert.ToBoolean(dr["bActive"]);
                Dept.iFlag = ToShort(dr["iFlag"]);
                Dept.iBonType = ToShort(dr["iBonType"]);
                Dept.iFireType = ToShort(dr["iFireType"]);
                lstDepts.Add(Dept);
            }
            return true;
        }
        /// <summary>The department; an empty one (sDesc "") for an id not in the list.</summary>
        public CDept GetDept_ByDeptId(int iDeptId)
        {
            foreach (CDept Dept in lstDepts)
            {
                if (Dept.iDeptId == iDeptId) return Dept;
            }
            // This fallback is not added to lstDepts, so each miss returns a new object and
            // changes made to it are not kept.
            return new CDept { iDeptId = (short)iDeptId };
        }
        private static short ToShort(object o)
        {
            // Null or DBNull reads as 0, so a department with no parent gets iParentDeptId 0.
            return (o == null || o is DBNull) ? (short)0 : Convert.ToInt16(o);
        }
    }
}
