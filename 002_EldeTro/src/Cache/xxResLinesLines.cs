using System;
using System.Collections.Generic;
using System.Data;

namespace EldeTro.Cache
{
    /// <summary>
    /// Base shape for a cached reservation-line sub-line (ResLinesLines), keyed by line type and
    /// line id within a reservation line.
    /// </summary>
    public abstract class bxResLinesLines
    {
        public short iItemId;
        public int iReservationLineId;
        public short iLineType;
        public int iLineId;
        public int iValue;
        public string sValue;
        public string sValue2;
        public bool bCouponRecieved;
        public DateTime dtCouponRecieved;
        public int iCouponInvoiceId;
        public short iCouponItemId;
        public int iCouponRecievedBy;
    }
    /// <summary>
    /// Reservation-line sub-line; it copies every field.
    /// </summary>
    public class xResLinesLines : bxResLinesLines
    {
        public xResLinesLines()
        {
        }
        public xResLinesLines(bxResLinesLines ToCopy)
        {
            iItemId = ToCopy.iItemId;
            iReservationLineId = ToCopy.iReservationLineId;
            iLineType = ToCopy.iLineType;
            iLineId = ToCopy.iLineId;
            iValue = ToCopy.iValue;
            sValue = ToCopy.sValue;
            sValue2 = ToCopy.sValue2;
            bCouponRecieved = ToCopy.bCouponRecieved;
            dtCouponRecieved = ToCopy.dtCouponRecieved;
            iCouponInvoiceId = ToCopy.iCouponInvoiceId;
            iCouponItemId = ToCopy.iCouponItemId;
            iCouponRecievedBy = ToCopy.iCouponRecievedBy;
        }
    }

    /// <summary>
    /// Cache of reservation-line sub-lines: item id, then reservation line id, then a node keyed by
    /// "lineType~lineId".
    /// </summary>
    public abstract class BCCache_ResLinesLines : BCCache_Table
    {
        protected Dictionary<short, Dictionary<int, CCache_Node<string, bxResLinesLines>>> _Data = new Dictionary<short, Dictionary<int, CCache_Node<string, bxResLinesLines>>>();
        protected Dictionary<short, CCache_Locker> _Locker = new Dictionary<short, CCache_Locker>();

        public abstract bxResLinesLines Get(short iItemId, int iReservationLineId, short iLineType, int iLineId);
        public abstract List<bxResLinesLines> Get(short iItemId, int iReservationLineId, short iLineType);
        public abstract void MarkDirty(short iItemId, int iReservationLineId);
        public abstract void Clean(short iItemId, int iReservationLineId, DataSet ds);
    }
}
