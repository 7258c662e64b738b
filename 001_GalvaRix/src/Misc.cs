/*
 * Holds shared helpers for comparing date ranges and for deciding whether a user may edit a
 * reservation that lies in the past. That decision reads a threshold parameter and the reservation
 * data through BCDBInterface. OverBookingOnOff checks the user's permission and the item's sub
 * items, then asks the user to choose between two state changes offered for the current
 * overbooking state. It writes the chosen state and then calls Replicate and OnSet on its user
 * object.
 */
using System;
using System.Linq;
using RalteRia.Data.Cache;
using RalteRia.Data.Types;
using EldeTro;
using EldeTro.Cache;
using eUserPermission_t = EldeTro.eUserPermission_t;

namespace GalvaRix
{
    public static class Misc
    {
        /// <summary>
        /// When the two values are equal, Min and Max both return dt2.
        /// </summary>
        public static DateTime Min(DateTime dt1, DateTime dt2)
        {
            return dt1 < dt2 ? dt1 : dt2;
        }

        public static DateTime Max(DateTime dt1, DateTime dt2)
        {
            return dt1 > dt2 ? dt1 : dt2;
        }

        /// <summary>
        /// Treats ranges as half-open, start included and end excluded, so ranges that only touch
        /// do not overlap. Example: day 1 to 3 against day 3 to 5 fails all four tests and returns
        /// false, while day 1 to 4 against day 3 to 5 passes the first test.
        /// </summary>
        public static bool IsTimeOverlap(DateTime dtStart1, DateTime dtEnd1, DateTime dtStart2, DateTime dtEnd2)
        {
            // last added 18/11/19
            if (dtStart1 <= dtStart2 && dtStart2 < dtEnd1)
                return true;

            if (dtStart1 < dtEnd2 && dtEnd2 <= dtEnd1)
                return true;

            // Swapping the ranges repeats the same tests from the other side, which covers a
            // second range that fully contains the first.
            DateTime d = dtStart1;
            DateTime d1 = dtEnd1;
            dtStart1 = dtStart2;
            dtEnd1 = dtEnd2;
            dtStart2 = d;
            dtEnd2 = d1;
            if (dtStart1 <= dtStart2 && dtStart2 < dtEnd1)
                return true;

            if (dtStart1 < dtEnd2 && dtEnd2 <= dtEnd1)
                return true;

            return false;
        }

        /// <summary>
        /// Returns false for ReadOnly, and true without reading the reservation for permissions at
        /// or above the threshold. Below the threshold it returns true only if the reservation is
        /// not past, or, for the btCheckOut action, also when the header is not paid.
        /// </summary>
        public static bool HasEdtPermission(string sAction, eUserPermission_t eUserPermission, BCDBInterface Data, short iItemId, short iParentItemId, int iOrderId, short iLineType)
        {
            bool b = true; bool bPast = false;
            if (eUserPermission == eUserPermission_t.ReadOnly) { return false; }
            var iMinUserPermission_EdtPastRes = 5;
            // The threshold is a parameter of iParentItemId; a missing or unconvertible value
            // leaves it at 5.
            var param = Data.GetParam(iParentItemId, "iMinUserPermission_EdtPastRes");
            if (param == null) iMinUserPermission_EdtPastRes = 5;
            else
            {
                try
                {
                    iMinUserPermission_EdtPastRes = Convert.ToInt32(param);
                }
                catch { }
            }
            if (eUserPermission < (eUserPermission_t)iMinUserPermission_EdtPastRes)
            {
                var hdr = Data.ResHeader(iItemId, iOrderId, iLineType);
                // For iResMode 7 only the header start matters, and any start before today's
                // midnight counts as past.
                if (hdr.iResMode == 7)
                {
                    if (hdr.dtStart < DateTime.Today) { bPast = true; }
                }
                else
                {
                    // Takes the latest end among lines with iLineStatus 1, starting from ten days
                    // ago, so a reservation with no such line counts as past. Example: a latest
                    // active line ending at midnight yesterday plus one day equals today, which is
                    // not earlier, so it is not past; one ending two days ago is past.
                    DateTime dtEnd = DateTime.Today.AddDays(-10);
                    foreach (var line in Data.ResLines(iItemId, iOrderId, iLineType))
                    {
                        if (line.iLineStatus == 1)
                            dtEnd = dtEnd > line.dtEnd ? dtEnd : line.dtEnd;
                    }
                    if (dtEnd.AddDays(1) < DateTime.Today) { bPast = true; }
                }
                if (sAction == "btCheckOut")
                {
                    b = !bPast || !hdr.bPaid;
                }
                else b = !bPast;
            }
            return b;
        }
    }

    public class OverBookingOnOff
    {
        public IOverBookingOnOff User { get; set; }
        public eUserPermission_t Permission { get; set; }
        public short ItemId { get; set; }
        public eOverBooking_t OverBooking { get; set; }
        public BCDBInterface Data { get; set; }
        public eLang_t Lang { get; set; }

        /// <summary>
        /// User and Data must be set before the call. Permissions above 5 proceed; all others only
        /// get an access-denied message.
        /// </summary>
        public void Set()
        {
            if ((int)Permission > 5)
            {
                // When no sub item allows overbooking, nothing changes and message 209 is shown.
                if (Data.SubItemAsList(ItemId).Where(S => S.bAllowOverBooking).ToList().Count == 0)
                {
                    User.ShowInfo(User.Translate(209));
                    return;
                }
                eOverBooking_t overbook;
                string overBookingCaption;
                string overBooking;
                switch (OverBooking)
                {
                    case eOverBooking_t.NoBookingNoOverBooking:
                        // Hebrew omits the space between "For" and the next translated word, while
                        // other languages keep it.
                        overBookingCaption = $"{User.Translate("Open")} {User.Translate("For")}{(Lang == eLang_t.Heb ? string.Empty : " ")}{User.Translate("Booking")}";
                        overBooking = $"{User.Translate("Close")} {User.Translate("For")}{(Lang == eLang_t.Heb ? string.Empty : " ")}{User.Translate("Booking")}";
                        break;
                    case eOverBooking_t.BookingOnNoOverBooking:
                        overBookingCaption = $"{User.Translate("Open")} {User.Translate("For")}{(Lang == eLang_t.Heb ? string.Empty : " ")}{User.Translate("Booking")}, {User.Translate("Close")} {User.Translate("For")}{(Lang == eLang_t.Heb ? string.Empty : " ")}{User.Translate("OverBooking")}";
                        overBooking = $"{User.Translate("Close")} {User.Translate("For")}{(Lang == eLang_t.Heb ? string.Empty : " ")}{User.Translate("Booking")}";
                        break;
                    default:
                        overBookingCaption = $"{User.Translate("Open")} {User.Translate("For")}{(Lang == eLang_t.Heb ? string.Empty : " ")}{User.Translate("Booking")}, {User.Translate("Close")} {User.Translate("For")}{(Lang == eLang_t.Heb ? string.Empty : " ")}{User.Translate("OverBooking")}";
                        overBooking = $"{User.Translate("Open")} {User.Translate("For")}{(Lang == eLang_t.Heb ? "" : " ")}{User.Translate("Booking")}";
                        break;
                }
                // Only a positive selection changes the state; zero or a negative value leaves
                // everything as it was.
                int sel = User.SelectOption(overBookingCaption, overBooking);
                if (sel > 0)
                {
                    // From NoBookingNoOverBooking, 1 opens booking only and any higher choice
                    // opens both. From BookingOnNoOverBooking, 1 closes booking and a higher
                    // choice also opens overbooking. From any other state, 1 closes both and a
                    // higher choice keeps booking open with overbooking closed.
                    switch (OverBooking)
                    {
                        case eOverBooking_t.NoBookingNoOverBooking:
                            if (sel == 1)
                            {
                                overbook = eOverBooking_t.BookingOnNoOverBooking;
                            }
                            else
                            {
                                overbook = eOverBooking_t.BookingOnOverBookingOn;
                            }
                            break;
                        case eOverBooking_t.BookingOnNoOverBooking:
                            if (sel == 1)
                            {
                                overbook = eOverBooking_t.NoBookingNoOverBooking;
                            }
                            else
                            {
                                overbook = eOverBooking_t.BookingOnOverBookingOn;
                            }
                            break;
                        default:
                            if (sel == 1)
                            {
                                overbook = eOverBooking_t.NoBookingNoOverBooking;
                            }
                            else
                            {
                                overbook = eOverBooking_t.BookingOnNoOverBooking;
                            }
                            break;
                    }
                    // The new state is stored for this item on the date returned by User.Date().
                    // Replicate and OnSet run only after InsUpd returns.
                    new CItemOverBookingBase() { iItemId = ItemId, dtDate = User.Date(), eOverBooking = overbook, Data = Data }.InsUpd();
                    User.Replicate();
                    User.OnSet();
                }
            }
            else
            {
                User.ShowInfo(User.Translate("Access denied"));
            }
        }
    }
}
