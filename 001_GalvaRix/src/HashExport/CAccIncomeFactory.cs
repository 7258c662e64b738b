/*
 * Builds a barcode repository for one item and then loads the barcode rows of its related items
 * into it a second time. The item set is the item alone or, when the item is a head office or has
 * a parent, each item listed under that head office or parent whose invoice item matches the given
 * item's. Each row's barcode, second barcode and profit center are copied onto its line.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EldeTro;

namespace GalvaRix.HashExport
{
    public class CAccIncomeFactory
    {
        private BCDBInterface _DBInterface;
        private short _iInvoiceItemId;
        private CBarcodesRepo _BarcodesRepo;

        public CAccIncomeFactory(BCDBInterface a_DBInterface, short a_iItemId)
        {
            _DBInterface = a_DBInterface;
            List<CItem> aItems = new List<CItem>();

            CItem mItem = new CItem(_DBInterface);
            mItem.iItemId = a_iItemId;
            _iInvoiceItemId = mItem.iInvoiceItemId;

            CItem mItemParent = null;
            // An item whose parent id differs from its own id is a child, and its parent's list
            // supplies the related items.
            if (mItem.iItemId != mItem.iParentItemId)
            {
                mItemParent = new CItem(_DBInterface);
                mItemParent.iItemId = mItem.iParentItemId;
            }

            if (mItem.bHeadOffice || mItemParent != null)
            {
                // A head office reads its own list and a child reads its parent's. For example,
                // child 12 with parent 3 reads the items of 3 and keeps those that share 12's
                // invoice item.
                DataSet dsItems = _DBInterface.dsItems(mItem.bHeadOffice ? mItem.iItemId : mItemParent.iItemId);
                foreach (DataRow dr in dsItems.Tables[0].Rows)
                {
                    CItem mItem2 = new CItem(_DBInterface);
                    mItem2.iItemId = Convert.ToInt16(dr["iItemId"]);
                    if (mItem2.iInvoiceItemId == mItem.iInvoiceItemId)
                        aItems.Add(mItem2);
                }
            }
            else
            {
                aItems.Add(mItem);
            }

            CItems mOItems = new CItems(_DBInterface, eLang_t.Esh);
            // The repository constructor resolves the same item set and fills itself, so the loop
            // below re-reads rows it has already loaded.
            _BarcodesRepo = new CBarcodesRepo(_DBInterface, mOItems, eLang_t.Esh, a_iItemId);
            foreach (CItem mItemA in aItems)
            {
                DataSet ds = mOItems[mItemA.iItemId].tblBarcodes;
                foreach ( DataRow dr in ds.Tables[0].Rows)
                {
                    short iResItemId = Convert.ToInt16(dr["iItemId"]);
                    short iItemType = Convert.ToInt16(dr["iItemType"]);
                    int iItemInternalKey = Convert.ToInt32(dr["iItemInternalKey"]);
                    short iRoomId =  Convert.ToInt16(dr["iRoomId"]);
                    string sInternalBarcode = dr["sInternalBarcode"].ToString();
                    int iSalesSegment = Convert.ToInt16(dr["iSalesSegment"]);
                    // Add keeps an existing line for the same item, segment and key, so the
                    // assignments below overwrite its fields and the last matching row wins.
                    _BarcodesRepo.Add(iResItemId, iSalesSegment, iRoomId, iItemType, iItemInternalKey);
                    string sKey = _BarcodesRepo.sKey(iRoomId, iItemType, iItemInternalKey);
                    CBarcodes_Line ba = _BarcodesRepo[iResItemId, iSalesSegment, sKey];
                    ba.sBarcode = dr["sBarcode"].ToString();
                    ba.sBarcode_2 = dr["sBarcode2"].ToString();
                    ba.sProfitCenter = dr["sProfitCenter"].ToString();
                }
            }


            
        }
       

    }
}
