/*
 * Maps each meal-type extra of an item (iExtraType 4) to a meal code kept as a tblJoins row,
 * holding the pairs in two parallel lists. Fill loads the pairs, creates joins for extras without
 * a code, and then reloads. iMealCode and iExtraId look up one side from the other, filling the
 * lists on first use.
 */
using System;
using System.Data;
using System.Collections;

using EZMisc;
using EZdb;

namespace GarbeZa
{
	public class CMealsCodes
	{
		private CInfoToken _Token;
		private CMdb _mdb;
		public ArrayList lstExtraId;
		public ArrayList lstCodesId;
		public CMealsCodes(CInfoToken a_Token, CMdb a_mdb)
		{
			_Token = a_Token;
			_mdb = a_mdb;
		}
		public void Fill(short iItemId)
		{
			string s;
			DataSet ds;
			DataRow dr;
			CWebService ws = null;

			int iExtraId;
			int iMealCode;

			int iTmp = 0;
			int iEmptyIndex = 0;

			bool bReFill = false;

			if(lstExtraId == null)
			{
				lstExtraId = new ArrayList();
				lstCodesId = new ArrayList();
			}
			else
			{
				lstExtraId.Clear();
				lstCodesId.Clear();
			}
			// Rows are sorted by code descending, and the first row's code is where new numbering
			// continues.
			s = string.Format("select EX.iExtraId, case when J.iRightId is null then 0 else J.iRightId end as iMealCode from ItemExtrasPriceList as EX left join tblJoins as J on EX.iItemId = J.iItemId and EX.iExtraId = J.iLeftId and J.iJoinType = {1} where EX.iItemId = {0} and EX.iExtraType = 4 order by J.iRightId desc", iItemId, (int)EZdb.eJoinType_t.JoinRes2Extras2Meals);
			ds = _mdb.ds(s);
			for(int i = 0; i < ds.Tables[0].Rows.Count; i ++)
			{
				dr = ds.Tables[0].Rows[i];
				iExtraId = Convert.ToInt32(dr["iExtraId"]);
				iMealCode = Convert.ToInt32(dr["iMealCode"]);
				if(i == 0)
					iTmp = iMealCode;
				if(iEmptyIndex == 0 && iMealCode == 0)
				{
					if(ws == null)
					{
						ws = new CWebService(_Token);
					}
					CtblJoinLine oO = new CtblJoinLine();
					oO.bActive = true;
					oO.eJoinType = EZdb.eJoinType_t.JoinRes2Extras2Meals;
					oO.iItemId = iItemId;
					oO.iLeftId = iExtraId;
					// Each extra without a code gets the next number. Numbering starts at 4 when
					// the first row has no code; otherwise it continues past it, so 5 gives 6, 7.
					if(iTmp == 0)
						iTmp = 3;
					oO.iRightId = ++ iTmp;
					oO.mdb = _mdb;
					if(_Token.eAppMode == AppMode.OnLine)
					{
						oO.Service = ws;
					}
					oO.InsUpd();
					bReFill = true;
				}
				else
				{
					lstExtraId.Add(iExtraId);
					lstCodesId.Add(iMealCode);
				}
			}
			// Newly joined extras were left out of the lists, so Fill reruns to load them, after
			// starting replication in online mode.
			if(bReFill)
			{
				if(_Token.eAppMode == AppMode.OnLine)
				{
					CDoRepl.ReplOnDiferentThread(_Token);
				}
				Fill(iItemId);
			}
		}

		public int iMealCode(short iItemId, int iExtraId)
		{
			// The lists are filled only when null, so a later call with a different iItemId still
			// searches the earlier item's pairs; an unknown extra returns 0.
			if(lstExtraId == null)
			{
				this.Fill(iItemId);
			}
			int i = lstExtraId.IndexOf(iExtraId);
			if(i > -1)
			{
				return Convert.ToInt32(lstCodesId[i]);
			}
			return 0;
		}

		public short iExtraId(short iItemId, int iMealCode)
		{
			if(lstExtraId == null)
			{
				this.Fill(iItemId);
			}
			int i = lstCodesId.IndexOf(iMealCode);
			if(i > -1)
			{
				return Convert.ToInt16(lstExtraId[i]);
			}
			return 0;
		}
	}
}
