/*
 * Revives or cancels an order line's reservation and, on request, removes clients that no longer
 * have any other records. Both public operations choose COffLineReservation or COnLineReservation
 * by the token's app mode and set the order id and line type on it. After success in online mode,
 * each operation starts replication on another thread. Cancelling first confirms with the user, or
 * skips every prompt in silent mode. It then decides whether clients are kept, collects the client
 * ids tied to the order and calls Cancel. Only after that does it offer to delete clients that no
 * longer appear in orders, invoices or reservations.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace GarbeZa
{
    public class CReservationMgr
    {
        /// <summary>
        /// Returns the result of Revived. On failure a translated "ActionFailed" warning is shown
        /// and no replication starts.
        /// </summary>
        public static bool RevivedReservation(short iItemId, EZMisc.CInfoToken _Token, EZdb.CMdb _mdb, EldeTro.eOrderLineType_t eLineType, int iOrderId)
        {
            CReservation Reservation;

            if (_Token.eAppMode == EldeTro.AppMode.OffLine)
            {
                Reservation = new COffLineReservation(iItemId, _Token, _mdb);
            }
            else
            {
                Reservation = new COnLineReservation(iItemId, _Token, _mdb);
            }

            Reservation.iOrderId = iOrderId;
            Reservation.eLineType = eLineType;

            bool bRet = Reservation.Revived();
            if (bRet)
            {
                if (_Token.eAppMode == EldeTro.AppMode.OnLine)
                {
                    EZdb.CDoRepl.ReplOnDiferentThread(_Token);
                }
            }
            else
            {
                CalvoNix.CMsg.Show(_Token, _mdb.Translate("ActionFailed", _Token.eLang), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
            }

            return bRet;
        }

        /// <summary>
        /// Non-silent overload: the user is asked before anything is cancelled.
        /// </summary>
        public static bool CancelReservaion(short iItemId, EZMisc.CInfoToken _Token, EZdb.CMdb _mdb, EldeTro.eOrderLineType_t eLineType, int iOrderId, Form a_Frm)
        {
            return CancelReservaion(iItemId, _Token, _mdb, eLineType, iOrderId, a_Frm, false);
        }


        /// <summary>
        /// Returns false at once when the confirmation is declined.
        /// </summary>
        public static bool CancelReservaion(short iItemId, EZMisc.CInfoToken _Token, EZdb.CMdb _mdb, EldeTro.eOrderLineType_t eLineType, int iOrderId, Form a_Frm, bool bSilent)
        {
            bool bOk = true;
            bool bLeaveClients = true;
            int iClient = 0;
            string sClientIds = "";
            // Splitting the empty string yields one empty entry. If no ids are collected below,
            // the deletion loop sees only that entry and skips it.
            string[] sClientId = sClientIds.Split(System.Convert.ToChar(";"));


            CReservation Reservation;
            string sCmd;
            
            // The dialog is created even in silent mode, where it is never shown. It is disposed
            // on both exit paths.
            CalvoNix.frmSimpleMsg TFrm = new CalvoNix.frmSimpleMsg(_Token, _mdb.Msg(26, _Token.eLang) + "\n" + _mdb.Msg(101,_Token.eLang), MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            if (!bSilent)
            {
                // Only licenses without the Basic bit get the keep-history check box. The box is
                // pre-checked when the bSaveHistory parameter is "1".
                if ((_Token.iLicenseType & System.Convert.ToInt32(EldeTro.eLicenseType_t.Basic)) == 0)
                {
                    TFrm.sChkBoxText = _mdb.Msg(64, _Token.eLang); ;
                    if (_mdb.GetParam("bSaveHistory") == "1")
                    {
                        TFrm.bChecked = true;
                    }
                }

                TFrm.ShowDialog();
            }

            // Silent mode proceeds without looking at the dialog result.
            if (bSilent || TFrm.DialogResult == DialogResult.OK)
            {
                // When the Basic license bit is set, bLeaveClients stays true, so clients are
                // never offered for deletion. Otherwise the check box choice is saved back to
                // bSaveHistory. In silent mode the saved value is read instead, and keeping
                // clients is the default if reading throws.
                if ((_Token.iLicenseType & System.Convert.ToInt32(EldeTro.eLicenseType_t.Basic)) == 0)
                {
                    if (!bSilent)
                    {
                        bLeaveClients = TFrm.bChecked;
                        _mdb.SetParam("bSaveHistory", bLeaveClients ? "1" : "0");
                    }
                    else
                    {
                        try
                        {
                            bLeaveClients = _mdb.GetParam("bSaveHistory") == "1";
                        }
                        catch
                        {
                            bLeaveClients = true;
                        }
                    }
                }

                if (eLineType == EldeTro.eOrderLineType_t.Reservation)
                {
                    // For reservation lines, invoices linked to the order through either
                    // iResItemId or iItemId trigger an extra question. Declining it clears bOk and
                    // skips the cancel. A failed count is treated as no invoices.
                    sCmd = "SELECT count(iInvoiceId) FROM InvoiceHeader WHERE (iResItemId = @iItemId OR iItemId = @iItemId) and iOrderId = " + iOrderId.ToString();
                    sCmd = sCmd.Replace("@iItemId", iItemId.ToString());
                    int iCount;
                    try
                    {
                        iCount = System.Convert.ToInt32(_mdb.ExecuteScaler(sCmd));
                    }
                    catch
                    {
                        iCount = 0;
                    }
                    if (iCount > 0)
                    {
                        if (CalvoNix.CMsg.Show(_Token, _mdb.Msg(63, _Token.eLang), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.OK)
                        {
                            bOk = true;
                        }
                        else
                        {
                            bOk = false;
                        }
                    }

                }

                if (bOk)
                {
                    // Collects client ids, starting with the order's own client and then adding
                    // each reservation line's client.
                    sCmd = "SELECT iClientId FROM Orders WHERE iItemId = " + iItemId.ToString() + " AND iLineType =" + (((int)eLineType)).ToString() + " AND iOrderId = " + iOrderId.ToString();
                    iClient = System.Convert.ToInt32(_mdb.ExecuteScaler(sCmd));
                    string sClntIds = iClient.ToString();

                    sCmd = "SELECT min(iLineId) FROM Reservations WHERE iItemId = " + iItemId.ToString() + " AND iLineType =" + (((int)eLineType)).ToString() + " AND iOrderId = " + iOrderId.ToString();
                    int iLineId;
                    try
                    {
                        iLineId = System.Convert.ToInt32(_mdb.ExecuteScaler(sCmd));
                    }
                    catch
                    {
                        iLineId = 0;
                    }

                    // Walks the reservation lines in ascending iLineId by asking each time for the
                    // smallest id above the last one. The walk ends when the query fails or
                    // returns 0. Positive client ids are appended with ";", and repeated ids are
                    // kept. For example, order client 7 and lines with clients 7 and 9 give
                    // "7;7;9".
                    while (iLineId > 0)
                    {
                        sCmd = "SELECT iClientId FROM Reservations WHERE iItemId = " + iItemId.ToString() + " AND iLineId = " + iLineId.ToString() + " AND iLineType =" + (((int)eLineType)).ToString() + " AND iOrderId = " + iOrderId.ToString();
                        try
                        {
                            iClient = System.Convert.ToInt32(_mdb.ExecuteScaler(sCmd));
                        }
                        catch
                        {
                            iClient = 0;
                        }
                        if (iClient > 0)
                        {
                            sClntIds = sClntIds + ";" + iClient.ToString();
                        }

                        sCmd = "SELECT min(iLineId) FROM Reservations WHERE iItemId = " + iItemId.ToString() + " AND iLineType =" + (((int)eLineType)).ToString() + " AND iOrderId = " + iOrderId.ToString() + " AND iLineId > " + iLineId.ToString();
                        try
                        {
                            iLineId = System.Convert.ToInt32(_mdb.ExecuteScaler(sCmd));
                        }
                        catch
                        {
                            iLineId = 0;
                        }

                    }

                    sClientId = sClntIds.Split(System.Convert.ToChar(";"));


                    // A new reservation object is created for the cancel. Cancel receives
                    // bLeaveClients, so the keep-clients choice reaches it.
                    if (_Token.eAppMode == EldeTro.AppMode.OffLine)
                    {
                        Reservation = new COffLineReservation(iItemId, _Token, _mdb);
                    }
                    else
                    {
                        Reservation = new COnLineReservation(iItemId, _Token, _mdb);
                    }
                    Reservation.iOrderId = iOrderId;
                    Reservation.eLineType = eLineType;
                    // The result of Cancel decides between replication and the warning message; it
                    // is not stored in bOk.
                    if (Reservation.Cancel(bLeaveClients))
                    {
                        if (_Token.eAppMode == EldeTro.AppMode.OnLine)
                        {
                            EZdb.CDoRepl.ReplOnDiferentThread(_Token);
                        }
                    }
                    else
                    {
                        CalvoNix.CMsg.Show(_Token, _mdb.Translate("ActionFailed", _Token.eLang), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                    }

                    
                }
            }
            else
            {
                TFrm.Dispose();
                return false;
            }

            TFrm.Dispose();
            
            // Client cleanup runs only when clients are not to be kept and the user confirms this
            // follow-up question. It runs whether or not Cancel succeeded.
            if (!bLeaveClients)
            {
                if (CalvoNix.CMsg.Show(_Token, _mdb.Msg(59, _Token.eLang), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.OK)
                {
                    int iCount;
                    for (int i = 0; i < sClientId.Length; i++)
                    {
                        if (string.IsNullOrEmpty(sClientId[i]))
                        {
                            continue;
                        }
                        iClient = System.Convert.ToInt32(sClientId[i]);
                        // A client is deleted only if it has no remaining Orders rows, no
                        // InvoiceHeader rows and no Reservations rows for this item. Each later
                        // count runs only while the earlier ones are zero.
                        sCmd = "select Count(iClientId) from Orders where iItemId = @iItemId and iClientId = @iClientId";
                        sCmd = sCmd.Replace("@iItemId", iItemId.ToString());
                        sCmd = sCmd.Replace("@iClientId", iClient.ToString());
                        iCount = System.Convert.ToInt32(_mdb.ExecuteScaler(sCmd));
                        if (iCount == 0)
                        {
                            sCmd = "select Count(iClientId) from InvoiceHeader where iItemId = @iItemId and iClientId = @iClientId";
                            sCmd = sCmd.Replace("@iItemId", iItemId.ToString());
                            sCmd = sCmd.Replace("@iClientId", iClient.ToString());
                            iCount = System.Convert.ToInt32(_mdb.ExecuteScaler(sCmd));

                        }

                        if (iCount == 0)
                        {
                            sCmd = "select Count(iClientId) from Reservations where iItemId = @iItemId and iClientId = @iClientId";
                            sCmd = sCmd.Replace("@iItemId", iItemId.ToString());
                            sCmd = sCmd.Replace("@iClientId", iClient.ToString());
                            iCount = System.Convert.ToInt32(_mdb.ExecuteScaler(sCmd));
                        }

                        if (iCount == 0)
                        {
                            // Online, the server deletion must succeed before the local rows are
                            // removed. Offline, only the local delete runs. In both modes bOk
                            // takes the result of the local delete.
                            if (_Token.eAppMode == EldeTro.AppMode.OnLine)
                            {
                                bOk = new EZdb.CWebService(_Token).DelClient(iItemId, iClient);
                            }

                            if (bOk || _Token.eAppMode == EldeTro.AppMode.OffLine)
                            {
                                //Delete the client
                                sCmd = "DELETE FROM Clients where iItemId = @iItemId and iClientId = @iClientId";
                                sCmd = sCmd.Replace("@iItemId", iItemId.ToString());
                                sCmd = sCmd.Replace("@iClientId", iClient.ToString());
                                bOk = _mdb.ExecuteSQL(sCmd);
                                try
                                {
                                    // Mail log rows for the client are removed as well, and any
                                    // error from this step is ignored.
                                    sCmd = "DELETE FROM MailsLog where iItemId = @iItemId and iClientId = @iClientId";
                                    sCmd = sCmd.Replace("@iItemId", iItemId.ToString());
                                    sCmd = sCmd.Replace("@iClientId", iClient.ToString());
                                    _mdb.ExecuteSQL(sCmd);

                                }
                                catch { }
                            }
                            else
                            {
                                bOk = false;
                                CalvoNix.CMsg.Show(_Token, _mdb.Msg(60, _Token.eLang), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                            }
                        }
                        else
                        {
                            // A client still referenced elsewhere is kept, bOk becomes false and a
                            // warning is shown for that client.
                            bOk = false;
                            CalvoNix.CMsg.Show(_Token, _mdb.Msg(60, _Token.eLang), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                        }

                    }
                }
            }


            // bOk ends as the outcome of the last client step when deletion ran. Otherwise it
            // keeps the value set by the invoice question, or true.
            return bOk;
        }
    }
}
