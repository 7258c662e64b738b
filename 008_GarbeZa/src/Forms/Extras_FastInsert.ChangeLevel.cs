/*
 * Works out how much a fast-insert line changed against its saved copy and stores that as
 * A.iChangeLevel. It finds the saved entry in _lstAdds with the same iLineId, then compares field
 * by field. Most differences force level 2. Remark and coupon-reference differences only lift 0 to
 * 1. Before the meal comparison, meal lines with no people are removed from A. Meal timing and
 * activity checks run only while the level is still low enough for them to matter.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Security.Permissions;
using System.Windows.Forms;
using EldeTro;
using EZdb;
using GalvaRix;
using CalvoNix;

namespace GarbeZa.Forms
{
	/// <summary>
	/// Summary description for Extras_FastInsert.
	/// </summary>
	public partial class Extras_FastInsert : System.Windows.Forms.Form
	{
		/// <summary>
		/// Returns A.iChangeLevel, which is also written onto A. If iLineId is not positive or no
		/// match is found, A's current level is returned unchanged. The APrev argument is
		/// overwritten by the search whenever it runs.
		/// </summary>
		private short Get_A_iChangeLevel_RoomAdd(CAdd A, CAdd APrev)
		{
			if (A.iLineId > 0)
			{
				bool bFound = false;
				// The outer loop only gates the search: if _lstSubItems is empty, no match is
				// looked for and nothing is compared. The flag ends both loops at the first entry
				// with the same iLineId.
				for (int i = 0; !bFound && i < _lstSubItems.Count; i++)
				{
					for (int j = 0; !bFound && j < _lstAdds.Count; j++)
					{
						APrev = (CAdd)_lstAdds[j];
						if (APrev.iLineId == A.iLineId)
							bFound = true;
					}
				}
				if (bFound && (APrev != null))
				{
					// This assigns 1 outright rather than raising the level, so it relies on
					// running before the checks that set 2.
					if (A.iResLineId != APrev.iResLineId)
						A.iChangeLevel = 1;
					if (A.iExtraId != APrev.iExtraId)
						A.iChangeLevel = 2;
					if (A.cPrice != APrev.cPrice)
						A.iChangeLevel = 2;
					if (A.iQty != APrev.iQty)
						A.iChangeLevel = 2;
					if (A.iQty_Adult != APrev.iQty_Adult)
						A.iChangeLevel = 2;
					if (A.iQty_Child != APrev.iQty_Child)
						A.iChangeLevel = 2;
					// A's text is compared with doubled apostrophes collapsed, so "it''s" in A
					// matches "it's" in APrev.
					if (A.sDesc.Replace("''", "'") != APrev.sDesc)
						A.iChangeLevel = 2;
					if (A.sRemark.Replace("''", "'") != APrev.sRemark)
						A.iChangeLevel = (A.iChangeLevel == 0 ? Convert.ToInt16(1) : A.iChangeLevel);
					if (A.cUnitPrice != APrev.cUnitPrice)
						A.iChangeLevel = 2;
					if (A.cUnitPrice_Adult != APrev.cUnitPrice_Adult)
						A.iChangeLevel = 2;
					if (A.cUnitPrice_Child != APrev.cUnitPrice_Child)
						A.iChangeLevel = 2;
					if (A.iCurrency != APrev.iCurrency)
						A.iChangeLevel = 2;
					if (A.bCoupon != APrev.bCoupon)
						A.iChangeLevel = 2;
					if (A.iCouponItemId != APrev.iCouponItemId)
						A.iChangeLevel = (A.iChangeLevel == 0 ? Convert.ToInt16(1) : A.iChangeLevel);
					if (A.iCouponId != APrev.iCouponId)
						A.iChangeLevel = (A.iChangeLevel == 0 ? Convert.ToInt16(1) : A.iChangeLevel);
					if (A.sCouponNo != APrev.sCouponNo)
						A.iChangeLevel = (A.iChangeLevel == 0 ? Convert.ToInt16(1) : A.iChangeLevel);

					// change extra availability
					if (!A.bIsActivity)
					{
						// When A's dtValue equals this fixed date, the first sub-item's dtStart is
						// compared with APrev's date instead; that needs _lstSubItems to have at
						// least one item.
						if (A.dtValue == Convert.ToDateTime("01/01/2000"))
						{
							if (((CSubItem)_lstSubItems[0]).dtStart != APrev.dtValue)
								A.iChangeLevel = 2;
						}
						else
							if (A.dtValue != APrev.dtValue)
							A.iChangeLevel = 2;
					}
					// remove adults/childs =0
					CMealTimingLine CM, CMPrev;
					// Indexes are collected first and removed from last to first, so earlier
					// removals do not shift them. For indexes 1 and 3, index 3 goes before 1.
					System.Collections.ArrayList lstDeleteCMs = new System.Collections.ArrayList();
					for (int i = 0; i < A.lstMealsTiming.Count; i++)
					{
						CM = (CMealTimingLine)A.lstMealsTiming[i];
						if (CM.iAdults + CM.iChilds == 0)
							lstDeleteCMs.Add(i);
					}
					for (int i = lstDeleteCMs.Count - 1; i >= 0; i--)
					{
						A.lstMealsTiming.RemoveAt(Convert.ToInt32(lstDeleteCMs[i]));
					}
					// MealsTiming[0]
					if (A.iChangeLevel < 2)
					{
						// A changed line count, a changed first date, or any adult, child or seat
						// difference moves 0 to 1 and 1 to 2. For example, a remark change plus
						// one seat change ends at 2.
						if (A.lstMealsTiming.Count != APrev.lstMealsTiming.Count)
							A.iChangeLevel = (A.iChangeLevel == 0 ? Convert.ToInt16(1) : Convert.ToInt16(2));
						else if (A.lstMealsTiming.Count > 0)
						{
							if (((CMealTimingLine)A.lstMealsTiming[0]).dtDate != ((CMealTimingLine)APrev.lstMealsTiming[0]).dtDate)
								A.iChangeLevel = (A.iChangeLevel == 0 ? Convert.ToInt16(1) : Convert.ToInt16(2));
							else
							{
								for (int i = 0; i < A.lstMealsTiming.Count; i++)
								{
									CM = (CMealTimingLine)A.lstMealsTiming[i];
									CMPrev = (CMealTimingLine)APrev.lstMealsTiming[i];
									if (CM.iAdults != CMPrev.iAdults || CM.iChilds != CMPrev.iChilds || CM.iSeat != CMPrev.iSeat)
									{
										A.iChangeLevel = (A.iChangeLevel == 0 ? Convert.ToInt16(1) : Convert.ToInt16(2));
										break;
									}
								}
							}
						}
					}
					// Activity changes
					if (A.iChangeLevel == 0 && A.bIsActivity)
					{
						// Checked only while nothing else has changed; an entry that becomes an
						// activity counts as level 1.
						if (!APrev.bIsActivity)
							A.iChangeLevel = 1;
						else
						{
							try
							{
								// Lists are compared by their ToString text. A null list throws
								// here, and the catch also treats that as level 1.
								if (A.lstActivities.ToString() != APrev.lstActivities.ToString())
									A.iChangeLevel = (A.iChangeLevel == Convert.ToInt16(0) ? Convert.ToInt16(1) : A.iChangeLevel);
							}
							catch
							{
								A.iChangeLevel = (A.iChangeLevel == Convert.ToInt16(0) ? Convert.ToInt16(1) : A.iChangeLevel);
							}
						}
					}
				}
			}
			return A.iChangeLevel;
		}
		//clean up any resources being used.
		protected override void Dispose(bool disposing)
	{
		// Frees designer components only on an explicit dispose, not from a finalizer.
		if (disposing) 
		{
			if(components != null) 
			{
				components.Dispose();
			}
		}
		base.Dispose(disposing);
	}

	#region Windows Form Designer generated code
	/// <summary>
	/// Required method for Designer support - do not modify
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Extras_FastInsert));
			this.webBrowser1 = new System.Windows.Forms.WebBrowser();
			this.SuspendLayout();
			// 
			// webBrowser1
			// 
			this.webBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.webBrowser1.Location = new System.Drawing.Point(0, 0);
			this.webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
			this.webBrowser1.Name = "webBrowser1";
			this.webBrowser1.Size = new System.Drawing.Size(477, 279);
			this.webBrowser1.TabIndex = 0;
			// 
			// Extras_FastInsert
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(477, 279);
			this.Controls.Add(this.webBrowser1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Extras_FastInsert";
			this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.Text = "Extras_FastInsert";
			this.Load += new System.EventHandler(this.Extras_FastInsert_Load);
			this.ResizeEnd += new System.EventHandler(this.Extras_FastInsert_ResizeEnd);
			this.ResumeLayout(false);

	}
	#endregion
	}
}
