using System.Collections.Generic;
using System.Data;
using RalteRia.Data.Entity;

namespace EzApi.Iface
{
    /// <summary>
    /// The stored data that the pre-save checks of an order (GalvaRix.Order) read: the order as it is
    /// saved now, item parameters, extras, seats, inventory, coupons and the client's details. The
    /// host that saves orders hands it in.
    /// </summary>
    public interface IPreUpsertModel
    {
        string Translate(int iTextId, short iLang);
        string Translate(string sKey, short iLang);
        string GetItemParam(short iItemId, string sParamName);

        /// <summary>The saved order; null for a new one.</summary>
        Order Order { get; }
        List<OrderRoom> Rooms { get; }
        List<OrderRoom> RoomList { get; }
        /// <summary>The saved order-level extras by line id.</summary>
        Dictionary<int, Extra> Extras { get; }
        ExtraPrice Extra(short iItemId, short iExtraId);
        /// <summary>Left for sale of an extra on a day; null when it is not on sale that day.</summary>
        int? Inventory(short iExtraId, int iDays);
        /// <summary>Seat settings by meal type (eExtraType_t).</summary>
        Dictionary<short, CResturante_Seat_Settings> SeatSettings { get; }
        /// <summary>Rooms of each package: package id, then sub-item id.</summary>
        Dictionary<short, Dictionary<int, PacakgeRoom>> PackageRooms { get; }
        /// <summary>Room types and their rooms (columns iSubItemId, iRoomId).</summary>
        DataSet RoomNames { get; }
        bool HasRomingList { get; }
        short CountryCurrency { get; }
        short ParentItmId { get; }
        short AgentType(short iItemId, short iAgentId);

        string Tel { get; }
        string Tel2 { get; }
        string EMail { get; }
        string Address { get; }
        string ID { get; }
        short Country { get; }
        bool MandatoryCustField_0 { get; }
        bool MandatoryCustField_1 { get; }
        bool MandatoryCustField_2 { get; }

        int CouponUsed(short iItemId, int iOrderId, short iCouponId, string sCouponNo);
        DataSet CouponExtras(short iItemId, short iCouponId, string sCouponNo);
        DataSet CouponType(short iItemId, short iCouponId);
        DataSet CouponLines(short iItemId, short iCouponId, string sCouponNo);
        DataSet CouponHeader(short iItemId, short iCouponId);
        int CouponCompany(short iCouponId);
    }
}
