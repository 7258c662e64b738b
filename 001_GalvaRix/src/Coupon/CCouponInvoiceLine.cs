/*
 * Adds to an invoice coupon line a typed view of its base document type, a reset, a database
 * update and a round trip through a caret-separated string. ToString writes fourteen fields in a
 * fixed order, and FromString reads them back in that same order, so the two must change together.
 * Upd passes the line's keys to the database interface given at construction or through the Data
 * setter.
 */
using EldeTro;
using RalteRia.Data.Entity;
using System;

namespace GalvaRix.Coupon
{

    public class CCouponInvoiceLine : FrmInvoice_LineToLoad_Coupon
    {
        /// <summary>
        /// Upd calls through this field, so a null here makes Upd log the failure and return false.
        /// </summary>
        private BCDBInterface _Data;
        public eTaxBaseDocType_t eBaseDocType
        {
            get { return (eTaxBaseDocType_t)iBaseDocType; }
            set { iBaseDocType = (Int16)value; }
        }

        public CCouponInvoiceLine(BCDBInterface Data)
        {
            _Data = Data;
        }

        public BCDBInterface Data
        {
            set { _Data = value; }
        }

        public void Clear()
        {
            // Resets the keys, coupon number and value; iCouponItemId, iQty, iCouponId and the
            // base document type keep their values.
            iItemId = iTblIndex = iRoomId = iCouponType = 0;
            iTblLineId = iInvoiceInternalKey = iSubItemId = iBaseDocId = 0;
            sCouponNumber = "";
            cValue = 0;
        }
        public bool Upd()
        {
            bool bRes = false;
            // Any exception is logged, and the caller learns of it only through the false result.
            try
            {
                bRes = _Data.UpdResLinesLines_iCouponInvoiceId(iItemId, iCouponType, iTblLineId, iTblIndex,
                        iInvoiceInternalKey);
            }
            catch (Exception ex)
            {
                CLogger.LogErr("EZDb.CCouponInvoiceLine.Upd Failed", ex);
            }
            return bRes;
        }

        public override string ToString()
        {
            string sRes = "";
            // Joins fourteen fields with '^' and adds no trailing separator, e.g. iItemId 3 and
            // iCouponItemId 7 start the string as "3^7^". A coupon number that contains '^' would
            // shift every later field when the string is read back.
            sRes += iItemId.ToString() + "^" + iCouponItemId.ToString() + "^" + iTblLineId.ToString() + "^";
            sRes += iTblIndex.ToString() + "^" + iInvoiceInternalKey.ToString() + "^";
            sRes += iBaseDocId.ToString() + "^";
            sRes += iSubItemId.ToString() + "^";
            sRes += iRoomId.ToString() + "^";
            sRes += sCouponNumber.ToString() + "^";
            sRes += cValue.ToString() + "^";
            sRes += iCouponType.ToString() + "^";
            sRes += iQty.ToString() + "^";
            sRes += iCouponId.ToString() + "^";
            sRes += ((Int32)eBaseDocType).ToString();
            return sRes;
        }

        public void FromString(string sValue)
        {
            Int32 iPointer = 0;
            // Parsing is positional. If a field fails conversion or overflows its Int16 or Int32
            // target, or the string has fewer than fourteen parts, the parse stops silently:
            // fields read so far are updated and the rest stay as they were.
            string[] sParams = sValue.Split(Convert.ToChar("^"));
            try
            {
                iItemId = Convert.ToInt16(sParams[iPointer++]);
                iCouponItemId = Convert.ToInt16(sParams[iPointer++]);
                iTblLineId = Convert.ToInt32(sParams[iPointer++]);
                iTblIndex = Convert.ToInt16(sParams[iPointer++]);
                iInvoiceInternalKey = Convert.ToInt32(sParams[iPointer++]);
                iBaseDocId = Convert.ToInt32(sParams[iPointer++]);
                iSubItemId = Convert.ToInt32(sParams[iPointer++]);
                iRoomId = Convert.ToInt16(sParams[iPointer++]);
                sCouponNumber = Convert.ToString(sParams[iPointer++]);
                cValue = Convert.ToDecimal(sParams[iPointer++]);
                iCouponType = Convert.ToInt16(sParams[iPointer++]);
                iQty = Convert.ToInt32(sParams[iPointer++]);
                iCouponId = Convert.ToInt16(sParams[iPointer++]);
                eBaseDocType = (eTaxBaseDocType_t)Convert.ToInt32(sParams[iPointer++]);
            }
            catch
            {

            }
        }
    }
}
