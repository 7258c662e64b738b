/*
 * Builds a room-cleaning report for one day or a seven-day week. Fill normalises the date and
 * calls Init when the item, branch or period changes; Init loads rooms, sub-items, clean times,
 * cleanable activities, clean types and workers, and sizes each room's day list. Fill then resets
 * every day with SetAllClean and layers data in a fixed order: cleaning lines, out-of-order
 * blocks, reception actions, guest reservations (daily only), then auto, activity and manual
 * cleanings, each writing over the one before. Every room is found through a dicKey string.
 * Setting a day's iCleanId calls back into GetCleanTime, so the clean-time map must be loaded by
 * Init first.
 */
using EldeTro;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace GalvaRix
{


	public class CRptCleanings
	{
		BCDBInterface _DBInterface;

		public CRptCleanings(BCDBInterface DBInterface)
		{
			this._DBInterface = DBInterface;
		}

		/// <summary>
		/// Start of the report period, with the time stripped by Fill; the 2001 value is only the
		/// state before the first Fill.
		/// </summary>
		System.DateTime _dtDate = new System.DateTime(2001, 1, 1);
		System.DateTime _dtStart
		{
			get
			{
				return _dtDate;
			}
		}
		/// <summary>
		/// Exclusive end of the period: Weekly adds 7 days, any other period adds 1, so a weekly
		/// report starting on a Monday ends at the start of the next Monday.
		/// </summary>
		System.DateTime _dtEnd
		{
			get
			{
				return _dtDate.AddDays(_ePeriod == ePeriod_t.Weekly ? 7 : 1);
			}
		}
		short _iItemId;
		CWhoAmI _WhoAmI;
		short _iItemBranchId;
		ePeriod_t _ePeriod;

		/// <summary>
		/// Effective flag, recomputed in every Init; _bItemMarkCleanRooms below holds the raw item
		/// parameter it is derived from.
		/// </summary>
		bool _bMarkCleanRooms;
		public bool bShowRoomCleanIcon
		{
			get
			{
				return _bMarkCleanRooms;
			}
		}

		bool _bItemMarkCleanRooms;

		/// <summary>
		/// One entry per cleanable room or activity, keyed by dicKey; each entry's days list is
		/// indexed by the day offset from _dtDate.
		/// </summary>
		Dictionary<string, CRoomCleaningInfo> _dicRooms = new Dictionary<string, CRoomCleaningInfo>();
		public List<CRoomCleaningInfo> lstRooms
		{
			get
			{
				return _dicRooms.Values.ToList<CRoomCleaningInfo>();
			}
		}
		public Dictionary<int, string> _dicCleanings;
		public Dictionary<int, CSubItem> _dicSubItems = new Dictionary<int, CSubItem>();
		/// <summary>
		/// Maps a room id to its sub-item so that sources carrying only a room id can build a
		/// dicKey; an unknown room makes the lookup throw, the throw is swallowed, and sub-item 0
		/// is used.
		/// </summary>
		Dictionary<short, int> _dicRoomId_iSubItemId = new Dictionary<short, int>();

		Dictionary<int, string> _dicServiceWorkers;

		/// <summary>
		/// Sets today's clean state from cleaning lines. Rows come oldest first, so newer lines for
		/// the same room are applied later and overwrite the older ones. Only days[0] is touched,
		/// so this is meaningful only for the first day of the period.
		/// </summary>
		void MarkCleanRooms(short iItemId, short iItemBranchId)
		{
			// Sorting by date and then by status means that for two lines with the same date, the
			// higher status is applied last and wins; lines whose key is not in _dicRooms are
			// ignored.
			DataTable dt = _DBInterface.dsCleaningsLines(_iItemId).Tables[0];
			DataView dw = dt.DefaultView;
			dw.Sort = "dtDate, iLineStatus";
			foreach (DataRowView dr in dw)
			{
				short _iItemId = System.Convert.ToInt16(dr["iItemId"]);
				short iRoomId = System.Convert.ToInt16(dr["iRoomId"]);
				short iLineStatus = System.Convert.ToInt16(dr["iLineStatus"]);
				System.DateTime dtDate = System.Convert.ToDateTime(dr["dtDate"]);
				short iCleanId = System.Convert.ToInt16((dr["iCleanId"]));

				int iSubItemId = 0;
				if (iRoomId > 0)
				{
					try
					{
						iSubItemId = _dicRoomId_iSubItemId[iRoomId];
					}
					catch { }
				}

				string sDicKey = dicKey(eCleanRoomType_t.Reg, _iItemId, iSubItemId, iRoomId);

				if (_dicRooms.ContainsKey(sDicKey))
				{
					CRoomCleaningInfo ri = _dicRooms[sDicKey];
					ri.days[0].bClean = iLineStatus > 0;
					ri.days[0].dtCleanDate = dtDate;
					ri.days[0].iCleanId = iCleanId;
				}
			}
		}

		/// <summary>
		/// Returns false if any step throws; whatever was written before the throw stays in place
		/// and the later layers are skipped, so callers should treat a false result as a partial
		/// report.
		/// </summary>
		public bool Fill(short iItemId, short iItemBranchId, ePeriod_t ePeriod, System.DateTime dtDate)
		{
			bool bOk = true;
			try
			{
				//strip hour off date
				_dtDate = System.Convert.ToDateTime(dtDate.ToShortDateString());

				// A change of date alone does not reload rooms; it only triggers the reset and
				// refill below.
				if (_iItemId != iItemId || _iItemBranchId != iItemBranchId || _ePeriod != ePeriod)
					Init(iItemId, iItemBranchId, ePeriod, _dtDate);

				// Every day starts clean with no reservation, and the later layers mark exceptions
				// on top of that.
				SetAllClean();

				if (_bItemMarkCleanRooms)
					MarkCleanRooms(_iItemId, _iItemBranchId);

				CRoomCleaningInfo ri;
				DataView dwReservations = _DBInterface.dsReservations(_iItemId, _dtStart, _dtEnd).Tables[0].DefaultView;
				// Rows with a negative order id are the blocks that set bOOO below; the same view
				// is refiltered for guest reservations further down.
				dwReservations.RowFilter = "iOrderId < 0";
				short iItemId_l, iRoomId_l;
				int iSubItemId_l, iDaysCount;
				//OOO
				foreach (DataRowView dr in dwReservations)
				{
					iItemId_l = Convert.ToInt16(dr["iItemId"]);
					iRoomId_l = Convert.ToInt16(dr["iRoomId"]);
					iSubItemId_l = Convert.ToInt32(dr["iSubItemId"]);

					string sDicKey = dicKey(eCleanRoomType_t.Reg, iItemId_l, iSubItemId_l, iRoomId_l);

					if (_dicRooms.ContainsKey(sDicKey))
					{
						ri = _dicRooms[sDicKey];
						DateTime dtStart_l = Convert.ToDateTime(dr["dtStart"]);
						DateTime dtEnd_l = Convert.ToDateTime(dr["dtEnd"]);

						// Clamps the block to the report window: a block that starts three days
						// before a weekly window and ends at window start plus two days flags days
						// 0 and 1, since the end is exclusive.
						if (dtStart_l < _dtStart)
							dtStart_l = _dtStart;
						if (dtEnd_l > _dtEnd)
							dtEnd_l = _dtEnd;


						for (DateTime _dtDate_l = dtStart_l; _dtDate_l < dtEnd_l; _dtDate_l = _dtDate_l.AddDays(1))
						{
							// Converts the date to an index into days; the bounds check drops
							// dates outside the list, such as later dates in a one-slot daily
							// report.
							iDaysCount = (_dtDate_l - _dtDate).Days;
							if (iDaysCount >= 0 && iDaysCount < ri.days.Count)
								ri.days[iDaysCount].bOOO = true;
						}
					}
				}

				//Update lastAction from reception info 
				DataTable dtRoomReceptionInfo = _DBInterface.dsRoomReceptionInfo(_iItemId).Tables[0];
				// Reception actions adjust only day 0, after the cleaning lines and using their
				// dtCleanDate as the point to compare against.
				foreach (DataRow dr in dtRoomReceptionInfo.Rows)
				{
					short _iItemId = System.Convert.ToInt16(dr["iItemId"]);
					iRoomId_l = System.Convert.ToInt16(dr["iRoomId"]);
					iSubItemId_l = 0;
					if (iRoomId_l > 0)
					{
						try
						{
							iSubItemId_l = _dicRoomId_iSubItemId[iRoomId_l];
						}
						catch { }
					}
					string sDicKey = dicKey(eCleanRoomType_t.Reg, _iItemId, iSubItemId_l, iRoomId_l);

					if (_dicRooms.ContainsKey(sDicKey))
					{
						ri = _dicRooms[sDicKey];
						int iLastAction;
						DateTime dtMarkClean, dtCheckIn, dtCheckOut;
						// Each column is parsed on its own; a missing or invalid value falls back
						// to 0 or to the 2001 sentinel, which compares older than any real
						// timestamp.
						try
						{
							iLastAction = System.Convert.ToInt32(dr["iLastAction"]);
						}
						catch
						{
							iLastAction = 0;
						}
						try
						{
							dtMarkClean = System.Convert.ToDateTime(dr["dtMarkClean"]);
						}
						catch
						{
							dtMarkClean = new System.DateTime(2001, 1, 1);
						}
						try
						{
							dtCheckIn = System.Convert.ToDateTime(dr["dtCheckIn"]);
						}
						catch
						{
							dtCheckIn = new System.DateTime(2001, 1, 1);
						}
						try
						{
							dtCheckOut = System.Convert.ToDateTime(dr["dtCheckOut"]);
						}
						catch
						{
							dtCheckOut = new System.DateTime(2001, 1, 1);
						}

						// Code 90 sets clean only when the mark time is newer than the
						// cleaning-line date, the check-in and the check-out; code 9 sets not
						// clean when the check-out is newer; code 91 sets not clean when the mark
						// time is newer. Any other code leaves bClean unchanged. With no cleaning
						// line, dtCleanDate is still the 2001 sentinel, so any real check-out
						// under code 9 marks the room not clean.
						if (iLastAction == 90 && dtMarkClean > ri.days[0].dtCleanDate && dtMarkClean > dtCheckIn && dtMarkClean > dtCheckOut)
							ri.days[0].bClean = true;
						else if (iLastAction == 9 && dtCheckOut > ri.days[0].dtCleanDate)
							ri.days[0].bClean = false;
						else if (iLastAction == 91 && dtMarkClean > ri.days[0].dtCleanDate)
							ri.days[0].bClean = false;

						// Set whatever the action code is, from the mark time alone.
						ri.days[0].bIsMarkedClean = dtMarkClean > dtCheckIn && dtMarkClean > dtCheckOut;
					}
				}

				if (_ePeriod == ePeriod_t.Daily)
				{
					//reservations

					//Get reservations line iPerson
					Dictionary<string, Tuple<short, short, short>> dicResrvVistCount =
						new Dictionary<string, Tuple<short, short, short>>();

					// Collects occupant counts per reservation line under the key "item~line". Any
					// exception, including Add on a duplicate key, stops filling the map and is
					// swallowed, so the remaining reservations keep their own counts.
					try
					{
						var dsNightPrice = _DBInterface.dsNightPrice(_iItemId, _dtDate);
						DataView dvNightPrice = dsNightPrice.Tables[0].DefaultView;

						foreach (DataRow drNightPrice in dsNightPrice.Tables[0].Rows)
						{
							// This assigns the method's iItemId parameter, which is used
							// afterwards in the count lookup and in the auto, activity and manual
							// cleaning queries.
							iItemId = System.Convert.ToInt16(drNightPrice["iItemId"]);
							int iReservationsLineId = System.Convert.ToInt32(drNightPrice["iReservationsLineId"]);
							short iAdults = System.Convert.ToInt16(drNightPrice["iAdults"]);
							short iChilds = System.Convert.ToInt16(drNightPrice["iChilds"]);
							short iInfants = 0;
							try
							{
								iInfants = System.Convert.ToInt16(drNightPrice["iInfants"]);
							}
							catch { }

							Tuple<short, short, short> _t = new Tuple<short, short, short>(iAdults, iChilds, iInfants);
							dicResrvVistCount.Add(string.Format("{0}~{1}", iItemId, iReservationsLineId), _t);
						}
					}
					catch (System.Exception e)
					{
					}

					dwReservations.RowFilter = "iOrderId > 0";
					// Rows with a room are processed before rows with room 0, so reservations
					// without a room only fill rooms that have not already taken a reservation
					// line.
					dwReservations.Sort = "iRoomId desc";//first check meal reservations
					foreach (DataRowView dr in dwReservations)
					{
						iItemId_l = Convert.ToInt16(dr["iItemId"]);
						iRoomId_l = Convert.ToInt16(dr["iRoomId"]);
						iSubItemId_l = Convert.ToInt32(dr["iSubItemId"]);
						ri = null;

						// An assigned room or a dorm sub-item gives a direct key; otherwise the
						// first room of the same sub-item with no reservation line on day 0 is
						// used, in dictionary order. A sub-item id missing from _dicSubItems
						// throws, and Fill returns false.
						if (iRoomId_l > 0 || _dicSubItems[iSubItemId_l].bDorm == true)
						{
							string sKey = dicKey(eCleanRoomType_t.Reg, iItemId_l, iSubItemId_l, iRoomId_l);
							if (_dicRooms.ContainsKey(sKey))
								ri = _dicRooms[sKey];
						}
						else
						{
							foreach (CRoomCleaningInfo _ri in _dicRooms.Values)
							{
								if (ri == null && _ri.days[0].iReservationsLineId == 0 && _ri.iSubItemId == iSubItemId_l)
									ri = _ri;
							}

						}

						if (ri != null)
						{
							DateTime dtStart_l = Convert.ToDateTime(dr["dtStart"]);
							DateTime dtEnd_l = Convert.ToDateTime(dr["dtEnd"]);
							// Matches when the period date falls within the stay's start and end
							// dates inclusive, or when the row is a day use (end before start)
							// that starts on that date.
							if ((dtStart_l.Date <= _dtDate && _dtDate <= dtEnd_l.Date) || (dtEnd_l < dtStart_l && dtStart_l.Date == _dtDate))
							{
								int iReservationsLineId = Convert.ToInt32(dr["iLineId"]);
								// A day use sets only this flag; the counts, remark and nights are
								// left at their reset values.
								ri.days[0].bDayUse = dtEnd_l < dtStart_l;
								if (!ri.days[0].bDayUse)
								{

									short iAdults = Convert.ToInt16(dr["iAdults"]);
									short iChilds = Convert.ToInt16(dr["iChilds"]);
									short iInfants = 0;

									try
									{
										// Counts from the night-price map take precedence over the
										// reservation row's own columns when a matching entry
										// exists.
										if (dicResrvVistCount.ContainsKey(string.Format("{0}~{1}", iItemId, iReservationsLineId)))
										{
											iAdults = dicResrvVistCount[string.Format("{0}~{1}", iItemId, iReservationsLineId)].Item1;
											iChilds = dicResrvVistCount[string.Format("{0}~{1}", iItemId, iReservationsLineId)].Item2;
											iInfants = dicResrvVistCount[string.Format("{0}~{1}", iItemId, iReservationsLineId)].Item3;
										}
									}
									catch
									{
									}

									ri.days[0].iReservationsLineId = iReservationsLineId;
									ri.days[0].iAdults = iAdults;
									ri.days[0].iCHilds = iChilds;
									ri.days[0].iInfants = iInfants;
									// Check-in only when the stay starts on the report date and is
									// not a day use.
									ri.days[0].bCheckIn = (dtEnd_l >= dtStart_l && _dtDate.ToShortDateString() == dtStart_l.ToShortDateString());
									// Whole days are truncated before adding one: a start at 14:00
									// and an end at 10:00 two days later give TotalDays 1.83, so 2
									// nights; iCurNight uses the dtDate argument with its time of
									// day in the same way.
									ri.days[0].iTotalNights = (int)((dtEnd_l - dtStart_l).TotalDays) + 1;
									ri.days[0].iCurNight = (int)((dtDate - dtStart_l).TotalDays) + 1;
									ri.days[0].sRemark = dr["sRoomRemark"].ToString();

									try
									{
										// The operation remark is appended after the room remark
										// on a new line; a missing column is swallowed.
										var oremark = dr["sOperationRemark"].ToString();
										if (!string.IsNullOrEmpty(oremark))
											ri.days[0].sRemark += ((string.IsNullOrEmpty(ri.days[0].sRemark)) ? "" : "\n ") + oremark;
									}
									catch { }

								}
							}
							else if (_dtDate.ToShortDateString() == dtEnd_l.AddDays(1).ToShortDateString())
							{
								// Reached when the report date is the day after the reservation's
								// end date.
								ri.days[0].bCheckOut = true;
							}
						}
					}
				}

				//auto
				foreach (DataRow dr in _DBInterface.dsRoomsAutoCleanings(iItemId, _dtStart, _dtEnd.AddDays(-1)).Tables[0].Rows)
				{
					// Auto cleanings are queried up to the last day of the period inclusive and
					// overwrite the clean state, worker, remark and line ids of the matching day;
					// setting iCleanId also refreshes dCleanTime.
					iItemId_l = System.Convert.ToInt16(dr["iItemId"]);
					var iRoomAutoId = System.Convert.ToInt16(dr["iRoomId"]);
					iSubItemId_l = System.Convert.ToInt32(dr["iSubItemId"]);
					string sDicKey = dicKey(eCleanRoomType_t.Reg, iItemId_l, iSubItemId_l, iRoomAutoId);

					if (_dicRooms.ContainsKey(sDicKey))
					{
						ri = _dicRooms[sDicKey];
						iDaysCount = (System.Convert.ToDateTime(dr["dtDate"]) - _dtDate).Days;
						if (iDaysCount >= 0 && iDaysCount < ri.days.Count)
						{
							ri.days[iDaysCount].iCleanId = System.Convert.ToInt16(dr["iCleanId"]);
							ri.days[iDaysCount].iReservationsLineId = System.Convert.ToInt32(dr["iReservationsLineId"]);
							ri.days[iDaysCount].iCleaningsLines_LineId = System.Convert.ToInt32(dr["iCleaningsLines_LineId"]);
							ri.days[iDaysCount].iServiceWorker = System.Convert.ToInt16(dr["iServiceWorker"]);
							ri.days[iDaysCount].bClean = System.Convert.ToBoolean(dr["bIsClean"]);
							ri.days[iDaysCount].sRemark = dr["sCleaningRemark"].ToString();
						}
					}
				}

				//activities
				foreach (DataRow dr in _DBInterface.dsActvAutoCleanings(iItemId, _dtDate, _dtDate.AddDays(ePeriod == ePeriod_t.Weekly ? 7 : 1)).Tables[0].Rows)
				{
					iItemId_l = System.Convert.ToInt16(dr["iItemId"]);
					short iActivityId = System.Convert.ToInt16(dr["iRoomId"]);
					iSubItemId_l = 0;
					string sDicKeyAtv = dicKey(eCleanRoomType_t.Actv, iItemId_l, iSubItemId_l, iActivityId);

					if (_dicRooms.ContainsKey(sDicKeyAtv))
					{
						ri = _dicRooms[sDicKeyAtv];
						iDaysCount = (System.Convert.ToDateTime(dr["dtDate"]) - _dtDate).Days;
						if (iDaysCount >= 0 && iDaysCount < ri.days.Count)
						{
							// An activity cleaning sets the clean type, marks the day not clean
							// and clears the line ids, worker and remark.
							ri.days[iDaysCount].iCleanId = System.Convert.ToInt16(dr["iCleanId"]);
							ri.days[iDaysCount].iReservationsLineId = 0;
							ri.days[iDaysCount].iCleaningsLines_LineId = 0;
							ri.days[iDaysCount].iServiceWorker = 0;
							ri.days[iDaysCount].bClean = false;
							ri.days[iDaysCount].sRemark = "";
						}

					}
				}

				//manual
				foreach (DataRow dr in _DBInterface.dsRoomsManualCleanings(iItemId, _dtDate, _dtDate.AddDays(ePeriod == ePeriod_t.Weekly ? 7 : 1).AddDays(-1)).Tables[0].Rows)
				{
					iItemId_l = System.Convert.ToInt16(dr["iItemId"]);
					var iRoomManualId = System.Convert.ToInt16(dr["iRoomId"]);
					iSubItemId_l = System.Convert.ToInt32(dr["iSubItemId"]);
					int iDicRoomType = System.Convert.ToInt32(dr["iRefType"]);
					// Manual rows carry their own iRefType, so they can target rooms or
					// activities; they are applied last and win over auto and activity entries for
					// the same day.
					string sDicKey = dicKey((eCleanRoomType_t)iDicRoomType, iItemId_l, iSubItemId_l, iRoomManualId);

					if (_dicRooms.ContainsKey(sDicKey))
					{
						ri = _dicRooms[sDicKey];
						iDaysCount = (System.Convert.ToDateTime(dr["dtDate"]) - (_dtDate)).Days;
						if (iDaysCount >= 0 && iDaysCount < ri.days.Count)
						{
							ri.days[iDaysCount].iCleanId = System.Convert.ToInt16(dr["iCleanId"]);
							ri.days[iDaysCount].iReservationsLineId = 0;
							ri.days[iDaysCount].iCleaningsLines_LineId = System.Convert.ToInt32(dr["iCleaningsLines_LineId"]);
							ri.days[iDaysCount].iServiceWorker = System.Convert.ToInt16(dr["iServiceWorker"]);
							ri.days[iDaysCount].bClean = System.Convert.ToBoolean(dr["bIsClean"]);
							ri.days[iDaysCount].sRemark = dr["sCleaningRemark"].ToString();
						}
					}
				}
			}
			catch (System.Exception e)
			{
				// The exception itself is discarded; only the false result reaches the caller.
				bOk = false;
			}

			return bOk;

		}

		/// <summary>
		/// Key format is type~item~subitem~room with the type written as its integer value: item
		/// 12, sub-item 3 and room 101 give the Reg value followed by ~12~3~101.
		/// </summary>
		string dicKey(eCleanRoomType_t eCleanRoomType, short iItemId, int iSubItemId, short iRoomId)
		{
			return string.Format("{0}~{1}~{2}~{3}", (int)eCleanRoomType, iItemId, iSubItemId, iRoomId);
		}

		/// <summary>
		/// The period is always stored; the full reload below runs only when the item or branch
		/// differs from the one loaded before.
		/// </summary>
		void Init(short iItemId, short iItemBranchId, ePeriod_t ePeriod, System.DateTime dtDate)
		{
			_ePeriod = ePeriod;

			if (_iItemId != iItemId || _iItemBranchId != iItemBranchId)
			{
				_iItemId = iItemId;
				_WhoAmI = _DBInterface.WhoAmI(_iItemId);
				_iItemBranchId = iItemBranchId;

				// Clean types and workers are nulled so that they are reloaded further down for
				// the new item's parent.
				_dicRooms.Clear();
				_dicSubItems.Clear();
				_dicRoomId_iSubItemId.Clear();
				_dicCleanings = null;
				_dicServiceWorkers = null;

				foreach (DataRow dr in _DBInterface.dsSubItems(_iItemId, 0).Tables[0].Rows)
				{
					CSubItem si = new CSubItem();
					si.iItemId = System.Convert.ToInt16(dr["iItemId"]);
					si.iSubItemId = System.Convert.ToInt32(dr["iSubItemId"]);
					si.bDorm = System.Convert.ToBoolean(dr["bDorm"]);
					si.sName = dr["sName"].ToString();

					_dicSubItems.Add(si.iSubItemId, si);
				}

				foreach (DataRow dr in _DBInterface.dsRooms(_iItemId, _iItemBranchId, 0, 0).Tables[0].Rows)
				{
					CRoomCleaningInfo ri = new CRoomCleaningInfo(this);

					ri.eCleanRoomType = eCleanRoomType_t.Reg;
					ri.iItemId = System.Convert.ToInt16(dr["iItemId"]);
					ri.iSubItemId = System.Convert.ToInt32(dr["iSubItemId"]);
					bool bDorm = false;
					try
					{
						bDorm = System.Convert.ToBoolean(dr["bDorm"]);
					}
					catch (System.Exception e) { }

					// Every bed of a dorm sub-item shares one entry under room 0; a duplicate key
					// is skipped, so the first row's name is kept.
					if (bDorm)
						ri.iRoomId = 0;
					else
						ri.iRoomId = System.Convert.ToInt16(dr["iRoomId"]);
					ri.sRoomName = dr["sRoomName"].ToString();

					if (!_dicRooms.ContainsKey(dicKey(ri.eCleanRoomType, ri.iItemId, ri.iSubItemId, ri.iRoomId)))
						_dicRooms.Add(dicKey(ri.eCleanRoomType, ri.iItemId, ri.iSubItemId, ri.iRoomId), ri);

					try
					{
						// Stores the row's real room id even for dorms; a duplicate room id makes
						// Add throw, which is swallowed, so the first mapping wins.
						_dicRoomId_iSubItemId.Add(System.Convert.ToInt16(dr["iRoomId"]), System.Convert.ToInt32(dr["iSubItemId"]));
					}
					catch { }
				}

				//rooms clean timee
				System.Data.DataSet dsRoomsCleanTime = _DBInterface.dsRoomsCleanTime(_iItemId);
				// Created once and never cleared, so entries from earlier items remain; the item
				// id in the key keeps them apart, and duplicate keys keep the first time.
				if (dicRoomsCleanTime == null)
				{
					dicRoomsCleanTime = new Dictionary<Tuple<short, short, eCleanRoomType_t, int>, decimal>();
				}
				foreach (System.Data.DataRow drRoomsCleanTime in dsRoomsCleanTime.Tables[0].Rows)
				{
					short itemid = System.Convert.ToInt16(drRoomsCleanTime["iItemId"]);
					short roomid = System.Convert.ToInt16(drRoomsCleanTime["iRoomId"]);
					short cleanid = System.Convert.ToInt16(drRoomsCleanTime["iCleanId"]);
					decimal dTime = 0;
					try
					{
						dTime = System.Convert.ToDecimal(drRoomsCleanTime["dTime"]);
					}
					catch { }

					// Every entry is stored with the Reg type, so GetCleanTime returns 0 for
					// activity entries.
					var tpl = new Tuple<short, short, eCleanRoomType_t, int>(itemid, roomid, eCleanRoomType_t.Reg, cleanid);
					if (!dicRoomsCleanTime.ContainsKey(tpl))
						dicRoomsCleanTime.Add(tpl, dTime);
				}

				System.Data.DataView dvActivities = _DBInterface.dsActivitiesTypes(iItemId).Tables[0].DefaultView;
				foreach (DataRow dr in dvActivities.Table.Rows)
				{
					//Activity have some activities that can be set to be clean
					//[ActivitiesTypes], iActivityId  and it's type is defined in CleanTypes (iCleanType  = 1)
					//so those who are in [ActivitiesTypes] will be treated as cleanable rooms
					//but activities will remein be show as activities

					int iDefClean = 0;
					try
					{
						iDefClean = System.Convert.ToInt32(dr["iDefaultCleanId"]);
					}
					catch { }
					// Only activities with a positive default clean id become report entries; a
					// duplicate key here throws out of Init and Fill returns false.
					if (iDefClean > 0)
					{
						CRoomCleaningInfo ri = new CRoomCleaningInfo(this);
						ri.eCleanRoomType = eCleanRoomType_t.Actv;
						ri.iItemId = System.Convert.ToInt16(dr["iItemId"]);
						ri.iSubItemId = System.Convert.ToInt32(dr["iActivityId"]);
						ri.iRoomId = System.Convert.ToInt16(dr["iActivityId"]);
						ri.sRoomName = dr["sDesc"].ToString();

						_dicRooms.Add(dicKey(ri.eCleanRoomType, ri.iItemId, ri.iSubItemId, ri.iRoomId), ri);
					}

				}

				// True only when the parameter string equals "True".
				_bItemMarkCleanRooms = _DBInterface.GetParam(_iItemId, "bMarkCleanRooms") == true.ToString();
			}

			// Marking clean rooms applies only to a daily report for today's date.
			_bMarkCleanRooms = (_bItemMarkCleanRooms && _ePeriod == ePeriod_t.Daily && dtDate.ToShortDateString() == System.DateTime.Today.ToShortDateString());

			//Init _dicRooms days
			foreach (CRoomCleaningInfo ri in _dicRooms.Values)
			{
				// Day slots are appended per room, one for Daily and seven for any other period,
				// and each slot's index is its day offset from the period start.
				if (_ePeriod == ePeriod_t.Daily)
				{
					if (ri.days.Count != 1)
						ri.days.Clear();

					ri.days.Add(new CRoomCleaningInfo_Day(ri));
				}
				else
				{
					if (ri.days.Count != 7)
						ri.days.Clear();

					for (int i = 0; i < 7; i++)
					{
						ri.days.Add(new CRoomCleaningInfo_Day(ri));
					}
				}
			}

			//clean types
			if (_dicCleanings == null)
			{
				_dicCleanings = new Dictionary<int, string>();

				foreach (DataRow dr in _DBInterface.dsCleanTypes(_WhoAmI.iParentItemId).Tables[0].Rows)
				{
					int iCleanId = System.Convert.ToInt32(dr["iCleanId"]);
					string sDesc = dr["sDesc"].ToString();
					_dicCleanings.Add(iCleanId, sDesc);
				}
			}

			//get staff members (iAssignGroup = 2, from parent Item)
			if (_dicServiceWorkers == null)
			{
				_dicServiceWorkers = new Dictionary<int, string>();

				foreach (DataRow dr in _DBInterface.dsServiceWorkers(_WhoAmI.iParentItemId, 2, 1).Tables[0].Rows)
				{
					int iWorkerId = System.Convert.ToInt32(dr["iWorkerId"]);
					string sName = dr["sName"].ToString();

					_dicServiceWorkers.Add(iWorkerId, sName);
				}
			}

		}

		/// <summary>
		/// Also resets dtCleanDate to the 2001 sentinel so that any real reception action compares
		/// as newer. bOOO, check-in/out, day-use, remarks and the worker are cleared too.
		/// </summary>
		void SetAllClean()
		{
			foreach (CRoomCleaningInfo ri in _dicRooms.Values)
			{
				foreach (CRoomCleaningInfo_Day rid in ri.days)
				{
					rid.bClean = true;
					rid.dtCleanDate = new System.DateTime(2001, 1, 1);
					rid.iReservationsLineId = 0;
					rid.iAdults = rid.iCHilds = rid.iInfants = 0;
					rid.iCleanId = rid.iCleaningsLines_LineId = 0;
					rid.bOOO = rid.bCheckIn = rid.bCheckOut = rid.bDayUse = false;
					rid.sRemark = "";
					rid.iServiceWorker = 0;
				}
			}
		}


		/// <summary>
		/// Filled only by Init, so GetCleanTime, and with it any iCleanId assignment, needs Init to
		/// have run first.
		/// </summary>
		private Dictionary<Tuple<short, short, eCleanRoomType_t, int>, decimal> dicRoomsCleanTime;
		public decimal GetCleanTime(short iItemId, short iRoomId, eCleanRoomType_t eCleanRoomType, int iCleanId)
		{
			// A missing combination yields 0 rather than an error.
			decimal _return = 0;
			var tpl = new Tuple<short, short, eCleanRoomType_t, int>(iItemId, iRoomId, eCleanRoomType, iCleanId);
			if (dicRoomsCleanTime.ContainsKey(tpl))
				_return = dicRoomsCleanTime[tpl];

			return _return;
		}
	}

	/// <summary>
	/// One report row for a room or activity; Parent gives its days access to the clean-time
	/// lookup.
	/// </summary>
	public class CRoomCleaningInfo
	{
		public CRptCleanings Parent;
		public eCleanRoomType_t eCleanRoomType;
		public short iItemId;
		public int iSubItemId;
		public short iRoomId;
		public string sRoomName = "";
		public CRoomCleaningInfo(CRptCleanings P)
		{
			Parent = P;

		}

		public List<CRoomCleaningInfo_Day> days = new List<CRoomCleaningInfo_Day>();


	}

	public class CRoomCleaningInfo_Day
	{
		CRoomCleaningInfo ParentRoom;

		public CRoomCleaningInfo_Day(CRoomCleaningInfo R)
		{
			ParentRoom = R;
		}

		public int iReservationsLineId;
		public int iCleaningsLines_LineId;
		public bool bOOO;
		public bool bClean;
		public System.DateTime dtCleanDate;

		public bool bIsMarkedClean;

		public bool bCheckIn;
		public bool bCheckOut;
		public bool bStay;
		public bool bDayUse;
		public int iCurNight;
		public int iTotalNights;
		/// <summary>
		/// Every assignment recomputes dCleanTime: 0 for an id of 0 or less, otherwise the parent
		/// report's lookup for this room, type and clean id.
		/// </summary>
		public int iCleanId
		{
			get
			{
				return _iCleanId;
			}
			set
			{
				_iCleanId = value;

				dCleanTime = 0;
				if (_iCleanId > 0)
				{
					dCleanTime = ParentRoom.Parent.GetCleanTime(ParentRoom.iItemId
						, ParentRoom.iRoomId, ParentRoom.eCleanRoomType, _iCleanId);
				}
			}
		}
		int _iCleanId;
		public int iAdults;
		public int iCHilds;
		/// <summary>
		/// Infants are not counted: 2 adults, 1 child and 1 infant give 3.
		/// </summary>
		public int iPersons
		{
			get
			{
				return iAdults + iCHilds;
			}
		}
		public int iInfants;
		public decimal dCleanTime;
		public int iServiceWorker;

		public string sClean = "";
		public string sRemark = "";
	}
}
