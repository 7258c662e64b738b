/*
 * Fills the reservation held in _Params.NewRes from the order form. When an earlier version
 * (_Params.PrevRes) exists, it also works out which room lines and extras the edit removes.
 * FillByForm fills the header, then the room lines for the current form mode, then the extras tied
 * to rooms and to the order. After that it calls FillLinesToDelete, which matches lines by iLineId
 * and hands each pair of extras lists to FillExtrasLinesToDelete. The deletion lists live on
 * NewRes cast to CEditReservation, so NewRes must be that type whenever PrevRes is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Windows.Forms;
using GalvaRix;
using GalvaRix.RoomsBoard;
using EldeTro;
using EZMisc;
using CalvoNix;

namespace GarbeZa
{
    public partial class CfrmOrderExt
    {
        private WebBrowser webBrowser1;
        
        EZdb.CMdb _mdb;
        EZdb.CWebService _Service;
        CInfoToken _Token;
        BCDBInterface _DBInterface;
        CfrmOrderParams _Params;
        IWin32Window _FrmParent;
        public COrderProcs Procs_2;
        CResNightPriceList _NightsPrice;
        
        /// <summary>
        /// Only the current reference in a_Params is stored, so the caller reassigning its variable
        /// later is not seen here. _Service stays null unless the token is in online mode, and
        /// CDBInterface is built with it either way.
        /// </summary>
        public CfrmOrderExt(IWin32Window a_FrmParent, EZdb.CMdb a_mdb, CInfoToken a_Token, WebBrowser a_webBrowser1, ref CfrmOrderParams a_Params)
        {
            _FrmParent = a_FrmParent;
            _mdb = a_mdb;
            _Token = a_Token;
            webBrowser1 = a_webBrowser1;
            _Params = a_Params;
            // Procs_2 shares the same browser and the same params object as this class.
            Procs_2 = new COrderProcs(webBrowser1, _Params);
            if (_Token.eAppMode == AppMode.OnLine) { _Service = new EZdb.CWebService(_Token); }
            _DBInterface = new EZdb.CDBInterface(_mdb, _Service, _Token.Cache);
        }
        public bool FillByForm(ref string sErrMsg)
        {
            bool bRes = true;
            try
            {
                // The change level starts from 0 on every call, and the deletion checks below can
                // raise it to 2.
                _Params.NewRes.iChangeLevel = 0; //^ Update by the take...

                //~ Section - Filling the header.
                bRes = FillByForm_ResHeader();
                Int32 iLinesNum = _Params.NewRes.iActiveDays; 
                
                if (_Params.frmResMode == FormResMode_t.ByRoom)
                {
                    bRes = bRes && FillByForm_ResLines_ByRoom();
                }
                else if (_Params.frmResMode == FormResMode_t.Quick)
                {
                    // Because && binds tighter than ||, this reads as "new order (id 0), or
                    // existing order not edited on the rooming list". An existing order edited
                    // there keeps its lines as they are.
                    if (_Params.NewRes.iOrderId == 0 || _Params.NewRes.iOrderId > 0 && !_Params.bEditedOnRoomingList)
                    { bRes = bRes && FillByForm_ResLines_Quick(); }
                }

                // A failed header skips the room lines, and either failure skips the extras.
                if (bRes)
                {
                    //~ Section - Filling Extras.
                    // First Take the add(s) attached by the Room/Occupancy Type.
                    bRes = FillByForm_ByRoomAdds();
                    
                    //^ Take the add(s) attached to the order.
                    if (bRes)
                    {
                        bRes = FillByForm_ResAdds(ref sErrMsg);
                    }                    
                    // Deletions are only computed when editing an earlier reservation.
                    if (bRes && (_Params.PrevRes != null))
                    {
                        FillLinesToDelete();
                        // Either kind of deletion lifts the level to 2, and a level already at 2
                        // or more is left untouched.
                        if (_Params.NewRes.iChangeLevel < 2 && ((CEditReservation)_Params.NewRes).lstLinesToDelete.Count > 0) { _Params.NewRes.iChangeLevel = 2; } //^ Include change in dates...
                        if (_Params.NewRes.iChangeLevel < 2 && ((CEditReservation)_Params.NewRes).lstExtrasToDelete.Count > 0) { _Params.NewRes.iChangeLevel = 2; } //^ Include change in dates...
                    }

                    if (bRes)
                    {
                        try
                        {
                            bool bFoundRemovedLine = false;
                            // Runs only when the tariff type has changed and the new type is Reg.
                            // Every sub item whose change level is not 2 sets the flag. In each
                            // sub item, check-out adds still at level 0 are moved to level 1.
                            if (_Params.PrevRes != null && _Params.PrevRes.eTariffType != _Params.NewRes.eTariffType &&
                                _Params.NewRes.eTariffType == eTariffType_t.Reg) //^ Check if check_out line defined as removed....
                            {
                                for (int iIndex = 0; iIndex < _Params.NewRes.lstSubItems.Count; iIndex++)
                                {
                                    CSubItem SubItem = _Params.NewRes.lstSubItems[iIndex];
                                    if (SubItem.iChangeLevel != 2)
                                    {
                                        bFoundRemovedLine = true;
                                    }

                                    for (int iAddIndex = 0; iAddIndex < SubItem.lstAdds.Count; iAddIndex++)
                                    {
                                        CAdd oAdd = SubItem.lstAdds[iAddIndex];
                                        if (oAdd.eDebitType == eDebitType_t.CheckOut && oAdd.iChangeLevel == 0)
                                        {
                                            oAdd.iChangeLevel = 1;
                                        }
                                    }
                                }
                                // For example, with two sub items at levels 2 and 0, the second
                                // sets the flag, message 332 is shown and FillByForm returns
                                // false.
                                if (bFoundRemovedLine) //^ Check out need to be added....
                                {
                                    CMsg.Show(_Token, _mdb.Msg(332, _Token.eLang), System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    bRes = false;
                                }
                            }
                        }
                        catch { }
                    }

                    // This check only warns and logs, and bRes keeps its value.
                    if (!_Params.NewRes.IsHeaderIsSumLines())
                    {
                        MessageBox.Show("Error - FillByForm: Header Not Equal Lines \n Please Contact MidaLia!", "MidaLia - Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        CLogger.LogErr("FillByForm._Params.NewRes.IsHeaderIsSumLines()");
                    }

                }

            }
            catch (Exception err)
            { 
                // Any exception from the steps above is logged and turns the result into false.
                CLogger.LogErr("frmOrder.FillByForm", err); 
                bRes = false;
            }
            return bRes;
        }
        /// <summary>
        /// Builds the lists of room line ids and extra line ids that are in PrevRes but dropped
        /// from NewRes. The lists are created or cleared first, so repeated calls never accumulate
        /// entries.
        /// </summary>
        public void FillLinesToDelete()
        {
            bool bFound = false;
            if (((CEditReservation)_Params.NewRes).lstLinesToDelete == null)
            {
                ((CEditReservation)_Params.NewRes).lstLinesToDelete = new ArrayList();
            }
            else
            {
                ((CEditReservation)_Params.NewRes).lstLinesToDelete.Clear();
            }
            if (((CEditReservation)_Params.NewRes).lstExtrasToDelete == null)
            {
                ((CEditReservation)_Params.NewRes).lstExtrasToDelete = new ArrayList();
            }
            else
            {
                ((CEditReservation)_Params.NewRes).lstExtrasToDelete.Clear();
            }
            // Room lines are compared only when the order was not edited on the rooming list. The
            // order-level extras below are compared in every case.
            if (!_Params.bEditedOnRoomingList)
            {
                for (int i = 0; i < _Params.PrevRes.lstSubItems.Count; i++)
                {
                    bFound = false;
                    // A plain nested scan pairs each previous line with the first new line that
                    // has the same iLineId.
                    for (int j = 0; !bFound && j < _Params.NewRes.lstSubItems.Count; j++)
                    {
                        if (_Params.PrevRes.lstSubItems[i].iLineId == _Params.NewRes.lstSubItems[j].iLineId)
                        {
                            bFound = true;
                            // Extras of matched lines are compared only in ByRoom mode.
                            if (_Params.frmResMode == FormResMode_t.ByRoom) //^ Consider only by room (not quick)...
                            {
                                FillExtrasLinesToDelete(_Params.PrevRes.lstSubItems[i].lstAdds, _Params.NewRes.lstSubItems[j].lstAdds);
                            }
                        }
                    }
                    // A previous line with no match is queued for deletion together with every
                    // extra it held.
                    if (!bFound)
                    {
                        ((CEditReservation)_Params.NewRes).lstLinesToDelete.Add(_Params.PrevRes.lstSubItems[i].iLineId);
                        //^ Remove the related extras....
                        for (int k = 0; k < _Params.PrevRes.lstSubItems[i].lstAdds.Count; k++)
                        {
                            ((CEditReservation)_Params.NewRes).lstExtrasToDelete.Add(_Params.PrevRes.lstSubItems[i].lstAdds[k].iLineId);
                        }
                    }
                }
            }
            FillExtrasLinesToDelete(_Params.PrevRes.lstAdds, _Params.NewRes.lstAdds);            
        }
        /// <summary>
        /// For each previous add, looks for a new add with the same iLineId and decides whether the
        /// stored extra line must be deleted. A previous add with no match is always queued.
        /// </summary>
        public void FillExtrasLinesToDelete(List<CAdd> PrevLstAdds, List<CAdd> NewLstAdds)
        {
            bool bFound = false;
            try
            {
                for (int i = 0; i < PrevLstAdds.Count; i++)
                {
                    bFound = false;
                    for (int j = 0; !bFound && j < NewLstAdds.Count; j++)
                    {
                        if (PrevLstAdds[i].iLineId == NewLstAdds[j].iLineId)
                        {
                            // A zero price with an empty description counts as a cleared extra. It
                            // is queued only if it has a stored id, meaning above 0.
                            if (NewLstAdds[j].cPrice == 0 && NewLstAdds[j].sDesc == "")
                            {
                                if (NewLstAdds[j].iLineId > 0) {
                                    ((CEditReservation)_Params.NewRes).lstExtrasToDelete.Add(NewLstAdds[j].iLineId);
                                }
                            }
                            else if (NewLstAdds[j].iLineId > 0 && PrevLstAdds[i].iExtraId != NewLstAdds[j].iExtraId) {
                                // The extra type changed on a stored line. If either the old or
                                // the new extra uses dynamic inventory, the line is deleted and
                                // re-created rather than updated.
                                CExtra PrevExtra = _Params.AddsPriceList.GetExtraBy_iExtraId(PrevLstAdds[i].iExtraId);
                                CExtra NewExtra = _Params.AddsPriceList.GetExtraBy_iExtraId(NewLstAdds[j].iExtraId);

                                if (PrevExtra.bDynamicInventory || NewExtra.bDynamicInventory)
                                {
                                    ((CEditReservation)_Params.NewRes).lstExtrasToDelete.Add(NewLstAdds[j].iLineId);
                                    NewLstAdds[j].iLineId = 0; //^ Allow updating same/other extra date...
                                }
                            }
                            else if (NewLstAdds[j].iLineId > 0 && PrevLstAdds[i].dtValue.Date != NewLstAdds[j].dtValue.Date)
                            {
                                // Same extra but a different date: only the new extra's dynamic
                                // inventory flag decides whether to delete and re-create the line.
                                if (_Params.AddsPriceList.GetExtraBy_iExtraId(NewLstAdds[j].iExtraId).bDynamicInventory)
                                {
                                    ((CEditReservation)_Params.NewRes).lstExtrasToDelete.Add(NewLstAdds[j].iLineId);
                                    NewLstAdds[j].iLineId = 0; //^ Allow updating same/other extra date...
                                }
                            }
                            bFound = true;
                        }
                    }
                    if (!bFound)
                    {
                        ((CEditReservation)_Params.NewRes).lstExtrasToDelete.Add(PrevLstAdds[i].iLineId);
                    }

                }
            }
            catch (Exception err)
            {
                // The exception is logged and ends the scan, leaving any ids already queued in
                // place and returning normally to the caller.
                CLogger.LogErr("FillExtrasLinesToDelete", err);
            }
        }
    }
}
