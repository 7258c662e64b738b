using System;
using System.Collections.Generic;
using System.Data;
using EZMisc;
using GalvaRix;

namespace EZdb.MyClassess
{
    /// <summary>A department of the extras tree: its sons and the extras filed under it.</summary>
    public class CDeptsExtrasTree_Node
    {
        public short iDeptId;
        public short iParentDeptId;
        public CDeptsExtrasTree_Node Parent;
        public List<CDeptsExtrasTree_Node> lstSons = new List<CDeptsExtrasTree_Node>();
        public List<CExtra> lstExtras = new List<CExtra>();
    }

    /// <summary>
    /// The extras departments (ExtrasDepartments of the parent item) as a tree under a root node
    /// of id -1; a department whose parent is null, -1 or not found hangs on the root. Extras are
    /// filed under their sub department (iSubDeptId), else their department (iDeptId).
    /// </summary>
    public class CDeptsExtrasTree
    {
        private CInfoToken _Token;
        private CMdb _mdb;
        private CDeptsExtrasTree_Node _Root;
        private Dictionary<short, CDeptsExtrasTree_Node> _Nodes;

        public CDeptsExtrasTree(CInfoToken a_Token, CMdb a_mdb)
        {
            _Token = a_Token;
            _mdb = a_mdb;
        }

        public void InitDepts()
        {
            _Root = new CDeptsExtrasTree_Node { iDeptId = -1, iParentDeptId = -1 };
            _Nodes = new Dictionary<short, CDeptsExtrasTree_Node>();
            DataSet ds = _mdb.Fill("select iDeptId, case when iParentDeptId is null then -1 else iParentDeptId end as iParentDeptId from ExtrasDepartments where iItemId = @iItemId order by iSort, sDesc",
                new EzSqlParam[] { new EzSqlParam(SqlDbType.SmallInt, _Token.iParentItemId, "@iItemId") });
            if (ds == null)
                return;
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                short iDeptId = Convert.ToInt16(dr["iDeptId"]);
                if (!_Nodes.ContainsKey(iDeptId))
                    _Nodes.Add(iDeptId, new CDeptsExtrasTree_Node { iDeptId = iDeptId, iParentDeptId = Convert.ToInt16(dr["iParentDeptId"]) });
            }
            foreach (CDeptsExtrasTree_Node oNode in _Nodes.Values)
            {
                CDeptsExtrasTree_Node oParent;
                if (!_Nodes.TryGetValue(oNode.iParentDeptId, out oParent) || IsBelow(oParent, oNode))
                    oParent = _Root;
                oNode.Parent = oParent;
                oParent.lstSons.Add(oNode);
            }
        }

        // True when oNode is oAncestor or hangs (already) under it: joining them would make a loop.
        private static bool IsBelow(CDeptsExtrasTree_Node oNode, CDeptsExtrasTree_Node oAncestor)
        {
            for (CDeptsExtrasTree_Node n = oNode; n != null; n = n.Parent)
            {
                if (n == oAncestor)
                    return true;
            }
            return false;
        }

        public void ClearExtras()
        {
            _Root.lstExtras.Clear();
            foreach (CDeptsExtrasTree_Node oNode in _Nodes.Values)
                oNode.lstExtras.Clear();
        }

        public void Add(CExtra oExtra)
        {
            CDeptsExtrasTree_Node oNode;
            if (!_Nodes.TryGetValue(oExtra.iSubDeptId, out oNode) && !_Nodes.TryGetValue(oExtra.iDeptId, out oNode))
                oNode = _Root;
            oNode.lstExtras.Add(oExtra);
        }

        /// <summary>The node of the department; -1 (or an unknown id) gives the root.</summary>
        public CDeptsExtrasTree_Node GetTreeBranch(short iDeptId)
        {
            CDeptsExtrasTree_Node oNode;
            return _Nodes.TryGetValue(iDeptId, out oNode) ? oNode : _Root;
        }

        /// <summary>True when the node or a department below it holds an extra.</summary>
        public bool HasItemsOnBranch(CDeptsExtrasTree_Node oNode)
        {
            if (oNode.lstExtras.Count > 0)
                return true;
            foreach (CDeptsExtrasTree_Node oSon in oNode.lstSons)
            {
                if (HasItemsOnBranch(oSon))
                    return true;
            }
            return false;
        }

        /// <summary>The next node of a depth-first walk (sons before the next brother); null after the last.</summary>
        public CDeptsExtrasTree_Node Walk_Through_Tree_GetNextNode(CDeptsExtrasTree_Node oNode)
        {
            if (oNode.lstSons.Count > 0)
                return oNode.lstSons[0];
            for (CDeptsExtrasTree_Node n = oNode; n.Parent != null; n = n.Parent)
            {
                int i = n.Parent.lstSons.IndexOf(n);
                if (i + 1 < n.Parent.lstSons.Count)
                    return n.Parent.lstSons[i + 1];
            }
            return null;
        }

        /// <summary>True when iSonDeptId is iParentDeptId or lies below it.</summary>
        public bool IsSonOf(int iParentDeptId, short iSonDeptId)
        {
            CDeptsExtrasTree_Node oNode;
            if (!_Nodes.TryGetValue(iSonDeptId, out oNode))
                return iParentDeptId == iSonDeptId;
            for (; oNode != null && oNode != _Root; oNode = oNode.Parent)
            {
                if (oNode.iDeptId == iParentDeptId)
                    return true;
            }
            return false;
        }
    }
}
