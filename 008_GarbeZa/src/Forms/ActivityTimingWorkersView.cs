/*
 * Runs the attendant view of a spa booking board shown in a WinForms web browser. Element events
 * arrive as ids shaped "prefix;row;col". They are split on ';' and routed by prefix to handlers
 * that read or rebuild HTML controls and change the DailySpaBoardWorkers board held in _Board.
 * PopEdit fills a shared editor panel from a cell and takes that booking off the board, and
 * OnOkClick later writes the edited booking back. Inline row controls go through OnAttributeChange
 * instead, which removes, rebuilds from the controls and re-adds in one call. Dropdowns are filled
 * on first click and tagged "loaded" so later clicks keep their contents.
 */
using GalvaRix.Timing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace GarbeZa.Forms
{
    /// <summary>
    /// Worker-based variant of the timing view: it shows the board per attendant, hides the
    /// recurrence and group-scheduling headers, and reports true from WorkersView.
    /// </summary>
    public class ActivityTimingWorkersView : ActivityTimingView
    {
        /// <summary>
        /// The base class receives Local, Token and Data in a different order than they arrive
        /// here. Every other argument is passed on unchanged to the board. Guess goes only to this
        /// first board; boards for later dates get null.
        /// </summary>
        public ActivityTimingWorkersView(EZdb.CDBInterface Data, EZdb.CMdb Local, EZMisc.CInfoToken Token, short ItemId, int OrdeId, DateTime StartDay, short Qty, int AddsLineId, int AddsRowId, short ExtraId, short ExtraDept, short ExtraSubDept, string ExtraDesc, short ExtraDuration, DateTime LimitStart, DateTime LimitEnd, int SubItemId, Activity Guess)
            : base(Local, Token, Data)
        {
            // _Data must really be an EldeTro.BCDBInterface at run time, or this cast throws
            // InvalidCastException before any board exists.
            _Board = new DailySpaBoardWorkers((EldeTro.BCDBInterface)_Data, (short)Token.eLang, ItemId, OrdeId, StartDay, Qty, AddsLineId, AddsRowId, ExtraId, ExtraDept, ExtraSubDept, ExtraDesc, ExtraDuration, LimitStart, LimitEnd, SubItemId, Guess, Display);
        }
        /// <summary>
        /// Name of the XSL template this view uses for the board matrix.
        /// </summary>
        protected override string XslBoard
        {
            get
            {
                return "Activities_Matrix_Workers.xsl";
            }
        }
        /// <summary>
        /// Name of the XSL template this view uses for the session list.
        /// </summary>
        protected override string XslList
        {
            get
            {
                return "ActivityTiming_ListNewWorkers.xsl";
            }
        }
        /// <summary>
        /// Books the clicked empty cell with the attendant's treatment. Filled cells, clickable or
        /// not, fall through without any change in this override.
        /// </summary>
        public override void OnCellClick(string Id)
        {
            // RowCol splits an id such as "divBoardCell;3;5" into "3" and "5", which are converted
            // to short and index the board.
            Tuple<string, string> by = RowCol(Id);
            short Row = Convert.ToInt16(by.Item1);
            short Col = Convert.ToInt16(by.Item2);
            SpaCell cell = _Board[Row, Col];

            // Filled cells that are not clickable are locked and end the click at once.
            if (cell.Filled && cell.Clickable == false)
            {
                return;
            }

            // Only an empty cell inside the attendant's working time creates a booking. BoardId on
            // such a cell is the attendant's worker id.
            if (cell.Filled == false && cell.Working == true)
            {
                short Worker = cell.BoardId;
                TryMoveNext(new List<HtmlElement>());
                // The new booking takes the treatment the board associates with that attendant.
                long Treat = _Board.WorkerTreat(Worker);
                long Ticks = 0;
                // Only for a cell of type 7 is the board's Ticks value passed on; every other type
                // passes 0.
                if (cell.Type == 7)
                {
                    Ticks = _Board.Ticks;
                }

                // Adds quantity 1 with duration 0 at the clicked cell. The board is reloaded only
                // if AddMulti reports success, so a refused add leaves the view untouched.
                if (_Board.AddMulti(Row, Col, 1, Treat, 0, cell.BoardId, null, null, 0, string.Empty, Ticks))
                {
                    _Board.TimingsNo = -1;
                    LoadBoard();
                    // With no activity on the new booking the update button stays disabled; any
                    // other activity id enables it by clearing the attribute.
                    if (cell.Activity.ActivityId == 0)
                    {
                        DocElement("btUpdate").SetAttribute("disabled", "disabled");
                    }
                    else
                    {
                        DocElement("btUpdate").SetAttribute("disabled", string.Empty);
                    }
                }
                return;
            }
        }
        /// <summary>
        /// Saves the editor panel: EditTiming builds a booking from the panel controls and
        /// AddSingle puts it on the board. This is the write-back for a booking that PopEdit took
        /// off the board.
        /// </summary>
        public override void OnOkClick()
        {
            Activity mine = EditTiming();
            _Board.AddSingle(mine, true, 0);

            // A booking still on the displayed day is shown by reloading this board. A booking
            // moved to another day hands that date to Move, which loads a board for it.
            if (mine.Start.Date == _Board.TimeStart.Date)
            {
                _Board.TimingsNo = -1;
                LoadBoard();
                return;
            }
            else
            {
                Move(mine.Start.Date);

            }
        }


        /// <summary>
        /// Treatment changes in the editor panel do nothing here. Inline treatment dropdowns are
        /// handled by OnTreatChange(string).
        /// </summary>
        public override void OnTreatChange()
        {
        }
        /// <summary>
        /// Fills the editor's treatment list once per opening. PopEdit empties UlTreat, so a
        /// non-empty list means it is already filled and the call returns.
        /// </summary>
        public override void OnTreatClick()
        {
            if (UlTreat == null || UlTreat.Children.Count > 0)
            {
                return;
            }

            Activity mine = EditTiming();

            // Only treatments of the attendant currently chosen in the editor are listed. An empty
            // result leaves the list as it was.
            List<Treatment> list = _Board.WorkerTreatments(mine.Therapist.WorkerId);
            if (list.Count > 0)
            {
                UlTreat.InnerHtml = string.Empty;

                string inner = null;
                // Each item's id carries its list index, e.g. "liTreatSelected;2", while its value
                // carries the TreatId. A click goes through window.external.bt_Click back into
                // bt_Click, which routes the "liTreatSelected" prefix to OnTreatSelected.
                for (int i = 0; i < list.Count; i++)
                {
                    Treatment T = list[i];
                    inner += string.Format("<li id=\"liTreatSelected;{0}\" value=\"{1}\" onclick=\"window.external.bt_Click(this.id)\" style=\"cursor:pointer\">{2}</li>", i, T.TreatId, T.Desc);
                }
                UlTreat.InnerHtml = inner;
            }
        }
        /// <summary>
        /// Refills an inline treatment dropdown with the treatments of the attendant chosen in the
        /// same row, keeping the previous choice where it is still offered.
        /// </summary>
        public override void OnTreatClick(string Id)
        {
            HtmlElement E = DocElement(Id);
            // The "loaded" flag limits the rebuild to the first click. OnTreatChange resets the
            // flag on the matching worker dropdown, not on this one.
            if (E.GetAttribute("loaded") == "true")
            {
                return;
            }

            E.SetAttribute("loaded", "true");

            string[] items = Id.Split(';');
            // The worker dropdown shares this control's row and column: for "ddlTreat;3;5" it is
            // "ddlWorker;3;5".
            HtmlElement ddl = DocElement(string.Format("ddlWorker;{0};{1}", items[1], items[2]));
            // selectedindex picks the chosen option, and its value is the worker id. An index of
            // 2, for example, reads the third option's value.
            short Worker = Convert.ToInt16(ddl.Children[Convert.ToInt16(ddl.GetAttribute("selectedindex"))].GetAttribute("value"));

            List<GalvaRix.Timing.Treatment> Treatments = _Board.WorkerTreatments(Worker);

            // "0" stands for no choice. It remains if the current selection can't be read, since
            // any failure in the try is swallowed.
            string selected = "0";
            try
            {
                selected = E.Children[Convert.ToInt16(E.GetAttribute("selectedindex"))].GetAttribute("value");
            }
            catch { }

            E.InnerHtml = string.Empty;
            // The list always begins with the translated "select" entry, value "0", ahead of the
            // attendant's treatments.
            AddOption(E, "0", Translate("select"));

            if (Treatments.Count > 0)
            {
                for (int i = 0; i < Treatments.Count; i++)
                {
                    GalvaRix.Timing.Treatment T = Treatments[i];
                    // The earlier choice is re-added as selected only if the attendant still
                    // offers that treatment.
                    if (selected == T.TreatId.ToString())
                    {
                        AddSelected(E, T.TreatId.ToString(), T.Desc);
                    }
                    else
                    {
                        AddOption(E, T.TreatId.ToString(), T.Desc);
                    }
                }
            }

            // The selection after the rebuild is read back and compared with the earlier one.
            string result = E.Children[Convert.ToInt16(E.GetAttribute("selectedindex"))].GetAttribute("value");

            // If the rebuild changed the selection, for example treatment 12 is no longer offered
            // so the list now shows another entry, OnAttributeChange writes the changed row back
            // to the board.
            if (selected != result)
            {
                OnAttributeChange(Id);
            }
        }
        /// <summary>
        /// Header text for this view: the translated words for "By" and "attendant", joined by one
        /// space.
        /// </summary>
        protected override string ViewBy
        {
            get
            {
                return string.Format("{0} {1}", Translate("By"), Translate("attendant"));
            }
        }
        /// <summary>
        /// Routes button and element clicks by the id prefix before the first ';'. Navigation
        /// prefixes go to the base class; unknown prefixes are ignored.
        /// </summary>
        public override void bt_Click(string Id)
        {
            string[] items = Id.Split(';');

            switch (items[0])
            {
                case "GDate":
                    base.bt_Click(Id);
                    break;
                case "Prev":
                    base.bt_Click(Id);
                    break;
                case "Next":
                    base.bt_Click(Id);
                    break;
                case "MoveToDate":
                    base.bt_Click(Id);
                    break;
                case "btToday":
                    base.bt_Click(Id);
                    break;
                // Clicks on the group-scheduling and recurrence show buttons do nothing here, in
                // line with their headers being hidden in this view.
                case "btShow_GroupSched":
                    break;
                case "SelectDate":
                    base.bt_Click(Id);
                    break;
                case "btShow_Recurrence":
                    break;
                case "trSession":
                    // Session list row click.
                    OnListRowClick(Id);
                    break;
                case "liActivity":
                    OnActivityClick(Id);
                    break;
                case "ddlTimeEnd":
                    OnTimeEndClick(Id);
                    break;
                // A click on the editor's treatment label fills its list; a click on an item in
                // that list arrives as "liTreatSelected".
                case "liTreat":
                    OnTreatClick();
                    break;
                case "imgEditOk":
                    OnOkClick();
                    break;
                case "divBoardCell":
                    OnCellClick(Id);
                    break;
                case "imgDelete":
                    OnDeleteClick(Id);
                    break;
                case "liWorker":
                    OnWorkerClick();
                    break;
                case "liWorkerSelected":
                    OnWorkerSelected(Id);
                    break;
                case "liTreatSelected":
                    OnTreatSelected(Id);
                    break;
                case "liActivitySelected":
                    OnActivitySelected(Id);
                    break;
                // The update button of the editor runs the same save as the OK image.
                case "btEditUpdate":
                    OnOkClick();
                    break;
                case "btEditCancel":
                    OnEditActivityCloseClick(Id);
                    break;
                case "ddlActivity":
                    OnEditActivity(Id);
                    break;
                case "ddlTreat":
                    OnEditTreat(Id);
                    break;
                case "btInsRecLines":
                    OnRecurrenceClick(Id);
                    break;
                case "GroupSched_chkAllRooms":
                    OnGroupCheckAllRoomsClick(Id);
                    break;
                case "GroupSched_chkAllServiceWorkers":
                    OnGroupCheckAllServiceWorkersClick(Id);
                    break;
                case "GroupSched_btInsRecLines":
                    OnAutoScheduleClick(Id);
                    break;
                case "spnDate":
                    OnDateClick(Id);
                    break;
                case "ddlWorker":
                    OnEditWorker(Id);
                    break;
                case "ddlTimeStart":
                    OnTimeStartClick(Id);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Routes change events on inline row controls by id prefix. Only the seven listed prefixes
        /// act; others are ignored.
        /// </summary>
        public override void OnChange(string Id)
        {
            string[] items = Id.Split(';');
            switch (items[0])
            {
                case "ddlWorker":
                    OnWorkerChange(Id);
                    break;
                case "ddlTreat":
                    OnTreatChange(Id);
                    break;
                case "ddlTimeStart":
                    OnTimeStartChange(Id);
                    break;
                // An end-time change needs no handler of its own; it goes straight to the generic
                // rewrite of the row.
                case "ddlTimeEnd":
                    OnAttributeChange(Id);
                    break;
                case "ddlActivity":
                    OnActivityChange(Id);
                    break;
                case "txtGuest":
                    OnGuestChange(Id);
                    break;
                case "txtRemark":
                    OnRemarkChange(Id);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// An activity change rewrites the whole row, like any other attribute change.
        /// </summary>
        private void OnActivityChange(string Id)
        {
            OnAttributeChange(Id);
        }
        /// <summary>
        /// Editing an inline activity dropdown fills its options the same way a click does.
        /// </summary>
        protected override void OnEditActivity(string Id)
        {
            OnActivityClick(Id);
        }
        /// <summary>
        /// Builds the board for another date. All order parameters are copied from the current
        /// board, the language comes from the token, and Guess is null.
        /// </summary>
        protected override GalvaRix.Timing.DailySpaBoard NewBoard(DateTime Date)
        {
            return new DailySpaBoardWorkers((EldeTro.BCDBInterface)_Data, (short)_Token.eLang, _Board.ItemId, _Board.OrdeId, Date, _Board.Qty, _Board.AddsLineId, _Board.AddsRowId, _Board.ExtraId, _Board.ExtraDept, _Board.ExtraSubDept, _Board.ExtraDesc, _Board.ExtraDuration, _Board.LimitStart, _Board.LimitEnd, _Board.SubItemId, null, Display);
        }
        /// <summary>
        /// The four header styles below hide the recurrence and group-scheduling areas in this
        /// view.
        /// </summary>
        protected override string RecurrenceAreaHeader1Style
        {
            get
            {
                return "display:none";
            }
        }
        protected override string RecurrenceAreaHeader2Style
        {
            get
            {
                return "display:none";
            }
        }
        protected override string GroupSchedArea_Header1Style
        {
            get
            {
                return "display:none";
            }
        }
        protected override string GroupSchedArea_Header2Style
        {
            get
            {
                return "display:none";
            }
        }
        /// <summary>
        /// Fills an inline activity dropdown once. The current choice is kept and the activities
        /// free between the cell booking's start and end are added.
        /// </summary>
        protected override void OnActivityClick(string Id)
        {
            HtmlElement E = DocElement(Id);
            if (E.GetAttribute("loaded") == "true")
            {
                return;
            }
            E.SetAttribute("loaded", "true");

            // Before the first fill the dropdown holds only the current activity, so its first
            // child gives the value and text to keep.
            string value = E.Children[0].GetAttribute("value");
            string text = E.Children[0].GetAttribute("text");

            E.InnerHtml = string.Empty;
            // The "select" entry, value "0", always comes first. The current activity follows it
            // unless it is "0" itself.
            AddSelected(E, "0", Translate("select"));

            if (value != "0")
            {
                AddSelected(E, value, text);
            }

            Tuple<string, string> by = RowCol(Id);
            short Row = Convert.ToInt16(by.Item1);
            short Col = Convert.ToInt16(by.Item2);
            Activity mine = _Board[Row, Col].Activity;

            // The window for free activities comes from the booking already in the cell, not from
            // the dropdown's time controls.
            List<ActivityType> list = _Board.FreeActivities(mine.Start, mine.End);
            for (int i = 0; i < list.Count; i++)
            {
                ActivityType AT = list[i];
                // The current activity is skipped here because it was already added above, so it
                // would otherwise appear twice.
                if (value != AT.ActivityId.ToString())
                {
                    AddOption(E, AT.ActivityId.ToString(), AT.Desc);
                }
            }
        }
        /// <summary>
        /// A changed end time only rechecks conflicts; the board changes only on save.
        /// </summary>
        public override void OnTimeEndChange()
        {
            CellConflicts();
        }
        /// <summary>
        /// Opens the editor panel for a cell. Every control is reset first, then filled from the
        /// cell if it holds a booking, and finally that booking is taken off the board. Until
        /// OnOkClick adds it back, the board does not hold the booking being edited.
        /// </summary>
        protected override void PopEdit(SpaCell Cell, long Link)
        {
            string none = Translate("NotNow");
            // The end-time list is emptied down to the translated "NotNow" entry. For a filled
            // cell it is replaced below.
            DepleteDdl(DdlTimeEnd, none);
            // The rowcol values use the three-part "prefix;row;col" shape of element ids, so
            // splitting them on ';' gives row at index 1 and column at index 2.
            DdlTimeEnd.SetAttribute("rowcol", string.Format("bla;{0};{1}", Cell.Row, Cell.Col));

            UlTreat.InnerHtml = string.Empty;
            UlTreat.SetAttribute("selectedvalue", "0");
            UlTreat.SetAttribute("selectedstring", "");
            UlTreat.SetAttribute("rowcol", string.Format("bla;{0};{1}", Cell.Row, Cell.Col));
            UlTreat.Style = "display:none";
            SpanTreat.Style = "display:block";
            SpanTreat.InnerText = Translate("Select");
            TreatsOpen = false;

            UlActivity.InnerHtml = string.Empty;
            UlActivity.SetAttribute("selectedvalue", "0");
            UlActivity.SetAttribute("selectedstring", "");
            UlActivity.SetAttribute("rowcol", string.Format("bla;{0};{1}", Cell.Row, Cell.Col));
            UlActivity.Style = "display:none";
            SpanActivity.Style = "display:block";
            SpanActivity.InnerText = Translate("Select");
            ActivitiesOpen = false;

            // Besides row and column, the update button also carries the booking's link at index
            // 3.
            BtnEditUpdate.SetAttribute("rowcol", string.Format("bla;{0};{1};{2}", Cell.Row, Cell.Col, Link));

            UlWorker.InnerHtml = string.Empty;
            UlWorker.SetAttribute("selectedvalue", "0");
            UlWorker.SetAttribute("selectedstring", "");
            UlWorker.SetAttribute("rowcol", string.Format("bla;{0};{1}", Cell.Row, Cell.Col));
            UlWorker.Style = "display:none";
            // The attendant selector stays hidden unless the cell holds a booking or an activity
            // type that needs an attendant is chosen.
            BtnEditWorker.Style = "display:none";
            SpanWorker.Style = "display:none";
            SpanWorker.InnerText = Translate("select");
            WorkersOpen = false;

            SpanDate.InnerHtml = string.Empty;

            TxtGuest.SetAttribute("value", string.Empty);
            TxtRemark.SetAttribute("value", string.Empty);

            DdlTimeStart.SetAttribute("rowcol", string.Format("bla;{0};{1};{2}", Cell.Row, Cell.Col, Link));
            DepleteDdl(DdlTimeStart, string.Empty);

            // Empty cells keep the reset controls. Filled cells show their stored values.
            if (Cell.Filled)
            {
                DdlTimeEnd.InnerText = string.Empty;
                // The single end option gets the value "HhMm|minutes". EditTiming(string) reads
                // the minutes back from the part after '|'.
                GalvaRix.Timing.Duration Info = GalvaRix.Timing.DailySpaBoard.Duration(Cell.End, Cell.End - Cell.Time);
                AddOption(DdlTimeEnd, string.Format("{0}|{1}", Info.HhMm, Info.Value), Info.Desc);

                SpanWorker.InnerText = Cell.Activity.Therapist.Name;
                // A blank therapist name on the booking is looked up on the board by worker id.
                SpanWorker.InnerText = string.IsNullOrEmpty(Cell.Activity.Therapist.Name) ? _Board.WorkerName(Cell.Activity.Therapist.WorkerId) : Cell.Activity.Therapist.Name;
                UlWorker.SetAttribute("selectedvalue", Cell.Activity.Therapist.WorkerId.ToString());
                UlWorker.SetAttribute("selectedstring", SpanWorker.InnerText);
                BtnEditWorker.Style = "display:block";
                SpanWorker.Style = "display:block";

                DdlTimeStart.InnerHtml = string.Empty;
                AddOption(DdlTimeStart, Cell.Activity.StartTimeAsString, Cell.Activity.StartTimeAsString);

                SpanDate.InnerHtml = Cell.Activity.ShortDateString;
                // rawdate holds the start as day, month and four-digit year with no separators.
                SpanDate.SetAttribute("rawdate", Cell.Activity.Start.ToString("ddMMyyyy"));

                // A treatment is shown only if it exists and has a positive id. Otherwise the span
                // keeps "Select" and the selected value stays "0".
                if (Cell.Activity.Treat != null)
                {
                    long Treat = Cell.Activity.Treat.TreatId;
                    if (Treat > 0)
                    {
                        SpanTreat.InnerText = string.IsNullOrEmpty(Cell.Activity.Treat.Desc) ? _Board.TreatmentName(Treat) : Cell.Activity.Treat.Desc;
                        UlTreat.SetAttribute("selectedvalue", Treat.ToString());
                        UlTreat.SetAttribute("selectedstring", SpanTreat.InnerText);
                    }
                }

                // An activity is shown only for a positive activity id.
                if (Cell.Activity.ActivityId > 0)
                {
                    SpanActivity.InnerText = Cell.Activity.Desc;
                    UlActivity.SetAttribute("selectedvalue", Cell.Activity.ActivityId.ToString());
                    UlActivity.SetAttribute("selectedstring", SpanActivity.InnerText);
                }

                // Null remark and guest become empty strings so the text boxes never receive null.
                TxtRemark.SetAttribute("value", Cell.Activity.Remark == null ? string.Empty : Cell.Activity.Remark);
                TxtGuest.SetAttribute("value", Cell.Activity.Guest == null ? string.Empty : Cell.Activity.Guest);
            }

            DivEditActivity.Style = "display:block";

            // Field-by-field snapshot of the cell booking taken before removal. Therapist and
            // Treat are the same objects as in the cell.
            _Removed = new Activity
            {
                ActivityId = Cell.Activity.ActivityId,
                AddsLineId = Cell.Activity.AddsLineId,
                AltCol = Cell.Activity.AltCol,
                AltRow = Cell.Activity.AltRow,
                Col = Cell.Activity.Col,
                Desc = Cell.Activity.Desc,
                End = Cell.Activity.End,
                Guest = Cell.Activity.Guest,
                Interval = Cell.Activity.Interval,
                Link = Cell.Activity.Link,
                Mine = Cell.Activity.Mine,
                Qty = Cell.Activity.Qty,
                Remark = Cell.Activity.Remark,
                Row = Cell.Activity.Row,
                Start = Cell.Activity.Start,
                Therapist = Cell.Activity.Therapist,
                Treat = Cell.Activity.Treat,
                GenderId = Cell.Activity.GenderId,
                Gender = Cell.Activity.Gender
            };

            // Linked bookings are removed as a group, and Remove returns the number taken off,
            // which becomes the snapshot quantity. An unlinked booking is removed by cell and
            // counts as 1.
            if (_Removed.Link > 0)
            {
                _Removed.Qty = _Board.Remove(_Removed.Link);
            }
            else
            {
                _Board.Remove(_Removed.Row, _Removed.Col);
                _Removed.Qty = 1;
            }
            // Reset after the removal, before any reload, so the board's count is no longer taken
            // as current.
            _Board.TimingsNo = -1;
        }
        /// <summary>
        /// Sets a cell's tooltip on first hover only. A non-empty title means the tooltip is
        /// already set and skips the board lookup.
        /// </summary>
        public override void OnCellMouseEnter(string Id)
        {
            if (string.IsNullOrEmpty(DocElement(Id).GetAttribute("title")) == false)
            {
                return;
            }

            Tuple<string, string> by = RowCol(Id);
            short Row = Convert.ToInt16(by.Item1);
            short Col = Convert.ToInt16(by.Item2);

            DocElement(Id).SetAttribute("title", _Board.CellTitle(Row, Col));
        }
        /// <summary>
        /// Looks up the editor's activity button by id on every access.
        /// </summary>
        private HtmlElement BtnEditActivity
        {
            get
            {
                return DocElement("btEditActivity");
            }
        }
        /// <summary>
        /// Moves a booking from the drag source to the dropped cell. A booking with no treatment is
        /// left in place. Otherwise the source booking is removed first. It is then added at the
        /// target only if the target attendant offers the
        /// treatment, a duration of the same length exists at the target, and that attendant is
        /// enabled and free for that span. In every other case it is put back at the source with
        /// its original quantity. Any failure is swallowed, and the drag source is always cleared.
        /// </summary>
        public override void OnDrop(string Id)
        {
            try
            {
                string[] items = Id.Split(';');
                short Row = Convert.ToInt16(items[1]);
                short Col = Convert.ToInt16(items[2]);
                SpaCell cell = _Board[Row, Col];
                if (cell.Filled && cell.Clickable == false)
                {
                    return;
                }

                if (cell.Filled == false)
                {
                    // The drag source id uses the same "prefix;row;col" shape, so indexes 1 and 2
                    // give the source cell.
                    string[] Drag = _DragSource.Split(';');
                    short DragRow = Convert.ToInt16(Drag[1]);
                    short DragCol = Convert.ToInt16(Drag[2]);
                    cell = _Board[DragRow, DragCol];

                    long Treat = 0;
                    // Length of the dragged booking in minutes. A cell from 10:00 to 11:15 gives
                    // 75.0.
                    double Duration = (cell.End - cell.Time).TotalMinutes;

                    if (cell.Activity.Treat != null && cell.Activity.Treat.TreatId > 0)
                    {
                        Treat = cell.Activity.Treat.TreatId;
                    }
                    if (Treat == 0)
                    {
                        return;
                    }
                    string guest = null;
                    string remark = null;
                    byte GenderId = 0;
                    string Gender = string.Empty;
                    // Guest, remark and gender are carried over so the booking keeps them at
                    // whichever cell it ends up in.
                    if (cell.Activity != null)
                    {
                        guest = cell.Activity.Guest;
                        remark = cell.Activity.Remark;
                        GenderId = cell.Activity.GenderId;
                        Gender = cell.Activity.Gender;
                    }

                    short Qty = 0;
                    // The source attendant is stored before removal because a refused move re-adds
                    // the booking under that attendant.
                    short DragWorker = cell.BoardId;
                    if (cell.Activity.Link > 0)
                    {
                        Qty = _Board.Remove(cell.Activity.Link);
                    }
                    else
                    {
                        // The booking leaves the source before the checks, so the checks below see
                        // the board without it. A linked group returns its size as Qty; a single
                        // booking counts 1.
                        _Board.Remove(DragRow, DragCol);
                        Qty = 1;
                    }

                    // From here on, cell is the drop target. Its BoardId names the attendant who
                    // would receive the booking.
                    cell = _Board[Row, Col];
                    short Worker = cell.BoardId;

                    // Only bookings with a treatment reach this point.
                    if (Treat > 0)
                    {
                        // First check: the target attendant must offer the treatment.
                        if (_Board.WorkerTreatments(Worker).Where(T => T.TreatId == Treat).ToList().Count == 0)
                        {
                            _Board.AddMulti(DragRow, DragCol, Qty, Treat, Duration, DragWorker, guest, remark, GenderId, Gender, 0);
                            _Board.TimingsNo = -1;
                            LoadBoard();
                        }
                        else if (_Board.Durations(Row, Col).Where(D => D.Value == Duration).ToList().Count == 0)
                        {
                            _Board.AddMulti(DragRow, DragCol, Qty, Treat, Duration, DragWorker, guest, remark, GenderId, Gender, 0);
                            _Board.TimingsNo = -1;
                            LoadBoard();
                        }
                        else if (_Board.Therapists(Treat, cell.Time, cell.Time.AddMinutes(Duration)).Where(T => T.Enabled && T.WorkerId == Worker).ToList().Count == 0)
                        {
                            _Board.AddMulti(DragRow, DragCol, Qty, Treat, Duration, DragWorker, guest, remark, GenderId, Gender, 0);
                            _Board.TimingsNo = -1;
                            LoadBoard();
                        }
                        else
                        {
                            // A successful move is added with the quantity removed at the source.
                            _Board.AddMulti(Row, Col, Qty, Treat, Duration, Worker, guest, remark, GenderId, Gender, 0);
                            _Board.TimingsNo = -1;
                            LoadBoard();
                        }
                    }
                }
            }
            catch
            {
            }
            finally
            {
                // Runs on every exit, including the early returns, so each drag starts without a
                // leftover source.
                _DragSource = null;
            }
        }
        /// <summary>
        /// Builds a booking from the editor panel's stored selections and time controls. The
        /// quantity is always 1.
        /// </summary>
        protected override Activity EditTiming()
        {
            Activity mine = new Activity();
            // selectedvalue is parsed as a short. A value outside the short range throws
            // OverflowException, and non-numeric text throws FormatException.
            mine.Therapist = new GalvaRix.Timing.Worker() { WorkerId = Convert.ToInt16(UlWorker.GetAttribute("selectedvalue")) };
            mine.ActivityId = Convert.ToInt16(UlActivity.GetAttribute("selectedvalue"));
            mine.Desc = UlActivity.GetAttribute("selectedstring");
            long Treat = 0;

            // "0" means no treatment: TreatId stays 0 and the description falls back to the
            // translated "Activity".
            if (UlTreat.GetAttribute("selectedvalue") != "0")
            {
                Treat = Convert.ToInt32(UlTreat.GetAttribute("selectedvalue"));
            }

            mine.Treat = new GalvaRix.Timing.Treatment() { TreatId = Treat, Desc = Treat > 0 ? UlTreat.GetAttribute("selectedstring") : Translate("Activity") };

            // Start and end come from the base class's editor time controls.
            mine.Start = TimingStart;
            mine.End = TimingEnd;
            mine.Remark = TxtRemark.GetAttribute("value");
            mine.Guest = TxtGuest.GetAttribute("value");
            mine.Qty = 1;
            return mine;
        }
        /// <summary>
        /// Toggles the editor's attendant list. Closing it applies the stored selection and
        /// rechecks conflicts; opening it hides the name span, shows the list and fills it.
        /// </summary>
        protected override void OnEditWorker()
        {
            if (WorkersOpen)
            {
                WorkersOpen = false;
                SelectWorker(Convert.ToInt32(UlWorker.GetAttribute("selectedvalue")), UlWorker.GetAttribute("selectedstring"));
                CellConflicts();
            }
            else
            {
                WorkersOpen = true;
                SpanWorker.Style = "display:none";
                UlWorker.Style = "display:block";
                OnWorkerClick();
            }
        }
        /// <summary>
        /// Inline worker dropdown edits reuse the click handler that fills the dropdown.
        /// </summary>
        protected override void OnEditWorker(string Id)
        {
            OnWorkerClick(Id);
        }
        /// <summary>
        /// Applies an activity chosen in the editor. The value read into Worker is an activity id,
        /// which also indexes ActivityTypes.Types.
        /// </summary>
        protected override void OnActivitySelected(string Id)
        {
            short Worker = Convert.ToInt16(DocElement(Id).GetAttribute("value"));
            // Value 0 shows the translated "Select" instead of the item's text.
            string wName = Worker == 0 ? Translate("Select") : DocElement(Id).InnerText;
            SelectActivity(Worker, wName);
            byte Type = _Board.ActivityTypes.Types[Worker].Type;

            // For activity types 7 and 17 the attendant selector stays available and the stored
            // attendant is reapplied. For every other type the attendant is cleared to 0 and
            // hidden.
            if (Type == 7 || Type == 17)
            {
                WorkersOpen = false;
                SelectWorker(Convert.ToInt32(UlWorker.GetAttribute("selectedvalue")), UlWorker.GetAttribute("selectedstring"));
                BtnEditWorker.Style = "display:block";
            }
            else
            {
                UlWorker.InnerHtml = string.Empty;
                UlWorker.SetAttribute("selectedvalue", "0");
                UlWorker.SetAttribute("selectedstring", "");
                UlWorker.Style = "display:none";
                BtnEditWorker.Style = "display:none";
                SpanWorker.Style = "display:none";
                SpanWorker.InnerText = Translate("select");
                WorkersOpen = false;
            }
            // Runs on both branches, so the update button and highlights always match the new
            // activity.
            CellConflicts();
        }
        /// <summary>
        /// Checks the booking in the editor panel against the board. It clears all six header
        /// highlights, marks the ones the board reports, and enables or disables the update button.
        /// </summary>
        protected override void CellConflicts()
        {
            Activity mine = EditTiming();
            SpanDateHdr.SetAttribute("classname", string.Empty);
            SpanTimeStartHdr.SetAttribute("classname", string.Empty);
            SpanTimeEndHdr.SetAttribute("classname", string.Empty);
            SpanTreatHdr.SetAttribute("classname", string.Empty);
            SpanAttendantHdr.SetAttribute("classname", string.Empty);
            SpanActivityHdr.SetAttribute("classname", string.Empty);

            // Item1 tells whether a conflict exists. Item2 lists codes 1 to 6, which map to the
            // date, start, end, treatment, attendant and activity headers; other codes mark
            // nothing.
            Tuple<bool, List<byte>> aihuh = _Board.CellConflicts(mine);

            if (aihuh.Item1)
            {
                if (aihuh.Item2 != null)
                {
                    foreach (byte type in aihuh.Item2)
                    {
                        switch (type)
                        {
                            case 1:
                                SpanDateHdr.SetAttribute("classname", "PayAttention_th");
                                break;
                            case 2:
                                SpanTimeStartHdr.SetAttribute("classname", "PayAttention_th");
                                break;
                            case 3:
                                SpanTimeEndHdr.SetAttribute("classname", "PayAttention_th");
                                break;
                            case 4:
                                SpanTreatHdr.SetAttribute("classname", "PayAttention_th");
                                break;
                            case 5:
                                SpanAttendantHdr.SetAttribute("classname", "PayAttention_th");
                                break;
                            case 6:
                                SpanActivityHdr.SetAttribute("classname", "PayAttention_th");
                                break;
                            default:
                                break;
                        }
                    }
                }
                // Any conflict disables update, even if Item2 is null and no header is marked.
                BtnEditUpdate.SetAttribute("disabled", "disabled");
            }
            else
            {
                BtnEditUpdate.SetAttribute("disabled", string.Empty);
            }
        }
        /// <summary>
        /// Reports to shared code that this view lays out the board by worker.
        /// </summary>
        public override bool WorkersView
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Fills an inline worker dropdown once, listing attendants for the row's activity type and
        /// marking each one's availability.
        /// </summary>
        public override void OnWorkerClick(string Id)
        {
            HtmlElement E = DocElement(Id);
            if (E.GetAttribute("loaded") == "true")
            {
                return;
            }

            string[] items = Id.Split(';');
            // The row's activity dropdown decides which attendants to list. Its type is read from
            // ActivityTypes.Types by the chosen activity id.
            HtmlElement ddl = DocElement(string.Format("ddlActivity;{0};{1}", items[1], items[2]));
            short ActivityId = Convert.ToInt16(ddl.Children[Convert.ToInt16(ddl.GetAttribute("selectedindex"))].GetAttribute("value"));
            byte ActivityType = _Board.ActivityTypes.Types[ActivityId].Type;

            // The flag is set before the list is built. If the list below comes back empty, the
            // dropdown stays empty and later clicks will not rebuild it until the flag is reset.
            E.SetAttribute("loaded", "true");

            // The current worker id is kept, if readable, so it can be re-selected; otherwise "0"
            // is used.
            string selected = "0";
            try
            {
                string indx = E.GetAttribute("selectedindex");
                selected = E.Children[Convert.ToInt16(indx)].GetAttribute("value");
            }
            catch { }

            E.InnerText = string.Empty;
            List<GalvaRix.Timing.Worker> Therapists = null;

            // Type 17 lists the board's instructors. Every other type lists therapists for the
            // row's start and end and its row and column, with treatment 0.
            if (ActivityType != 17)
            {
                Therapists = _Board.Therapists(0, TimeStart(Id), TimeEnd(Id), Convert.ToInt16(items[1]), Convert.ToInt16(items[2]), 0);
            }
            else
            {
                Therapists = _Board.Instructors;
            }

            if (Therapists.Count == 0)
            {
                return;
            }

            for (int i = 0; i < Therapists.Count; i++)
            {
                GalvaRix.Timing.Worker T = Therapists[i];
                string Name = T.Name;

                // Unavailable attendants get the translated "unavailable" appended, plus any
                // description. They remain listed.
                if (T.Unavailable)
                {
                    Name += string.Format(" {0}", Translate("unavailable"));
                }

                if (string.IsNullOrEmpty(T.Desc) == false)
                {
                    Name += string.Format(" {0}", T.Desc);
                }

                // The earlier choice is selected even if that attendant is now disabled. Other
                // disabled attendants are added as disabled options.
                if (selected == T.WorkerId.ToString())
                {
                    AddSelected(E, T.WorkerId.ToString(), Name);
                }
                else if (T.Enabled == false)
                {
                    AddDisabled(E, T.WorkerId.ToString(), Name);
                }
                else
                {
                    AddOption(E, T.WorkerId.ToString(), Name);
                }
            }
        }
        /// <summary>
        /// Gender clicks do nothing in this view.
        /// </summary>
        public override void OnGenderClick(string Id)
        {
        }
        /// <summary>
        /// Handles a changed inline worker dropdown. Choosing "0" clears the attendant on the board
        /// cell in place; any other worker rewrites the row.
        /// </summary>
        public override void OnWorkerChange(string Id)
        {
            string[] items = Id.Split(';');

            HtmlElement ddl = DocElement(Id);
            string Worker = ddl.Children[Convert.ToInt16(ddl.GetAttribute("selectedindex"))].GetAttribute("value");
            if (Worker == "0")
            {
                short Row = Convert.ToInt16(items[1]);
                short Col = Convert.ToInt16(items[2]);
                // Only the therapist object of the cell booking is replaced. The board is not
                // reloaded and no conflict check runs on this path.
                _Board[Row, Col].Activity.Therapist = new GalvaRix.Timing.Worker { WorkerId = 0, Treats = 0 };
            }
            else
            {
                OnAttributeChange(Id);
            }
            return;
        }
        /// <summary>
        /// Rewrites one booking from its inline row controls: snapshot and remove the old booking,
        /// build the new one, then either restore the old one on conflict or add the new one.
        /// </summary>
        protected override void OnAttributeChange(string Id)
        {
            string[] items = Id.Split(';');
            short Row = Convert.ToInt16(items[1]);
            short Col = Convert.ToInt16(items[2]);
            SpaCell cell = _Board[Row, Col];

            // Copies the cell booking before removal so it can be restored. Therapist and Treat
            // are shared with the cell, not copied.
            Activity Removed = new Activity
            {
                ActivityId = cell.Activity.ActivityId,
                AddsLineId = cell.Activity.AddsLineId,
                AltCol = cell.Activity.AltCol,
                AltRow = cell.Activity.AltRow,
                Col = cell.Activity.Col,
                Desc = cell.Activity.Desc,
                End = cell.Activity.End,
                Guest = cell.Activity.Guest,
                Interval = cell.Activity.Interval,
                Link = cell.Activity.Link,
                Mine = cell.Activity.Mine,
                Qty = cell.Activity.Qty,
                Remark = cell.Activity.Remark,
                Row = cell.Activity.Row,
                Start = cell.Activity.Start,
                Therapist = cell.Activity.Therapist,
                Treat = cell.Activity.Treat,
                GenderId = cell.Activity.GenderId,
                Gender = cell.Activity.Gender
            };

            // As in PopEdit, a linked group is removed as a whole and its returned size becomes
            // the quantity to restore; a single booking counts as 1.
            if (Removed.Link > 0)
            {
                Removed.Qty = _Board.Remove(Removed.Link);
            }
            else
            {
                Board.Remove(Removed.Row, Removed.Col);
                Removed.Qty = 1;
            }
            _Board.TimingsNo = -1;

            // The new booking is read only after removal, so CellConflicts does not count the old
            // booking against it.
            Activity mine = EditTiming(Id);
            if (CellConflicts(mine, Id))
            {
                // On conflict the old booking goes back at its own row and column with its
                // quantity, its length in minutes and its activity id; a missing treatment or
                // therapist becomes 0.
                _Board.AddMulti(Removed.Row, Removed.Col, Removed.Qty, Removed.Treat == null ? 0 : Removed.Treat.TreatId, (Removed.End - Removed.Start).TotalMinutes, Removed.Therapist == null ? (short)0 : Removed.Therapist.WorkerId, Removed.Guest, Removed.Remark, Removed.GenderId, Removed.Gender, Removed.ActivityId);
            }
            else
            {
                // Ticks is passed to AddSingle and stays 0 unless the booking quantity is above 1.
                long Ticks = 0;
                if (mine.Qty > 1 && Ticks == 0)
                {
                    Ticks = _Board.Ticks;
                }
                // The new booking stays on the day shown, or the view moves to its date, just as
                // in OnOkClick.
                _Board.AddSingle(mine, true, Ticks);
                if (mine.Start.Date == _Board.TimeStart.Date)
                {
                    _Board.TimingsNo = -1;
                    LoadBoard();
                }
                else
                {
                    Move(mine.Start.Date);

                }
            }

            // Whatever the outcome, a row whose activity dropdown shows 0 leaves the page's update
            // button disabled.
            HtmlElement ddl = DocElement(string.Format("ddlActivity;{0};{1}", items[1], items[2]));
            if (Convert.ToInt16(ddl.Children[Convert.ToInt16(ddl.GetAttribute("selectedindex"))].GetAttribute("value")) == 0)
            {
                DocElement("btUpdate").SetAttribute("disabled", "disabled");
            }
        }
        /// <summary>
        /// Reads one booking from the inline controls of a row. Every control id is built from the
        /// row and column in Id, so "ddlTimeEnd;3;5" reads ddlWorker;3;5, ddlActivity;3;5 and so
        /// on.
        /// </summary>
        protected override Activity EditTiming(string Id)
        {
            string[] items = Id.Split(';');

            Activity mine = new Activity();

            short Worker = 0;
            string wName = null;
            HtmlElement ddl = DocElement(string.Format("ddlWorker;{0};{1}", items[1], items[2]));
            // A missing or unreadable worker choice leaves worker 0 with a null name rather than
            // failing.
            try
            {
                short indx = Convert.ToInt16(ddl.GetAttribute("selectedindex"));
                Worker = Convert.ToInt16(ddl.Children[indx].GetAttribute("value"));
                wName = ddl.Children[indx].GetAttribute("text");
            }
            catch { }
            mine.Therapist = new GalvaRix.Timing.Worker { WorkerId = Worker, Name = wName };

            HtmlElement ddlActivitySrc = DocElement(string.Format("ddlActivity;{0};{1}", items[1], items[2]));
            // The activity dropdown is read without a guard, so a missing dropdown or selection
            // makes this call throw.
            mine.ActivityId = Convert.ToInt16(ddlActivitySrc.Children[Convert.ToInt16(ddlActivitySrc.GetAttribute("selectedindex"))].GetAttribute("value"));
            mine.Desc = ddlActivitySrc.Children[Convert.ToInt16(ddlActivitySrc.GetAttribute("selectedindex"))].GetAttribute("text");
            long TreatId = 0;
            string TreatName = null;
            // A row without a readable treatment dropdown gets treatment 0 named with the
            // translated "Activity".
            try
            {
                HtmlElement ddlTreatSrc = DocElement(string.Format("ddlTreat;{0};{1}", items[1], items[2]));
                short indx = Convert.ToInt16(ddlTreatSrc.GetAttribute("selectedindex"));
                TreatId = Convert.ToInt32(ddlTreatSrc.Children[indx].GetAttribute("value"));
                TreatName = ddlTreatSrc.Children[indx].GetAttribute("text");
            }
            catch
            {
                TreatName = Translate("Activity");
            }
            mine.Treat = new GalvaRix.Timing.Treatment { TreatId = TreatId, Desc = TreatName };

            // The start comes from the row's start control through TimeStart.
            mine.Start = TimeStart(Id);

            HtmlElement ddlTimeEnd = DocElement(string.Format("ddlTimeEnd;{0};{1}", items[1], items[2]));

            // The end option's value has the form "HhMm|minutes". The part after '|' is the
            // length, so a value ending in "|90" sets End to Start plus 90 minutes.
            short Cells = Convert.ToInt16(ddlTimeEnd.GetAttribute("value").Split('|')[1]);
            mine.End = mine.Start.AddMinutes(Cells);
            HtmlElement txtRemark = DocElement(string.Format("txtRemark;{0};{1}", items[1], items[2]));
            // Empty or missing remark and guest values become empty strings.
            mine.Remark = string.IsNullOrEmpty(txtRemark.GetAttribute("value")) ? string.Empty : txtRemark.GetAttribute("value");
            HtmlElement txtGuest = DocElement(string.Format("txtGuest;{0};{1}", items[1], items[2]));
            mine.Guest = string.IsNullOrEmpty(txtGuest.GetAttribute("value")) ? string.Empty : txtGuest.GetAttribute("value");

            // Inline edits always produce a quantity of 1.
            mine.Qty = 1;
            return mine;
        }
        /// <summary>
        /// Inline-row version of the conflict check. Highlights go on the row's own controls
        /// instead of the editor headers, and the method returns whether a conflict exists.
        /// </summary>
        protected override bool CellConflicts(Activity Timing, string id)
        {
            string[] items = id.Split(';');
            // All highlights of the row are cleared first, so only the codes from this check
            // remain marked.
            DocElement(string.Format("spnDate;{0};{1}", items[1], items[2])).SetAttribute("classname", string.Empty);
            DocElement(string.Format("ddlTimeStart;{0};{1}", items[1], items[2])).SetAttribute("classname", string.Empty);
            DocElement(string.Format("ddlTimeEnd;{0};{1}", items[1], items[2])).SetAttribute("classname", string.Empty);
            // Every treatment dropdown access is wrapped so a failure there doesn't stop the
            // remaining highlights.
            try
            {
                DocElement(string.Format("ddlTreat;{0};{1}", items[1], items[2])).SetAttribute("classname", string.Empty);
            }
            catch { }
            DocElement(string.Format("ddlWorker;{0};{1}", items[1], items[2])).SetAttribute("classname", string.Empty);
            DocElement(string.Format("ddlActivity;{0};{1}", items[1], items[2])).SetAttribute("classname", string.Empty);

            // Codes 1 to 6 map to the date, start, end, treatment, worker and activity controls;
            // code 7 and unknown codes mark nothing.
            Tuple<bool, List<byte>> aihuh = _Board.CellConflicts(Timing);

            if (aihuh.Item1)
            {
                if (aihuh.Item2 != null)
                {
                    foreach (byte type in aihuh.Item2)
                    {
                        switch (type)
                        {
                            case 1:
                                DocElement(string.Format("spnDate;{0};{1}", items[1], items[2])).SetAttribute("classname", "PayAttention_th");
                                break;
                            case 2:
                                DocElement(string.Format("ddlTimeStart;{0};{1}", items[1], items[2])).SetAttribute("classname", "PayAttention_th");
                                break;
                            case 3:
                                DocElement(string.Format("ddlTimeEnd;{0};{1}", items[1], items[2])).SetAttribute("classname", "PayAttention_th");
                                break;
                            case 4:
                                try
                                {
                                    DocElement(string.Format("ddlTreat;{0};{1}", items[1], items[2])).SetAttribute("classname", "PayAttention_th");
                                }
                                catch { }
                                break;
                            case 5:
                                DocElement(string.Format("ddlWorker;{0};{1}", items[1], items[2])).SetAttribute("classname", "PayAttention_th");
                                break;
                            case 6:
                                DocElement(string.Format("ddlActivity;{0};{1}", items[1], items[2])).SetAttribute("classname", "PayAttention_th");
                                break;
                            case 7:
                                break;
                            default:
                                break;
                        }
                    }
                }
                // This is the page-level update button, not the editor's BtnEditUpdate used by the
                // parameterless check.
                DocElement("btUpdate").SetAttribute("disabled", "disabled");
            }
            else
            {
                DocElement("btUpdate").SetAttribute("disabled", string.Empty);
            }
            // OnAttributeChange uses this flag to choose between restoring the old booking and
            // adding the new one.
            return aihuh.Item1;
        }
        /// <summary>
        /// Handles a changed inline treatment. The row's worker dropdown is flagged for rebuild on
        /// its next click, since the attendants that fit may differ, and then the row is rewritten.
        /// </summary>
        protected override void OnTreatChange(string Id)
        {
            string[] items = Id.Split(';');
            DocElement(string.Format("ddlWorker;{0};{1}", items[1], items[2])).SetAttribute("loaded", "false");
            OnAttributeChange(Id);
        }
    }
}
