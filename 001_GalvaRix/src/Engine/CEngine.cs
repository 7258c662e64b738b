/*
 * Answers a room search for one hotel item. It loads and caches the item's room list, asks the
 * database interface for availability for one requested room, marks which cached rooms fit,
 * attaches their priced boards and returns those rooms. GetRooms drives the flow. The _Rooms and
 * _ItemParams properties lazily build shared state from the stored request, and FillBoards writes
 * bOK, vacancy and boards onto the cached CRoomInfo objects. When the first requested room's
 * search is not a clean single-room success, extra one-room searches through
 * Check_how_many_Rooms_Available and IsOverLap pick a more specific failure reason, which becomes
 * a localized error text.
 */
using EldeTro;
using RalteRia.Data.Response;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
namespace GalvaRix.Engine
{
    /// <summary>
    /// Per-call state (the request and the result code) lives in fields beside the caches, so calls
    /// on one instance depend on running one after another, and each GetRooms call replaces the
    /// previous request.
    /// </summary>
    public class CEngine
    {
        BCDBInterface _DBInterface;
        /// <summary>
        /// Set by GetRooms and read by _Rooms, _ItemParams, _iItemId and FillBoards, so none of
        /// those may run before the first GetRooms call.
        /// </summary>
        CEngine_RoomsSearch_Request _Request;
        /// <summary>
        /// Room cache keyed by iSubItemId; reach it only through _Rooms, which fills it.
        /// </summary>
        Dictionary<int, CRoomInfo> __Rooms = null;
        /// <summary>
        /// Built lazily by _ItemParams; once set, it is kept for the life of the instance.
        /// </summary>
        CEngine_ItemParams __ItemParams = null;
        /// <summary>
        /// Reset at the start of each GetRooms call on this instance.
        /// </summary>
        eSearchHotelsResult_t eSearchHotelsResult;

        public CEngine(BCDBInterface DBInterface)
        {
            _DBInterface = DBInterface;
        }

        //Main worker
        public CEngine_RoomsSearch_Response GetRooms(CEngine_RoomsSearch_Request Request)
        {
            _Request = Request;

            CEngine_RoomsSearch_Response RetVal = new CEngine_RoomsSearch_Response();

            // Guest totals across all requested rooms, used only to test whether the whole party
            // could fit the hotel's capacity in another split.
            int iAdultsTotal = 0;
            int iChildsTotal = 0;
            // Only the room at this index is searched, so it must be a valid index into
            // lstUsrRequestRooms; the follow-up diagnostics run only for index 0.
            int iRoomIndex = Request.iRoomIndex;

            foreach (CEngine_RoomSearch RoomSearch in Request.lstUsrRequestRooms)
            {
                iAdultsTotal += RoomSearch.iAdults;
                iChildsTotal += RoomSearch.iChilds;
            }

            // Free units counted once per distinct sub-item by FillBoards; it is also the number
            // the NotEnoughRooms message reports.
            int iVacancyAnyRooms = 0;
            eSearchHotelsResult = eSearchHotelsResult_t.NoRoom;

            // Clears the previous search's flags, vacancy and boards on the cached rooms. Without this,
            // rooms not returned this time would still show as OK.
            foreach (CRoomInfo _Room in _Rooms.Values.ToList())
            {
                // This loop is the first read of _Rooms in a call, so a cache built for another
                // item is reloaded before it is reset.
                _Room.bOK = false;
                _Room.iVacancyQty = 0;
                _Room.Boards.Clear();
            }

            // Searches the full stay with the chosen room's party; that SearchHotels overload
            // turns the two dates into a night count.
            RalteRia.Data.Response.wsSearchHorels_Response myResponse = SearchHotels(Request.iItemId, Request.iAgentId, Request.dtStart, Request.dtCheckOut, Request.iCurrency, Request.lstUsrRequestRooms[iRoomIndex].iAdults, Request.lstUsrRequestRooms[iRoomIndex].iChilds, Request.lstUsrRequestRooms[iRoomIndex].iInfants);

            // Checks the hotel array length first, as Check_how_many_Rooms_Available does.
            if (myResponse.aHotels.Length > 0 && myResponse.aHotels[0].Rooms.Length > 0)
            {
                iVacancyAnyRooms = FillBoards(
                    Request.lstUsrRequestRooms[iRoomIndex].iAdults,
                    Request.lstUsrRequestRooms[iRoomIndex].iChilds,
                    Request.lstUsrRequestRooms[iRoomIndex].iInfants,
                    (RalteRia.Data.Response.wsSearchHorels_Response)myResponse);

                // Holds only rooms FillBoards marked bOK; when the response has no hotel or no
                // rooms, Results is never assigned and stays null.
                RetVal.Results = _Rooms.Values.ToList().Where(t => t.bOK).ToList();

                eSearchHotelsResult = ((RetVal.Results.Count > 0) ? eSearchHotelsResult_t.OK : eSearchHotelsResult_t.NoRoom);
            }

            int iPersonsAvailable = 0;
            int iRoomsAvailable = 0;

            // Diagnostics run only for the first requested room, and then only when several rooms
            // were requested or this search did not return OK.
            if (iRoomIndex == 0)
            {
                if (Request.lstUsrRequestRooms.Count > 1 || eSearchHotelsResult != eSearchHotelsResult_t.OK)
                {
                    // A single-adult search over the same stay measures what is free at all,
                    // independent of the requested party.
                    RalteRia.Data.Response.wsSearchHorels_Response myResponseOneRoom= SearchHotels(Request.iItemId, Request.iAgentId, Request.dtStart, Request.dtCheckOut, Request.iCurrency, 1, 0, 0);

                    ST_Check_how_many_Rooms_Available_Response myVacancy = Check_how_many_Rooms_Available(myResponseOneRoom);
                    // Example: three rooms requested and two free gives NotEnoughRooms below, even
                    // if this room's search returned OK; Results then stays filled while iErr is
                    // set. With one room of five guests not OK and two free rooms of four persons
                    // each, 5 <= 8 gives TryDifferentCombination.
                    iRoomsAvailable = myVacancy.iRoomsAvailable;
                    iPersonsAvailable = myVacancy.iPersonsAvailable;

                    // The order matters. Too few rooms is checked first; then, if the total guests
                    // fit the overall capacity, the guests only need a different split. The
                    // night-sequence checks run only when no room is free at all, and may then
                    // name a closer cause than too few rooms.
                    if (iRoomsAvailable < Request.lstUsrRequestRooms.Count)
                        eSearchHotelsResult = eSearchHotelsResult_t.NotEnoughRooms;
                    else if (eSearchHotelsResult != eSearchHotelsResult_t.OK && iAdultsTotal + iChildsTotal <= iPersonsAvailable)
                        eSearchHotelsResult = eSearchHotelsResult_t.TryDifferentCombination;
                    // Single nights are probed only when nothing is free for the whole stay.
                    if (iRoomsAvailable == 0)
                    {
                        // Whole days between the dates; a one-night stay has no sequence to split,
                        // so it keeps the result set above.
                        int _Nights = (Request.dtCheckOut - Request.dtStart).Days;
                        if (_Nights > 1)
                        {
                            // Checks the first and last nights separately. When both nights have
                            // rooms: if their board bases never coincide, the stay mixes boards;
                            // else no single room covers the whole stay.
                            myResponseOneRoom = SearchHotels(Request.iItemId, Request.iAgentId, Request.dtStart, 1, Request.iCurrency, 1, 0, 0);
                            ST_Check_how_many_Rooms_Available_Response myFirstDayVacancy = Check_how_many_Rooms_Available(myResponseOneRoom);

                            // For a start day D with check-out D+3, this probes the nights
                            // beginning D and D+2.
                            RalteRia.Data.Response.wsSearchHorels_Response myResponseLastNightOkOneRoom = SearchHotels(Request.iItemId, Request.iAgentId, Request.dtCheckOut.AddDays(-1), 1, Request.iCurrency, 1, 0, 0);

                            ST_Check_how_many_Rooms_Available_Response myLastNightVacancy = Check_how_many_Rooms_Available(myResponseLastNightOkOneRoom);

                            // If either end night has no room, the result stays NotEnoughRooms,
                            // since zero free rooms is below any requested count.
                            if ((myFirstDayVacancy.iRoomsAvailable > 0) && (myLastNightVacancy.iRoomsAvailable > 0))
                                eSearchHotelsResult = IsOverLap(myFirstDayVacancy.Available_Boards, myLastNightVacancy.Available_Boards) ? eSearchHotelsResult_t.NoOneRoomSequence : eSearchHotelsResult_t.DifferentBoardBases;
                        }
                    }
                }
            }

            // Stays empty on OK, which leaves iErr at its default 0 and sErr unset.
            string sMsg = "";
            if (eSearchHotelsResult != eSearchHotelsResult_t.OK)
            {
                // iLang 0 selects the first text of each pair; any other value selects the English
                // one.
                if (eSearchHotelsResult == eSearchHotelsResult_t.TryDifferentCombination)
                    sMsg = (Request.iLang == 0) ? "בתאריכים אלו, כמות האורחים אינה מתאימה לכמות החדרים שנבחרה, יש לפצל את ההזמנה למספר חדרים" : "On these dates, the number of guests does not match the number of rooms selected, The reservation must be split into several rooms";
                else if (eSearchHotelsResult == eSearchHotelsResult_t.NotEnoughRooms)
                {
                    sMsg = (Request.iLang == 0) ? "אין מספיק חדרים" : "Not enough rooms";
                    sMsg += ", ";
                    sMsg += (Request.iLang == 0) ? "חדרים פנויים: " : "rooms left: ";
                    // Reports iVacancyAnyRooms from FillBoards, not the one-room search's count;
                    // it is 0 when the main search returned no rooms.
                    sMsg += iVacancyAnyRooms.ToString();
                }
                else if (eSearchHotelsResult == eSearchHotelsResult_t.DifferentBoardBases)
                {
                    sMsg = (Request.iLang == 0) ? "לידיעתך, תאריכים אלו משלבים בסיסי אירוח שונים, יש להזמין כל לילה בנפרד" : "Please note that these dates combine different accommodation bases and therefore it is not possible to make an online booking, please contact the hotel by phone";
                }
                else if (eSearchHotelsResult == eSearchHotelsResult_t.NoOneRoomSequence)
                    sMsg = (Request.iLang == 0) ? "אין רצף לילות באותו החדר" : "There is no sequence of nights in same room";
                else
                {
                    // Reached for NoRoom, the value left when no diagnostic changed it.
                    sMsg = (Request.iLang == 0) ? "אין חדרים התואמים את קריטריון החיפוש" : "No rooms matching search criteria";
                    sMsg += ", ";
                    sMsg += (Request.iLang == 0) ? "ו/או אין רצף לילות באותו החדר" : "and/or There is no sequence of nights in the same room";
                }

                RetVal.iErr = 1;
                RetVal.sErr = sMsg;
            }
            return RetVal;
        }


        /// <summary>
        /// Matches each response room to a cached room by comparing its iRoomTypeCode with the
        /// iSubItemId keys and skips unknown codes. For each match it sets bOK and iVacancyQty and
        /// appends one board, plus a non-refundable copy when a discount applies. Several response
        /// entries with one room type code each add a board, and the last entry's availability and
        /// bOK win. Returns free units summed once per sub-item.
        /// </summary>
        private int FillBoards(
            Int16 iAdults, Int16 iChilds, Int16 iInfants, RalteRia.Data.Response.wsSearchHorels_Response MyResponse)
        {
            int iVacancyAnyRooms = 0;
            // Records sub-items already counted, so a room listed once per board base adds to the
            // vacancy only once.
            Dictionary<int, int> ok_pitch_room = new Dictionary<int, int>();

            RalteRia.Data.Response.wsSearchHotel _Hotel = null;

            // The caller has checked that at least one hotel exists; only the first hotel is read.
            _Hotel = MyResponse.aHotels[0];

            foreach (RalteRia.Data.Response.wsSearchHotelRoom _HotelRoom in _Hotel.Rooms)
            {
                CRoomInfo _Room = null;

                if (_Rooms.ContainsKey(_HotelRoom.iRoomTypeCode))
                {
                    _Room = _Rooms[_HotelRoom.iRoomTypeCode];
                    _Room.iVacancyQty = _HotelRoom.iAvailable;

                    // Bed-managed and dorm rooms need one free unit per adult or child, so 2
                    // adults and 1 child with 2 free gives false; infants are not counted. Other
                    // rooms pass whenever they are listed.
                    if (_Room.bMngByBed)
                        _Room.bOK = (iAdults + iChilds <= _HotelRoom.iAvailable);
                    else if (_Room.bDorm)
                        _Room.bOK = (iAdults + iChilds <= _HotelRoom.iAvailable);
                    else
                        _Room.bOK = true;

                    if (_Room.bOK)
                    {
                        if (!ok_pitch_room.ContainsKey(_Room.iSubItemId))
                        {
                            // A dorm adds 1 however many beds are free; other rooms add their free
                            // count.
                            iVacancyAnyRooms += (_Room.bDorm) ? 1 : _HotelRoom.iAvailable;

                            ok_pitch_room.Add(_Room.iSubItemId, _Room.iSubItemId);
                        }

                        CBoardInfo _Board = new CBoardInfo(_Room.iSubItemId, _Request.iLang);
                        if (_Room.bDorm)
                        {
                            // Dorm capacity shrinks to the free beds, and this changes the cached
                            // room object itself.
                            _Room.iMaxAdults = _HotelRoom.iAvailable;
                            if (_Room.iMaxChilds > _HotelRoom.iAvailable)
                                _Room.iMaxChilds = _HotelRoom.iAvailable;

                            // Prices are stored net of VAT: with cVat 17, a price of 117 becomes
                            // 100; with cVat 0 they are unchanged.
                            _Board.cPrice = _HotelRoom.cPrice / (1 + (_ItemParams.cVat / 100));
                            _Board.cFullPrice = _HotelRoom.cFullPrice / (1 + (_ItemParams.cVat / 100));
                        }
                        else
                        {

                            _Board.cPrice = _HotelRoom.cPrice;
                            _Board.cFullPrice = _HotelRoom.cFullPrice;
                            _Board.cPrice = _HotelRoom.cPrice / (1 + (_ItemParams.cVat / 100));
                            _Board.cFullPrice = _HotelRoom.cFullPrice / (1 + (_ItemParams.cVat / 100));
                        }

                        _Board.iSaleId = _HotelRoom.iSaleId;
                        _Board.sSaleDesc = _HotelRoom.Remarks2EndUser;
                        _Board.eBoardBase = _HotelRoom.eBoardBase;

                        _Room.Boards.Add(_Board);

                        // Whether a discount applies depends on how far ahead dtStart is; the copy
                        // keeps the same base price, and its cPrice getter applies the percent.
                        if (_ItemParams.cNonRefDiscountPercent(_Request.dtStart) > 0)
                        {
                            CBoardInfo _Board2 = new CBoardInfo(_Board);
                            _Board2.cNonRefDiscountPercent = _ItemParams.cNonRefDiscountPercent(_Request.dtStart);
                            _Room.Boards.Add(_Board2);
                        }
                    }
                }
            }
            return iVacancyAnyRooms;
        }

        /// <summary>
        /// Built on first use from the current request's item and branch, then reused even if later
        /// requests name another item.
        /// </summary>
        CEngine_ItemParams _ItemParams
        {
            get
            {
                if (__ItemParams == null)
                {
                    __ItemParams = new CEngine_ItemParams(_DBInterface, _Request.iItemId, _Request.iItemBranchId);
                }
                return __ItemParams;
            }
        }

        /// <summary>
        /// Nights are whole days between the dates, so dates three days apart give 3.
        /// </summary>
        private RalteRia.Data.Response.wsSearchHorels_Response SearchHotels(Int16 iItemId, Int16 iAgentId, DateTime dtStart, DateTime dtCheckOut, Int16 iCurrency, Int16 iAdults, Int16 iChilds, Int16 iInfants)
        {
            int _Nights = (dtCheckOut - dtStart).Days;
            return SearchHotels(iItemId, iAgentId, dtStart, _Nights, iCurrency, iAdults, iChilds, iInfants);
        }

        /// <summary>
        /// Builds the channel request. Agency channel is 1 when an agent id is given, else 0.
        /// Currency 0 means ILS and any other value USD. Board base is BB and room type uses
        /// moreThan_Eq options, with daily prices requested. Only the date part of dtStart is sent.
        /// </summary>
        private RalteRia.Data.Response.wsSearchHorels_Response SearchHotels(Int16 iItemId, Int16 iAgentId, DateTime dtStart, int iNights, Int16 iCurrency, Int16 iAdults, Int16 iChilds, Int16 iInfants)
        {
            var RequestAuthentication = new RalteRia.Data.Request.wsAuthentication();
            RequestAuthentication.sUsrName = "HotelEngine";
            RequestAuthentication.sPwd = "<password>";

            var Obj = new RalteRia.Data.Request.wsSearchHorels_Request();

            Obj.Authentication = RequestAuthentication;

            Obj.Id_AgencyChannel = (short)((iAgentId > 0) ? 1 : 0);
            Obj.Id_Hotel = iItemId;

            Obj.bDailyPrice = true;

            var Date_Start = new RalteRia.Data.Request.wsDate();
            Date_Start.Year = dtStart.Year;
            Date_Start.Month = dtStart.Month;
            Date_Start.Day = dtStart.Day;
            Obj.Date_Start = Date_Start;
            Obj.iNights = iNights;
            Obj.eCurrency = (iCurrency == 0) ? RalteRia.Data.Types.eCurrency_t.ILS : RalteRia.Data.Types.eCurrency_t.USD;
            Obj.eBoardBase = RalteRia.Data.Types.eBoardBase_t.BB;
            Obj.eBoardBaseOption = RalteRia.Data.Types.eResultOption_t.moreThan_Eq;
            Obj.eRoomTypeCodeOption = RalteRia.Data.Types.eResultOption_t.moreThan_Eq;

            Obj.iAdults = iAdults;
            Obj.iChilds = iChilds;
            Obj.iInfants = iInfants;

            return _DBInterface.AgencyChannels_SearchHotels(Obj);
        }

        Int16 _iItemId
        {
            get
            {
                return _Request.iItemId;
            }
        }

        /// <summary>
        /// Loads the item's rooms when the cache is missing, empty, or holds another item (judged
        /// by its first entry). It clears the same dictionary, so any earlier reference to it sees
        /// the new contents.
        /// </summary>
        Dictionary<int, CRoomInfo> _Rooms
        {
            get
            {
                if (__Rooms == null || __Rooms.Count == 0 || __Rooms.First().Value.iItemId != _iItemId)
                {
                    if (__Rooms == null)
                        __Rooms = new Dictionary<int, CRoomInfo>();
                    else
                        __Rooms.Clear();

                    foreach (DataRow r in
                        _DBInterface.ResEngine(_iItemId, _Request.iItemBranchId, "LstSIs", DateTime.Today, 1, _Request.iCurrency).Tables[0].Rows)	//getsubitems
                    {
                        int iSubItemId = Convert.ToInt32(r["iSubItemId"]);
                        // When SubItemIds is given, a row is kept if its id, or its id minus
                        // 500000000, is listed; 500000123 passes for 123. The filter applies only
                        // at load, so a later request for the same item reuses this filtered set.
                        if (_Request.SubItemIds != null && _Request.SubItemIds.Count > 0 &&
                               (!_Request.SubItemIds.Contains(iSubItemId) &&
                               !_Request.SubItemIds.Contains(iSubItemId - 500000000)))
                            continue;

                        CRoomInfo _Room = new CRoomInfo();
                        _Room.iItemId = Convert.ToInt16(r["iItemId"]);
                        _Room.iSubItemId = Convert.ToInt32(r["iSubItemId"]);
                        _Room.iPriceSubItemId = Convert.ToInt32(r["iPriceSubItemId"]);
                        _Room.iQty = Convert.ToInt16(r["iQty"]);
                        _Room.sName = r["sName"].ToString();
                        _Room.sName_1 = r["sName_1"].ToString();
                        _Room.iDisplayMaxPersons = Convert.ToInt16(r["iDisplayMaxPersons"]);
                        _Room.iMaxAdults = Convert.ToInt16(r["iMaxAdults"]);
                        _Room.iMaxChilds = Convert.ToInt16(r["iMaxChilds"]);
                        _Room.iMaxInfants = Convert.ToInt16(r["iMaxInfants"]);
                        _Room.iMaxPersons = Convert.ToInt16(r["iMaxPersons"]);
                        _Room.bDorm = Convert.ToBoolean(r["bDorm"]);
                        _Room.bMngByBed = Convert.ToBoolean(r["bMngByBed"]);
                        _Room.iAdultsIncInPrice = Convert.ToInt16(r["iAdultsIncInPrice"]);
                        _Room.sPic = r["sPic"].ToString();
                        _Room.sPicList = r["sPicList"].ToString();
                        _Room.iFacility_Flag = Convert.ToInt64(r["iFacility_Flag"]);
                        _Room.iFacility_Flag_100 = Convert.ToInt64(r["iFacility_Flag_100"]);

                        // Dictionary.Add throws if two rows share an iSubItemId.
                        __Rooms.Add(_Room.iSubItemId, _Room);
                    }
                }
                return __Rooms;
            }
        }

        /// <summary>
        /// Sums vacancy per distinct room type code known to the cache, ignoring repeats so each
        /// type counts once. Persons are free beds for dorms and free units times iMaxPersons for
        /// other rooms, so 3 free rooms of 4 gives 12. It also collects the distinct board bases
        /// seen. A response with no hotel gives zeros and an empty list.
        /// </summary>
        private ST_Check_how_many_Rooms_Available_Response Check_how_many_Rooms_Available(RalteRia.Data.Response.wsSearchHorels_Response MyResponse)
        {
            ST_Check_how_many_Rooms_Available_Response RetVal = new ST_Check_how_many_Rooms_Available_Response();

            int iRoomsAvailable = 0;
            int iPersonsAvailable = 0;
            List<RalteRia.Data.Types.eBoardBase_t> Available_Boards = new List<RalteRia.Data.Types.eBoardBase_t>();
            Dictionary<int, int> ok_pitch_room = new Dictionary<int, int>();

            RalteRia.Data.Response.wsSearchHotel _Hotel = null;
            if (MyResponse.aHotels.Length > 0)
            {
                _Hotel = MyResponse.aHotels[0];

                foreach (RalteRia.Data.Response.wsSearchHotelRoom _HotelRoom in _Hotel.Rooms)
                {
                    if (ok_pitch_room.ContainsKey(_HotelRoom.iRoomTypeCode) || !_Rooms.ContainsKey(_HotelRoom.iRoomTypeCode))
                        continue;

                    iRoomsAvailable += _HotelRoom.iAvailable;
                    if (_Rooms[_HotelRoom.iRoomTypeCode].bDorm)
                        iPersonsAvailable += _HotelRoom.iAvailable;
                    else
                        iPersonsAvailable += (_HotelRoom.iAvailable * _Rooms[_HotelRoom.iRoomTypeCode].iMaxPersons);

                    if (!Available_Boards.Contains(_HotelRoom.eBoardBase))
                        Available_Boards.Add(_HotelRoom.eBoardBase);

                    ok_pitch_room.Add(_HotelRoom.iRoomTypeCode, _HotelRoom.iAvailable);
                }
            }



            RetVal.iRoomsAvailable = iRoomsAvailable;
            RetVal.iPersonsAvailable = iPersonsAvailable;
            RetVal.Available_Boards = Available_Boards;
            return RetVal;
        }

        /// <summary>
        /// True when any board base appears in both lists; an empty list gives false.
        /// </summary>
        private bool IsOverLap(List<RalteRia.Data.Types.eBoardBase_t> L1, List<RalteRia.Data.Types.eBoardBase_t> L2)
        {
            foreach (RalteRia.Data.Types.eBoardBase_t _eBoardBase_1 in L1)
                foreach (RalteRia.Data.Types.eBoardBase_t _eBoardBase_2 in L2)
                    if (_eBoardBase_1 == _eBoardBase_2)
                        return true;

            return false;
        }
    }
}
