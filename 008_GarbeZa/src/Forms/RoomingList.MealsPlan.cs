/*
 * Lets the shared meals-plan editor work on one bulk of the rooming list, with the page's HTML
 * elements holding that bulk's state. A click on a bulk's meals-plan button records the bulk and
 * starts the editor. The editor then reads dates, board, night prices and the current plan through
 * the interface members below, and writes back through Update. The plan stays as text in the
 * button's value attribute. UpdateMealsPlans later compares it with PrevValue and stores each
 * changed plan for every line of its bulk.
 */
using System;
using System.Collections;
using System.Windows.Forms;

using EldeTro;

namespace GarbeZa.Forms
{
	/// <summary>
	/// The meals plan of a bulk ("btMealsPlan;bulk"), edited through GalvaRix.RoomsBoard.MealsPlan and
	/// the RoomMealPlan dialog. The plan is kept as text in the button's value until btUpdate writes
	/// it for every line of the bulk.
	/// </summary>
	public partial class RoomingList : GalvaRix.RoomsBoard.IMealsPlan
	{
		/// <summary>
		/// Index of the bulk being edited; every interface member reads it, so it must be set
		/// before the editor starts.
		/// </summary>
		private int _iMealsPlanBulk;

		private void btMealsPlan_Click(int iBulk)
		{
			// Set before Click so that the editor's calls to the interface members address this
			// bulk.
			_iMealsPlanBulk = iBulk;
			GalvaRix.RoomsBoard.MealsPlan Plan = new GalvaRix.RoomsBoard.MealsPlan { User = this, Data = _DBInterface };
			Plan.Click();
		}

		/// <summary>Writes the plan of every bulk whose plan changed to each of its lines; false when a write failed.</summary>
		private bool UpdateMealsPlans()
		{
			bool bOk = true;
			// The loop condition ends the pass over the bulks after the first failed write.
			for (int iBulk = 0; bOk && iBulk < _RoomingList.lstBulks.Count; iBulk++)
			{
				HtmlElement el = webBrowser1.Document.GetElementById("btMealsPlan;" + iBulk.ToString());
				// A bulk with no button, or whose value still equals PrevValue, was not edited and
				// is skipped.
				if (el == null || el.GetAttribute("value") == el.GetAttribute("PrevValue"))
				{
					continue;
				}
				foreach (CRoomingListLine oLine in _RoomingList.lstBulks[iBulk].lstLines)
				{
					// Each line gets its own plan object parsed from the same text, with only the
					// item and reservation line changed, so all lines of the bulk receive the same
					// plan.
					EldeTro.CMealsPlan oPlan = new EldeTro.CMealsPlan(_DBInterface);
					oPlan.FromString(el.GetAttribute("value"));
					oPlan.iItemId = oLine.iItemId;
					oPlan.iReservationsLineId = oLine.iReservationsLineId;
					// Once bOk is false, the && skips InsUpd for the remaining lines.
					bOk = bOk && oPlan.InsUpd();
				}
			}
			return bOk;
		}

		#region IMealsPlan Members
		public int ReservationsLineId
		{
			// The bulk's first line stands for the whole bulk.
			get { return _RoomingList.lstBulks[_iMealsPlanBulk].lstLines[0].iReservationsLineId; }
		}

		public CResNightPriceList NightsPrice
		{
			get
			{
				// Night prices are read from the first line's button ("btNightPrice;bulk;0"); a
				// missing element or an empty value gives null.
				HtmlElement el = webBrowser1.Document.GetElementById("btNightPrice;" + _iMealsPlanBulk.ToString() + ";0");
				string sNightsPrice = el == null ? "" : el.GetAttribute("value");
				if (string.IsNullOrEmpty(sNightsPrice))
				{
					return null;
				}
				CResNightPriceList oNightsPrice = new CResNightPriceList(_DBInterface);
				oNightsPrice.FromString(sNightsPrice);
				return oNightsPrice;
			}
		}

		public DateTime Start
		{
			// Dates come from the bulk header's dtStart and dtCheckOut attributes, parsed by
			// Convert.ToDateTime.
			get { return Convert.ToDateTime(webBrowser1.Document.GetElementById("BulkHeader;" + _iMealsPlanBulk.ToString()).GetAttribute("dtStart")); }
		}

		public DateTime Checkout
		{
			get { return Convert.ToDateTime(webBrowser1.Document.GetElementById("BulkHeader;" + _iMealsPlanBulk.ToString()).GetAttribute("dtCheckOut")); }
		}

		public short ItemId
		{
			get { return _iItemId; }
		}

		public void SetValue(string Value)
		{
			webBrowser1.Document.GetElementById("btMealsPlan;" + _iMealsPlanBulk.ToString()).SetAttribute("value", Value);
		}

		public eBoardBase_t Board
		{
			get { return _RoomingList.eBoardBase; }
		}

		/// <summary>The board of the bulk's first line, else Board.</summary>
		public eBoardBase_t RoomBoard(eBoardBase_t Board)
		{
			HtmlElement el = webBrowser1.Document.GetElementById("ddliBoardBase;" + _iMealsPlanBulk.ToString() + ";0");
			if (el != null)
			{
				try
				{
					// A value that does not parse leaves the passed-in Board, so the caller's
					// default is returned.
					Board = (eBoardBase_t)Convert.ToInt32(el.GetAttribute("value"));
				}
				catch { }
			}
			return Board;
		}

		public eLang_t Lang
		{
			get { return _Token.eLang; }
		}

		public Tuple<EldeTro.CMealsPlan, byte> MealsPlan(EldeTro.CMealsPlan Plan)
		{
			// With stored text, the plan is parsed from it and the byte is 0; otherwise a new
			// empty plan for the item and the bulk's first line is returned with byte 1.
			string sMealsPlan = webBrowser1.Document.GetElementById("btMealsPlan;" + _iMealsPlanBulk.ToString()).GetAttribute("value");
			if (!string.IsNullOrEmpty(sMealsPlan))
			{
				Plan.FromString(sMealsPlan);
				return new Tuple<EldeTro.CMealsPlan, byte>(Plan, 0);
			}
			Plan.iItemId = _iItemId;
			Plan.iReservationsLineId = ReservationsLineId;
			Plan.lst = new ArrayList();
			return new Tuple<EldeTro.CMealsPlan, byte>(Plan, 1);
		}

		public bool Select(GalvaRix.RoomsBoard.MealsPlan Plan)
		{
			RoomMealPlan frm = new RoomMealPlan(_Token, _mdb) { Plan = Plan };
			frm.ShowDialog(this);
			// True only when the dialog closed with OK.
			return frm.DialogResult == DialogResult.OK;
		}

		public void Update(EldeTro.CMealsPlan Plan)
		{
			HtmlElement el = webBrowser1.Document.GetElementById("btMealsPlan;" + _iMealsPlanBulk.ToString());
			el.SetAttribute("value", Plan.ToString());
			// The two replaces give a source ending in Exists.png exactly once: "Meals.png"
			// becomes "MealsExists.png", and "MealsExists.png" goes to "Meals.png" and back to
			// "MealsExists.png".
			el.SetAttribute("src", el.GetAttribute("src").Replace("Exists.png", ".png").Replace(".png", "Exists.png"));
			// After this write the value differs from PrevValue, so UpdateMealsPlans will store
			// this bulk; the remark label shows "*" and _bNeedUpdate is raised.
			webBrowser1.Document.GetElementById("lblRemark").InnerHtml = "*";
			_bNeedUpdate = true;
		}
		#endregion
	}
}
