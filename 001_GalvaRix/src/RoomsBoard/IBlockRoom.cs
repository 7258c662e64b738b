/*
 * Declares callback interfaces that a host implements for rooms-board code. IBrainUser supplies
 * messages, translation and the license, and IChangeRoomStatus and IBlockRoom extend it.
 * IBlockRoom also pulls in IDynamicCheckInOutDayUse, which itself combines IRoomingListLine and
 * IBezeqAlarmSystem, so any class implementing IBlockRoom must supply all of their members.
 * IMealsPlan stands alone.
 */
using EldeTro;
using RalteRia.Data.Entity;
using System;

namespace GalvaRix.RoomsBoard
{
    public interface IBrainUser
    {
        void Inform(string Information);
        string Translate(string Text);
        int License { get; }
    }

    /// <summary>
    /// Adds what a room-status change needs: the room's identifiers, date and status, the requested
    /// NewStatus, and callbacks to update memory, report errors and finish the change.
    /// </summary>
    public interface IChangeRoomStatus : IBrainUser
    {
        RalteRia.Data.Types.eUserPermission_t UserPermission { get; }

        short NewStatus { get; }
        /// <summary>
        /// מזער הודעת ניקוי פנים+ ביטול בית  וכן הלאה
        /// </summary>
        void HideDivResButtons();
        short RoomItemId { get; }
        int RoomSubItemId { get; }
        int RoomOrderId { get; }
        DateTime RoomDate { get; }
        short RoomId { get; }
        int RoomResLineId { get; }
        bool RoomPaid { get; }
        short RoomStatus { get; }

        int RoomReservationsLineId { get; }

        /// <summary>
        /// צריך לעדכן את כל החדרים גם ב-ItemId אחר (הפצה) זה עולה בתשובת ה-OnSelect
        /// </summary>
        int UpdateAllRooms { get; }

        short ItemId { get; }

        void Error(string Information);


        void ReplOneTbl_OnDiferentThread(string Tbl);

        void UpdateMemoryStatus(short ItemId, int ReservationsLineId, short RoomStatus);

        void ShowError(int Error);
        bool DayUseCheckOutMsg(short ItemId, int SubItemId, DateTime RealCheckIn, DateTime CheckOut, decimal FullPrice);

        CItem Item(short ItemId);

        /// <summary>
        /// Receives the order-based keys and ReservationsLineId together with the new status.
        /// </summary>
        void FinalRoomStatusChange(short ItemId, int OrderId, int ResLineId, short RoomStatus, int ReservationsLineId);
    }

    public interface IMealsPlan
    {
        //Local
        int ReservationsLineId { get; }
        /// <summary>
        /// מערך מייצג של לילות וסטסיה שלה ברמת של סוג - סוכן
        /// </summary>
        CResNightPriceList NightsPrice { get; }
        DateTime Start { get; }
        DateTime Checkout { get; }
        short ItemId { get; }
        void SetValue(string Value);
        eBoardBase_t Board { get; }
        eBoardBase_t RoomBoard(eBoardBase_t Board);
        eLang_t Lang { get; }
        /// <summary>
        /// Takes a plan and returns a plan paired with a byte.
        /// </summary>
        Tuple<CMealsPlan, byte> MealsPlan(CMealsPlan Plan);
        bool Select(MealsPlan Plan);
        void Update(CMealsPlan Plan);

    }

    public interface IBlockRoom : IBrainUser, IDynamicCheckInOutDayUse
    {
        AppMode AppMode { get; }
        /// <summary>
        /// The result packs a bool, an int and a short.
        /// </summary>
        Tuple<bool, int, short> SelectRoom(BlockRoom BlockRoom);

        bool YesNo(string Question);

        void Replicate();

        void Alert(string Alert);

        string Translate(int Text);
    }

    /// <summary>
    /// Redeclares ItemId and Item(short), which IChangeRoomStatus also declares. A class
    /// implementing both can satisfy each pair with one member unless it implements them
    /// explicitly.
    /// </summary>
    public interface IDynamicCheckInOutDayUse : IRoomingListLine, IBezeqAlarmSystem
    {

        short ItemId { get; }
        CItem Item(short ItemId);

        /// <summary>
        /// סכום שחזר מהמשתמש
        /// </summary>
        Tuple<bool, decimal, DateTime, DateTime> ShowDayUseCheckOutDialog(short ItemId, int SubItemId, DateTime CheckIn, DateTime CheckOut, decimal FullPrice);

        int CurrentUserId { get; }

        bool UpdateOrderTotal(short ItemId, int OrderId, eOrderLineType_t eLineType);

        /// <summary>
        /// Coupon and CouponRecieved are passed as flags next to the order keys. LineType here is a
        /// short, not the eOrderLineType_t used by UpdateOrderTotal.
        /// </summary>
        void Checkout(short ItemId, int OrderId, short LineType, int ResLineId, bool Coupon, bool CouponRecieved);

        void ReplOnDiferentThread();

        string AccessCodingSystem();

        void ReplOneTbl_OnDiferentThread();
    }


    public interface IBezeqAlarmSystem
    {
        /// <summary>
        /// שינית סטטוס
        /// </summary>
        /// <returns></returns>
        bool UpdateBezeqAlarmSystem(short ItemId, string RoomName, string Status);
        void ShowBezeqError();
    }

}
