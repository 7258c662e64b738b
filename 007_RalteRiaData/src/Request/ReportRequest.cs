/*
 * Declares report request shapes and a nested dining report. ReportRequest and
 * EzDiningReportRequest each carry authentication, an item id and start and end wsDate values.
 * EzDiningReport nests days, each day holds rooms, and each room holds meals with guest counts.
 */
using System;
using System.Collections.Generic;

namespace RalteRia.Data.Request
{
    public class ReportRequest
    {
        public wsAuthentication Auth { get; set; }
        public short ItemId { get; set; }
        public wsDate Start { get; set; }
        public wsDate End { get; set; }
    }

    /// <summary>
    /// Has the same members as ReportRequest but is a separate type that does not derive from it,
    /// so code typed for one does not accept the other.
    /// </summary>
    public class EzDiningReportRequest
    {
        public wsAuthentication Auth { get; set; }
        public short ItemId { get; set; }
        public wsDate Start { get; set; }
        public wsDate End { get; set; }
    }

    /// <summary>
    /// Top of the report tree: a list of days, each with its own date and room list.
    /// </summary>
    public class EzDiningReport
    {
        public List<EzMealDayRpt> Days { get; set; }
    }

    public class EzMealDayRpt
    {
        public List<EzMealRoomRpt> Rooms { get; set; }
        public DateTime Date { get; set; }
    }

    /// <summary>
    /// One room entry within a day, tying client, order, room and sub-item ids to their display
    /// names, remarks and meal list.
    /// </summary>
    public class EzMealRoomRpt
    {
        public int  iClientId { get; set; }
        public int  iOrderId { get; set; }
        public short iRoomId { get; set; }
        public int iSubItemId { get; set; }
        public List<EzMealRpt> Meals { get; set; }
        public string  sClientName { get; set; }
        public string  sKitchenRemark { get; set; }
        public string  sOPrivateRemark { get; set; }
        public string  sORemark { get; set; }
        public string  sRoomName { get; set; }
        public string sSubItemName { get; set; }
    }

    /// <summary>
    /// Guest counts for one meal, split into adults, children and infants as shorts, with a meal
    /// id, description and remark.
    /// </summary>
    public class EzMealRpt
    {
        public short iAdults { get; set; }
        public short iChilds { get; set; }
        public short  iInfants { get; set; }
        public short  iMealId { get; set; }
        public string sMealDesc { get; set; }
        public string sRemark { get; set; }
    }
}
