/*
 * Adds display text to DataView rows in place: client name, phone and ID from the token's client
 * cache, and agent names looked up through the database interface. Agent names are kept in a
 * dictionary for the object's lifetime, so each item and agent pair is queried only once. Both
 * fill methods return false when an unexpected error stops the loop, and rows already processed
 * stay filled.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EldeTro;
using EldeTro.Cache;

namespace GarbeZa.MyClasses
{
    public class CFill_MetaData
    {
        BCDBInterface _DBInterface;
        private Dictionary<string, GalvaRix.CClientLight> _lstClients;
        /// <summary>
        /// [iItemId]~[iAgentId]
        /// </summary>
        private Dictionary<string, string> _lstAgent_FullName;

        public CFill_MetaData(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;

            _lstClients = new Dictionary<string, GalvaRix.CClientLight>();
        }

        public bool FillUp_ClientDetails(ref DataView dv, EZMisc.CInfoToken _Token)
        {
            return FillUp_ClientDetails(ref dv, _Token, false);
        }

        /// <summary>
        /// Clients are looked up under the parent of each row's item. A missing or unconvertible
        /// iClientId counts as 0 and leaves the row untouched. For positive ids sClientName is set,
        /// while sTel1 and sID are each written in their own try, so a view lacking either column
        /// still gets the rest.
        /// </summary>
        public bool FillUp_ClientDetails(ref DataView dv, EZMisc.CInfoToken _Token, bool bFullNameOnly)
        {
            short iItemId;
            short iParentItemId;
            int iClientId;
            DataRowView dr;
            bool Sts = true;
            try
            {
                for (int i = 0; i < dv.Count; i++)
                {
                    dr = dv[i];
                    iItemId = Convert.ToInt16(dr["iItemId"]);
                    iParentItemId = _Token.GetItem(iItemId).iParentItemId;
                    try
                    {
                        iClientId = Convert.ToInt32(dr["iClientId"]);
                    }
                    catch
                    {
                        iClientId = 0;
                    }

                    if (iClientId > 0)
                    {
                        bxClientLight ocl = _Token.Cache.Clients.Get(iParentItemId, iClientId);
                        dr["sClientName"] = ocl.sFullName;
                        if (!bFullNameOnly)
                        {
                            try
                            {
                                dr["sTel1"] = ocl.sTel1;
                            }
                            catch
                            {

                            }
                            try
                            {
                                dr["sID"] = ocl.sID;
                            }
                            catch
                            {

                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                Sts = false;
            }
            return Sts;
        }

        /// <summary>
        /// Fills sAgent for each row with a positive iAgentId. The cache key is the item id and
        /// agent id joined by '~', for example 3~12; a missing or unconvertible agent id counts as
        /// 0 and the row is skipped.
        /// </summary>
        public bool FillUp_Agents(ref DataView dv)
        {
            short iItemId;
            Int16 iAgentId;
            int iClientId;
            DataRowView dr;
            bool Sts = true;

            // Created on first use and never cleared, so names found once are reused by every
            // later call on this object.
            if (_lstAgent_FullName == null)
            {
                _lstAgent_FullName = new Dictionary<string, string>();
            }
            try
            {
                for (int i = 0; i < dv.Count; i++)
                {
                    dr = dv[i];
                    iItemId = Convert.ToInt16(dr["iItemId"]);
                    try
                    {
                        iAgentId = Convert.ToInt16(dr["iAgentId"]);
                    }
                    catch
                    {
                        iAgentId = 0;
                    }

                    if (iAgentId > 0)
                    {
                        string key = iItemId.ToString() + "~" + iAgentId.ToString();
                        if (!_lstAgent_FullName.ContainsKey(key))
                        {
                            // On a cache miss the agent record is read under the item's parent. If
                            // it links to a positive client id, that client's full name is stored;
                            // otherwise the agent id itself is stored as text.
                            CWhoAmI WhoAmI = _DBInterface.WhoAmI(iItemId);
                            System.Data.DataSet dsAgent = _DBInterface.dsAgents(WhoAmI.iParentItemId, iAgentId);
                            try
                            {
                                iClientId = Convert.ToInt32(dsAgent.Tables[0].Rows[0]["iClientId"]);
                            }
                            catch
                            {
                                iClientId = 0;
                            }
                            if (iClientId > 0)
                            {
                                GalvaRix.CClientLight oc = new GalvaRix.CClientLight(iItemId, _DBInterface);
                                oc.iClientId = iClientId;
                                _lstAgent_FullName.Add(key, oc.sFullName);
                            }
                            else
                            {
                                _lstAgent_FullName.Add(key, iAgentId.ToString());
                            }
                        }
                        dr["sAgent"] = _lstAgent_FullName[key];
                    }
                }
            }
            catch (Exception)
            {
                Sts = false;
            }
            return Sts;
        }
    }
}
