/*
 * Renders a day's activity board per attendant (worker) and its timing list in a hosted web page,
 * and edits bookings through that page. Board and list data are serialized to XML, transformed by
 * XSL stylesheets chosen by the token's language, and rewritten so that page clicks call back into
 * this COM-visible class. Every page click arrives at bt_Click, which routes by the id prefix
 * before the first ';' either to the base form or to the handlers here. Clicking a cell either
 * books one unit of the attendant's treatment or opens the edit panel, which PopEdit fills and
 * OnOkClick writes back with UpdSingle. Dragging moves a booking, or its whole linked group, to an
 * empty cell of another attendant only if the treatment, duration and availability all fit there.
 * Most handlers swallow every exception, so a bad id or a missing element leaves the page
 * unchanged.
 */
using EldeTro;
using EZdb;
using EZMisc;
using CalvoNix;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Xsl;

namespace GarbeZa.Forms {
  /// <summary>
  /// ComVisible lets the hosted page reach the public handlers here through window.external, which
  /// the rendered HTML calls after each bt_Click in it is rewritten.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(true)]
  [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name="FullTrust")]
	public class ActivityTimingNewWorkers : ActivityTimingNew {
		#region constructors
		/// <summary>
		/// Adds no state of its own; the local database, token and board all go to the base form.
		/// </summary>
		public ActivityTimingNewWorkers(CMdb Local, CInfoToken Token, DailySpaBoard Board) :
			base(Local, Token, Board) {
		}
		#endregion
		#region overrrides
		/// <summary>
		/// Serializes the board's BoardXml, loads it into an XmlDocument and runs the worker matrix
		/// stylesheet over it into a string. The two Replace calls change every occurrence of the
		/// text, so relative "Images/" paths point at the token's images directory and each
		/// bt_Click becomes window.external.bt_Click.
		/// </summary>
		protected override string BoardHtml {
			get {
				string x = new EzSerializer<SpaBoardXml>().Serialize(_Board.BoardXml);

				XmlDocument doc = new XmlDocument();
				doc.LoadXml(x);
				XslCompiledTransform comp = new XslCompiledTransform();

        // The stylesheet path is resolved for the token's language, so each language can have its
        // own matrix layout.
        string src = XslFactory.XmlXslPath(_Token, _Local, _Token.eLang, "Activities_Matrix_Workers.xsl");
				comp.Load(src);
				StringWriter writer = new StringWriter(new StringBuilder());
				comp.Transform(doc, null, writer);

				return writer.ToString().Replace("Images/", _Token.sImagesDir).Replace("bt_Click", "window.external.bt_Click");
			}
		}
		/// <summary>
		/// Same serialize, transform and rewrite pipeline as BoardHtml, but over the board's
		/// ListAddSpaTimings with the worker list stylesheet, after MyBoardTimings is cleared.
		/// </summary>
		protected override string ListHtml {
			get {
				_Board.MyBoardTimings = null;
				string x = new EzSerializer<SpaTimings>().Serialize(_Board.ListAddSpaTimings);

				XmlDocument doc = new XmlDocument();
				doc.LoadXml(x);
				XslCompiledTransform comp = new XslCompiledTransform();

        string src = XslFactory.XmlXslPath(_Token, _Local, _Token.eLang, "ActivityTiming_ListNewWorkers.xsl");
				comp.Load(src);
				StringWriter writer = new StringWriter(new StringBuilder());
				comp.Transform(doc, null, writer);

				return writer.ToString().Replace("Images/", _Token.sImagesDir).Replace("bt_Click", "window.external.bt_Click");
			}
		}

		/// <summary>
		/// Id is the clicked cell element's id. RowCol splits it into row and column text, which
		/// Convert.ToInt16 turns into board indexes; a non-numeric part throws and is swallowed by
		/// the catch.
		/// </summary>
		public override void OnCellClick(string Id) {
			try {
				// A cell id no longer present in the current document is ignored.
				if (WebBrowser.Document.GetElementById(Id) == null) {

					return;
				}
				Tuple<string, string> rowcol = RowCol(Id);
				short row = Convert.ToInt16(rowcol.Item1);
				short col = Convert.ToInt16(rowcol.Item2);
				SpaCell cell = _Board[row, col];
				// A filled cell that is not clickable cannot be booked or edited.
				if (cell.Filled && !cell.Clickable) {
					return;
				} if (!cell.Filled && cell.Working) {
					short WorkerId = cell.BoardId;
					TryMoveNext(new List<HtmlElement>());
					int treat = _Board.WorkerTreat(WorkerId);
					if (_Board.AddMulti(row, col, 1, treat, 0, 0, string.Empty, null)) {
						_Board.TimingsNo = -1;//new day
						LoadBoard();
					}
				} else if (cell.Working) {
					// A filled working cell opens the editor, passing its activity's Link so group
					// quantity and deletion act on the group; an empty cell in working time cannot
					// reach here, and other cells do nothing.
					PopEdit(cell, cell.Filled ? cell.Activity.Link : 0);
				}
			} catch {
			}
		}

		/// <summary>
		/// BtnEditUpdate's rowcol attribute was written by PopEdit as "bla;row;col;link", so RowCol
		/// yields the edited cell. Only a filled cell is updated; the panel's values replace its
		/// treatment, end time, activity, remark and guest, and the board is then reloaded.
		/// </summary>
		public override void OnOkClick() {
			try {
				Tuple<string, string> rowcol = RowCol(BtnEditUpdate.GetAttribute("rowcol"));
				short row = Convert.ToInt16(rowcol.Item1);
				short col = Convert.ToInt16(rowcol.Item2);
				if (_Board[row, col].Filled) {
					Activity activity = _Board[row, col].Activity;

					int TreatId = 0;
					// A selectedvalue of "0" means no treatment; the description then falls back
					// to the translated word "Activity".
					if (UlTreat.GetAttribute("selectedvalue") != "0") {
						TreatId = Convert.ToInt32(UlTreat.GetAttribute("selectedvalue"));
					}
					activity.Treat = new Treatment {
						TreatId = TreatId,
						Desc = TreatId > 0 ? UlTreat.GetAttribute("selectedstring") : Translate("Activity")
					};

					// A duration of 0 keeps the cell's own length: a cell from 10:00 to 10:45
					// gives 45, so the activity ends 45 minutes after its start.
					double Duration = Convert.ToDouble(DdlDuration.GetAttribute("value"));
					if (Duration == 0) {
						Duration = (_Board[row, col].End - _Board[row, col].Time).TotalMinutes;
					}
					activity.End = activity.Start.AddMinutes(Duration);

					short ActivityId = 0;
					// As with the treatment, "0" means no activity and leaves the description
					// empty.
					if (UlActivity.GetAttribute("selectedvalue") != "0") {
						ActivityId = Convert.ToInt16(UlActivity.GetAttribute("selectedvalue"));
					}
					activity.ActivityId = ActivityId;
					activity.Desc = ActivityId > 0 ? UlActivity.GetAttribute("selectedstring") : string.Empty;

					activity.Remark = TxtRemark.GetAttribute("value");
					activity.Guest = TxtGuest.GetAttribute("value");

          // Quantity is written as 1 whatever the quantity list shows.
          activity.Qty = 1;

					_Board.UpdSingle(row, col, activity);

					LoadBoard();
				}
			} catch (Exception) {
			}
		}

		/// <summary>
		/// Replaces the base treatment-change handling with an empty body.
		/// </summary>
		public override void OnTreatChange() {
			try {
			} catch (Exception) {
			}
		}
		/// <summary>
		/// Fills the treatment list only while it is empty, so repeated clicks keep the first list.
		/// Each entry lists a treatment the cell's attendant (BoardId) offers, with id
		/// "liTreatSelected;i" that bt_Click routes to OnTreatSelected. With no treatments, the
		/// list is left as it is.
		/// </summary>
		public override void OnTreatClick() {
			try {
				if (UlTreat == null || UlTreat.Children.Count > 0) {
					return;
				}
				Tuple<string, string> rowcol = RowCol(UlTreat.GetAttribute("rowcol"));
				int row = Convert.ToInt32(rowcol.Item1);
				int col = Convert.ToInt32(rowcol.Item2);
				if (!_Board[row, col].Filled) {
					TryMoveNext(null);
				}
				SpaCell cell = _Board[row, col];
				List<Treatment> treatments = _Board.WorkerTreatments(cell.BoardId);
				if (treatments.Count > 0) {
					UlTreat.InnerHtml = string.Empty;
					// br starts as null; string concatenation treats null as empty, so the first
					// += gives just the first item.
					string br = null;
					for (int i = 0; i < treatments.Count; i++) {
						Treatment li = treatments[i];
						br += string.Format("<li id=\"liTreatSelected;{0}\" value=\"{1}\" onclick=\"window.external.bt_Click(this.id)\" style=\"cursor:pointer\">{2}</li>",
								i, li.TreatId, li.Desc);
					}
					UlTreat.InnerHtml = br;
				}
			} catch {
			}
		}

		/// <summary>
		/// Id has the form "prefix;row;col". An activity with a Link above 0 is removed with its
		/// whole group through that link; otherwise only the one cell is cleared. The timing number
		/// is then reset and the board reloaded.
		/// </summary>
		public override void OnDeleteClick(string Id) {
			try {
				string[] splits = Id.Split(new char[] { ';' });
				int row = Convert.ToInt32(splits[1]);
				int col = Convert.ToInt32(splits[2]);
				SpaCell cell = _Board[row, col];
				if (cell.Activity.Link > 0) {
					_Board.Remove(cell.Activity.Link);
				} else {
					_Board.Remove(row, col);
				}
				_Board.TimingsNo = -1;
				LoadBoard();
			} catch {
			}
		}
		#endregion
		#region protected properties
		protected override string ViewBy {
			get {
				// Label for this view: the translated "By" followed by the translated "attendant".
				return string.Format("{0} {1}", Translate("By"), Translate("attendant"));
			}
		}
		#endregion
		#region public methods overiding
		/// <summary>
		/// Routes by the text before the first ';'. Date navigation ids go to the base form, and
		/// the rest of the id is still passed along for handlers that parse row and column. Two ids
		/// lead to OnOkClick and two to OnEditActivityCloseClick; unknown prefixes are ignored, and
		/// any exception is swallowed.
		/// </summary>
		public override void bt_Click(string Id) {
			try {
				string Main = Id.Split(new char[] { ';' })[0];
				switch (Main) {
					case "GDate": base.bt_Click(Id); break;
					case "Prev": base.bt_Click(Id); break;
					case "Next": base.bt_Click(Id); break;
					case "MoveToDate": base.bt_Click(Id); break;
					case "btToday": base.bt_Click(Id); break;
					case "SelectDate": base.bt_Click(Id); break;
					//List
					case "trSession": OnListRowClick(Id); break;
					//Edit
					case "liActivity": OnActivityClick(); break;
					case "ddlQuantity": OnQuantityClick(); break;
					case "ddlDuration": OnDurationClick(); break;
					case "liTreat": OnTreatClick(); break;
					case "imgEditOk": OnOkClick(); break;
					//Board
					case "divBoardCell": OnCellClick(Id); break;
					case "imgDelete": OnDeleteClick(Id); break;
					case "btEditAttendent": OnEditActivityCloseClick(Id); break;
					//Move
					case "liWorker": OnWorkerClick(); break;
					case "liWorkerSelected": OnWorkerSelected(Id); break;
					case "liTreatSelected": OnTreatSelected(Id); break;
					case "liActivitySelected": OnActivitySelected(Id); break;
					case "btEditUpdate": OnOkClick(); break;
					case "btEditCancel": OnEditActivityCloseClick(Id); break;
					case "btEditActivity": OnEditActivity(); break;
					case "btEditTreat": OnEditTreat(); break;
					case "btUpdate": OnUpdateClick(); break;
					case "btCancel": OnCloseClick(); break;
					case "btInsRecLines": OnRecurrenceClick(Id); break;
					//Group scheduling
					case "GroupSched_chkAllRooms": OnGroupCheckAllRoomsClick(Id); break;
					case "GroupSched_chkAllServiceWorkers": OnGroupCheckAllServiceWorkersClick(Id); break;
					case "GroupSched_btInsRecLines": OnAutoScheduleClick(Id); break;
					default:
						break;
				}
			} catch {
			}
		}
		#endregion
		#region Edit
		/// <summary>
		/// Toggles the activity list. Closing it also clears the chosen activity and shows the
		/// translated "select" prompt; opening hides the prompt, shows the list and fills it
		/// through OnActivityClick.
		/// </summary>
		private void OnEditActivity() {
			if (ActivitiesOpen) {
				ActivitiesOpen = false;
				SelectActivity(0, Translate("select"));
			} else {
				ActivitiesOpen = true;
				SpanActivity.Style = "display:none";
				UlActivity.Style = "display:block";
				OnActivityClick();
			}
		}
		#endregion
		#region construction
		/// <summary>
		/// Builds a worker board for the given date that carries over the current board's item,
		/// order, quantity, add-line, extra, time-limit and mode settings, passing null for the
		/// last argument.
		/// </summary>
		protected override DailySpaBoard NewBoard(DateTime Date) {
			DailySpaBoardWorkers Board = new DailySpaBoardWorkers(_Local, _Token, _Board.ItemId, _Board.OrdeId, Date, _Board.Qty, _Board.AddsLineId, _Board.AddsRowId, _Board.ExtraId,
				 _Board.ExtraDept, _Board.ExtraSubDept, _Board.ExtraDesc, _Board.ExtraDuration, _Board.LimitStart, _Board.LimitEnd, _Board.ResMode, null);
			return Board;
		}
		#endregion
		#region group scheduling hide header rows
		/// <summary>
		/// All four recurrence and group scheduling header rows are hidden in this view.
		/// </summary>
		protected override string RecurrenceAreaHeader1Style { get { return "display:none"; } }
		protected override string RecurrenceAreaHeader2Style { get { return "display:none"; } }
		protected override string GroupSchedArea_Header1Style { get { return "display:none"; } }
		protected override string GroupSchedArea_Header2Style { get { return "display:none"; } }
		#endregion
		#region < EditActivity activity & duration >
		#region < Events >
		/// <summary>
		/// Fills the activity list only while it is empty. The offered activity types come from
		/// ToActivities over the cell's start up to start plus the chosen duration, with 0 meaning
		/// the cell's own length, so a different duration can offer different activities.
		/// </summary>
		public void OnActivityClick() {
			try {
				if (UlActivity == null || UlActivity.Children.Count > 0) {
					return;
				}
				Tuple<string, string> rowcol = RowCol(UlActivity.GetAttribute("rowcol"));
				short row = Convert.ToInt16(rowcol.Item1);
				short col = Convert.ToInt16(rowcol.Item2);

				double Duration = Convert.ToDouble(DdlDuration.GetAttribute("value"));
				SpaCell cell = _Board[row, col];
				if (Duration == 0) {
					Duration = (cell.End - cell.Time).TotalMinutes;
				}
				List<ActivityType> activities = _Board.ToActivities(
						cell.Time,
						cell.Time.AddMinutes(Duration));

				UlActivity.InnerHtml = string.Empty;
				string br = null;
				// The cell's current activity, if any, comes first with index 0 and the offered
				// ones follow from 1, keeping ids unique: a current activity plus two offered ones
				// gives ids ending ;0, ;1 and ;2.
				if (cell.Activity.ActivityId > 0) {
					br += string.Format("<li id=\"liActivitySelected;{0}\" onclick=\"window.external.bt_Click(this.id)\" value=\"{1}\" style=\"cursor:pointer\">{2}</li>",
							0, cell.Activity.ActivityId, cell.Activity.Desc);
				}
				for (int i = 0; i < activities.Count; i++) {
					ActivityType li = activities[i];
					br += string.Format("<li id=\"liActivitySelected;{0}\" onclick=\"window.external.bt_Click(this.id)\" value=\"{1}\" style=\"cursor:pointer\">{2}</li>",
							i + 1, li.ActivityId.ToString(), li.Desc);
				}

				UlActivity.InnerHtml = br;
			} catch {
			}
		}

		public override void OnDurationChange() {
			try {
				if (UlActivity.Children[0].GetAttribute("value") != "0" && UlActivity.Children[0].GetAttribute("value") == "0") {
					return;
				}
				// Activities depend on the duration, so the list and its selection are cleared and
				// the prompt restored; the next open rebuilds the list through OnActivityClick.
				UlActivity.InnerHtml = string.Empty;
				UlActivity.SetAttribute("selectedvalue", "0");
				UlActivity.SetAttribute("selectedstring", "");
				ActivitiesOpen = false;
				SelectActivity(0, Translate("select"));
			} catch { }
		}
		#endregion
		#region < Properties >
		/// <summary>
		/// Looked up in the document on every access, so it follows page reloads and is null when
		/// the element is missing.
		/// </summary>
		protected HtmlElement UlActivity { get { return DocElement("ulActivity"); } }
		#endregion
		#region < PopEdit >
		/// <summary>
		/// Resets every edit control and stamps the quantity, duration, treatment, activity and
		/// update elements with "bla;row;col", with the link added for quantity and update, so
		/// later handlers can find the cell through RowCol. For a filled cell it then loads the
		/// group quantity, the current duration, the attendant, date, start time, treatment,
		/// activity, remark and guest, and finally shows the panel.
		/// </summary>
		protected override void PopEdit(SpaCell Cell, long Link) {
			DepleteDdl(DdlQuantity, Translate("All"));
			DdlQuantity.SetAttribute("rowcol", string.Format("bla;{0};{1};{2}", Cell.Row, Cell.Col, Link));

			string Now = Translate("NotNow");
			DepleteDdl(DdlDuration, Now);
			DdlDuration.SetAttribute("rowcol", string.Format("bla;{0};{1}", Cell.Row, Cell.Col));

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

			BtnEditUpdate.SetAttribute("rowcol", string.Format("bla;{0};{1};{2}", Cell.Row, Cell.Col, Link));

			SpanWorker.InnerHtml = string.Empty;
			SpanDate.InnerHtml = string.Empty;
			SpanTimeStart.InnerHtml = string.Empty;
			TxtGuest.SetAttribute("value", string.Empty);
			TxtRemark.SetAttribute("value", string.Empty);
			if (Cell.Filled) {
				// With a group of one, the quantity list holds just "1" and is disabled; otherwise
				// it offers 1 to Tot with the last entry selected, e.g. Tot 3 gives options 1, 2,
				// 3 and selectedIndex 2.
				short Tot = _Board.GroupQty(Link);
				if (Tot == 1) {
					DepleteDdl(DdlQuantity, "1");
					DdlQuantity.SetAttribute("disabled", "disabled");
				} else {
					DdlQuantity.InnerText = string.Empty;
					for (short i = 0; i < Tot; i++) {
						AddOption(DdlQuantity, (i + 1).ToString(), (i + 1).ToString());
					}
					DdlQuantity.SetAttribute("selectedIndex", (DdlQuantity.Children.Count - 1).ToString());
				}
				DdlDuration.InnerText = string.Empty;
				// The duration list holds a single option, the cell's current length as described
				// by the board.
				Duration d = _Board.Duration(Cell.End, Cell.End - Cell.Time);
				AddOption(DdlDuration, d.Value.ToString(), d.Desc);
				SpanWorker.InnerText = Cell.Activity.Therapist.Name;
				SpanDate.InnerHtml = Cell.Activity.DateAsString;
				SpanTimeStart.InnerHtml = Cell.Activity.StartTimeAsString;
				if (Cell.Activity.Treat != null) {
					int TreatId = Cell.Activity.Treat.TreatId;
					if (TreatId > 0) {
						// A stored treatment description is preferred; an empty one is looked up
						// by id through TreatmentName.
						SpanTreat.InnerText = string.IsNullOrEmpty(Cell.Activity.Treat.Desc) ? _Board.TreatmentName(TreatId) : Cell.Activity.Treat.Desc;
						UlTreat.SetAttribute("selectedvalue", TreatId.ToString());
						UlTreat.SetAttribute("selectedstring", SpanTreat.InnerText);
					}
				}
				if (Cell.Activity.ActivityId > 0) {
					SpanActivity.InnerText = Cell.Activity.Desc;
					UlActivity.SetAttribute("selectedvalue", Cell.Activity.ActivityId.ToString());
					UlActivity.SetAttribute("selectedstring", SpanActivity.InnerText);
				}
				TxtRemark.SetAttribute("value", Cell.Activity.Remark == null ? string.Empty : Cell.Activity.Remark);
				TxtGuest.SetAttribute("value", Cell.Activity.Guest == null ? string.Empty : Cell.Activity.Guest);
			}
			DivEditActivity.Style = "display:block";
		}
		#endregion
		#region < Select Methods >
		public void OnActivitySelected(string Id) {
			try {
				// The clicked item's value is its activity id; 0 resets the choice to the "Select"
				// prompt instead of using the item text.
				int Activity = Convert.ToInt32(DocElement(Id).GetAttribute("value"));
				SelectActivity(Activity, Activity == 0 ? Translate("Select") : DocElement(Id).InnerText);
			} catch {
			}
		}
		/// <summary>
		/// Closes the list and shows the choice in the span. The selectedvalue and selectedstring
		/// attributes set here are what OnOkClick reads back; 0 clears them.
		/// </summary>
		private void SelectActivity(int Activity, string Desc) {
			SpanActivity.Style = "display:block";
			UlActivity.Style = "display:none";
			if (Activity == 0) {
				UlActivity.SetAttribute("selectedvalue", "0");
				UlActivity.SetAttribute("selectedstring", "");
				SpanActivity.InnerText = Desc;
			} else {//select current
				UlActivity.SetAttribute("selectedvalue", Activity.ToString());
				UlActivity.SetAttribute("selectedstring", Desc);
				SpanActivity.InnerText = Desc;
				ActivitiesOpen = false;
			}
		}
		#endregion
		#endregion
		#region 20150617 < CellTitleAsWorker >
		/// <summary>
		/// A cell's tooltip is computed from CellTitle only on the first hover; a non-empty title
		/// attribute means it is already set.
		/// </summary>
		public override void OnCellMouseEnter(string Id) {
			try {
				if (!string.IsNullOrEmpty(DocElement(Id).GetAttribute("title"))) {
					return;
				}
				Tuple<string, string> rowcol = RowCol(Id);

				short row = Convert.ToInt16(rowcol.Item1);
				short col = Convert.ToInt16(rowcol.Item2);
				DocElement(Id).SetAttribute("title",_Board.CellTitle(row, col));
			} catch { }
		}
		#endregion

		/// <summary>
		/// The open state of the activity list lives on the btEditActivity element, read and
		/// written through ListOpen and OpenList.
		/// </summary>
		private bool ActivitiesOpen {
			get { return ListOpen(BtnEditActivity); }
			set {
				if (value) {
					OpenList(BtnEditActivity, true);
				} else {
					OpenList(BtnEditActivity, false);
				}
			}
		}
		private HtmlElement BtnEditActivity { get { return DocElement("btEditActivity"); } }
		#region 20161115 < OnDrop >
		/// <summary>
		/// Id is the drop target's "prefix;row;col" and _DragSource holds the dragged cell's id in
		/// the same form. Only an empty target is handled; a filled target is left alone either
		/// way.
		/// </summary>
		public override void OnDrop(string Id) {
			try {
				string[] source = Id.Split(new char[] { ';' });
				short rowT = Convert.ToInt16(source[1]);
				short colT = Convert.ToInt16(source[2]);
				SpaCell cellT = _Board[rowT, colT];
				if (cellT.Filled && !cellT.Clickable) {
					return;
				}
				if (!cellT.Filled) {
					string[] target = _DragSource.Split(new char[] { ';' });
					short rowS = Convert.ToInt16(target[1]);
					short colS = Convert.ToInt16(target[2]);
					SpaCell cellS = _Board[rowS, colS];

					//5608 sometimes duration is not available
					int Treat = 0;
					// The moved duration is the source cell's length: a cell from 14:00 to 15:30
					// gives 90 minutes.
					double Duration = (cellS.End - cellS.Time).TotalMinutes;
					if (cellS.Activity.Treat != null && cellS.Activity.Treat.TreatId > 0) {
						Treat = cellS.Activity.Treat.TreatId;
					}
					string Guest = null;
					string Remark = null;
					if (cellS.Activity != null) {
						Guest = cellS.Activity.Guest;
						Remark = cellS.Activity.Remark;
					}
					// A source without a treatment ends the drop here, before anything is removed.
					if (Treat == 0) {
						return;
					}
					short All;
					if (cellS.Activity.Link > 0) {
						// Removing by Link takes out the whole group and returns its size, so the
						// same number of units is rebooked; a single activity counts as 1.
						All = _Board.Remove(cellS.Activity.Link);
					} else {
						_Board.Remove(rowS, colS);
						All = 1;
					}
					cellT = _Board[rowT, colT];// when group schedulling & dragging from one cell to one cell

					short Worker = cellT.BoardId;
					// With no treatment the drop has already returned without removing anything.
					if (Treat > 0) {//5608
						// If the target attendant lacks the treatment, cannot take that duration,
						// or is not available then, the whole group is put back at the source
						// under the source's worker id; only when all checks pass is the group
						// booked at the target.
						if (_Board.WorkerTreatments(Worker).Where(T => T.TreatId == Treat).ToList().Count == 0) {
							_Board.AddMulti(rowS, colS, All, Treat, Duration, cellS.BoardId, Guest, Remark);
							_Board.TimingsNo = -1;//new day
							LoadBoard();
						} else if (_Board.Durations(rowT, colT).Where(D => D.Value == Duration).ToList().Count == 0) {
							_Board.AddMulti(rowS, colS, All, Treat, Duration, cellS.BoardId, Guest, Remark);
							_Board.TimingsNo = -1;//new day
							LoadBoard();
						} else if (_Board.Therapists(Treat, cellT.Time, cellT.Time.AddMinutes(Duration)).Where(T => T.Enabled && T.WorkerId == Worker).ToList().Count == 0) {
							_Board.AddMulti(rowS, colS, All, Treat, Duration, cellS.BoardId, Guest, Remark);
							_Board.TimingsNo = -1;//new day
							LoadBoard();
						} else {
							// All checks passed, so the group is booked at the target under the
							// target attendant.
							_Board.AddMulti(rowT, colT, All, Treat, Duration, Worker, Guest, Remark);
							_Board.TimingsNo = -1;//new day
							LoadBoard();
						}
					}
				}
			} catch {
			} finally {
				// Cleared in every case, so a later drop cannot reuse an old source.
				_DragSource = null;
			}
		}
		#endregion
	}
}
