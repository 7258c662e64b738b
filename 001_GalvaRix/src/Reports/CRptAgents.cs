/*
 * Builds one agent commission line per order for an item and each of its direct sons, reading two
 * data sets per item (index 0 and 1) and summing them into one result keyed by item and order. Get
 * drives the work: _GetLines groups data rows into lines, Loop_Adds folds service add-ons into the
 * index 0 lines only, and Add merges each batch into the shared _RetVal. The item and agent tables
 * load on first read and are then kept for the instance. Any exception on the way makes Get return
 * null rather than a partial list.
 */
using EldeTro;
using EldeTro.Cache;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace GalvaRix.Reports
{
    public class CRptAgents
    {
        #region Variables
        private BCDBInterface _DBInterface;

        /// <summary>
        /// Result of the current Get, keyed by item and order; replaced at the start of each call
        /// and filled only through Add.
        /// </summary>
        private Dictionary<COrderKey, CRptAgents_Line> _RetVal;
        private short _iItemId;
        /// <summary>
        /// Backing store of _Items; filled once and never cleared, so a later Get on the same
        /// instance still walks the first call's item tree.
        /// </summary>
        private Dictionary<short, bxItemx> __Items;
        private Dictionary<short, Dictionary<int, bxAgents>> __lstAgents;
        #endregion

        public CRptAgents(BCDBInterface DBInterface) 
        {
            _DBInterface = DBInterface;
        }

        /// <summary>
        /// Sets _iItemId before _Items is first read, which is what roots the item tree; eByWhat
        /// goes to the data call as a short.
        /// </summary>
        public List<CRptAgents_Line> Get(short iItemId, DateTime dtStart, DateTime dtEnd, eRptAgents_ByWhat_t eByWhat)
        {
            bool bOK = true;
            _iItemId = iItemId;
            Int32 iIndex = 0;
            _RetVal = new Dictionary<COrderKey, CRptAgents_Line>();
            try
            {
                // Each item contributes two batches, and both are merged, so an order present in
                // both gets its cAmount and cAgentPrice summed.
                foreach(var x  in _Items)
                {
                    bxItemx oIt = x.Value;
                    iIndex = 0;
                    var lst = _GetLines(oIt.iItemId, dtStart, dtEnd, eByWhat, iIndex);
                    Loop_Adds(lst);
                    Add(lst);

                    iIndex = 1;
                    lst = _GetLines(oIt.iItemId, dtStart, dtEnd, eByWhat, iIndex);
                    Add(lst);
                }

                // Names are filled after merging, so each order needs one lookup. Agent names go
                // through the agent's own client id under the parent item; an agent id of 0, or an
                // agent whose client id is 0, keeps a null name.
                foreach(CRptAgents_Line x in _RetVal.Values)
                {
                    if(x.iClientId > 0)
                    {
                        x.sClientName = _DBInterface.ClientLight(_Items[x.iItemId].iParentItemId, x.iClientId).sFullName;
                    }
                    if (x.iAgentId > 0 && _lstAgents[_Items[x.iItemId].iParentItemId][x.iAgentId].iClientId > 0)
                    {
                        x.sAgentName = _DBInterface.ClientLight(_Items[x.iItemId].iParentItemId, _lstAgents[_Items[x.iItemId].iParentItemId][x.iAgentId].iClientId).sFullName;
                    }
                }
            }
            catch (Exception)
            {
                // A missing item, agent or client, or a bad column value, ends up here and makes
                // the whole report null.
                bOK = false;
            }
            if (!bOK) return null;

            return _RetVal.Values.ToList();
        }
        /// <summary>
        /// On a repeated key only cAmount and cAgentPrice are added, and the incoming line's
        /// quantities, guest counts and cOriginalAmount are dropped. A new key stores the incoming
        /// line object itself.
        /// </summary>
        private void Add(Dictionary<COrderKey, CRptAgents_Line> lst)
        {
            foreach(var x in lst)
            {
                if(_RetVal.ContainsKey(x.Key))
                {
                    _RetVal[x.Key].cAmount += x.Value.cAmount;
                    _RetVal[x.Key].cAgentPrice += x.Value.cAgentPrice;
                }
                else
                {
                    _RetVal.Add(x.Key, x.Value);
                }
            }
        }
        /// <summary>
        /// The first data row of an order fills the header fields; every row, that first one
        /// included, adds its guest counts, quantity and amount.
        /// </summary>
        private Dictionary<COrderKey, CRptAgents_Line> _GetLines(short iItemId, DateTime dtStart, DateTime dtEnd, eRptAgents_ByWhat_t eByWhat, Int32 iIndex)
        {
            var lst = new Dictionary<COrderKey, CRptAgents_Line>();
            DataSet ds = _DBInterface.dsRptAgents(iItemId, dtStart, dtEnd, (short)eByWhat, iIndex);
            CRptAgents_Line oL;
            COrderKey oK;
            Int32 iOrderId;
            Int32 iAgentId;
            short iInvoiceItemId = _DBInterface.Item(iItemId).iInvoiceItemId;
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                iOrderId = Convert.ToInt32(dr["iOrderId"]);
                iAgentId = Convert.ToInt32(dr["iAgentId"]);
                oK = new COrderKey(iItemId, iOrderId);
                // The lookup needs COrderKey to compare by value, because oK and the key stored
                // below are separate instances.
                if (!lst.ContainsKey(oK))
                {
                    oL = new CRptAgents_Line();
                    oL.iItemId = iItemId;
                    oL.iOrderId = iOrderId;
                    oL.iAgentId = (short)iAgentId;
                    // An agent id missing from the parent item's agent table throws here, which
                    // makes the whole report null.
                    oL.iAgentType = _lstAgents[_Items[oL.iItemId].iParentItemId][oL.iAgentId].iAgentType;
                    oL.iInvoiceItemId = iInvoiceItemId;
                    oL.bPriceWithNoVat = Convert.ToBoolean(dr["bPriceWithNoVat"]);
                    oL.sAgentOrderId = dr["sAgentOrderId"].ToString();
                    oL.dtCreated = Convert.ToDateTime(dr["dtCreated"]);
                    oL.dtStart = Convert.ToDateTime(dr["dtStart"]);
                    oL.dtCheckOut = Convert.ToDateTime(dr["dtCheckOut"]);
                    oL.iBoardBase = Convert.ToInt16(dr["iBoardBase"]);
                    // Whole days from start to checkout: start on the 1st and checkout on the 4th
                    // gives 3.
                    oL.iNights = (short)(oL.dtCheckOut - oL.dtStart).Days;
                    oL.iClientId = Convert.ToInt32(dr["iClientId"]);
                    oL.sClientName = "";
                    oL.iCurrency = Convert.ToInt16(dr["iCurrency"]);
                    oL.bPaid = Convert.ToBoolean(dr["bPaid"]);
                    oL.cAgent = _lstAgents[_Items[oL.iItemId].iParentItemId][oL.iAgentId].cAgent;
                    lst.Add(new COrderKey(oL.iItemId, oL.iOrderId), oL);
                }

                oL = lst[oK];
                oL.iAdults += Convert.ToInt16(dr["iAdults"]);
                oL.iChilds += Convert.ToInt16(dr["iChilds"]);
                oL.iInfants += Convert.ToInt16(dr["iInfants"]);
                oL.iQty += Convert.ToInt16(dr["iQty"]);
                decimal cTmp = 0;
                // Broker lines: cOriginalAmount keeps the raw amount and cAmount gets it net of
                // the agent percent, e.g. 200 with cAgent 10 adds 200 - 20 = 180; cAgentPrice is
                // left as is.
                if (oL.iAgentType == (short)eAgentType_t.Broker)
                {
                    oL.cOriginalAmount += Convert.ToDecimal(dr["cAmount"]);
                    try
                    {
                        cTmp = Convert.ToDecimal(dr["cAmount"]);
                    }
                    catch { }
                    decimal cAgent = 0;
                    try
                    {
                        cAgent = _lstAgents[_Items[oL.iItemId].iParentItemId][oL.iAgentId].cAgent;
                        if (cAgent > 0)
                        {
                            cTmp = cTmp - ((cTmp * cAgent) / 100);
                        }
                    }
                    catch { }
                    oL.cAmount += cTmp;
                }
                else
                {
                    // Other agent types: cAmount takes the full amount. A positive cAgentFixed
                    // replaces cAgentPrice instead of adding to it; otherwise the percent is
                    // added, e.g. 200 with cAgent 10 adds 20.
                    cTmp = Convert.ToDecimal(dr["cAmount"]);
                    oL.cAmount += cTmp;
                    decimal cAgentFixed = Convert.ToDecimal(dr["cAgentFixed"]);
                    if (cAgentFixed > 0)
                        oL.cAgentPrice = cAgentFixed;
                    else
                        oL.cAgentPrice += (cTmp * oL.cAgent / 100);
                }
            }

            return lst;
        }
        /// <summary>
        /// Updates the batch's lines in place with each order's active service add-ons, counting
        /// only stand-alone rows and package headers. Get ignores the result, so after a failure
        /// the lines already updated stay that way and the report goes on.
        /// </summary>
        private bool Loop_Adds(Dictionary<COrderKey, CRptAgents_Line> lst)
        {
            bool bOK = true;
            try
            {

                foreach (var x in lst)
                {
                    CRptAgents_Line oL;
                    var lstAdds = _DBInterface.Adds(x.Key.iItemId, x.Key.iOrderId, (short)x.Key.eOrderLineType).Where(t => t.iLineStatus == (short)RalteRia.Data.eResLineStatus.Line_Not_Canceled && t.iResLineId == (short)eLineType_t.Service).ToList();
                    foreach (bxAdds t in lstAdds)
                    {
                        if (t.iPackageId <= 0 || t.bIsPackageHeader)
                        {
                            oL = x.Value;
                            // Net add-on value less the order discount percent: cAdds 120,
                            // cDiscount 20 and cOrderDiscount 10 give 100 - 10 = 90.
                            decimal cTmp = t.cAdds - t.cDiscount - (((t.cAdds - t.cDiscount) * oL.cOrderDiscount) / 100);
                            oL.cOriginalAmount += cTmp;
                            decimal cAgent = 0;
                            try
                            {
                                cAgent = _lstAgents[_Items[oL.iItemId].iParentItemId][oL.iAgentId].cAgent;
                                if (cAgent > 0)
                                {
                                    cTmp = cTmp - ((cTmp * cAgent) / 100);
                                }
                            }
                            catch { }
                            // cAgentPrice is taken from the value already cut by the agent
                            // percent: 90 with cAgent 10 adds 81 to cAmount and 8.1 to
                            // cAgentPrice.
                            oL.cAmount += cTmp;
                            oL.cAgentPrice += (cTmp * _lstAgents[_Items[oL.iItemId].iParentItemId][oL.iAgentId].cAgent / 100);
                            oL.iQty += (short)(t.iQty + t.iQty_Child);
                        }
                    }
                }
            }
            catch { bOK = false; }
            return bOK;
        }

        /// <summary>
        /// The item itself plus its direct sons, keyed by the Sons dictionary keys; a son key equal
        /// to the item's id would throw on Add.
        /// </summary>
        private Dictionary<short, bxItemx> _Items
        {
            get
            {
                if (__Items == null)
                {
                    bxItemx oIt = _DBInterface.Item(_iItemId);
                    __Items = new Dictionary<short, bxItemx>();
                    __Items.Add(oIt.iItemId, oIt);
                    if (oIt.Sons != null)
                    {
                        foreach (var t in oIt.Sons)
                        {
                            __Items.Add(t.Key, t.Value);
                        }
                    }
                }
                return __Items;
            }
        }
        /// <summary>
        /// One agent table per distinct parent item among _Items, so sons sharing a parent reuse
        /// one table.
        /// </summary>
        private Dictionary<short, Dictionary<int, bxAgents>> _lstAgents
        {
            get
            {
                if (__lstAgents == null)
                {
                    __lstAgents = new Dictionary<short, Dictionary<int, bxAgents>>();
                    foreach (var x in _Items)
                    {
                        if(!__lstAgents.ContainsKey(x.Value.iParentItemId))
                        {
                            Dictionary<int, bxAgents> lst = _DBInterface.Agents_dic(x.Value.iParentItemId);
                            __lstAgents.Add(x.Value.iParentItemId, lst);
                        }
                    }
                }
                return __lstAgents;
            }
        }
    }
    public class CRptAgents_Line
    {
        public short iItemId;
        public short iInvoiceItemId;
        public Int32 iOrderId;
        public bool bPriceWithNoVat;
        public short iAgentType;
        public short iAgentId;
        public string sAgentName;
        public string sAgentOrderId;
        public DateTime dtCreated;
        public DateTime dtStart;
        public DateTime dtCheckOut;
        public short iQty;
        public short iBoardBase;
        public short iNights;
        
        public short iAdults;
        public short iChilds;
        public short iInfants;

        public int iClientId;
        public string sClientName;
        /// <summary>
        /// Raw amount before the agent cut: Broker row amounts plus add-on values of index 0 lines.
        /// </summary>
        public decimal cOriginalAmount;
        public decimal cOrderDiscount;
        public decimal cAmount;
        public decimal cAgentPrice;
        public decimal cAgent;
        public short iCurrency;
        public bool bPaid;
    }
}
