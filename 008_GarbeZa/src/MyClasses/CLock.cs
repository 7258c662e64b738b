using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using EldeTro;
using EZdb;
using EZMisc;

namespace GarbeZa.MyClasses
{
    /// <summary>The room-key (door lock) coding system of the station.</summary>
    public static class CLock
    {
        /// <summary>The maintenance locker and card number of the coding system, shown to the staff beside the lockers (station params sKeyCodingSystem_LockerMaintenance and _CardNoMaintenance, read by LockerRanges).</summary>
        public static string LockerMaintenance = "";
        public static string CardNoMaintenance = "";

        // The lockers of the last LockerRanges: the lockers dialog answers an index into them.
        private static List<Tuple<string, string>> _lstLockers = new List<Tuple<string, string>>();

        /// <summary>The name of the key coding system in use (station parameter sKeyCodingSystem, beside its _IP and _Port); empty when there is none.</summary>
        public static string AccessCodingSystem(CMdb mdb)
        {
            return mdb.GetParam("sKeyCodingSystem") ?? "";
        }

        /// <summary>The address of the coding system's encoder service (station parameters sKeyCodingSystem_IP and _Port).</summary>
        public static string Auth(CMdb mdb)
        {
            return "http://" + mdb.GetParam("sKeyCodingSystem_IP") + ":" + mdb.GetParam("sKeyCodingSystem_Port") + "/";
        }

        /// <summary>The lock id of the key on the encoder (its Read answer); an encoder that cannot be reached is an EndpointNotFoundException.</summary>
        public static string Read(string sAuth)
        {
            try
            {
                using (System.Net.WebClient Client = new System.Net.WebClient())
                    return Client.DownloadString(sAuth + "Read").Trim();
            }
            catch (System.Net.WebException ex)
            {
                throw new System.ServiceModel.EndpointNotFoundException(sAuth, ex);
            }
        }

        /// <summary>The lockers of the coding system (number, state) as the encoder lists them; null when it cannot be reached.</summary>
        public static List<Tuple<string, string>> LockerRanges(CMdb mdb, CInfoToken Token, short iItemId)
        {
            string s = Send(mdb, "LockerRanges", "iItemId", iItemId);
            if (s == null) return null;
            LockerMaintenance = mdb.GetParam("sKeyCodingSystem_LockerMaintenance") ?? "";
            CardNoMaintenance = mdb.GetParam("sKeyCodingSystem_CardNoMaintenance") ?? "";
            _lstLockers = s.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Trim().Split(',')).Select(a => Tuple.Create(a[0], a.Length > 1 ? a[1] : "")).ToList();
            return _lstLockers;
        }

        /// <summary>
        /// Encodes a card on the encoder for the rooms (and the locker at iLocker of the last LockerRanges, unless
        /// sCardNo is "DoNotUseLocker") from dtStart to dtEnd, and joins the card's tag to its stay with the text
        /// "R,line,checkout" (or "O,order,checkout" with no line): AccessKeyNumber (tag, 1) as the checkout's locker
        /// release finds it, eByTag as the cash register's charge by tag reads it; a locker is held under
        /// AccessLookerNumber (locker, tag) and AccessKeyNumber (locker, tag).
        /// </summary>
        public static bool BurnAccessCard(CMdb mdb, CInfoToken Token, short iItemId, int iLocker, string sCardNo, DateTime dtStart, DateTime dtEnd, int iReservationsLineId, int iOrderId, List<int> lstRoom)
        {
            string sLocker = Locker(sCardNo == "DoNotUseLocker" ? -1 : iLocker);
            int iTag;
            if (!int.TryParse(Send(mdb, "BurnAccessCard", "Room", string.Join(",", lstRoom), "Locker", sLocker, "CardNo", sCardNo, "Start", dtStart.ToString("s"), "End", dtEnd.ToString("s")), out iTag))
                return false;
            var db = new CDBInterface(mdb, Token.eAppMode == AppMode.OnLine ? new CWebService(Token) : null);
            string sText = (iReservationsLineId == 0 ? "O," + iOrderId : "R," + iReservationsLineId) + "," + dtEnd.ToString("dd/MM/yyyy");
            bool b = new CtblJoinLine(db) { iItemId = iItemId, eJoinType = eJoinType_t.AccessKeyNumber, iLeftId = iTag, iRightId = 1, sText = sText }.InsUpd()
                && new CtblJoinLine(db) { iItemId = iItemId, eJoinType = eJoinType_t.eByTag, iLeftId = iTag, sText = sText }.InsUpd();
            if (b && sLocker != "")
                b = new CtblJoinLine(db) { iItemId = iItemId, eJoinType = eJoinType_t.AccessLookerNumber, iLeftId = Convert.ToInt32(sLocker), iRightId = iTag, sText = sText }.InsUpd()
                    && new CtblJoinLine(db) { iItemId = iItemId, eJoinType = eJoinType_t.AccessKeyNumber, iLeftId = Convert.ToInt32(sLocker), iRightId = iTag, sText = sText }.InsUpd();
            return b;
        }

        /// <summary>Activates the locker at iLocker of the last LockerRanges on the coding system.</summary>
        public static bool ActivateLocker(CMdb mdb, CInfoToken Token, short iItemId, int iLocker)
        {
            return Send(mdb, "ActivateLocker", "iItemId", iItemId, "Locker", Locker(iLocker)) != null;
        }

        /// <summary>Deactivates the locker at iLocker of the last LockerRanges on the coding system, from dtDate.</summary>
        public static bool DeactivateLocker(CMdb mdb, CInfoToken Token, short iItemId, int iLocker, DateTime dtDate)
        {
            return Send(mdb, "DeactivateLocker", "iItemId", iItemId, "Locker", Locker(iLocker), "Date", dtDate.ToString("s")) != null;
        }

        private static string Locker(int iLocker)
        {
            return iLocker >= 0 && iLocker < _lstLockers.Count ? _lstLockers[iLocker].Item1 : "";
        }

        // A command of the encoder service: its fields posted to Auth + command; the answer text, or null when the encoder cannot be reached.
        private static string Send(CMdb mdb, string sCommand, params object[] aFields)
        {
            NameValueCollection Fields = new NameValueCollection();
            for (int i = 0; i < aFields.Length; i += 2)
                Fields.Add((string)aFields[i], Convert.ToString(aFields[i + 1], CultureInfo.InvariantCulture));
            try
            {
                using (WebClient Client = new WebClient())
                    return Encoding.UTF8.GetString(Client.UploadValues(Auth(mdb) + sCommand, Fields)).Trim();
            }
            catch (WebException ex)
            {
                CLogger.LogErr("CLock." + sCommand, ex);
                return null;
            }
        }

        /// <summary>A room key cut now is valid until the room checkout time (12:00) of the given day; the caller sets the stay's own checkout time over it when there is one.</summary>
        public static DateTime ToRoomCheckout(DateTime dtCheckout)
        {
            return dtCheckout.Date.AddHours(12);
        }

        /// <summary>A key cut for the whole order is valid through its last day.</summary>
        public static DateTime ToGuestCheckout(DateTime dtCheckout)
        {
            return ToSafeCheckout(dtCheckout);
        }

        /// <summary>A key stays valid through the whole day of its checkout.</summary>
        public static System.DateTime ToSafeCheckout(System.DateTime dtCheckout)
        {
            return dtCheckout.Date.AddDays(1).AddSeconds(-1);
        }
    }
}
