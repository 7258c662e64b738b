/*
 * Holds barcode data per item in a three-level map of item id, sales segment and a key built from
 * item type, internal key and, for rooms, room id, and answers income-account and profit-center
 * queries from it. The constructor picks the item set (the item alone, or every item under its
 * head office or parent that shares its invoice item), and Fill loads each item's tblBarcodes
 * rows. GetIncomeAcc and GetProfitCenter both run GetBarcode, which tries less specific keys
 * through GetBarcode_ until a non-empty value appears.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EldeTro;

namespace GalvaRix.HashExport
{
    /// <summary>
    /// sBarcode answers ordinary income lookups, sBarcode_2 lookups where the client needs no VAT,
    /// and sProfitCenter profit-center lookups.
    /// </summary>
    public class CBarcodes_Line
    {
        public short iItemId;
        public short iRoomId;
        public short iItemType;
        public int   iItemInternalKey;
        public String sBarcode = "";
        public String sBarcode_2 = "";
        public String sProfitCenter = "";
        public CBarcodes_Line() { }

    }

    public class CBarcodesRepo
    {
        /// <summary>
        /// Item id, then sales segment, then the sKey string, down to the line; lines are created
        /// only by Add.
        /// </summary>
        private Dictionary<short, Dictionary<int, Dictionary<String, CBarcodes_Line>>> lst = new Dictionary<short, Dictionary<int, Dictionary<string, CBarcodes_Line>>>();
        private BCDBInterface _DBInterface;
        private eLang_t _eLang;
        private CItems _Items;
        private short _iInvoiceItemId;
        private List<CItem> _aItems;

        /// <summary>
        /// _Items is indexed by item id both for the barcode tables read by Fill and for the extras
        /// consulted by GetBarcode_.
        /// </summary>
        public CBarcodesRepo(BCDBInterface a_DBInterface, CItems a_Items, eLang_t a_eLang, short a_iItemId)
        {
            _DBInterface = a_DBInterface;
            _Items = a_Items;
            _eLang = a_eLang;

            _aItems = new List<CItem>();

            CItem mItem = new CItem(_DBInterface);
            mItem.iItemId = a_iItemId;
            _iInvoiceItemId = mItem.iInvoiceItemId;

            CItem mItemParent = null;
            if (mItem.iItemId != mItem.iParentItemId)
            {
                mItemParent = new CItem(_DBInterface);
                mItemParent.iItemId = mItem.iParentItemId;
            }

            if (mItem.bHeadOffice || mItemParent != null)
            {
                DataSet dsItems = _DBInterface.dsItems(mItem.bHeadOffice ? mItem.iItemId : mItemParent.iItemId);
                foreach (DataRow dr in dsItems.Tables[0].Rows)
                {
                    CItem mItem2 = new CItem(_DBInterface);
                    mItem2.iItemId = Convert.ToInt16(dr["iItemId"]);
                    // Only items that share the given item's invoice item are kept, so items under
                    // the same parent but invoiced elsewhere are left out.
                    if (mItem2.iInvoiceItemId == mItem.iInvoiceItemId)
                        _aItems.Add(mItem2);
                }
            }
            else
            {
                _aItems.Add(mItem);
            }

            Fill();

        }

        /// <summary>
        /// For each row it ensures the line exists and then copies the barcode fields; because Add
        /// keeps an existing line, duplicate rows for the same item, segment and key leave the last
        /// row's values.
        /// </summary>
        private void Fill()
        {
            foreach (CItem mItemA in _aItems)
            {
                DataSet ds = _Items[mItemA.iItemId].tblBarcodes;
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    short iResItemId = Convert.ToInt16(dr["iItemId"]);
                    short iItemType = Convert.ToInt16(dr["iItemType"]);
                    int iItemInternalKey = Convert.ToInt32(dr["iItemInternalKey"]);
                    short iRoomId = Convert.ToInt16(dr["iRoomId"]);
                    string sInternalBarcode = dr["sInternalBarcode"].ToString();
                    // Convert.ToInt16 throws OverflowException for a segment outside the short
                    // range, even though the result is stored in an int.
                    int iSalesSegment = Convert.ToInt16(dr["iSalesSegment"]);
                    Add(iResItemId, iSalesSegment, iRoomId, iItemType, iItemInternalKey);
                    string sKey = this.sKey(iRoomId, iItemType, iItemInternalKey);
                    CBarcodes_Line ba = this[iResItemId, iSalesSegment, sKey];
                    ba.sBarcode = dr["sBarcode"].ToString();
                    ba.sBarcode_2 = dr["sBarcode2"].ToString();
                    ba.sProfitCenter = dr["sProfitCenter"].ToString();
                }
            }
        }

        /// <summary>
        /// A room entry with a positive room id gets the room appended, so internal key 30 in room
        /// 7 gives "&lt;type&gt;-30-7"; any other entry gives "&lt;type&gt;-30", with the type
        /// written as its number.
        /// </summary>
        public string sKey(short iRoomId, short iItemType, int iItemInternalKey)
        {
            if (iItemType == (short)eItemType_t.RoomId_1 && iRoomId > 0)
                return String.Format("{0}-{1}-{2}", iItemType, iItemInternalKey, iRoomId);
            return String.Format("{0}-{1}", iItemType, iItemInternalKey);
        }

        /// <summary>
        /// Creates any missing level on the way down and adds a line with the ids set and empty
        /// barcode fields; an existing line is left untouched.
        /// </summary>
        public void Add(short iResItemId, int iSalesSegment, short iRoomId, short iItemType, int iItemInternalKey)
        {
            String sKey = this.sKey(iRoomId, iItemType, iItemInternalKey);
            if (!lst.ContainsKey(iResItemId))
                lst.Add(iResItemId, new Dictionary<int, Dictionary<string, CBarcodes_Line>>());
            if (!lst[iResItemId].ContainsKey(iSalesSegment))
                lst[iResItemId].Add(iSalesSegment, new Dictionary<string, CBarcodes_Line>());
            if (!lst[iResItemId][iSalesSegment].ContainsKey(sKey))
            {
                CBarcodes_Line ba = new CBarcodes_Line();
                sKey.Split(Convert.ToChar("-"));
                ba.iItemId = iResItemId;
                ba.iRoomId = iRoomId;
                ba.iItemType = iItemType;
                ba.iItemInternalKey = iItemInternalKey;
                lst[iResItemId][iSalesSegment].Add(sKey, ba);
            }
        }


        /// <summary>
        /// A missing entry returns a new empty line that is not stored, so assigning to it changes
        /// nothing in the map.
        /// </summary>
        public CBarcodes_Line this[short iResItemId, int iSalesSegment, String sKey]
        {
            get
            {
                if (lst.ContainsKey(iResItemId))
                    if (lst[iResItemId].ContainsKey(iSalesSegment))
                        if (lst[iResItemId][iSalesSegment].ContainsKey(sKey))
                            return lst[iResItemId][iSalesSegment][sKey];
                return new CBarcodes_Line();
            }
        }

        public Boolean ContainsKey(short iResItemId, int iSalesSegment, short iRoomId, short iItemType, int iItemInternalKey)
        {
            if (lst.ContainsKey(iResItemId))
                if (lst[iResItemId].ContainsKey(iSalesSegment))
                    if (lst[iResItemId][iSalesSegment].ContainsKey(sKey(iRoomId, iItemType, iItemInternalKey)))
                        return true;
            return false;
        }

        public string GetProfitCenter(short iInvoiceItemId, short iResItemId, int iSalesSegment, short iRoomId, short iItemType, int iItemInternalKey)
        {
            return GetBarcode(iInvoiceItemId, iResItemId, iSalesSegment, iRoomId, iItemType, iItemInternalKey, true, false);
        }

        public string GetIncomeAcc(short iInvoiceItemId, short iResItemId, int iSalesSegment, short iRoomId, short iItemType, int iItemInternalKey, Boolean bClientNoNeedVat)
        {
            return GetBarcode(iInvoiceItemId, iResItemId, iSalesSegment, iRoomId, iItemType, iItemInternalKey, false, bClientNoNeedVat);
        }

        /// <summary>
        /// Trace for invoice item 1, item 12, segment 3, type T and key 30: 12/3/"T-30", then the
        /// segment entry 12/0/"SalesSegment_20-3", then 12/0/"T-30", then the invoice entry
        /// 1/0/"Invoice_21-12"; each step runs only while the result is still empty.
        /// </summary>
        private string GetBarcode(short iInvoiceItemId, short iResItemId, int iSalesSegment, short iRoomId, short iItemType, int iItemInternalKey, Boolean bProfitCenter, Boolean bClientNoNeedVat)
        {
            string sIncomeAG;
            sIncomeAG = GetBarcode_(iResItemId, iSalesSegment, iRoomId, iItemType, iItemInternalKey, bProfitCenter, bClientNoNeedVat);

            // A segment of 0 skips both segment steps and goes straight to the invoice entry.
            if (sIncomeAG.Length == 0 && iSalesSegment > 0)
            {
                sIncomeAG = GetBarcode_(iResItemId, 0, 0, (short)eItemType_t.SalesSegment_20, iSalesSegment, bProfitCenter, bClientNoNeedVat);
                if (sIncomeAG.Length == 0)
                {
                    iSalesSegment = 0;
                    sIncomeAG = GetBarcode_(iResItemId, iSalesSegment, iRoomId, iItemType, iItemInternalKey, bProfitCenter, bClientNoNeedVat);
                }
            }

            if (sIncomeAG.Length == 0)
            {
                iSalesSegment = 0;
                iRoomId = 0;
                // The last resort is the invoice item's own entry under Invoice_21, using
                // iResItemId as the internal key, at segment 0 with no room.
                sIncomeAG = GetBarcode_(iInvoiceItemId, iSalesSegment, iRoomId, (short)eItemType_t.Invoice_21, iResItemId, bProfitCenter, bClientNoNeedVat);
            }

            return sIncomeAG;
        }

        /// <summary>
        /// A stored empty value counts the same as a missing entry, so the fallbacks here and in
        /// GetBarcode run in both cases.
        /// </summary>
        private string GetBarcode_(short iResItemId, int iSalesSegment, short iRoomId, short iItemType, int iItemInternalKey, Boolean bProfitCenter, Boolean bClientNoNeedVat)
        {
            string sIncomeAG = "";

            CExtra mExtra = null;

            string sKey = this.sKey(iRoomId, iItemType, iItemInternalKey);
            if (ContainsKey(iResItemId, iSalesSegment, iRoomId, iItemType, iItemInternalKey))
            {
                if (bProfitCenter)
                {
                    sIncomeAG = lst[iResItemId][iSalesSegment][sKey].sProfitCenter;
                }
                else
                {
                    sIncomeAG = bClientNoNeedVat ? lst[iResItemId][iSalesSegment][sKey].sBarcode_2 : lst[iResItemId][iSalesSegment][sKey].sBarcode;
                }
            }

            // For extras, a miss falls back to the extra's sub-department entry and then to its
            // extra-type entry in the same item and segment; the extra is found in _Items with
            // iItemInternalKey as its extra id.
            if (iItemType == (short)eItemType_t.Extra_2)
            {
                if (sIncomeAG.Length == 0)
                {

                    mExtra = _Items[iResItemId].Extras.GetExtraBy_iExtraId(iItemInternalKey);
                    sKey = this.sKey(iRoomId, (short)eItemType_t.SubDept_11, mExtra.iSubDeptId);
                    if (ContainsKey(iResItemId, iSalesSegment, iRoomId, (short)eItemType_t.SubDept_11, mExtra.iSubDeptId))
                    {
                        if (bProfitCenter)
                        {
                            sIncomeAG = lst[iResItemId][iSalesSegment][sKey].sProfitCenter;
                        }
                        else
                        {
                            sIncomeAG = bClientNoNeedVat ? lst[iResItemId][iSalesSegment][sKey].sBarcode_2 : lst[iResItemId][iSalesSegment][sKey].sBarcode;
                        }
                    }
                }

                // Reached only after the sub-department lookup has run, so mExtra is set whenever
                // this body runs.
                if (sIncomeAG.Length == 0)
                {
                    sKey = this.sKey(iRoomId, (short)eItemType_t.ExtraType_10, (int)mExtra.eExtraType);
                    if (ContainsKey(iResItemId, iSalesSegment, iRoomId, (short)eItemType_t.ExtraType_10, (int)mExtra.eExtraType))
                    {
                        if (bProfitCenter)
                        {
                            sIncomeAG = lst[iResItemId][iSalesSegment][sKey].sProfitCenter;
                        }
                        else
                        {
                            sIncomeAG = bClientNoNeedVat ? lst[iResItemId][iSalesSegment][sKey].sBarcode_2 : lst[iResItemId][iSalesSegment][sKey].sBarcode;
                        }
                    }
                }
            }
            else if (iItemType == (short)eItemType_t.RoomId_1 && iRoomId > 0 && sIncomeAG.Length == 0)
            {
                // A room entry with a positive room falls back to the room-less entry for the same
                // type and key, for example from "<type>-30-7" to "<type>-30".
                iRoomId = 0;
                sKey = this.sKey(iRoomId, iItemType, iItemInternalKey);
                if (ContainsKey(iResItemId, iSalesSegment, iRoomId, iItemType, iItemInternalKey))
                {
                    if (bProfitCenter)
                    {
                        sIncomeAG = lst[iResItemId][iSalesSegment][sKey].sProfitCenter;
                    }
                    else
                    {
                        sIncomeAG = bClientNoNeedVat ? lst[iResItemId][iSalesSegment][sKey].sBarcode_2 : lst[iResItemId][iSalesSegment][sKey].sBarcode;
                    }
                }
            }
            return sIncomeAG;
        }
    }
}
