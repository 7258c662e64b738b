/*
 * Lays out a spa booking grid whose columns are attendants and whose rows are fixed time slots,
 * then places the day's existing activities into it and adds new ones. The Board getter builds the
 * grid once and caches it in _Board, and AddMulti, Quantities and ToActivities all read that
 * cached grid. New bookings go through AddMulti, which sizes the batch from Quantities, picks an
 * activity per slot through WorkerActivity and passes each slot to AddSingle under one shared link
 * value.
 */
using EldeTro;
using GarbeZa.Forms.Popups;
using GarbeZa.Interfaces;
using Lorraro.Clients;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace GarbeZa.Forms
{
  public class SpaBoardWorkers : SpaBoard
  {
    public SpaBoardWorkers(EZdb.CMdb Local, EZMisc.CInfoToken Token, short ItemId, int OrderId, DateTime StartDay, int Qty, int AddsLineId, int AddsRowId, short ExtraId, short ExtraDept, string ExtraDesc, short ExtraDuration, DateTime LimitStart, DateTime LimitEnd)
      : base(Local, Token, ItemId, OrderId, StartDay, Qty, AddsLineId, AddsRowId, ExtraId, ExtraDept, ExtraDesc, ExtraDuration, LimitStart, LimitEnd)
    {
    }

    protected override SpaCell[,] Board
    {
      get
      {
        if (_Board == null)
        {
          _Board = new SpaCell[Rows, Cols];
          short Row = 0;

          // Each step adds one row per ActvInterval minutes, so TimeStart 9:00, TimeEnd 12:00 and
          // a 30 minute interval give six rows, 9:00 through 11:30.
          for (DateTime Clock = TimeStart; Clock < TimeEnd; Clock = Clock.AddMinutes(ActvInterval))
          {
            DateTime IntervalEnd = Clock.AddMinutes(ActvInterval);

            for (short Col = 0; Col < Attendants.Count; Col++)
            {
              Worker W = Attendants[Col];
              // A cell is working when no scheduler is used, or when the worker's roster shift
              // covers the whole slot. Its end limit is the roster end, the default DateTime for
              // an unrostered worker, or TimeEnd without a scheduler; only row 0 passes 1 in the
              // short argument, later rows pass -1.
              _Board[Row, Col] = NewCell(Row, Col, Clock, W.WorkerId, W.Name, (short)(Row > 0 ? -1 : 1), 0, (UseWorkersScheduler ? (Roster.ContainsKey(W.WorkerId) ? Roster[W.WorkerId].End : default(DateTime)) : TimeEnd), 0, !UseWorkersScheduler || (Roster.ContainsKey(W.WorkerId) && Roster[W.WorkerId].Start <= Clock && Roster[W.WorkerId].End >= IntervalEnd));
            }

            Row++;
          }

          foreach (Activity A in DailyTimings)
          {
            for (short Col = 0; Col < _Board.GetUpperBound(1) + 1; Col++)
            {
              // Row 0 carries each column's worker id, so this matches the therapist to a column;
              // the break after placing keeps an activity in one column.
              if (_Board[0, Col].BoardId == A.Therapist.WorkerId && CellEmpty(Col, A.Start, A.End))
              {
                // The slot comes from the start offset: 10:30 with TimeStart 9:00 and 30 minute
                // slots gives 90 / 30 = 3, and a start of 10:45 also lands in row 3 because the
                // cast truncates 3.5.
                Row = (short)((A.Start - TimeStart).TotalMinutes / ActvInterval);
                SpaCell Cell = _Board[Row, Col];

                // An activity outside the worker's shift is not placed and its cell stays
                // unfilled.
                if (Cell.Working)
                {
                  Cell.End = A.End;
                  Cell.Filled = true;
                  Cell.Clickable = A.AddsLineId == _AddsId;

                  // An activity without an id takes one from WorkerActivity for the cell's time
                  // span.
                  short Activity = A.ActivityId == 0 ? WorkerActivity(A.Therapist.WorkerId, Cell.Time, Cell.End) : A.ActivityId;

                  if (A.OpenArgs)
                  {
                    if (A.Treat == null || A.Treat.TreatId == 0)
                      A.Treat = new Treatment { TreatId = WorkerTreat(A.Therapist.WorkerId) };
                  }

                  Cell.Activity = NewActivity(Activity, A.Guest, A.Treat.TreatId, A.Therapist.WorkerId, A.AddsLineId, A.Remark, ActivityName(Activity), 0, A.Mine);

                  SetWindow(Row, Col, Cell.Time);
                  break;
                }
              }
            }
          }

          MyBoardTimings = null;
        }

        return _Board;
      }
    }

    private short Cols { get { return (short)Attendants.Count; } }

    public override bool AddMulti(short Row, short Col, int Bulk, int Treatment, double Duration, short Therapist, string Guest, string Remark)
    {
      // With no bulk given, this takes the last entry of Quantities, which is the largest count
      // that fits because that list counts up from 1.
      if (Bulk == 0)
      {
        List<short> q = Quantities(Row, Col);
        Bulk = q.Count > 0 ? q[q.Count - 1] : 0;
      }

      bool ByExtra = false;

      // A zero duration means the extra's own duration, and then only rows whose Durations list
      // offers that exact value are tried.
      if (Duration == 0)
      {
        ByExtra = true;
        Duration = ExtraDuration;
      }

      short Worker = Board[Row, Col].BoardId;
      bool ok = false;
      long Link = Ticks;

      // Walks down the column from Row until Bulk slots are placed or the grid ends; occupied rows
      // are skipped, not counted.
      for (short i = Row; i < Board.GetUpperBound(0) + 1 && Bulk > 0; i++)
      {
        if (ByExtra)
        {
          bool goOn = Durations(i, Col).Where(D => D.Value == Duration).ToList().Count > 0;

          if (!goOn)
            continue;
        }

        if (CellEmpty(Col, Board[i, Col].Time, Board[i, Col].Time.AddMinutes(Duration)))
        {
          short actv = WorkerActivity(Worker, Board[i, Col].Time, Board[i, Col].Time.AddMinutes(Duration));

          // No free activity type for a slot ends the whole batch, keeping any slots already
          // added.
          if (actv == 0)
            return ok;

          AddSingle(i, Col, actv, Treatment, Duration, Worker, Guest, Remark, ActivityName(actv), Link);
          Bulk--;
          ok = true;
        }
      }

      return ok;
    }

    private short WorkerActivity(short Worker, DateTime Start, DateTime End)
    {
      // A worker with any row in the Activities table gets the first such row's activity id,
      // whatever the time span.
      List<short> a = Activities.Tables[0].AsEnumerable().Where(T => T.Field<short>("iWorkerId") == Worker).Select(T => T.Field<short>("iActivityId")).ToList();

      if (a.Count > 0)
        return a[0];

      List<DataRow> Ts = Activities.Tables[0].AsEnumerable().ToList();

      // Otherwise returns the first activity type with no row overlapping Start to End; a row from
      // 10:00 to 11:00 overlaps a request from 10:30 to 11:30, since 10:30 < 11:00 and 11:30 >
      // 10:00. Returns 0 when every type is taken.
      foreach (ActivityType AT in ActivityTypes.Values)
      {
        a = Ts.Where(T => T.Field<short>("iActivityId") == AT.ActivityId && (Start < T.Field<DateTime>("dtEnd") && End > T.Field<DateTime>("dtStart"))).Select(T => T.Field<short>("iActivityId")).ToList();

        if (a.Count == 0)
          return AT.ActivityId;
      }

      return 0;
    }

    public override List<short> Quantities(short Row, short Col)
    {
      // Left is the number of timings still to place: Qty 4 with one timing made gives 3.
      short Left = (short)(Qty - TimingsNo);

      if (Left == 1)
        return new List<short> { 1 };

      short Clear = 0;

      // Counts unfilled cells from Row down and stops once Left are found; with Left 3 and two
      // unfilled cells, the result is 1, 2. A Left of zero or less gives an empty list.
      for (short i = Row; i < Board.GetUpperBound(0) + 1; i++)
      {
        if (!Board[i, Col].Filled)
          Clear++;

        if (Clear >= Left)
          break;
      }

      short m = Left < Clear ? Left : Clear;
      List<short> a = new List<short>();

      for (short i = 0; i < m; i++)
        a.Add((short)(i + 1));

      return a;
    }

    protected override string AtQuery
    {
      get
      {
        if (_AtQuery == null)
        {
          _AtQuery = @"select
                            AT.iItemId, AT.iActivityId, AT.sDesc, AT.iQty, AT.iDeptId, AT.iType
                        from
                            ActivitiesTypes AT
                            inner join ActivitiesJoinExtras as J on AT.iItemId = J.iActivityItemId and AT.iActivityId = J.iActivityId
                        where
                            AT.iItemId = @iItemId
                            and J.iExtraId = @iExtraId
                            and AT.iDeptId = @iDeptId";

          // The ids are written into the text as numbers and the result is cached, so later
          // changes to these ids do not alter it.
          _AtQuery = _AtQuery.Replace("@iItemId", ParentItemId.ToString());
          _AtQuery = _AtQuery.Replace("@iExtraId", ExtraId.ToString());
          _AtQuery = _AtQuery.Replace("@iDeptId", ExtraDept.ToString());
        }

        return _AtQuery;
      }
    }

    public override void AddSingle(BCActivityLine Timing, bool Check, string Desc, long Link)
    {
      AddSingle(Timing, Timing.iWorkerId, Check, Desc, Link);
    }

    public override string TreatmentName(int Treatment)
    {
      // Any exception from the lookup, such as an unknown id, yields an empty string.
      try
      {
        return Treatments[Treatment].Desc;
      }
      catch
      { }

      return string.Empty;
    }

    public override List<ActivityType> ToActivities(DateTime Start, DateTime End)
    {
      // Starts from every activity type: a cell from 10:00 to 11:00 holding type 2 removes type 2
      // for a range from 10:30 to 11:30.
      List<ActivityType> a = ActivityTypes.Values.Select(AT => AT).ToList();

      for (int i = 0; i < Board.GetUpperBound(0) + 1; i++)
      {
        for (int j = 0; j < Board.GetUpperBound(1) + 1; j++)
        {
          SpaCell Cell = Board[i, j];

          // Removes any activity type already used by a filled cell that overlaps Start to End.
          // After a removal the remaining tests for that cell are skipped.
          if (Cell.Filled && Cell.Activity.ActivityId != 0)
          {
            if (Start >= Cell.Time && Start < Cell.End)
            {
              a = a.Where(AT => AT.ActivityId != Cell.Activity.ActivityId).ToList();
              continue;
            }

            if (End > Cell.Time && End < Cell.End)
            {
              a = a.Where(AT => AT.ActivityId != Cell.Activity.ActivityId).ToList();
              continue;
            }

            if (Start < Cell.Time && End >= Cell.End)
            {
              a = a.Where(AT => AT.ActivityId != Cell.Activity.ActivityId).ToList();
              continue;
            }
          }
        }
      }

      return a;
    }

    public override Dictionary<short, ActivityType> ActivityTypes => base.ActivityTypes; 
  }
}
