/*
 * Describes a move on the activities board from a Source cell to a Target cell, together with the
 * board settings in force, the mouse X positions and page width, and a list of numbered yes/no
 * answers in Echos. RedundantActivitiesBoardDropRequest wraps an existing request and adds a
 * Permissions value. Each of its overridden properties reads straight from the wrapped Request, so
 * one object carries both the caller's data and the extra server-side value.
 */
using System;
using System.Collections.Generic;

namespace RalteRia.Data.Request
{
    public class ActivitiesBoardDropRequest: BaseRequest
    {
        public virtual short Lang { get; set; }
        public virtual bool ViewByRoom { get; set; }
        public virtual int ActvIntervalMin { get; set; }
        public virtual int DayWorkingStartHour { get; set; }
        public virtual string Date { get; set; }        //"2019-12-15"
        public virtual int MouseDownXCord { get; set; }
        public virtual int MouseUpXCord { get; set; }
        public virtual int DocBodyClientWidth { get; set; }
        public virtual int DayWorkingEndHour { get; set; }
        public virtual DropCell Source { get; set; }
        public virtual DropCell Target { get; set; }
        public virtual List<AbdEcho> Echos { get; set; }
    }

    public class DropCell
    {
        public string ItemId { get; set; }
        public string AddsLineId { get; set; }
        public string Index { get; set; }
        public string ActivityId { get; set; }
        public string ActivityItemId { get; set; }
        public string WorkerId { get; set; }
        public string ActivityStartDateHourMin { get; set; }
    }


    public class AbdEcho
    {
        public int Echo { get; set; }
        public bool YesNo { get; set; }
    }

    /// <summary>
    /// Only the virtual members are forwarded. Jwt and ItemId come from BaseRequest and are not
    /// virtual, so the wrapper keeps its own values for them, apart from Request.
    /// </summary>
    public class RedundantActivitiesBoardDropRequest: ActivitiesBoardDropRequest
    {
        /// <summary>
        /// Must be set before any overridden getter runs; reading one while Request is null throws
        /// NullReferenceException.
        /// </summary>
        public ActivitiesBoardDropRequest Request { get; set; }
        public short Permissions { get; set; }

        public override short Lang => Request.Lang;

        public override bool ViewByRoom => Request.ViewByRoom;

        public override int ActvIntervalMin => Request.ActvIntervalMin;

        public override int DayWorkingStartHour => Request.DayWorkingStartHour;

        public override string Date => Request.Date;

        public override int MouseDownXCord => Request.MouseDownXCord;

        public override int MouseUpXCord => Request.MouseUpXCord;

        public override int DocBodyClientWidth => Request.DocBodyClientWidth;

        public override int DayWorkingEndHour => Request.DayWorkingEndHour;

        public override DropCell Source => Request.Source;

        public override DropCell Target => Request.Target;

        public override List<AbdEcho> Echos => Request.Echos;
    }


}
