/*
 * CResNightPrice stores one night's occupancy, price and board basis for a reservation line, and
 * CResNightPriceList holds the nights of that line. LoadFromDB reads the active ResNightPrice
 * rows. UpdateDB either saves each night with SQL when no service is set, or serializes the whole
 * list and sends it in one service call. In text form a night's fields are joined by ^ and nights
 * by ~, so ToString and FromString must keep the same field order.
 */
using System;
using System.Collections;
using System.Data;

using EZMisc;
using EZdb;
using EldeTro;

namespace GarbeZa
{
	public class CResNightPrice
	{
		public short iItemId;
		public int iReservationsLineId;
		public int iOrderId;
		public short iResLineId;
		/// <summary>
		/// Defaults to -1; the value 0 has a special role when saving locally.
		/// </summary>
		public short iIndex = -1;
		public short iAdults;
		public short iChilds;
		public short iInfants;
		public decimal cPrice;
		public bool bActive = true;
		public eBoardBase_t eBoardBase;

		/// <summary>
		/// Writes only when no service is given; with a service it returns true without touching
		/// the database.
		/// </summary>
		public bool UpdateDB(CMdb _mdb, CWebService _Service)
		{
			bool bRet = true;
			if(_Service == null)
			{
				string sQuery;
				sQuery = string.Format(@"select count(iReservationsLineId) from ResNightPrice where iItemId = {0} and iReservationsLineId = {1} and iNightIndex = {2}",
					iItemId, iReservationsLineId, iIndex);
				if(_mdb.ExecuteIntScalar(sQuery) > 0)
				{
					// Updating an existing night 0 first marks every night of the line inactive,
					// so nights not rewritten afterwards stay inactive. Night 0 therefore has to
					// be saved before the others.
					if(iIndex == 0)
					{
						sQuery = string.Format(@"Update ResNightPrice set bActive=0 where iItemId={0} and iReservationsLineId={1}", iItemId, iReservationsLineId);
						bRet = _mdb.ExecuteSQL(sQuery);
					}
					sQuery = string.Format(@"Update ResNightPrice set iAdults={3}, iChilds={4}, iInfants={5}, cPrice={6}, bActive={7}, iBoardBase = {8} where iItemId = {0} and iReservationsLineId = {1} and iNightIndex = {2}",
						iItemId, iReservationsLineId, iIndex, iAdults, iChilds, iInfants, cPrice, bActive?1:0, (int)eBoardBase);
				}
				else
				{
					sQuery = string.Format(@"insert into ResNightPrice (iItemId, iReservationsLineId, iNightIndex, iAdults, iChilds, iInfants, cPrice, bActive, iBoardBase) VALUES({0},{1},{2},{3},{4},{5},{6},{7}, {8})",
						iItemId, iReservationsLineId, iIndex, iAdults, iChilds, iInfants, cPrice, bActive?1:0, (int)eBoardBase);
				}
				// Inactive nights are neither inserted nor updated, although the deactivation
				// above has already run for night 0.
				if(bActive)
				{
					bRet = _mdb.ExecuteSQL(sQuery);
				}
			}
			return bRet;
		}

		public override string ToString()
		{
			string s = "";
			s += iItemId.ToString();
			s += "^" + iReservationsLineId.ToString();
			s += "^" + iOrderId.ToString();
			s += "^" + iResLineId.ToString();
			s += "^" + iIndex.ToString();
			s += "^" + iAdults.ToString();
			s += "^" + iChilds.ToString();
			s += "^" + iInfants.ToString();
			s += "^" + cPrice.ToString();
			// The bool is written as True or False, which Convert.ToBoolean reads back; the board
			// basis is written as a number.
			s += "^" + bActive.ToString();
			s += "^" + ((short)eBoardBase).ToString();
			return s;
		}

		/// <summary>
		/// Eleven fields are expected in ToString's order; the result is always true, and a
		/// malformed string throws.
		/// </summary>
		public bool FromString(string s)
		{
			bool bRet = true;
			int i = 0;

			string[] ss = s.Split(Convert.ToChar("^"));

			iItemId = Convert.ToInt16(ss[i++]);
			iReservationsLineId = Convert.ToInt32(ss[i++]);
			iOrderId = Convert.ToInt32(ss[i++]);
			iResLineId = Convert.ToInt16(ss[i++]);
			iIndex = Convert.ToInt16(ss[i++]);
			iAdults = Convert.ToInt16(ss[i++]);
			iChilds = Convert.ToInt16(ss[i++]);
			iInfants = Convert.ToInt16(ss[i++]);
			cPrice = Convert.ToDecimal(ss[i++]);
			bActive = Convert.ToBoolean(ss[i++]);
			eBoardBase = (eBoardBase_t)Convert.ToInt16(ss[i++]);
			return bRet;
		}
	}

	public class CResNightPriceList
	{
		CMdb _mdb;
		CWebService _Service;
		public ArrayList lst;

		public CResNightPriceList(CMdb a_mdb, CWebService a_Service)
		{
			_mdb = a_mdb;
			_Service = a_Service;
		}
		public CWebService Service{set{
		_Service = value;}}
		/// <summary>
		/// Compares each night's adults, children and infants with the first night's; an empty list
		/// counts as all the same.
		/// </summary>
		public bool bAllSamePersons
		{
			get
			{
				int iAdults = 0;
				int iChilds = 0;
				int iInfants = 0;
				CResNightPrice oRNPL;
				bool bAllSame = true;
				for(int i = 0; bAllSame && i < lst.Count; i ++)
				{
					oRNPL = (CResNightPrice)lst[i];
					if(i == 0)
					{
						iAdults = oRNPL.iAdults;
						iChilds = oRNPL.iChilds;
						iInfants = oRNPL.iInfants;
					}
					if(iAdults != oRNPL.iAdults || iChilds != oRNPL.iChilds || iInfants != oRNPL.iInfants)
					{
						bAllSame = false;
					}
				}
				return bAllSame;
			}
		}
		public bool LoadFromDB(CInfoToken _Token, short iItemId, int iReservationsLineId)
		{
			bool bRet = true;
			string sQuery;

			DataSet ds;
			DataRow dr;
			int i;

			CResNightPrice oRNPL = null;

			if(lst == null)
			{
				lst = new ArrayList();
			}
			else
			{
				lst.Clear();
			}

			// Only active rows are loaded, so nights saved as inactive drop out of the list;
			// iOrderId and iResLineId stay 0.
			sQuery = string.Format(@"select * from ResNightPrice where iItemId = {0} and iReservationsLineId = {1} and bActive = 1",
				iItemId, iReservationsLineId);
			ds = _mdb.ds(sQuery);

			for(i = 0; i < ds.Tables[0].Rows.Count; i ++)
			{
				dr = ds.Tables[0].Rows[i];

				oRNPL = new CResNightPrice();
				oRNPL.iItemId = iItemId;
				oRNPL.iReservationsLineId = iReservationsLineId;
				oRNPL.iIndex = Convert.ToInt16(dr["iNightIndex"]);
				oRNPL.iAdults = Convert.ToInt16(dr["iAdults"]);
				oRNPL.iChilds = Convert.ToInt16(dr["iChilds"]);
				oRNPL.iInfants = Convert.ToInt16(dr["iInfants"]);
				try
				{
					// A null or absent iBoardBase column falls back to NotSet_ByPriceLevel.
					oRNPL.eBoardBase = (eBoardBase_t)Convert.ToInt32(dr["iBoardBase"]);
				}
				catch
				{
					oRNPL.eBoardBase = eBoardBase_t.NotSet_ByPriceLevel;
				}
				oRNPL.cPrice = Convert.ToDecimal(dr["cPrice"]);
				oRNPL.bActive = true;

				lst.Add(oRNPL);
			}

			return bRet;
		}
		public bool UpdateDB(short iItemId, int iReservationsLineId, int iOrderId, short iResLineId)
		{
			bool bRet = true;

			CResNightPrice oRNPL = null;
			try
			{
				if(_Service == null)
				{
					// The local path ignores the key parameters and uses each night's own keys,
					// stopping at the first failed night.
					for(int i = 0; bRet && lst != null && i < lst.Count; i ++)
					{
						oRNPL = (CResNightPrice)lst[i];
						bRet = oRNPL.UpdateDB(_mdb, _Service);
					}
				}
				else
				{
					string s = "";
					if(lst != null && lst.Count > 0)
					{
						for(int i = 0; bRet && lst != null && i < lst.Count; i ++)
						{
							oRNPL = (CResNightPrice)lst[i];
							// The service path stamps the given keys onto every night before
							// serializing it.
							oRNPL.iItemId = iItemId;
							oRNPL.iReservationsLineId = iReservationsLineId;
							oRNPL.iOrderId = iOrderId;
							oRNPL.iResLineId = iResLineId;
							s += (i > 0?"~":"") + oRNPL.ToString();
						}
					}
					else
					{
						// With no nights, one inactive night 0 carrying the keys is sent, so the
						// service still receives a record for the reservation line.
						oRNPL = new CResNightPrice();
						oRNPL.bActive = false;
						oRNPL.iItemId = iItemId;
						oRNPL.iReservationsLineId = iReservationsLineId;
						oRNPL.iOrderId = iOrderId;
						oRNPL.iResLineId = 0;
						oRNPL.iIndex = 0;
						s = oRNPL.ToString();
					}
					int iRet;
					// A positive return from the service counts as success.
					iRet = _Service.InsUpd_ResNightPrice(iItemId, s);
					bRet = iRet > 0;
				}
			}
			catch(Exception e)
			{
				// Any exception is logged and reported as false instead of being thrown.
				CLogger.LogErr("CResNightPrice.UpdateDB", e);
				bRet = false;
			}
			return bRet;
		}

		public override string ToString()
		{
			string s = "";
			CResNightPrice oRNPL = null;
			for(int i = 0; lst != null && i < lst.Count; i ++)
			{
				oRNPL = (CResNightPrice)lst[i];
				if(s.Length > 0)
				{
					s += "~";
				}
				s += oRNPL.ToString();
			}
			return s;
		}

		public bool FromString(string s)
		{
			bool bRet = true;
			string[] ss = s.Split(Convert.ToChar("~"));
			if(lst == null)
			{
				lst = new ArrayList();
			}
			else
			{
				lst.Clear();
			}
			// Empty text gives an empty list instead of one night parsed from an empty string.
			for(int i = 0; s.Length > 0 && i < ss.Length; i ++)
			{
				CResNightPrice oRNPL = new CResNightPrice();
				oRNPL.FromString(ss[i]);
				lst.Add(oRNPL);
			}
			return bRet;
		}

		/// <summary>
		/// Sums all night prices, giving 0 for a null or empty list; nights of 100, 120 and 120
		/// give 340.
		/// </summary>
		public decimal cPrice
		{
			get
			{
				CResNightPrice oRNPL = null;
				decimal cRet = 0;
				for(int i = 0; lst != null && i < lst.Count; i ++)
				{
					oRNPL = (CResNightPrice)lst[i];
					cRet += oRNPL.cPrice;
				}
				return cRet;
			}
		}
	}
}
