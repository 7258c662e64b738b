/*
 * Describes one reservation line of a rooming list, with flags that choose what InsUpd saves. In
 * local mode InsUpd builds a CSubItem from the fields and passes it, with a stored multi-statement
 * query, to CMakeRes.InsUpdResLine. It then inserts or updates the RoomingList row. In other modes
 * the same steps go through service calls, followed by the night prices held as text in
 * sNightPrice. A reservation line id of -99 marks a new line, and the id produced by the
 * reservation step is copied back before the rooming list step uses it.
 */
using System;

using System.Xml.Serialization;

using EZMisc;
using EZdb;

namespace GarbeZa
{
	public class CRoomingListLine
	{
		public short iLineStatus = (short)eLineStatus_t.Active_1;
		public short iItemId;
		public int iReservationsLineId;
		public int iSubItemId;
		public short iResLineId;
		public short iRoomId;
		public string sClientName = "";
		public bool bCoupon;
		public bool bBlock;
		public eNoVat_t eNoVat;
		public short iAdults;
		public short iChilds;
		public short iInfants;
		public bool bStaff = false;
		public string sRemark = "";
		public string sOperationRemark = "";
		public decimal cPrice;
		public decimal cUnitPrice;
		public decimal cDiscount;
		/// <summary>
		/// bResNeedUpdate selects the reservation line write and bRoomingListNeedUpdate the
		/// RoomingList write; either can run alone.
		/// </summary>
		public bool bResNeedUpdate;
		public bool bRoomingListNeedUpdate;
		public string sSubItemName;
		public string sRoomName;
		public DateTime dtStart;
		public DateTime dtEnd;
		public short iRoomStatus;
		public int iClientId = 0;
		public string sCheckInTime = "";
		public string sCheckOutTime = "";
		public eBoardBase_t eBoardBase;
		/// <summary>
		/// Serialized CResNightPriceList text, used only when bNightPrice is set and the mode is
		/// not local.
		/// </summary>
		public string sNightPrice = "";
		public bool bNightPrice = false;
		public bool bPaid;

		public bool InsUpd(CInfoToken _Token, CMdb _mdb, CWebService _Service, int iOrderId, eOrderLineType_t _eLineType)
		{
			bool bRet = true;
			int iRet = 0;
			
			try
			{

			if(_Token.eAppMode == AppMode.eLocalMode)
			{
			if(bResNeedUpdate)
			{
				// The named query is loaded, its remarks are stripped and its placeholders filled,
				// and it is then split on ~ into separate statements for InsUpdResLine.
				string sQuery = _mdb.SQLQuery(ModuleRes.UpdReservationName);
				sQuery = _mdb.RemoveRemarks(sQuery);
				sQuery = sQuery.Replace("@iLineType", ((int)_eLineType).ToString());
				sQuery = sQuery.Replace("@iItemId", iItemId.ToString());
				sQuery = sQuery.Replace("@iOrderId", iOrderId.ToString());
				sQuery = sQuery.Replace("@dtRepl", dt.Now().ToString("yyyy-MM-dd HH:mm:ss"));
				sQuery = sQuery.Replace("@dtCreated", dt.Now().ToString("yyyy-MM-dd HH:mm:ss"));
				sQuery = sQuery.Replace("@dtUpdate", dt.Now().ToString("yyyy-MM-dd HH:mm:ss"));
				sQuery = sQuery.Replace("@iCreatedBy", _Token.iCurrUserId.ToString());
				sQuery = sQuery.Replace("@iUpdateBy", _Token.iCurrUserId.ToString());

				string[] ss = sQuery.Split(Convert.ToChar("~"));

				CSubItem oSI = new CSubItem();
				// A new line (-99) is written with id 0, and the id assigned by the write is
				// copied back afterwards.
				oSI.iLineId = iReservationsLineId == -99?0:iReservationsLineId;
				oSI.iResLineId = iResLineId;
				oSI.iItemId = iItemId;
				oSI.iSubItemId = iSubItemId;
				oSI.iLineStatus = iLineStatus;
				oSI.iRoomId = iRoomId;
				oSI.bCoupon = bCoupon;
				oSI.bBlock = bBlock;
				oSI.dtStart = dtStart;
				oSI.dtEnd = dtEnd;
				oSI.cUnitPrice = cUnitPrice;
				oSI.cDiscount = cDiscount;
				oSI.cPrice = cPrice;
				oSI.iAdults = iAdults;
				oSI.iChilds = iChilds;
				oSI.iInfants = iInfants;
				oSI.iClientId = iClientId;
				oSI.iRoomStatus = iRoomStatus;
				oSI.iChangeLevel = 1;
				oSI.sRemark = sRemark;
				oSI.sOperationRemark = sOperationRemark;
				oSI.eBoardBase = eBoardBase;
				oSI.sCheckInTime = sCheckInTime;
				oSI.sCheckOutTime = sCheckOutTime;

				// The last argument is true when the HasMidaLia bit is set in the license type.
				bRet = CMakeRes.InsUpdResLine(_Token, _mdb, oSI, iItemId, iOrderId, ss,
					(_Token.iLicenseType & (int)eLicenseType_t.HasMidaLia) > 0);

				if(iReservationsLineId == -99)
				{
					iReservationsLineId = oSI.iLineId;
				}
			}
			// Runs after the reservation write, so a new line already carries its real id here.
			if(bRoomingListNeedUpdate)
			{
				string s;
				// Single quotes are doubled so the client name stays inside its quoted literal; a
				// null name becomes empty.
				string sSafeClientName = (sClientName ?? "").Replace("'", "''");
				s = string.Format("select count(iItemId) from RoomingList where iItemId = {0} and iReservationsLineId = {1}",
					iItemId, iReservationsLineId);
				// No row for the line yet means insert, otherwise update; dtRepl takes the current
				// local time.
				if(_mdb.ExecuteIntScalar(s) == 0)
				{
					s = string.Format("insert into RoomingList (iItemId, iReservationsLineId, sClientName, bStaff, iNoVat, dtRepl) values({0}, {1}, '{2}', {3}, {4}, '{5}')",
						iItemId, iReservationsLineId, sSafeClientName, bStaff?1:0, (int)this.eNoVat, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
				}
				else
				{
					s = string.Format("update RoomingList set sClientName = '{2}', bStaff = {3}, iNoVat = {4}, dtRepl = '{5}' where iItemId = {0} and iReservationsLineId = {1}",
						iItemId, iReservationsLineId, sSafeClientName, bStaff?1:0, (int)this.eNoVat, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
				}
				// This result replaces the reservation write's, so bRet reflects only the last
				// step run.
				bRet = _mdb.ExecuteSQL(s);
			}
			}
			else
			{
				if(bResNeedUpdate)
				{
					CSubItem oSI = new CSubItem();
					oSI.iLineId = iReservationsLineId;
					oSI.iResLineId = iResLineId;
					oSI.iItemId = iItemId;
					oSI.iSubItemId = iSubItemId;
					oSI.iLineStatus = iLineStatus;
					oSI.iRoomId = iRoomId;
					oSI.bCoupon = bCoupon;
					oSI.bBlock = bBlock;
					oSI.dtStart = dtStart;
					oSI.dtEnd = dtEnd;
					oSI.cUnitPrice = cUnitPrice;
					oSI.cDiscount = cDiscount;
					oSI.cPrice = cPrice;
					oSI.iAdults = iAdults;
					oSI.iChilds = iChilds;
					oSI.iInfants = iInfants;
					oSI.iClientId = iClientId;
					oSI.iRoomStatus = iRoomStatus;
					oSI.iChangeLevel = 1;
					oSI.sRemark = sRemark;
					oSI.sOperationRemark = sOperationRemark;
					oSI.eBoardBase = eBoardBase;
					oSI.sCheckInTime = sCheckInTime;
					oSI.sCheckOutTime = sCheckOutTime;
					int iMidaLiaStatus = (_Token.iLicenseType & (int)eLicenseType_t.HasMidaLia);
					if(oSI.iChangeLevel > 0)
					{
						bool bIsPackage = true;
						iRet = _Service.UpdResLine(_Token.iCurrUserId, iItemId, oSI.iChangeLevel, iMidaLiaStatus > 0, iOrderId, _eLineType,
							iLineStatus, oSI.iSubItemId, oSI.iLineId, oSI.dtStart, oSI.dtEnd, oSI.iAdults, oSI.iChilds, oSI.iInfants, 
							oSI.cPrice, oSI.cMidaliaCommission, oSI.bCoupon, oSI.iResLineId, oSI.iClientId, 
							oSI.cUnitPrice, oSI.cDiscount, oSI.sRemark, oSI.iRoomId, oSI.iRoomStatus, oSI.sCheckInTime, oSI.sCheckOutTime, bIsPackage, oSI.sOperationRemark);
						// The service returns a positive value on success; for a new line, that
						// value is the new reservation line id.
						bRet = iRet > 0;
						if(bRet)
						{
							if(iReservationsLineId == -99)
							{
								iReservationsLineId = oSI.iLineId = iRet;
							}
							// The result of this call is not used, so bRet depends only on
							// UpdResLine.
							_Service.UpdReservationLinesExt(iItemId, oSI.iLineId, iOrderId, (short)_eLineType, oSI.iResLineId, oSI.iPackageId, oSI.bBlock, (short)oSI.eBoardBase);
						}
					}
				}
				if(bRoomingListNeedUpdate)
				{
					// bRet is overwritten again, so the reported result is the last step's, not
					// all of them.
					iRet = _Service.InsUpdRoomingList(iItemId, iReservationsLineId, sClientName, bStaff, (short)eNoVat);
					bRet = iRet > 0;
				}

				if(bNightPrice)
				{
					CResNightPriceList ResNightPriceList = new CResNightPriceList(_mdb, _Service);
					// Empty text leaves the list unset, and UpdateDB then sends one inactive
					// placeholder night for the line.
					if(sNightPrice.Length > 0)
					{
						ResNightPriceList.FromString(sNightPrice);
					}
					ResNightPriceList.Service = _Service;
					bRet = ResNightPriceList.UpdateDB(iItemId, iReservationsLineId, iOrderId, iResLineId);
				}
			}
			}
			catch(Exception e)
			{
				// Any exception from either mode is logged and turned into false.
				CLogger.LogErr("CRoomingListLine.InsUpd", e);
				bRet = false;
			}
			return bRet;
		}
	}
}
