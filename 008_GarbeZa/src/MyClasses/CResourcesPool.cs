/*
 * Keeps a pool of resource ids with a status for each, stored as the item parameter
 * "ResourcesPool". The text form is "id%status" per node joined by '^'; for example, nodes (5, 1)
 * and (7, 2) give "5%1^7%2". Fill parses that parameter through FromString, and Save writes
 * ToString back. Two parallel lists hold the nodes and their ids in the same order, so a node is
 * found by the index of its id.
 */
using System;
using System.Collections.Generic;
using EldeTro;

namespace GarbeZa.MyClasses
{
    public class CPoolResourceNode
    {
        public Int16 iResourceId;
        public ePoolResourceStatus_t eStatus;

        #region Methods
        public override string ToString()
        {
            // Encodes the node as id, '%', and the numeric status.
            return iResourceId.ToString() + "%" + ((int)eStatus).ToString();
        }
        public bool FromString(string sValue)
        {
            string[] nArr = sValue.Split(Convert.ToChar("%"));
            try
            {
                iResourceId = Convert.ToInt16(nArr[0]);
                // If the status part is missing, the id set just above is kept and the status is
                // left as it was, so "5" still succeeds.
                eStatus = (ePoolResourceStatus_t)Convert.ToInt32(nArr[1]);
            }
            catch
            {
            }
            // Success means a positive id, whatever happened in the parse.
            return iResourceId > 0;
        }

        #endregion //Methods

    }
    public class CResourcesPool
    {
        private List<CPoolResourceNode> lstResources = new List<CPoolResourceNode>();
        /// <summary>
        /// Mirrors lstResources by position; Add keeps both lists aligned.
        /// </summary>
        private List<int> lstResourcesIndex = new List<int>();

        #region Methods
        public bool Init(EZdb.CMdb _mdb, Int16 iItemId)
        {
            return false;
        }
        public bool Fill(EZdb.CMdb _mdb, Int16 iItemId)
        {
            bool bGoodRun = false;
            string sResourcesPool = _mdb.GetParam(iItemId, "ResourcesPool");
            // A null or empty parameter returns false and leaves the current pool untouched.
            if (sResourcesPool == null)
            {
                sResourcesPool = "";
            }
            if (sResourcesPool.Length > 0)
            {
                bGoodRun = FromString(sResourcesPool);
            }
            return bGoodRun;
        }
        public bool Save(EZdb.CWebService _Service, EZdb.CMdb _mdb, Int16 iItemId)
        {
            return _mdb.SetParamLong(iItemId, "ResourcesPool", this.ToString());
        }
        public void Add(CPoolResourceNode Value)
        {
            // A duplicate id is ignored, so the first node added for an id wins.
            if (lstResourcesIndex.IndexOf(Value.iResourceId) == -1)
            {
                lstResources.Add(Value);
                lstResourcesIndex.Add(Value.iResourceId);
            }
        }
        public ePoolResourceStatus_t GetStatus(Int16 iResourceId)
        {
            CPoolResourceNode n = GetNode(iResourceId);
            if (n != null)
            {
                return n.eStatus;
            }
            // An unknown id reports NotSet.
            return ePoolResourceStatus_t.NotSet;
        }
        public bool SetStatus(Int16 iResourceId, ePoolResourceStatus_t Value)
        {
            bool bRetVal = false;
            CPoolResourceNode n = GetNode(iResourceId);
            if (n != null)
            {
                n.eStatus = Value;
                bRetVal = true;
            }
            // Returns false, and changes nothing, for an unknown id.
            return bRetVal;
        }
        private CPoolResourceNode GetNode(Int16 iResourceId)
        {
            CPoolResourceNode n = null;
            int iIndex = lstResourcesIndex.IndexOf(iResourceId);
            if (iIndex > -1)
            {
                n = lstResources[iIndex];
            }
            return n;
        }
        public override string ToString()
        {
            string sRetVal = "";
            CPoolResourceNode n;
            for (int i = 0; i < lstResources.Count; i++)
            {
                n = lstResources[i];
                if (i > 0)
                {
                    sRetVal += "^";
                }
                sRetVal += n.ToString();
            }
            return sRetVal;
        }

        public bool FromString(string sValue)
        {
            bool bGoodRun = true;
            try
            {
                // Both lists are cleared before parsing, so the text replaces the pool rather than
                // merging into it.
                lstResources.Clear();
                lstResourcesIndex.Clear();
                CPoolResourceNode n;
                string[] nArr = sValue.Split(Convert.ToChar("^"));
                for (int i = 0; i < nArr.Length; i++)
                {
                    n = new CPoolResourceNode();
                    // The node's result is not checked. An unparsable segment is added with id 0,
                    // once, since duplicates are rejected.
                    n.FromString(nArr[i]);
                    this.Add(n);
                }
            }
            catch
            {
                bGoodRun = false;
            }
            return bGoodRun;
        }
        #endregion //Methods

    }

}
