/*
 * Holds the reservation lines of one item together with the order id of each, and saves the ones
 * that changed. In offline mode every changed line saves itself through the database, with this
 * object as its callback. In online mode changed lines are copied into wsRes_Room records and sent
 * in one UpdResLines call, and the ids returned for new lines are written back. Rooming-list names
 * and per-night prices are then saved line by line through further service calls. lst and
 * lstiOrderIds are parallel lists that Add and Clear keep aligned.
 */
using wsRes_Room = RalteRia.Data.Response.wsRes_Room;
using System;
using System.Collections.Generic;
using System.Linq;
using CalvoNix;
using EldeTro;
using EZdb;
using EZMisc;

namespace GarbeZa {
    public class CRoomingListLines : IRoomingListLine {
        public short _iItemId;
        /// <summary>
        /// Set only by the offline branch of InsUpd; the callback methods and LicenseType read it
        /// together with _mdb.
        /// </summary>
        public CInfoToken _Token = null;
        public CMdb _mdb = null;

        public List<CRoomingListLine> lst = new List<CRoomingListLine>();
        public List<int> lstiOrderIds = new List<int>();

        public CRoomingListLines(short a_iItemId) {
            _iItemId = a_iItemId;
        }

        
        public void Add(int iOrderId, CRoomingListLine Line) {
            lst.Add(Line);
            lstiOrderIds.Add(iOrderId);
        }

        public void Clear() {
            lst.Clear();
            lstiOrderIds.Clear();
        }

        public int Count {
            get { 
                if (lst == null)
                    return 0;
                else
                    return lst.Count;
            }
        }

        /// <summary>
        /// The parameters hide the fields of the same name, hence the explicit this. assignments.
        /// bLic_Hotel is true when the Hotel bit is set in the license flags.
        /// </summary>
        public bool InsUpd(CInfoToken _Token, CMdb _mdb, CWebService _Service, eOrderLineType_t _eLineType) {
            bool bRetV = true;
            bool bLic_Hotel = (_Token.iLicenseType & Convert.ToInt32(eLicenseType_t.Hotel)) > 0;

            CRoomingListLine l;
            wsRes_Room wsLine;
            List<wsRes_Room> lstwsReservationLines  = null;

            List<int> lstiUpdOrderIds = null;
            int iOrderId;

            if(_Token.eAppMode == AppMode.OffLine) {
                // Each changed line's result overwrites bRetV, so the value returned is that of
                // the last line saved. Lines flagged only with bRoomingListNeedUpdate are not
                // saved in this branch.
                for (int i = 0; i < lst.Count; i++) {
                    l = lst[i];
                    iOrderId = lstiOrderIds[i];
                    
                    if (l.bResNeedUpdate) {
                        this._Token = _Token;
                        this._mdb = _mdb;
                        bRetV = l.InsUpd(new CDBInterface(_mdb, _Service), iOrderId, _eLineType, _Token.iLicenseType, _Token.iCurrUserId, this);
                    }
                }
            }

            if (_Token.eAppMode == AppMode.OnLine) {
                for (int i = 0; i < lst.Count; i++) {
                    l = lst[i];
                    iOrderId = lstiOrderIds[i];

                    if (l.bResNeedUpdate) {
                        // Created on the first changed line, so a list that is still null later
                        // means nothing needs sending and the batch call is skipped.
                        if (lstwsReservationLines == null) {
                            lstwsReservationLines = new List<wsRes_Room>();                            
                            lstiUpdOrderIds = new List<int>();
                        }
                        wsLine = new wsRes_Room();
                        
                        // A line whose id is still -99 receives a real id from the service reply
                        // further down.
                        wsLine.iLineId = l.iReservationsLineId;

                        
                        wsLine.iResLineId   = l.iResLineId;
                        wsLine.iSubItemId   = l.iSubItemId;                        
                        wsLine.iLineStatus  = (short)l.iLineStatus;                        
                        wsLine.iRoomId      = (short)l.iRoomId;
                        wsLine.bCoupon      = l.bCoupon;
                        wsLine.bBlock       = l.bBlock;
                        wsLine.dtStart      = l.dtStart;
                        wsLine.dtEnd        = l.dtEnd;
                        wsLine.cUnitPrice   = l.cUnitPrice;
                        wsLine.cDiscount    = l.cDiscount;
                        wsLine.cPrice       = l.cPrice;
                        wsLine.iAdults      = (short)l.iAdults;
                        wsLine.iChilds      = (short)l.iChilds;
                        wsLine.iInfants     = (short)l.iInfants;
                        wsLine.iClientId    = l.iClientId;
                        wsLine.iRoomStatus  = (short)l.iRoomStatus;
                        wsLine.iChangeLevel = 1; // 0 - Nothing Change, 1 - Lins UPD, 2 - Room UPD
                        wsLine.sRemark      = l.sRemark;
                        wsLine.sOperationRemark = l.sOperationRemark;
                        wsLine.eBoardBase   = Convert.ToInt16(l.eBoardBase);
                        wsLine.sSeats       = l.sSeats;                        
                        wsLine.sCheckInTime = l.sCheckInTime;
                        wsLine.sCheckOutTime = l.sCheckOutTime;
                        wsLine.bBlock       = l.bBlock;
                        wsLine.eBoardBase   = Convert.ToInt16(l.eBoardBase);
                        lstwsReservationLines.Add(wsLine);
                        lstiUpdOrderIds.Add(iOrderId);
                    }
                }

                wsRes_Room[] aReservationLines = null;
                int[] aiOrderIds = null;

                if (lstwsReservationLines != null) {

                    aReservationLines = lstwsReservationLines.ToArray();
                    aiOrderIds = lstiUpdOrderIds.ToArray();

                    // The same history subsystem and integration flag are passed with every batch.
                    short iHistory_SubSystem            = 1;
                    bool bCanUpdateIntegration = true;
                    int[] aiReturn = null;

                    // Any exception from the service is swallowed; aiReturn then stays null and
                    // bRetV becomes false.
                    try {
                        aiReturn = _Service.UpdResLines(_Token.iCurrUserId, _iItemId, bLic_Hotel, 
                            aiOrderIds, _eLineType, iHistory_SubSystem, aReservationLines, bCanUpdateIntegration);
                    }
                    catch { }

                    bRetV = (aiReturn != null);

                    // Update lines  in CRoomingLine_Line objects
                    int iReservationsLineIdCounter = 0;
                    // The counter advances for every changed line in the order the lines were
                    // sent, so aiReturn[k] pairs with the k-th sent record. With line A changed, B
                    // unchanged and C changed and holding -99, the batch is [A, C] and C takes
                    // aiReturn[1]. Only lines still at -99 are overwritten.
                    for (int i = 0; i < lst.Count; i++) {
                        l = lst[i];
                        if (l.bResNeedUpdate) {
                            if (l.iReservationsLineId == -99 && aiReturn != null && iReservationsLineIdCounter < aiReturn.Length) {
                                l.iReservationsLineId = aiReturn[iReservationsLineIdCounter];
                            }
                            iReservationsLineIdCounter++;
                        }
                    }
                }

                // Runs after the ids are written back, so new lines are saved under their new
                // reservation line id. It runs even when the batch failed, and each call here
                // overwrites bRetV.
                for (int i = 0; i < lst.Count; i++) {
                    l = lst[i];
                    iOrderId = lstiOrderIds[i];

                    if (l.bRoomingListNeedUpdate) {                        
                        // Success here means the service returned a positive value.
                        bRetV = _Service.InsUpdRoomingList(_iItemId, l.iReservationsLineId, l.sClientName, l.bStaff, (short)l.eNoVat) > 0;
                    }

                    // Night prices are saved for every night-priced line, changed or not; an empty
                    // sNightPrice leaves the list unloaded before UpdateDB is called.
                    if (l.bNightPrice) {
                        CResNightPriceList cr = new CResNightPriceList(new CDBInterface(_mdb, _Service));
                        if (l.sNightPrice.Length > 0) {
                            cr.FromString(l.sNightPrice);
                        }
                        bRetV = cr.UpdateDB(_iItemId, l.iReservationsLineId, iOrderId, l.iResLineId);
                        
                    }
                    
                }               
                
                
                
            }



            return bRetV; 
        }

        /// <summary>
        /// Needs _Token and _mdb, which only the offline branch of InsUpd sets.
        /// </summary>
        public void ShowFatalError() {
            CMsg.Show(_Token, _mdb.Msg(40, _Token.eLang) + "\n" + _mdb.Msg(41, _Token.eLang), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
        }

        public bool ResLinesHistory_InsertBaseLine(short iItemId, int iLineId) {
            return EZdb.History.ResLinesHistory_InsertBaseLine(_Token, _mdb, iItemId, iLineId);
        }

        public bool ResLinesHistory_Log(short iItemId, int iLineId, int iColsChanged, String sHistoryValue) {
            return EZdb.History.ResLinesHistory_Log(_Token, _mdb, iItemId, iLineId, iColsChanged, sHistoryValue, Convert.ToInt16(_Token.iCurrUserId), DateTime.Now);
        }

        public int LicenseType { get { return _Token.iLicenseType; } }

    }
}
