/*
 * Carries one add-on line together with fields of its parent order and reservation line, and
 * declares the cache contract over such rows. bxAddsMnged is the abstract field holder, and
 * xAddsMnged is the concrete type whose copy constructor builds an independent instance from any
 * other one. BCCache_AddsMnged declares lookups by item and date or by item and month, and three
 * MarkDirty calls that receive changed values from add-on lines, orders or reservation lines. Its
 * protected maps are all keyed first by a short item key, so each item keeps its own rows, lock,
 * indexes and first-time flags.
 */
using System;
using System.Collections.Generic;

namespace EldeTro.Cache
{
    public abstract class bxAddsMnged
    {
        public short iItemId;
        public int iLineId;
        public short iLineType;
        public int iOrderId;
        public short iLineStatus;
        public short iQty;
        public short iExtraId;
        public DateTime dtValue;
        public int iReservationLineId;
        public bool bTiming;
        public bool bActivity;
        public string sTiming;
        public bool bCoupon;
        public short iResLineId;
        public short iPackageId;
        public bool bIsPackageHeader;
        public bool bClean;
        public bool bParentdtValue;
        public int iParentClientId;
        public int O_iFlag;
        public short iParentStatus;
        public bool bPaid;
        public short iParentRoomStatus;
        public short iAgentId;
    }

    public class xAddsMnged : bxAddsMnged
    {
        public xAddsMnged() { }

        /// <summary>
        /// Copies the fields of the given summary into the new instance.
        /// </summary>
        public xAddsMnged(bxAddsMnged ToCopy)
        {

            // Each of the 24 base fields is assigned, so the copy matches the source field for
            // field; the one reference field, sTiming, is an immutable string.
            this.bParentdtValue = ToCopy.bParentdtValue;
            this.bTiming = ToCopy.bTiming;
            this.bActivity = ToCopy.bActivity;
            this.dtValue = ToCopy.dtValue;
            this.iExtraId = ToCopy.iExtraId;
            this.iItemId = ToCopy.iItemId;
            this.iLineId = ToCopy.iLineId;
            this.iLineStatus = ToCopy.iLineStatus;
            this.iLineType = ToCopy.iLineType;
            this.iOrderId = ToCopy.iOrderId;
            this.iQty = ToCopy.iQty;
            this.iReservationLineId = ToCopy.iReservationLineId;
            this.sTiming = ToCopy.sTiming;
            this.bCoupon = ToCopy.bCoupon;
            this.iResLineId = ToCopy.iResLineId;
            this.iPackageId = ToCopy.iPackageId;
            this.bIsPackageHeader = ToCopy.bIsPackageHeader;
            this.bClean = ToCopy.bClean;

            // The parent-side fields (client, flag, status, payment, room status, agent) are
            // copied too, so a copy keeps the order context of the source.
            this.iParentClientId = ToCopy.iParentClientId;
            this.O_iFlag = ToCopy.O_iFlag;
            this.iParentStatus = ToCopy.iParentStatus;
            this.bPaid = ToCopy.bPaid;
            this.iParentRoomStatus = ToCopy.iParentRoomStatus;
            this.iAgentId = ToCopy.iAgentId;
        }
    }

    public abstract class BCCache_AddsMnged : BCCache_Table
    {
        public abstract List<bxAddsMnged> Get(short iItemId, DateTime dtValue);
        public abstract List<bxAddsMnged> Get(short iItemId, int iYear, int iMonth);
        public abstract void MarkDirty_Adds(short iItemId, int iLineId, int iOrderId, short iLineType, short iLineStatus, int iReservationLineId, short iExtraId, DateTime dtValue);
        public abstract void MarkDirty_Orders(short iItemId, int iOrderId, short iLineType, DateTime dtValue, short iStatus, int iClientId, bool bPaid, short iRoomStatus, int iFlag, short iAgentId);
        public abstract void MarkDirty_ResLines(short iItemId, int iLineId, int iOrderId, short iLineType, DateTime dtValue, short iLineStatus, int iClientId, short iRoomStatus);

        protected Dictionary<short, Dictionary<int, bxAddsMnged>> _Data = new Dictionary<short, Dictionary<int, bxAddsMnged>>();
        protected Dictionary<short, CCache_Locker> _Locker = new Dictionary<short, CCache_Locker>();
        protected Dictionary<short, Dictionary<DateTime, CCache_Index<bxAddsMnged>>> _Ix_dtValue = new Dictionary<short, Dictionary<DateTime, CCache_Index<bxAddsMnged>>>();
        /// <summary>
        /// Tuple keys compare by value, so a new Tuple with the same short and int finds the
        /// existing index entry.
        /// </summary>
        protected Dictionary<short, Dictionary<Tuple<short, int>, CCache_Index<bxAddsMnged>>> _Ix_Order = new Dictionary<short, Dictionary<Tuple<short, int>, CCache_Index<bxAddsMnged>>>();
        protected Dictionary<short, Dictionary<DateTime, bool>> _FirstTime = new Dictionary<short, Dictionary<DateTime, bool>>(); 
    }
}
