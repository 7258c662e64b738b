/*
 * Keeps a meal count per night index for one reservation line and saves it to the MealsPlan table.
 * It writes either with direct SQL or, once Service is set, through the service. The plan's
 * iItemId and iReservationsLineId are copied onto each line when saving. In text form, line fields
 * are joined by ^ and lines by ~, in an order that ToString and FromString share.
 */
using System;
using System.Collections;

using EZMisc;
using EZdb;
using EldeTro;

namespace GarbeZa
{
	public class CMealPlanLine
	{
		public short iItemId;
		public int iReservationsLineId;
		public short iIndex;
		public bool bActive = true;
		/// <summary>
		/// -1 marks a line with no meal count; InsUpd skips any line whose iMeals is negative.
		/// </summary>
		public int iMeals = -1;
		public eBoardBase_t eBoardBase;
		public int iPrevMeals;

		public bool bChangeLevel{
			get{
				return iMeals != iPrevMeals;}}
		public override string ToString()
		{
			string s = "";
			s = iItemId.ToString();
			s += "^" + iReservationsLineId.ToString();
			s += "^" + iIndex.ToString();
			s += "^" + (bActive?"1":"0");
			s += "^" + iMeals.ToString();
			s += "^" + ((int)eBoardBase).ToString();
			s += "^" + iPrevMeals.ToString();
			return s;
		}

		public void FromString(string sLine)
		{
			int i = 0;
			string[] ss;
			ss = sLine.Split(Convert.ToChar("^"));
			// Seven ^-separated fields are read in fixed order; a shorter line throws.
			iItemId = Convert.ToInt16(ss[i++]);
			iReservationsLineId = Convert.ToInt32(ss[i++]);
			iIndex = Convert.ToInt16(ss[i++]);
			bActive = Convert.ToInt32(ss[i++]) == 1;
			iMeals = Convert.ToInt32(ss[i++]);
			eBoardBase = (eBoardBase_t)Convert.ToInt32(ss[i++]);
			iPrevMeals = Convert.ToInt32(ss[i++]);
		}
	}
	public class CMealsPlan
	{
		private CInfoToken _Token;
		private CMdb _mdb;
		private CWebService _Service;
		public ArrayList lst;
		public short iItemId;
		public int iReservationsLineId;
		public DateTime dtStart;

		public CMealsPlan(CInfoToken a_Token, CMdb a_mdb)
		{
			_Token = a_Token;
			_mdb = a_mdb;
			lst = new ArrayList();
		}
		public CWebService Service{set{
		_Service = value;}}
		/// <summary>
		/// Every line is stamped with the plan's item and reservation line before saving. Locally,
		/// bRet is false if any write failed.
		/// </summary>
		public bool InsUpd()
		{
			bool bRet = true;
			if(_Service == null)
			{
				CMealPlanLine oMPL;
				string s;
				for(int i = 0; i < lst.Count; i ++)
				{
					oMPL = (CMealPlanLine)lst[i];
					if(oMPL.iMeals >= 0)
					{
						oMPL.iItemId = this.iItemId;
						oMPL.iReservationsLineId = this.iReservationsLineId;

						// Each index is looked up first, so an existing row is updated and a
						// missing one inserted.
						s = string.Format("select count(iItemId) from MealsPlan where iItemId = {0} and iReservationsLineId = {1} and iIndex = {2}",
							oMPL.iItemId, oMPL.iReservationsLineId, oMPL.iIndex);
						if(_mdb.ExecuteIntScalar(s) > 0)
						{
							s = string.Format("update MealsPlan set iMeals = {3}, bActive = {4} where iItemId = {0} and iReservationsLineId = {1} and iIndex = {2}",
								oMPL.iItemId, oMPL.iReservationsLineId, oMPL.iIndex, oMPL.iMeals, oMPL.bActive?1:0);
							// ExecuteSQL runs before the && test, so later lines are still written
							// after an earlier failure.
							bRet = _mdb.ExecuteSQL(s) && bRet;
						}
						else
						{
							s = string.Format("insert into MealsPlan (iItemId, iReservationsLineId, iIndex, iMeals, bActive) Values ({0}, {1}, {2}, {3}, {4})",
								oMPL.iItemId, oMPL.iReservationsLineId, oMPL.iIndex, oMPL.iMeals, oMPL.bActive?1:0);
							bRet = _mdb.ExecuteSQL(s) && bRet;
						}
					}
				}
			}
			else
			{
				CMealPlanLine oMPL;
				// Unlike the local path, the service path stops at the first call that returns 0
				// or less.
				for(int i = 0; bRet && i < lst.Count; i ++)
				{
					oMPL = (CMealPlanLine)lst[i];
					if(oMPL.iMeals >= 0)
					{
						oMPL.iItemId = this.iItemId;
						oMPL.iReservationsLineId = this.iReservationsLineId;

						bRet = _Service.InsUpdMealsPlan(oMPL.iItemId, oMPL.iReservationsLineId, oMPL.iIndex, oMPL.iMeals, oMPL.bActive) > 0;
					}
				}
			}
			return bRet;
		}

		public override string ToString()
		{
			string s = "";

			for(int i = 0; i < lst.Count; i ++)
			{
				CMealPlanLine oMPL = (CMealPlanLine)lst[i];
				if(i > 0)
				{
					s += "~";
				}
				s += oMPL.ToString();
			}

			return s;
		}

		/// <summary>
		/// Replaces the list. An empty string produces an empty list.
		/// </summary>
		public void FromString(string s)
		{
			string[] ss;
			ss = s.Split(Convert.ToChar("~"));

			lst = new ArrayList();
			// Splitting empty text still yields one empty part, so returning here avoids parsing
			// it as a line.
			if(s.Length == 0) return;
			for(int i = 0; i < ss.Length; i ++)
			{
				CMealPlanLine oMPL = new CMealPlanLine();
				oMPL.FromString(ss[i]);
				lst.Add(oMPL);
			}
		}
	}
}
