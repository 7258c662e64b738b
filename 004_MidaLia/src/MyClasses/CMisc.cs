using System;
using EZdb;
using EZMisc;

namespace MidaLia.MyClasses
{
    public static class CMisc
    {
        /// <summary>
        /// On line the reservations' paid marks are the central server's: the orders and their room
        /// lines changed since dtFrom (all of them when null) are brought again. True when both
        /// replications ran.
        /// </summary>
        public static bool Refresh_Paid_Mark(CInfoToken Token, CMdb mdb, DateTime? dtFrom)
        {
            DateTime dtStart = dtFrom ?? new DateTime(2000, 1, 1);
            bool bOk = CDoRepl.ReplOneTbl_OnDiferentThread(Token, "Orders", dtStart);
            return CDoRepl.ReplOneTbl_OnDiferentThread(Token, "Reservations", dtStart) && bOk;
        }
    }
}
