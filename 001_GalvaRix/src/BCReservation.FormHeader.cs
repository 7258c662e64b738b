/*
 * Builds the header part of a reservation form as XML. It reads a reservation, its client, contact
 * and agent records, clerk data and item parameters through the database interface, and appends a
 * long flat run of elements under a root node the caller supplies. The work is one pass in a fixed
 * order: the clients are resolved first, then the header fields, guests, client blocks, remarks,
 * custom fields, quotation prices, terms, surveys, images, attachments, payments and self-service
 * links. Later sections reuse values worked out earlier, such as the loaded clients, the coupon
 * and agent flags and the branch flag. Most lookups swallow their own failures and emit defaults;
 * an exception that escapes them makes the method return false and leaves whatever was already
 * appended.
 */
using EldeTro;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Xml;

namespace GalvaRix
{
    public abstract partial class BCReservation
    {
        #region Form Reservation
        #region Move to BC_Brain

        /// <summary>
        /// Appends header elements for Res to RootNode and returns true, or false if an exception
        /// reaches the outer handler. Elements are only ever appended, never replaced, so a second
        /// call on the same root duplicates every element. A positive iReservationLineId takes the
        /// client from the first sub-item and suppresses the confirmation link. eResFormType
        /// decides whether contact and agent records are loaded at all. The ref parameters are used
        /// as plain references: the method builds nodes with xmlDoc and appends them to RootNode
        /// without reassigning either.
        /// </summary>
        private bool ResHeader(ref XmlDocument xmlDoc, ref XmlElement RootNode, CWhoAmI Item, short iItemBranchId, short iLang, BCReservation Res, Int32 iReservationLineId, ResConfirmationParams Params,eResFormType_t eResFormType)
        {
            bool bRes = true;
            try
            {
                XmlNode n;
                XmlElement e;
                XmlText t;
                XmlElement ds;

                CClient Client;
                CClient ClientContact = null;
                CClient ClientAgent = null;
                CClient ClientAgentContact = null;
                // ClientDirectContact is filled for every positive agent id, whatever the agent
                // type. The agent client remark section and the agent name near the end read it,
                // even when no agency block is written.
                CClient ClientDirectContact = null;      //Agent Client/Contact
                Int32 iClientId;
                // iDirectContactId stays 0 unless the agent lookup in the default branch succeeds.
                // The agent-name section near the end queries it again when it is still 0 there.
                Int32 iDirectContactId = 0;

                #region Get Client,Contact,Agent Info
                if ((iReservationLineId > 0) && (Res.lstSubItems[0].iClientId > 0))
                {
                    iClientId = Res.lstSubItems[0].iClientId;
                }
                else
                {
                    // The AgentReseller and VouchersForBookings forms take only the reservation
                    // client. ClientContact, ClientAgent and ClientDirectContact stay null, so the
                    // contact and agency MyClient blocks and the agent client remark are skipped,
                    // and the agent name is looked up afresh at the end.
                    if (eResFormType == eResFormType_t.AgentReseller)
                    {
                        iClientId = Res.iClientId;
                    }
                    else if (eResFormType == eResFormType_t.VouchersForBookings)
                    {
                        iClientId = Res.iClientId;
                    }
                    else
                    {
                        iClientId = Res.iClientId;

                        #region Get Client Contact
                        // A contact is loaded only for a positive contact id. Whether
                        // ClientContact is null later decides whether the client block lists
                        // phones, fax, email and ID, or only the address and the company ID.
                        if (Res.iContactId > 0)
                        {
                            ClientContact = new CClient();
                            ClientContact.Fill(_DBInterface, Item.iClientsItemId, Res.iContactId);
                        }
                        #endregion

                        #region Get Client Agent Info

                        if (Res.iAgentId > 0)
                        {
                            #region Get Agent Type & ClientId
                            Int32 iAgentType = 0;
                            // The first agent row supplies both the agent type and the agent's own
                            // client id. If there is no row or the conversion fails, the empty
                            // catch leaves both at 0, and type 0 means no agency block.
                            DataSet dsAgent = _DBInterface.dsAgents(Item.iClientsItemId, Res.iAgentId);
                            try
                            {
                                iAgentType = System.Convert.ToInt32(dsAgent.Tables[0].Rows[0]["iAgentType"]);
                                iDirectContactId = System.Convert.ToInt32(dsAgent.Tables[0].Rows[0]["iClientId"]);
                            }
                            catch
                            {
                            }
                            #endregion

                            #region Get Agent DirectContactId
                            // This fill runs with whatever id the agent lookup produced, including
                            // 0 when that lookup failed.
                            ClientDirectContact = new CClient();
                            ClientDirectContact.Fill(_DBInterface, Item.iClientsItemId, iDirectContactId);      //Agent Client Info
                            #endregion

                            #region Get Client Agent Info - HQ
                            // Only type 1 sets ClientAgent, and with it the agency MyClient block.
                            // For any other type ClientAgent stays null, and an agent contact on
                            // the reservation is neither loaded nor shown.
                            if (iAgentType == 1)//HQ, Can Contain Contact
                            {
                                //Get Client Agent Contact
                                if (Res.iAgentContact > 0)
                                {
                                    ClientAgentContact = new CClient();
                                    ClientAgentContact.Fill(_DBInterface, Item.iClientsItemId, Res.iAgentContact);
                                }

                                // ClientAgent shares the same object as ClientDirectContact, so a
                                // change to one is seen through the other.
                                ClientAgent = ClientDirectContact;
                            }
                            #endregion
                        }
                        #endregion
                    }
                }
                #endregion

                #region Get Client Info
                // The client record is loaded even for id 0. In that case the name is replaced by
                // the translated walk-in label and the language is set to iLang. The survey and
                // confirmation links further down embed Client.iLang, so a walk-in form still
                // carries the form language.
                Client = new CClient();
                Client.Fill(_DBInterface, Item.iClientsItemId, iClientId);

                if (iClientId == 0)
                {
                    Client.sFullName = _DBInterface.Translate("WalkInCustomer", iLang);         //Walk-in Customer
                    Client.iLang = iLang;
                }
                #endregion

                #region Header Info

                // Cancelled (Deleted) reservations get a cancel reason from the first order remark
                // row. A missing row or a null value leaves an empty string, so bCancelReason is
                // "0" and sCancelReason is written as an empty element.
                if (Res.iStatus == (int)eDbRowStatus_t.Deleted)
                {
                    string sCancelReason = "";
                    DataSet dsRemarks = _DBInterface.dstblRemarks(Res.iItemId, etblTextRefType_t.Orders, Res.iOrderId);
                    try
                    {
                        sCancelReason = System.Convert.ToString(dsRemarks.Tables[0].Rows[0]["sRemark"]);
                    }
                    catch
                    {
                    }
                    if (sCancelReason == null) sCancelReason = "";

                    e = xmlDoc.CreateElement("bCancelReason");
                    t = xmlDoc.CreateTextNode((sCancelReason.Length > 0) ? "1" : "0");
                    e.AppendChild(t); RootNode.AppendChild(e);

                    e = xmlDoc.CreateElement("sCancelReason");
                    t = xmlDoc.CreateTextNode(sCancelReason);
                    e.AppendChild(t); RootNode.AppendChild(e);
                }

                #region ClerkSignature
                // bClerkSignature becomes true only when at least one signature line is emitted.
                // sClerkName stays empty when the reservation has no clerk.
                bool bClerkSignature = false;
                string sClerkName = "";
                if (Res.iClerkId > 0)
                {
                    string sClerkSignature, sClerkSignatureB;
                    string[] arrClerkSig;
                    // The signature is stored as two parameters keyed by clerk id under the real
                    // parent item. Each null half becomes empty before they are joined, so either
                    // half may be missing, and the result counts as a signature only if the
                    // combined text is not empty.
                    sClerkSignature = _DBInterface.GetParamLong(Item.iRealParentItemId, "ClerkSignature_" + Res.iClerkId.ToString());
                    sClerkSignatureB = _DBInterface.GetParamLong(Item.iRealParentItemId, "ClerkSignatureB_" + Res.iClerkId.ToString());
                    if (sClerkSignatureB == null) sClerkSignatureB = "";
                    if (sClerkSignature == null) sClerkSignature = "";
                    sClerkSignature = sClerkSignature + sClerkSignatureB;
                    if (sClerkSignature.Length > 0)
                    {
                        string sClerkEmail = "";
                        try
                        {
                            // A failed user lookup leaves the email and name empty, and the
                            // signature still goes out without the email line.
                            DataSet dsClerk = _DBInterface.dsUsers(Item.iRealParentItemId, Res.iClerkId);
                            sClerkEmail = dsClerk.Tables[0].Rows[0]["sEMailAdd"].ToString().Trim();
                            sClerkName = dsClerk.Tables[0].Rows[0]["sFullName"].ToString().Trim();
                            if (sClerkEmail == null) sClerkEmail = "";
                        }
                        catch
                        {
                        }
                        // The email is added as one more "~"-separated piece. Newlines are then
                        // turned into "~" and everything is split on "~". For example, a two-line
                        // signature plus an email yields three ClerkSignature elements. A "~"
                        // already inside the stored text also starts a new line.
                        if (sClerkEmail.Length > 0) sClerkSignature += "~" + sClerkEmail;
                        arrClerkSig = sClerkSignature.Replace("\n", "~").Split(Convert.ToChar("~"));

                        // Each piece becomes its own ClerkSignature element holding the text and
                        // its length. An empty piece, such as one left by a trailing newline,
                        // still produces an element whose iLine_Len is 0.
                        for (int i = 0; arrClerkSig != null && i < arrClerkSig.Length; i++)
                        {
                            e = xmlDoc.CreateElement("ClerkSignature");
                            RootNode.AppendChild(e);

                            n = xmlDoc.CreateElement("Line");
                            t = xmlDoc.CreateTextNode(arrClerkSig[i]);
                            n.AppendChild(t);
                            e.AppendChild(n);

                            n = xmlDoc.CreateElement("iLine_Len");
                            t = xmlDoc.CreateTextNode(arrClerkSig[i].Length.ToString());
                            n.AppendChild(t);
                            e.AppendChild(n);
                            bClerkSignature = true;
                        }
                    }
                    else
                    {
                        try
                        {
                            // Without a signature only the clerk name is read, and this lookup
                            // uses Item.iParentItemId where the signature branch uses
                            // Item.iRealParentItemId. A failure leaves the name empty.
                            sClerkName = _DBInterface.dsUsers(Item.iParentItemId, Res.iClerkId).Tables[0].Rows[0]["sFullName"].ToString();
                        }
                        catch
                        {

                        }
                    }
                }

                // Both clerk elements are written for every reservation, with "0" and an empty
                // name when there is no clerk or no signature.
                e = xmlDoc.CreateElement("bUseClerkSignature");
                t = xmlDoc.CreateTextNode(bClerkSignature ? "1" : "0");
                e.AppendChild(t); RootNode.AppendChild(e);

                e = xmlDoc.CreateElement("sClerkName");
                t = xmlDoc.CreateTextNode(sClerkName);
                e.AppendChild(t); RootNode.AppendChild(e);
                #endregion

                e = xmlDoc.CreateElement("iItemId");
                t = xmlDoc.CreateTextNode(Res.iItemId.ToString());
                e.AppendChild(t); RootNode.AppendChild(e);

                e = xmlDoc.CreateElement("iOrderId");
                t = xmlDoc.CreateTextNode(Res.iOrderId.ToString());
                e.AppendChild(t); RootNode.AppendChild(e);

                e = xmlDoc.CreateElement("iStatus");
                t = xmlDoc.CreateTextNode(Res.iStatus.ToString());
                e.AppendChild(t); RootNode.AppendChild(e);

                // iResType holds the integer value of eResMode. The quotation price section writes
                // the same value again as iResMode.
                e = xmlDoc.CreateElement("iResType");
                t = xmlDoc.CreateTextNode(((int)Res.eResMode).ToString());
                e.AppendChild(t); RootNode.AppendChild(e);

                e = xmlDoc.CreateElement("iOrderId");
                t = xmlDoc.CreateTextNode(Res.iOrderId.ToString());
                e.AppendChild(t); RootNode.AppendChild(e);

                e = xmlDoc.CreateElement("iLineType");
                t = xmlDoc.CreateTextNode(((int)Res.eLineType).ToString());
                e.AppendChild(t); RootNode.AppendChild(e);

                e = xmlDoc.CreateElement("iClerkId");
                t = xmlDoc.CreateTextNode(Res.iClerkId.ToString());
                e.AppendChild(t); RootNode.AppendChild(e);

                // sdtCreated and dtUpdate use the short date and time patterns of the current
                // thread culture. The check-in, check-out and received dates below use a fixed
                // en-US pattern instead.
                e = xmlDoc.CreateElement("sdtCreated");
                t = xmlDoc.CreateTextNode(Res.dtCreated.ToShortDateString());
                e.AppendChild(t); RootNode.AppendChild(e);

                e = xmlDoc.CreateElement("dtUpdate");
                t = xmlDoc.CreateTextNode(Res.dtUpdate.ToShortDateString() + " " + Res.dtUpdate.ToShortTimeString());
                e.AppendChild(t); RootNode.AppendChild(e);

                e = xmlDoc.CreateElement("bNotRefundable");
                // Written as "1" only when the NotRefundable flag is exactly true, and as "0"
                // otherwise.
                t = xmlDoc.CreateTextNode((Res.Flags.NotRefundable == true) ? "1" : "0");
                e.AppendChild(t); RootNode.AppendChild(e);

                e = xmlDoc.CreateElement("iSignature");
                t = xmlDoc.CreateTextNode(bSignature ? "1" : "0");
                e.AppendChild(t); RootNode.AppendChild(e);

                e = xmlDoc.CreateElement("sSigPath");
                t = xmlDoc.CreateTextNode(sSignaturePath);
                e.AppendChild(t); RootNode.AppendChild(e);
                #endregion

                #region CheckIn/CheckOut Date

                // All three date elements share one try. If SetDate cannot parse Res.sDate or a
                // later step throws, dtDate, dtCheckin and dtCheckout are all left out while the
                // rest of the header goes on.
                try
                {
                    CDateTime dtDate = new CDateTime();
                    dtDate.SetDate(Res.sDate);

                    #region dtGeneric
                    e = xmlDoc.CreateElement("dtDate");
                    t = xmlDoc.CreateTextNode(dtDate.dtDate.ToShortDateString());
                    e.AppendChild(t); RootNode.AppendChild(e);
                    #endregion

                    #region CheckIn/CheckOut
                    e = xmlDoc.CreateElement("dtCheckin");
                    // "ddd dd MMM yyyy" with en-US gives an abbreviated English day name, a
                    // two-digit day, an abbreviated English month and a four-digit year, whatever
                    // the server culture.
                    t = xmlDoc.CreateTextNode(dtDate.dtDate.ToString("ddd dd MMM yyyy", new CultureInfo("en-US")));
                    e.AppendChild(t); RootNode.AppendChild(e);

                    e = xmlDoc.CreateElement("dtCheckout");
                    // Check-out is the check-in date plus iNights days. A 3-night stay shows the
                    // date three days after check-in. Zero nights gives the same date as check-in.
                    t = xmlDoc.CreateTextNode(dtDate.dtDate.AddDays(Res.iNights).ToString("ddd dd MMM yyyy", new CultureInfo("en-US")));
                    e.AppendChild(t); RootNode.AppendChild(e);
                    #endregion
                }
                catch
                { }

                #endregion

                #region Get Nights, Number of guests

                e = xmlDoc.CreateElement("sNights");
                // Exactly 1 gives "1 night"; any other count, 0 included, takes the plural, so 0
                // gives "0 nights" and 3 gives "3 nights".
                t = xmlDoc.CreateTextNode((Res.iNights == 1) ? string.Format("{0} night", Res.iNights) : string.Format("{0} nights", Res.iNights));
                e.AppendChild(t); RootNode.AppendChild(e);

                #region Calc Guests

                // The totals sum every sub-item. A failure partway through keeps whatever was
                // added before the exception.
                Int32 iAdults = 0;
                Int32 iChilds = 0;
                Int32 iInfants = 0;

                try
                {
                    if (Res.lstSubItems != null)
                    {
                        foreach (CSubItem item in Res.lstSubItems)
                        {
                            iAdults += item.iAdults;
                            iChilds += item.iChilds;
                            iInfants += item.iInfants;
                        }
                    }
                }
                catch
                {
                }

                // Each non-zero category is added with a space between them, singular for 1. For
                // example, 2 adults, 1 child and 0 infants give "2 adults 1 child". With all three
                // at zero sGuests remains null.
                string sGuests = null;
                if (iAdults > 0)
                {
                    sGuests = (iAdults == 1) ? string.Format("{0} adult", iAdults) : string.Format("{0} adults", iAdults);
                }
                if (iChilds > 0)
                {
                    if (sGuests != null) sGuests += " ";
                    sGuests += (iChilds == 1) ? string.Format("{0} child", iChilds) : string.Format("{0} children", iChilds);
                }
                if (iInfants > 0)
                {
                    if (sGuests != null) sGuests += " ";
                    sGuests += (iInfants == 1) ? string.Format("{0} infant", iInfants) : string.Format("{0} infants", iInfants);
                }

                e = xmlDoc.CreateElement("sGuests");
                t = xmlDoc.CreateTextNode(sGuests);
                e.AppendChild(t); RootNode.AppendChild(e);

                e = xmlDoc.CreateElement("sRooms");
                // The room count is the number of sub-items, and "0" when the list is null.
                t = xmlDoc.CreateTextNode((Res.lstSubItems != null) ? Res.lstSubItems.Count.ToString() : "0");
                e.AppendChild(t); RootNode.AppendChild(e);


                #endregion
                #endregion

                #region Booking Number
                e = xmlDoc.CreateElement("sBooking");
                // The booking number shown is the agent's order reference, not the internal order
                // id.
                t = xmlDoc.CreateTextNode(Res.sAgentOrderId);
                e.AppendChild(t); RootNode.AppendChild(e);
                #endregion

                #region Booking Date
                e = xmlDoc.CreateElement("sReceived");
                // "hh" is the 12-hour hour, and the pattern has no AM/PM designator.
                t = xmlDoc.CreateTextNode(Res.dtReceived.ToString("ddd dd MMM yyyy hh:mm:ss", new CultureInfo("en-US")));
                e.AppendChild(t); RootNode.AppendChild(e);

                e = xmlDoc.CreateElement("sLastUpdate");
                // An unset last-update time (DateTime.MinValue) falls back to the received time,
                // so the element has a real timestamp either way.
                t = xmlDoc.CreateTextNode((Res.dtLastUpdate == DateTime.MinValue) ? Res.dtReceived.ToString("ddd dd MMM yyyy hh:mm:ss", new CultureInfo("en-US")) : Res.dtLastUpdate.ToString("ddd dd MMM yyyy hh:mm:ss", new CultureInfo("en-US")));
                e.AppendChild(t); RootNode.AppendChild(e);
                #endregion

                #region Channel Remark
                e = xmlDoc.CreateElement("sRemark");
                t = xmlDoc.CreateTextNode(Res.sChnlRemark);
                e.AppendChild(t); RootNode.AppendChild(e);
                #endregion

                #region Guest Name

                // Main guest selection: for each sub-item with a client, guests are summed over
                // every sub-item with that same client, and the client with the strictly highest
                // total wins. Ties keep the one met first. For example, sub-items (client 7, 2
                // guests), (client 9, 3), (client 7, 2) give client 7 with 4. The inner loop
                // rescans the whole list for each item, so the work grows with the square of the
                // sub-item count.
                Int32 iMainGustClientId = 0;
                Int32 iMaxGuestCnt_InRoom = 0;
                try
                {
                    if (Res.lstSubItems != null)
                    {
                        #region Find Main Customer (Find Client Id with highest Guest Count)
                        foreach (CSubItem item in Res.lstSubItems)
                        {
                            if (item.iClientId != 0)
                            {
                                Int32 iGuestCount = 0;
                                foreach (CSubItem tmpItem in Res.lstSubItems)
                                {
                                    if (tmpItem.iClientId == item.iClientId)
                                    {
                                        iGuestCount += (tmpItem.iAdults + tmpItem.iChilds + tmpItem.iInfants);
                                    }
                                }
                                if (iGuestCount > iMaxGuestCnt_InRoom)
                                {
                                    iMaxGuestCnt_InRoom = iGuestCount;
                                    iMainGustClientId = item.iClientId;
                                }
                            }
                        } 
                        #endregion
                    }
                }
                catch
                {
                }

                // With no sub-item client the main guest is the reservation client. When the ids
                // match, the already loaded Client object is reused instead of a second fill.
                if (iMainGustClientId == 0)
                    iMainGustClientId = iClientId;

                CClient ClientMainGuest = Client;

                if (iMainGustClientId != iClientId)
                {
                    ClientMainGuest = new CClient();
                    ClientMainGuest.Fill(_DBInterface, Item.iClientsItemId, iMainGustClientId);
                }
                
                e = xmlDoc.CreateElement("sGuestName");
                t = xmlDoc.CreateTextNode(ClientMainGuest.sFullName);
                e.AppendChild(t); RootNode.AppendChild(e);
                #endregion

                #region Guest Nationality
                // The country name comes from the main guest's country id. With no matching row,
                // sCountry is left out entirely.
                DataSet dsCountries = _DBInterface.dsCountries(1, ClientMainGuest.iCountryId);
                if (dsCountries != null && dsCountries.Tables[0].Rows.Count > 0)
                {
                    e = xmlDoc.CreateElement("sCountry");
                    t = xmlDoc.CreateTextNode(dsCountries.Tables[0].Rows[0]["sDesc"].ToString());
                    e.AppendChild(t); RootNode.AppendChild(e);
                }
                #endregion
     
                #region Guest Email
                //Main Customer Email Is Empty - Use Client Email
                if (!string.IsNullOrEmpty(ClientMainGuest.sEmailAdd))
                {
                    // string.IsNullOrEmpty treats a null and an empty main-guest email alike, so
                    // either one falls back to the reservation client's email.
                    e = xmlDoc.CreateElement("sEmail");
                    t = xmlDoc.CreateTextNode(ClientMainGuest.sEmailAdd);
                    e.AppendChild(t); RootNode.AppendChild(e);
                }
                else
                {
                    e = xmlDoc.CreateElement("sEmail");
                    t = xmlDoc.CreateTextNode(Client.sEmailAdd);
                    e.AppendChild(t); RootNode.AppendChild(e);
                }
                #endregion

                #region Guest Address
                //Main Customer Address Is Empty - Use Client Address
                if (!string.IsNullOrEmpty(ClientMainGuest.sAddress))
                {
                    // The same fallback as the email: an empty main-guest address is replaced by
                    // the reservation client's address, even when that one is empty too.
                    e = xmlDoc.CreateElement("sAddress");
                    t = xmlDoc.CreateTextNode(ClientMainGuest.sAddress);
                    e.AppendChild(t); RootNode.AppendChild(e);
                }
                else
                {
                    e = xmlDoc.CreateElement("sAddress");
                    t = xmlDoc.CreateTextNode(Client.sAddress);
                    e.AppendChild(t); RootNode.AppendChild(e);
                }
                #endregion

                #region ID
                e = xmlDoc.CreateElement("sID_Len");
                // sID_Len is a presence flag, "1" or "0", not the actual length.
                t = xmlDoc.CreateTextNode((Client.sID.Length > 0) ? "1" : "0");
                e.AppendChild(t); RootNode.AppendChild(e);

                e = xmlDoc.CreateElement("sID");
                t = xmlDoc.CreateTextNode(Client.sID);
                e.AppendChild(t); RootNode.AppendChild(e);
                #endregion

                #region Include Footer

                string sFooterPath = "";
                // The footer path is an item-level parameter. A null becomes empty, so bShowFooter
                // is "0" and sFooterPath is written empty.
                sFooterPath = _DBInterface.GetParamLong(Item.iItemId, "sFooterPath");
                if (sFooterPath == null) sFooterPath = "";

                e = xmlDoc.CreateElement("bShowFooter");
                t = xmlDoc.CreateTextNode((sFooterPath.Length > 0) ? "1" : "0");
                e.AppendChild(t); RootNode.AppendChild(e);

                e = xmlDoc.CreateElement("sFooterPath");
                t = xmlDoc.CreateTextNode(sFooterPath);
                e.AppendChild(t); RootNode.AppendChild(e);

                #endregion

                #region Canceled Information
                // Only cancelled reservations with a known cancelling clerk get these elements.
                // The clerk name comes from the real parent item's users, and a failed lookup
                // writes an empty name.
                if (Res.iStatus == (int)eDbRowStatus_t.Deleted)
                {
                    if (Res.iCancelClerkId > 0)
                    {
                        string sCanceledClerkName = "";
                        try
                        {
                            sCanceledClerkName = _DBInterface.dsUsers(Item.iRealParentItemId, Res.iCancelClerkId).Tables[0].Rows[0]["sFullName"].ToString();
                        }
                        catch
                        {

                        }
                        if (sCanceledClerkName == null) sCanceledClerkName = "";

                        e = xmlDoc.CreateElement("sCanceledClerkName");
                        t = xmlDoc.CreateTextNode(sCanceledClerkName);
                        e.AppendChild(t); RootNode.AppendChild(e);

                        // This adds another dtUpdate element with the same text as the one in the
                        // header block, so such a cancelled order carries two.
                        e = xmlDoc.CreateElement("dtUpdate");
                        t = xmlDoc.CreateTextNode(Res.dtUpdate.ToShortDateString() + " " + Res.dtUpdate.ToShortTimeString());
                        e.AppendChild(t); RootNode.AppendChild(e);
                    }
                }
                #endregion

                #region ExtendedSignature

                // Extended details are on globally, or per sales segment through a bit mask.
                // Segment s maps to the bit 2^s, which is ANDed with
                // iExtendedSignature_BySalesSegment. With a mask of 10 (binary 1010), segment 3
                // gives 8 & 10 = 8, so they are on; segment 2 gives 4 & 10 = 0, so they are off.
                bool bExtention = Params.bExtendedSignature || ((Convert.ToInt32(Math.Pow(2, (double)Res.iSalesSegment)) & Params.iExtendedSignature_BySalesSegment) > 0);
                string sTmpInfo = "";
                // The agency block exists only for type-1 agents (see the agent lookup). It comes
                // before the client block, so templates that read MyClient elements in order see
                // the agency first.
                if (ClientAgent != null)
                {
                    #region Agency
                    e = xmlDoc.CreateElement("MyClient");
                    RootNode.AppendChild(e);

                    CClient tmp = ClientAgent;
                    // The type code tells the template what each MyClient element holds: 1 for the
                    // agency, 2 for the reservation client and 3 for a contact. Code 4 from the
                    // element name is never written here.
                    n = xmlDoc.CreateElement("eType_1-To_2-Client_3-Contact_4-GroupName");
                    t = xmlDoc.CreateTextNode("1");
                    n.AppendChild(t); e.AppendChild(n);

                    n = xmlDoc.CreateElement("sName");
                    t = xmlDoc.CreateTextNode(tmp.sFullName);
                    n.AppendChild(t); e.AppendChild(n);

                    // Without an agent contact the agency lists its phones, email, address and
                    // translated ID. With a contact, the contact block carries those details and
                    // the agency keeps only its address and, when extended details are on, its raw
                    // ID.
                    if (ClientAgentContact == null)
                    {
                        #region sTel1,sTel2

                        // Each detail group becomes its own sDetails/sLine pair and is skipped
                        // when empty. The phones join as "T1, T2". With only the second phone the
                        // line starts with ", ".
                        sTmpInfo = "";
                        if (tmp.sTel1.Length > 0) sTmpInfo += tmp.sTel1;
                        if (tmp.sTel2.Length > 0) sTmpInfo += ", " + tmp.sTel2;
                        if (sTmpInfo.Length > 0)
                        {
                            n = xmlDoc.CreateElement("sDetails");
                            e.AppendChild(n);

                            XmlElement e1 = xmlDoc.CreateElement("sLine");
                            t = xmlDoc.CreateTextNode(sTmpInfo);
                            e1.AppendChild(t);
                            n.AppendChild(e1);
                        }

                        #endregion

                        #region Email

                        sTmpInfo = "";
                        if (tmp.sEmailAdd.Length > 0) sTmpInfo += tmp.sEmailAdd;
                        if (sTmpInfo.Length > 0)
                        {
                            n = xmlDoc.CreateElement("sDetails");
                            e.AppendChild(n);

                            XmlElement e1 = xmlDoc.CreateElement("sLine");
                            t = xmlDoc.CreateTextNode(sTmpInfo);
                            e1.AppendChild(t);
                            n.AppendChild(e1);
                        }
                        #endregion

                        #region sAddress,sAddress2,sZipCode

                        sTmpInfo = "";
                        // The address, second address line and zip code are joined with ", " into
                        // one line, for example "Main St 1, Floor 2, 12345".
                        if (tmp.sAddress.Length > 0) sTmpInfo += tmp.sAddress;
                        if (tmp.sAddress2.Length > 0) sTmpInfo += ", " + tmp.sAddress2;
                        if (tmp.sZipCode.Length > 0) sTmpInfo += ", " + tmp.sZipCode;
                        if (sTmpInfo.Length > 0)
                        {
                            n = xmlDoc.CreateElement("sDetails");
                            e.AppendChild(n);

                            XmlElement e1 = xmlDoc.CreateElement("sLine");
                            t = xmlDoc.CreateTextNode(sTmpInfo);
                            e1.AppendChild(t);
                            n.AppendChild(e1);
                        }
                        #endregion

                        #region ID
                        // The ID line carries a translated label before the value. The try keeps a
                        // translation failure from dropping the rest of the agency block.
                        try
                        {
                            sTmpInfo = "";
                            if (!string.IsNullOrEmpty(tmp.sID))
                            {
                                sTmpInfo = _DBInterface.Translate("ID", iLang) + ": " + tmp.sID;
                            }
                            if (sTmpInfo.Length > 0)
                            {
                                n = xmlDoc.CreateElement("sDetails");
                                e.AppendChild(n);

                                XmlElement e1 = xmlDoc.CreateElement("sLine");
                                t = xmlDoc.CreateTextNode(sTmpInfo);
                                e1.AppendChild(t);
                                n.AppendChild(e1);
                            }
                        }
                        catch { }
                        #endregion
                    }
                    else
                    {
                        #region sAddress,sAddress2,sZipCode

                        sTmpInfo = "";
                        if (tmp.sAddress.Length > 0) sTmpInfo += tmp.sAddress;
                        if (tmp.sAddress2.Length > 0) sTmpInfo += ", " + tmp.sAddress2;
                        if (tmp.sZipCode.Length > 0) sTmpInfo += ", " + tmp.sZipCode;
                        if (sTmpInfo.Length > 0)
                        {
                            n = xmlDoc.CreateElement("sDetails");
                            e.AppendChild(n);

                            XmlElement e1 = xmlDoc.CreateElement("sLine");
                            t = xmlDoc.CreateTextNode(sTmpInfo);
                            e1.AppendChild(t);
                            n.AppendChild(e1);
                        }
                        #endregion

                        #region sCompanyID
                        // With a contact present the ID is written raw, without the translated
                        // label, and only when extended details are enabled.
                        if (bExtention && tmp.sID.Length > 0)
                        {
                            sTmpInfo = tmp.sID;
                            if (sTmpInfo.Length > 0)
                            {
                                n = xmlDoc.CreateElement("sDetails");
                                e.AppendChild(n);

                                XmlElement e1 = xmlDoc.CreateElement("sLine");
                                t = xmlDoc.CreateTextNode(sTmpInfo);
                                e1.AppendChild(t);
                                n.AppendChild(e1);
                            }
                        }
                        #endregion
                    }
                    #endregion


                    #region Contact
                    // The agent contact gets its own MyClient element with type 3, holding phones,
                    // email, address and the labelled ID. It sits between the agency and the
                    // reservation client blocks.
                    if (ClientAgentContact != null)
                    {
                        e = xmlDoc.CreateElement("MyClient");
                        RootNode.AppendChild(e);

                        tmp = ClientAgentContact;
                        n = xmlDoc.CreateElement("eType_1-To_2-Client_3-Contact_4-GroupName");
                        t = xmlDoc.CreateTextNode("3");
                        n.AppendChild(t); e.AppendChild(n);

                        n = xmlDoc.CreateElement("sName");
                        t = xmlDoc.CreateTextNode(tmp.sFullName);
                        n.AppendChild(t); e.AppendChild(n);
                        #region sTel1,sTel2

                        sTmpInfo = "";
                        if (tmp.sTel1.Length > 0) sTmpInfo += tmp.sTel1;
                        if (tmp.sTel2.Length > 0) sTmpInfo += ", " + tmp.sTel2;
                        if (sTmpInfo.Length > 0)
                        {
                            n = xmlDoc.CreateElement("sDetails");
                            e.AppendChild(n);

                            XmlElement e1 = xmlDoc.CreateElement("sLine");
                            t = xmlDoc.CreateTextNode(sTmpInfo);
                            e1.AppendChild(t);
                            n.AppendChild(e1);
                        }

                        #endregion

                        #region Email

                        sTmpInfo = "";
                        if (tmp.sEmailAdd.Length > 0) sTmpInfo += tmp.sEmailAdd;
                        if (sTmpInfo.Length > 0)
                        {
                            n = xmlDoc.CreateElement("sDetails");
                            e.AppendChild(n);

                            XmlElement e1 = xmlDoc.CreateElement("sLine");
                            t = xmlDoc.CreateTextNode(sTmpInfo);
                            e1.AppendChild(t);
                            n.AppendChild(e1);
                        }
                        #endregion

                        #region sAddress,sAddress2,sZipCode

                        sTmpInfo = "";
                        if (tmp.sAddress.Length > 0) sTmpInfo += tmp.sAddress;
                        if (tmp.sAddress2.Length > 0) sTmpInfo += ", " + tmp.sAddress2;
                        if (tmp.sZipCode.Length > 0) sTmpInfo += ", " + tmp.sZipCode;
                        if (sTmpInfo.Length > 0)
                        {
                            n = xmlDoc.CreateElement("sDetails");
                            e.AppendChild(n);

                            XmlElement e1 = xmlDoc.CreateElement("sLine");
                            t = xmlDoc.CreateTextNode(sTmpInfo);
                            e1.AppendChild(t);
                            n.AppendChild(e1);
                        }
                        #endregion

                        #region Id
                        try
                        {
                            sTmpInfo = "";
                            if (!string.IsNullOrEmpty(tmp.sID))
                            {
                                sTmpInfo = _DBInterface.Translate("ID", iLang) + ": " + tmp.sID;
                            }
                            if (sTmpInfo.Length > 0)
                            {
                                n = xmlDoc.CreateElement("sDetails");
                                e.AppendChild(n);

                                XmlElement e1 = xmlDoc.CreateElement("sLine");
                                t = xmlDoc.CreateTextNode(sTmpInfo);
                                e1.AppendChild(t);
                                n.AppendChild(e1);
                            }
                        }
                        catch { }
                        #endregion
                    }
                    #endregion
                }
                #endregion

                #region Res Client Info - Client Name
                // The reservation client block (type 2) is written in every run that gets this
                // far, including the walk-in case, where the name is the translated walk-in label.
                e = xmlDoc.CreateElement("MyClient");
                RootNode.AppendChild(e);

                CClient tmp2 = Client;
                n = xmlDoc.CreateElement("eType_1-To_2-Client_3-Contact_4-GroupName");
                t = xmlDoc.CreateTextNode("2");
                n.AppendChild(t); e.AppendChild(n);

                string sClientName = tmp2.sFullName.ToString();
                // In catalog-interface mode a non-empty group name is added to the client name,
                // for example "Smith - Team A".
                if (Res.eResMode == FormResMode_t.CatalogInterface && Res.sGroupName.Length > 0)
                    sClientName = sClientName + " - " + Res.sGroupName;
                n = xmlDoc.CreateElement("sName");
                t = xmlDoc.CreateTextNode(sClientName);
                n.AppendChild(t); e.AppendChild(n);

                // The same split as for the agency: with no client contact the client block
                // carries the full details, and with one the contact block below carries them.
                if (ClientContact == null)
                {
                    #region sTel1,sTel2

                    sTmpInfo = "";
                    if (tmp2.sTel1.Length > 0) sTmpInfo += tmp2.sTel1;
                    if (tmp2.sTel2.Length > 0) sTmpInfo += ", " + tmp2.sTel2;
                    if (sTmpInfo.Length > 0)
                    {
                        n = xmlDoc.CreateElement("sDetails");
                        e.AppendChild(n);

                        XmlElement e1 = xmlDoc.CreateElement("sLine");
                        t = xmlDoc.CreateTextNode(sTmpInfo);
                        e1.AppendChild(t);
                        n.AppendChild(e1);
                    }
                    #endregion

                    #region Fax

                    sTmpInfo = "";
                    // Only the client block carries a fax line, with a translated "Fax" label
                    // before the number.
                    if (tmp2.sFax.Length > 0) sTmpInfo += _DBInterface.Translate("Fax", iLang) + ": " + tmp2.sFax;
                    if (sTmpInfo.Length > 0)
                    {
                        n = xmlDoc.CreateElement("sDetails");
                        e.AppendChild(n);

                        XmlElement e1 = xmlDoc.CreateElement("sLine");
                        t = xmlDoc.CreateTextNode(sTmpInfo);
                        e1.AppendChild(t);
                        n.AppendChild(e1);
                    }

                    #endregion

                    #region sEmailAdd

                    sTmpInfo = "";
                    if (tmp2.sEmailAdd.Length > 0) sTmpInfo += tmp2.sEmailAdd;
                    if (sTmpInfo.Length > 0)
                    {
                        n = xmlDoc.CreateElement("sDetails");
                        e.AppendChild(n);

                        XmlElement e1 = xmlDoc.CreateElement("sLine");
                        t = xmlDoc.CreateTextNode(sTmpInfo);
                        e1.AppendChild(t);
                        n.AppendChild(e1);
                    }
                    #endregion

                    #region sAddress,sAddress2,sZipCode

                    sTmpInfo = "";
                    if (tmp2.sAddress.Length > 0) sTmpInfo += tmp2.sAddress;
                    // Here the comma before the second address line is added only when the first
                    // line exists. An empty first line with second line "Floor 2" and zip "12345"
                    // gives "Floor 2, 12345".
                    if (tmp2.sAddress2.Length > 0) sTmpInfo += (tmp2.sAddress.Length > 0 ? ", " : "") + tmp2.sAddress2;
                    if (tmp2.sZipCode.Length > 0) sTmpInfo += ", " + tmp2.sZipCode;
                    if (sTmpInfo.Length > 0)
                    {
                        n = xmlDoc.CreateElement("sDetails");
                        e.AppendChild(n);

                        XmlElement e1 = xmlDoc.CreateElement("sLine");
                        t = xmlDoc.CreateTextNode(sTmpInfo);
                        e1.AppendChild(t);
                        n.AppendChild(e1);
                    }
                    #endregion

                    #region ID
                    try
                    {
                        sTmpInfo = "";
                        if (!string.IsNullOrEmpty(tmp2.sID))
                        {
                            sTmpInfo = _DBInterface.Translate("ID", iLang) + ": " + tmp2.sID;
                        }
                        if (sTmpInfo.Length > 0)
                        {
                            n = xmlDoc.CreateElement("sDetails");
                            e.AppendChild(n);

                            XmlElement e1 = xmlDoc.CreateElement("sLine");
                            t = xmlDoc.CreateTextNode(sTmpInfo);
                            e1.AppendChild(t);
                            n.AppendChild(e1);
                        }
                    }
                    catch { }
                    #endregion
                }
                else
                {
                    #region sAddress,sAddress2,sZipCode

                    sTmpInfo = "";
                    if (tmp2.sAddress.Length > 0) sTmpInfo += tmp2.sAddress;
                    if (tmp2.sAddress2.Length > 0) sTmpInfo += ", " + tmp2.sAddress2;
                    if (tmp2.sZipCode.Length > 0) sTmpInfo += ", " + tmp2.sZipCode;
                    if (sTmpInfo.Length > 0)
                    {
                        n = xmlDoc.CreateElement("sDetails");
                        e.AppendChild(n);

                        XmlElement e1 = xmlDoc.CreateElement("sLine");
                        t = xmlDoc.CreateTextNode(sTmpInfo);
                        e1.AppendChild(t);
                        n.AppendChild(e1);
                    }
                    #endregion

                    #region sCompanyID
                    // As in the agency block, a client that has a contact shows only the raw ID,
                    // and only when extended details are enabled.
                    if (bExtention && tmp2.sID.Length > 0)
                    {
                        sTmpInfo = tmp2.sID;
                        if (sTmpInfo.Length > 0)
                        {
                            n = xmlDoc.CreateElement("sDetails");
                            e.AppendChild(n);

                            XmlElement e1 = xmlDoc.CreateElement("sLine");
                            t = xmlDoc.CreateTextNode(sTmpInfo);
                            e1.AppendChild(t);
                            n.AppendChild(e1);
                        }
                    }
                    #endregion
                }
                #endregion

                #region Contact - Res Client Info
                // A client contact, when loaded, follows the client block as a type-3 MyClient
                // with phones, email, address and the labelled ID. Unlike the client block it has
                // no fax line.
                if (ClientContact != null)
                {
                    e = xmlDoc.CreateElement("MyClient");
                    RootNode.AppendChild(e);

                    tmp2 = ClientContact;
                    n = xmlDoc.CreateElement("eType_1-To_2-Client_3-Contact_4-GroupName");
                    t = xmlDoc.CreateTextNode("3");
                    n.AppendChild(t); e.AppendChild(n);

                    n = xmlDoc.CreateElement("sName");
                    t = xmlDoc.CreateTextNode(tmp2.sFullName);
                    n.AppendChild(t); e.AppendChild(n);

                    #region sTel1,sTel2

                    sTmpInfo = "";
                    if (tmp2.sTel1.Length > 0) sTmpInfo += tmp2.sTel1;
                    if (tmp2.sTel2.Length > 0) sTmpInfo += ", " + tmp2.sTel2;
                    if (sTmpInfo.Length > 0)
                    {
                        n = xmlDoc.CreateElement("sDetails");
                        e.AppendChild(n);

                        XmlElement e1 = xmlDoc.CreateElement("sLine");
                        t = xmlDoc.CreateTextNode(sTmpInfo);
                        e1.AppendChild(t);
                        n.AppendChild(e1);
                    }

                    #endregion

                    #region sEmailAdd

                    sTmpInfo = "";
                    if (tmp2.sEmailAdd.Length > 0) sTmpInfo += tmp2.sEmailAdd;
                    if (sTmpInfo.Length > 0)
                    {
                        n = xmlDoc.CreateElement("sDetails");
                        e.AppendChild(n);

                        XmlElement e1 = xmlDoc.CreateElement("sLine");
                        t = xmlDoc.CreateTextNode(sTmpInfo);
                        e1.AppendChild(t);
                        n.AppendChild(e1);
                    }
                    #endregion

                    #region sAddress,sAddress2,sZipCode

                    sTmpInfo = "";
                    if (tmp2.sAddress.Length > 0) sTmpInfo += tmp2.sAddress;
                    if (tmp2.sAddress2.Length > 0) sTmpInfo += ", " + tmp2.sAddress2;
                    if (tmp2.sZipCode.Length > 0) sTmpInfo += ", " + tmp2.sZipCode;
                    if (sTmpInfo.Length > 0)
                    {
                        n = xmlDoc.CreateElement("sDetails");
                        e.AppendChild(n);

                        XmlElement e1 = xmlDoc.CreateElement("sLine");
                        t = xmlDoc.CreateTextNode(sTmpInfo);
                        e1.AppendChild(t);
                        n.AppendChild(e1);
                    }
                    #endregion

                    #region Id
                    try
                    {
                        sTmpInfo = "";
                        if (!string.IsNullOrEmpty(tmp2.sID))
                        {
                            sTmpInfo = _DBInterface.Translate("ID", iLang) + ": " + tmp2.sID;
                        }
                        if (sTmpInfo.Length > 0)
                        {
                            n = xmlDoc.CreateElement("sDetails");
                            e.AppendChild(n);

                            XmlElement e1 = xmlDoc.CreateElement("sLine");
                            t = xmlDoc.CreateTextNode(sTmpInfo);
                            e1.AppendChild(t);
                            n.AppendChild(e1);
                        }
                    }
                    catch { }
                    #endregion
                }
                #endregion

                #region CreditCard
                // The CreditCard element is appended whether or not there is a card, and stays
                // empty when sCCard is empty.
                e = xmlDoc.CreateElement("CreditCard");
                RootNode.AppendChild(e);

                if (Res.sCCard.Length > 0)
                {
                    CCard card = new CCard();
                    // FromString parses the stored card text into type, number, expiry, holder ID
                    // and CVV. An exception in the try below stops the remaining card fields but
                    // none already written.
                    card.FromString(Res.sCCard);
                    try
                    {
                        n = xmlDoc.CreateElement("CCType");
                        t = xmlDoc.CreateTextNode(card.iCardType.ToString());
                        n.AppendChild(t); e.AppendChild(n);

                        // The length test uses the decoded number, while the shown tail comes from
                        // the stored sCardNo. When the decoded number has more than four
                        // characters the element holds "**" followed by the last four characters
                        // of the stored value; otherwise the stored value is written as is.
                        if (CStr.DeCode_CreditCardNo(card.sCardNo).Length > 4)
                        {
                            n = xmlDoc.CreateElement("CCNo");
                            t = xmlDoc.CreateTextNode("**" + (card.sCardNo.Substring(card.sCardNo.Length - 4)));
                            n.AppendChild(t); e.AppendChild(n);
                        }
                        else
                        {
                            n = xmlDoc.CreateElement("CCNo");
                            t = xmlDoc.CreateTextNode(card.sCardNo);
                            n.AppendChild(t); e.AppendChild(n);
                        }

                        n = xmlDoc.CreateElement("CCExp");
                        t = xmlDoc.CreateTextNode(card.sExp);
                        n.AppendChild(t); e.AppendChild(n);

                        n = xmlDoc.CreateElement("CCHolderId");
                        t = xmlDoc.CreateTextNode(card.sID);
                        n.AppendChild(t); e.AppendChild(n);

                        n = xmlDoc.CreateElement("CCCvv");
                        // The CVV is never written out: "***" shows that one exists, and an empty
                        // string shows there is none.
                        t = xmlDoc.CreateTextNode((card.sCVV.Length > 0) ? "***" : "");
                        n.AppendChild(t); e.AppendChild(n);
                    }
                    catch (Exception Exc)
                    {
                    }
                }
                #endregion

                #region Remark

                string[] arRemark = null;

                // Newlines become "~" and the text is split on "~", each piece trimmed into its
                // own Remark/Line. For example, "Late arrival\r\nTwo beds" gives "Late arrival"
                // and "Two beds", because the trim removes the stray "\r".
                if (Res.sRemark.Length > 0)
                {
                    arRemark = Res.sRemark.Replace("\n", "~").Split(Convert.ToChar("~"));
                    for (int i = 0; arRemark != null && i < arRemark.Length; i++)
                    {
                        e = xmlDoc.CreateElement("Remark");
                        RootNode.AppendChild(e);

                        n = xmlDoc.CreateElement("Line");
                        t = xmlDoc.CreateTextNode(arRemark[i].Trim());
                        n.AppendChild(t);
                        e.AppendChild(n);
                    }
                }

                // iRemark_Len is written for every reservation and holds the raw length of the
                // remark, 0 when there is none. The per-line elements exist only for a non-empty
                // remark.
                n = xmlDoc.CreateElement("iRemark_Len");
                t = xmlDoc.CreateTextNode(Res.sRemark.Length.ToString());
                n.AppendChild(t);
                RootNode.AppendChild(n);

                // The private remark uses the same splitting, and each line goes under its own
                // sPrivateRemark element.
                if (Res.sPrivateRemark.Length > 0)
                {
                    arRemark = Res.sPrivateRemark.Replace("\n", "~").Split(Convert.ToChar("~"));
                    for (int i = 0; arRemark != null && i < arRemark.Length; i++)
                    {
                        e = xmlDoc.CreateElement("sPrivateRemark");
                        RootNode.AppendChild(e);

                        n = xmlDoc.CreateElement("Line");
                        t = xmlDoc.CreateTextNode(arRemark[i].Trim());
                        n.AppendChild(t);
                        e.AppendChild(n);
                    }
                }
                #endregion

                #region Generate More Client Fields ClientRemark,AgentClientRemark
                // The reservation client's own remark is split the same way into sClientRemark
                // elements.
                if (Client.sRemark.Length > 0)
                {
                    arRemark = Client.sRemark.Replace("\n", "~").Split(Convert.ToChar("~"));
                    for (int i = 0; arRemark != null && i < arRemark.Length; i++)
                    {
                        e = xmlDoc.CreateElement("sClientRemark");
                        RootNode.AppendChild(e);

                        n = xmlDoc.CreateElement("Line");
                        t = xmlDoc.CreateTextNode(arRemark[i].Trim());
                        n.AppendChild(t);
                        e.AppendChild(n);
                    }
                }
                // The agent client remark needs a loaded ClientDirectContact, so it appears only
                // for forms that took the agent branch. Its length element is written before the
                // lines.
                if (ClientDirectContact != null && ClientDirectContact.sRemark != null && ClientDirectContact.sRemark.Length > 0)
                {
                    n = xmlDoc.CreateElement("iAgentClientRemark_Len");
                    t = xmlDoc.CreateTextNode(ClientDirectContact.sRemark.Length.ToString());
                    n.AppendChild(t);
                    RootNode.AppendChild(n);

                    arRemark = ClientDirectContact.sRemark.Replace("\n", "~").Split(Convert.ToChar("~"));
                    for (int i = 0; arRemark != null && i < arRemark.Length; i++)
                    {
                        e = xmlDoc.CreateElement("sAgentClientRemark");
                        RootNode.AppendChild(e);

                        n = xmlDoc.CreateElement("Line");
                        t = xmlDoc.CreateTextNode(arRemark[i].Trim());
                        n.AppendChild(t);
                        e.AppendChild(n);
                    }
                }
                #endregion

                #region Generate More Client Fields sCheckinTime
                // The check-in time text is split into lines like the remarks, each under an
                // sCheckinTime element.
                if (Res.sCheckinTime.Length > 0)
                {
                    arRemark = Res.sCheckinTime.Replace("\n", "~").Split(Convert.ToChar("~"));
                    for (int i = 0; arRemark != null && i < arRemark.Length; i++)
                    {
                        e = xmlDoc.CreateElement("sCheckinTime");
                        RootNode.AppendChild(e);

                        n = xmlDoc.CreateElement("Line");
                        t = xmlDoc.CreateTextNode(arRemark[i].Trim());
                        n.AppendChild(t);
                        e.AppendChild(n);
                    }
                }
                #endregion

                #region CustomerFields - 0,1,2

                #region CustomerField 0

                // Custom field 0 is shown only for a positive selected value. The label comes from
                // the language-1 parameter "CustField_Name_1_0" when iLang is 1, and from
                // "CustField_Name_0" otherwise or when that one is empty. The value text is the
                // long description of the selected status row.
                Int32 iCustFld_0 = 0;

                try
                {
                    iCustFld_0 = Res.iSelfCustFld_0;
                    if (iCustFld_0 > 0)
                    {
                        string sCustField_Name = "";
                        if (iLang == 1) sCustField_Name = _DBInterface.GetParam(Item.iItemId, "CustField_Name_1_0");
                        if (sCustField_Name == null || sCustField_Name == "") sCustField_Name = _DBInterface.GetParam(Item.iItemId, "CustField_Name_0");     //Self-CustField

                        e = xmlDoc.CreateElement("CustField");
                        RootNode.AppendChild(e);

                        n = xmlDoc.CreateElement("sFieldName");
                        t = xmlDoc.CreateTextNode(sCustField_Name);
                        n.AppendChild(t); e.AppendChild(n);

                        // The status lookup is keyed by the group name "CustField0" and the
                        // selected id. A missing row still writes CustField with an empty sValue.
                        DataSet dsTmpStatus = _DBInterface.dstblStatus(iItemId, "CustField0", iCustFld_0);
                        string sTmpStatus = "";
                        try
                        {
                            sTmpStatus = dsTmpStatus.Tables[0].Rows[0]["sLongDesc"].ToString();
                        }
                        catch
                        {
                        }

                        n = xmlDoc.CreateElement("sValue");
                        t = xmlDoc.CreateTextNode(sTmpStatus);
                        n.AppendChild(t); e.AppendChild(n);
                    }
                }
                catch
                {
                }
                #endregion

                #region CustomerField 1

                // Custom field 1 uses the same rules with the "1" suffixes and the "CustField1"
                // status group.
                Int32 iCustFld_1 = 0;

                try
                {
                    iCustFld_1 = Res.iSelfCustFld_1;
                    if (iCustFld_1 > 0)
                    {
                        string sCustField_Name = "";
                        if (iLang == 1) sCustField_Name = _DBInterface.GetParam(Item.iItemId, "CustField_Name_1_1");
                        if (sCustField_Name == null || sCustField_Name == "") sCustField_Name = _DBInterface.GetParam(Item.iItemId, "CustField_Name_1");     //Self-CustField

                        e = xmlDoc.CreateElement("CustField");
                        RootNode.AppendChild(e);

                        n = xmlDoc.CreateElement("sFieldName");
                        t = xmlDoc.CreateTextNode(sCustField_Name);
                        n.AppendChild(t); e.AppendChild(n);

                        DataSet dsTmpStatus = _DBInterface.dstblStatus(iItemId, "CustField1", iCustFld_1);
                        string sTmpStatus = "";
                        try
                        {
                            sTmpStatus = dsTmpStatus.Tables[0].Rows[0]["sLongDesc"].ToString();
                        }
                        catch
                        {
                        }

                        n = xmlDoc.CreateElement("sValue");
                        t = xmlDoc.CreateTextNode(sTmpStatus);
                        n.AppendChild(t); e.AppendChild(n);
                    }
                }
                catch
                {
                }
                #endregion

                #region CustomerField 2

                // Custom field 2 uses the same rules with the "2" suffixes and the "CustField2"
                // status group.
                Int32 iCustFld_2 = 0;

                try
                {
                    iCustFld_2 = Res.iSelfCustFld_2;
                    if (iCustFld_2 > 0)
                    {
                        string sCustField_Name = "";
                        if (iLang == 1) sCustField_Name = _DBInterface.GetParam(Item.iItemId, "CustField_Name_1_2");
                        if (sCustField_Name == null || sCustField_Name == "") sCustField_Name = _DBInterface.GetParam(Item.iItemId, "CustField_Name_2");     //Self-CustField

                        e = xmlDoc.CreateElement("CustField");
                        RootNode.AppendChild(e);

                        n = xmlDoc.CreateElement("sFieldName");
                        t = xmlDoc.CreateTextNode(sCustField_Name);
                        n.AppendChild(t); e.AppendChild(n);

                        DataSet dsTmpStatus = _DBInterface.dstblStatus(iItemId, "CustField2", iCustFld_2);
                        string sTmpStatus = "";
                        try
                        {
                            sTmpStatus = dsTmpStatus.Tables[0].Rows[0]["sLongDesc"].ToString();
                        }
                        catch
                        {
                        }

                        n = xmlDoc.CreateElement("sValue");
                        t = xmlDoc.CreateTextNode(sTmpStatus);
                        n.AppendChild(t); e.AppendChild(n);
                    }
                }
                catch
                {
                }
                #endregion
                #endregion

                #region Add Client Header String Array

                #region Add ReservationsExtraInformationFields

                // Quotation price lists apply only to reservation lines, and only when the item
                // parameter text equals "True", the string that true.ToString() returns.
                if (Res.eLineType == eOrderLineType_t.Reservation)
                {
                    string strReservationsExtraInformationFields = _DBInterface.GetParam(Res.iItemId, ESystemParameters.bEventsNConferences.ToString());

                    if (strReservationsExtraInformationFields == true.ToString())
                    {
                        CtblTextLine TextLine = new CtblTextLine(_DBInterface);
                        TextLine.etblTextRefType = etblTextRefType_t.ResInitQutationPrice;
                        TextLine.iItemId = Res.iItemId;
                        TextLine.iRefId = Res.iOrderId;
                        TextLine.LoadFromDB();

                        // A stored text made only of "~" separators counts as empty, so no price
                        // list and no bQutationPriceList element are written.
                        if (TextLine.sText != null && TextLine.sText.Replace("~", "").Length > 0)
                        {
                            CManualResPrice_List lst = new CManualResPrice_List();
                            lst.lst = new System.Collections.ArrayList();
                            lst.FromString(TextLine.sText);

                            // bQutationPriceList is "1" with the list and the extra fields, and
                            // "0" when the parsed list has no lines.
                            if (lst.lst.Count > 0)
                            {
                                n = xmlDoc.CreateElement("bQutationPriceList");
                                t = xmlDoc.CreateTextNode("1");
                                n.AppendChild(t);
                                RootNode.AppendChild(n);

                                for (int i = 0; i < lst.lst.Count; i++)
                                {
                                    CManualResPrice_Line line = (CManualResPrice_Line)lst.lst[i];

                                    // Each price line's iDesc is turned into text through the
                                    // "QutationResPriceList" status group. A missing row gives an
                                    // empty, trimmed description next to the price.
                                    DataSet ds2 = _DBInterface.dstblStatus(iItemId, "QutationResPriceList", (int)line.iDesc);
                                    string sTmpStatus = "";
                                    try
                                    {
                                        sTmpStatus = ds2.Tables[0].Rows[0]["sLongDesc"].ToString();
                                    }
                                    catch
                                    {
                                    }
                                    if (sTmpStatus == null) sTmpStatus = "";

                                    e = xmlDoc.CreateElement("QutationPriceList");
                                    RootNode.AppendChild(e);

                                    n = xmlDoc.CreateElement("cPrice");
                                    t = xmlDoc.CreateTextNode(line.cPrice.ToString());
                                    n.AppendChild(t);
                                    e.AppendChild(n);

                                    n = xmlDoc.CreateElement("sDesc");
                                    t = xmlDoc.CreateTextNode(sTmpStatus.Trim());
                                    n.AppendChild(t);
                                    e.AppendChild(n);
                                }

                                n = xmlDoc.CreateElement("sGroupName");
                                t = xmlDoc.CreateTextNode(lst.sGroupName);
                                n.AppendChild(t);
                                RootNode.AppendChild(n);

                                // Each remark from the price list is paired with a length element,
                                // so a template can test for an empty remark by its length.
                                n = xmlDoc.CreateElement("iGroupName_Len");
                                t = xmlDoc.CreateTextNode(lst.sGroupName.Length.ToString());
                                n.AppendChild(t);
                                RootNode.AppendChild(n);

                                n = xmlDoc.CreateElement("sBoardRemark");
                                t = xmlDoc.CreateTextNode(lst.sBoardRemark);
                                n.AppendChild(t);
                                RootNode.AppendChild(n);

                                n = xmlDoc.CreateElement("iBoardRemark_Len");
                                t = xmlDoc.CreateTextNode(lst.sBoardRemark.Length.ToString());
                                n.AppendChild(t);
                                RootNode.AppendChild(n);


                                n = xmlDoc.CreateElement("iBoardBase");
                                t = xmlDoc.CreateTextNode(Res.iBoardBase.ToString());
                                n.AppendChild(t);
                                RootNode.AppendChild(n);

                                n = xmlDoc.CreateElement("iResMode");
                                t = xmlDoc.CreateTextNode(((int)Res.eResMode).ToString());
                                n.AppendChild(t);
                                RootNode.AppendChild(n);

                                n = xmlDoc.CreateElement("sLinaRemark");
                                t = xmlDoc.CreateTextNode(lst.sLinaRemark);
                                n.AppendChild(t);
                                RootNode.AppendChild(n);

                                n = xmlDoc.CreateElement("iLinaRemark_Len");
                                t = xmlDoc.CreateTextNode(lst.sLinaRemark.Length.ToString());
                                n.AppendChild(t);
                                RootNode.AppendChild(n);

                                n = xmlDoc.CreateElement("sRoomsCountRemark");
                                t = xmlDoc.CreateTextNode(lst.sRoomsCountRemark);
                                n.AppendChild(t);
                                RootNode.AppendChild(n);

                                n = xmlDoc.CreateElement("iRoomsCountRemark_Len");
                                t = xmlDoc.CreateTextNode(lst.sRoomsCountRemark.Length.ToString());
                                n.AppendChild(t);
                                RootNode.AppendChild(n);

                                n = xmlDoc.CreateElement("sGuestCountRemark");
                                t = xmlDoc.CreateTextNode(lst.sGuestCountRemark);
                                n.AppendChild(t);
                                RootNode.AppendChild(n);

                                n = xmlDoc.CreateElement("iGuestCountRemark_Len");
                                t = xmlDoc.CreateTextNode(lst.sGuestCountRemark.Length.ToString());
                                n.AppendChild(t);
                                RootNode.AppendChild(n);

                                n = xmlDoc.CreateElement("iRooms");
                                // iRooms repeats the sub-item count that sRooms already carries,
                                // but this line reads the list without a null check.
                                t = xmlDoc.CreateTextNode(Res.lstSubItems.Count.ToString());
                                n.AppendChild(t);
                                RootNode.AppendChild(n);

                                n = xmlDoc.CreateElement("iTariffType");
                                t = xmlDoc.CreateTextNode(((int)Res.eTariffType).ToString());
                                n.AppendChild(t);
                                RootNode.AppendChild(n);

                                DateTime dtStart = DateTime.Now;
                                DateTime dtEnd = DateTime.Now;
                                Int32 iNights = 0;
                                // iAdults and iInfants still hold the totals from the guest
                                // summary above, so they are reset here; without the reset every
                                // guest would be counted twice.
                                iAdults = 0;
                                Int32 iChild = 0;
                                iInfants = 0;
                                for (int j = 0; j < Res.lstSubItems.Count; j++)
                                {
                                    CSubItem subItem = Res.lstSubItems[j];
                                    if (j == 0)
                                    {
                                        dtStart = subItem.dtStart;
                                        dtEnd = subItem.dtEnd;
                                    }
                                    iAdults = iAdults + subItem.iAdults;
                                    iChild = iChild + subItem.iChilds;
                                    iInfants = iInfants + subItem.iInfants;
                                    // The span runs from the earliest start to the latest end over
                                    // all sub-items, beginning with the first item's dates.
                                    if (subItem.dtStart < dtStart) dtStart = subItem.dtStart;
                                    if (subItem.dtEnd > dtEnd) dtEnd = subItem.dtEnd;
                                }
                                // The nights count includes both ends and sdtEnd is one day after
                                // the latest end. For example, day 10 to day 12 gives ts.Days 2,
                                // iNights 3 and an sdtEnd of day 13.
                                TimeSpan ts = dtEnd - dtStart;
                                iNights = ts.Days + 1;
                                n = xmlDoc.CreateElement("sCheckInTime");
                                t = xmlDoc.CreateTextNode(dtStart.ToShortDateString());
                                n.AppendChild(t);
                                RootNode.AppendChild(n);

                                n = xmlDoc.CreateElement("sdtEnd");
                                t = xmlDoc.CreateTextNode((dtEnd.AddDays(1)).ToShortDateString());
                                n.AppendChild(t);
                                RootNode.AppendChild(n);

                                n = xmlDoc.CreateElement("iNights");
                                t = xmlDoc.CreateTextNode(iNights.ToString());
                                n.AppendChild(t);
                                RootNode.AppendChild(n);

                                n = xmlDoc.CreateElement("iAdults");
                                t = xmlDoc.CreateTextNode(iAdults.ToString());
                                n.AppendChild(t);
                                RootNode.AppendChild(n);

                                n = xmlDoc.CreateElement("iChilds");
                                t = xmlDoc.CreateTextNode(iChild.ToString());
                                n.AppendChild(t);
                                RootNode.AppendChild(n);
                                n = xmlDoc.CreateElement("iInfants");
                                t = xmlDoc.CreateTextNode(iInfants.ToString());
                                n.AppendChild(t);
                                RootNode.AppendChild(n);
                            }
                            else
                            {
                                n = xmlDoc.CreateElement("bQutationPriceList");
                                t = xmlDoc.CreateTextNode("0");
                                n.AppendChild(t);
                                RootNode.AppendChild(n);
                            }
                        }
                    }
                }
                #endregion

                #region Get Initiating Quotation Order Number

                if (Res.eLineType == eOrderLineType_t.Reservation)
                {
                    DataView dvQuotation;
                    Int32 iInitQutationOrderId = 0;
                    // The reservation-from-quotation join is searched by this order as its right
                    // id, and its left id is the quotation order. No link, or a failed read,
                    // writes 0.
                    dvQuotation = _DBInterface.dvTblJoin_ByRightId(iItemId, eJoinType_t.ReservationFromQuotation, Res.iOrderId);
                    try
                    {
                        iInitQutationOrderId = Convert.ToInt32(dvQuotation[0]["iLeftId"]);
                    }
                    catch
                    {

                    }

                    n = xmlDoc.CreateElement("iQuotationOrderId");
                    t = xmlDoc.CreateTextNode(iInitQutationOrderId.ToString());
                    n.AppendChild(t);
                    RootNode.AppendChild(n);
                }
                #endregion

                #region Marketing
                Int16 iMarketingLineId = 0;
                string sMarketingDesc = "";
                try
                {
                    // The try guards only the read of the marketing id. Without a positive id no
                    // sMarketingDesc element is written.
                    iMarketingLineId = Res.iMarketingLineId;
                }
                catch
                {
                }

                if (iMarketingLineId > 0)
                {
                    DataView dvMarketing = _DBInterface.MarketingHeader(Item.iParentItemId, iMarketingLineId);
                    try
                    {
                        sMarketingDesc = dvMarketing[0]["sDesc"].ToString();
                    }
                    catch
                    {
                    }

                    n = xmlDoc.CreateElement("sMarketingDesc");
                    t = xmlDoc.CreateTextNode(sMarketingDesc);
                    n.AppendChild(t);
                    RootNode.AppendChild(n);
                }
                #endregion
                #endregion

                // Term settings are loaded for the item once and then queried for each kind of
                // line below. If construction or Fill throws, resTerms stays null.
                CResTerms resTerms = null;
                try
                {
                    resTerms = new CResTerms(_DBInterface);
                    resTerms.Fill(Item.iItemId);
                }
                catch { }

                #region Extra/Combo Terms

                // These flags and the branch flag form one set of filters, passed the same way to
                // every GetValues call so that terms, bottom lines, surveys, images and
                // attachments are chosen under the same rules.
                bool bCallCenter = Res.eResMode == FormResMode_t.Mux;
                bool bCoupon = false;
                bool bResAgent = false;
                bool bResBEAgent = false;

                #region Is Coupon Res
                //Check If On Res Extra is Coupon
                for (int i = 0; !bCoupon && Res.lstSubItems != null && i < Res.lstSubItems.Count; i++)
                {
                    //Check If Room Extra is Coupon
                    bCoupon = Res.lstSubItems[i].bCoupon;
                    // The coupon scan stops at the first coupon it finds, whether a sub-item, one
                    // of its extras or, below, a reservation-level extra.
                    for (int j = 0; !bCoupon && Res.lstSubItems[i].lstAdds != null && j < Res.lstSubItems[i].lstAdds.Count; j++)
                    {
                        bCoupon = Res.lstSubItems[i].lstAdds[j].bCoupon;
                    }
                }

                if (!bCoupon)
                {
                    for (int i = 0; !bCoupon && Res.lstAdds != null && i < Res.lstAdds.Count; i++)
                    {
                        bCoupon = Res.lstAdds[i].bCoupon;
                    }
                }
                #endregion

                // A reservation counts as an agent reservation whenever it has a positive agent
                // id. The BE-agent flag is true only for the fixed BEAgents client id.
                bResAgent = Res.iAgentId > 0;
                bResBEAgent = (Res.iAgentId == (Int32)eFixedClients_t.BEAgents);
                #endregion

                #region Add Res Terms
                bool bRTermsUsed = false;
                DataSet dsResTerms;
                Int32 iBranchFlag = 0;

                try
                {
                    // The branch flag is read only for a positive branch id, and it stays 0 when
                    // the branch lookup fails.
                    if (iItemBranchId > 0)
                    {
                        try
                        {
                            iBranchFlag = Convert.ToInt32(_DBInterface.dvItemBranches(iItemId, iItemBranchId)[0]["iFlag"]);
                        }
                        catch { }
                    }

                    // The sub-item ids from the grouped list act as a filter for the settings
                    // query. The survey query passes null instead.
                    List<Int32> oIdsToAdd = new List<int>();
                    for (int i = 0; Res.lstSubItems_GroupBy != null && i < Res.lstSubItems_GroupBy.Count; i++)
                    {
                        oIdsToAdd.Add(Res.lstSubItems_GroupBy[i].iSubItemId);
                    }

                    List<BCResTermsSetting> lst_eResTermsSettings_LineType_Text = resTerms.GetValues(Item.iItemId,
                                                                                                    iItemBranchId,
                                                                                                    Item.iClientsItemId,
                                                                                                    iLang,
                                                                                                    eResTermsSettings_LineType_t.TermText,
                                                                                                    iBranchFlag,
                                                                                                    Res.eLineType,
                                                                                                    bCallCenter,
                                                                                                    bCoupon,
                                                                                                    bResAgent,
                                                                                                    bResBEAgent,
                                                                                                    Res.iSalesSegment,
                                                                                                    Res.iSelfCustFld_0,
                                                                                                    oIdsToAdd,
                                                                                                    Res.lstDistinctExtras);

                    // Header and body are trimmed, and a setting with neither is skipped. iTermId
                    // is the position in the returned list, not a running count, so skipped
                    // settings leave gaps such as 0, 2, 3.
                    for (int i = 0; i < lst_eResTermsSettings_LineType_Text.Count; i++)
                    {
                        string sHeader = ((CResTermsSetting_ResTermText)lst_eResTermsSettings_LineType_Text[i]).sHeader;
                        if (sHeader == null) sHeader = "";
                        sHeader = sHeader.Trim();

                        string sBody = ((CResTermsSetting_ResTermText)lst_eResTermsSettings_LineType_Text[i]).sBody;
                        if (sBody == null) sBody = "";
                        sBody = sBody.Trim();

                        if (sHeader.Length > 0 || sBody.Length > 0)
                        {
                            bRTermsUsed = true;

                            n = xmlDoc.CreateElement("ResTerms");
                            RootNode.AppendChild(n);

                            e = xmlDoc.CreateElement("iTermId");
                            t = xmlDoc.CreateTextNode(i.ToString());
                            e.AppendChild(t);
                            n.AppendChild(e);

                            e = xmlDoc.CreateElement("bTermHeaderIsEmpty");
                            t = xmlDoc.CreateTextNode((sHeader.Length == 0) ? "1" : "0");
                            e.AppendChild(t);
                            n.AppendChild(e);

                            e = xmlDoc.CreateElement("sTermHeader");
                            t = xmlDoc.CreateTextNode(sHeader);
                            e.AppendChild(t);
                            n.AppendChild(e);

                            // Body lines come from splitting on newlines and "~", as the remarks
                            // do, but they are not trimmed, and every line gets an index within
                            // its term.
                            sBody = sBody.Replace("\n", "~");
                            string[] sTermLines = sBody.Split(Convert.ToChar("~"));

                            for (int i1 = 0; i1 < sTermLines.Length; i1++)
                            {
                                try
                                {
                                    ds = xmlDoc.CreateElement("sTermLines");
                                    n.AppendChild(ds);

                                    // A line with the "*Lnk*" marker becomes a link. The marker is
                                    // removed and the rest is split at the last ";" into target
                                    // and text. For example, "*Lnk*terms;Read more" gives Href
                                    // "terms" and sLine "Read more". Without a ";" the whole rest
                                    // serves as both.
                                    if (sTermLines[i1].IndexOf("*Lnk*") > -1)
                                    {
                                        string sTmpStr = sTermLines[i1].Replace("*Lnk*", "");
                                        Int32 iIdx = sTmpStr.LastIndexOf(";");
                                        string sUrlText;
                                        string sUrl;
                                        if (iIdx == -1)
                                            sUrlText = sUrl = sTmpStr;
                                        else
                                        {
                                            sUrl = sTmpStr.Substring(0, iIdx);
                                            sUrlText = sTmpStr.Substring(iIdx + 1);
                                        }
                                        e = xmlDoc.CreateElement("sLineType");
                                        t = xmlDoc.CreateTextNode("Lnk");
                                        e.AppendChild(t);
                                        ds.AppendChild(e);

                                        e = xmlDoc.CreateElement("iLineIndex");
                                        t = xmlDoc.CreateTextNode(i1.ToString());
                                        e.AppendChild(t);
                                        ds.AppendChild(e);

                                        e = xmlDoc.CreateElement("Href");
                                        t = xmlDoc.CreateTextNode(sUrl);
                                        e.AppendChild(t);
                                        ds.AppendChild(e);

                                        e = xmlDoc.CreateElement("sLine");
                                        t = xmlDoc.CreateTextNode(sUrlText);
                                        e.AppendChild(t);
                                        ds.AppendChild(e);
                                    }
                                    else
                                    {
                                        e = xmlDoc.CreateElement("sLineType");
                                        t = xmlDoc.CreateTextNode("txt");
                                        e.AppendChild(t);
                                        ds.AppendChild(e);

                                        e = xmlDoc.CreateElement("iLineIndex");
                                        t = xmlDoc.CreateTextNode(i1.ToString());
                                        e.AppendChild(t);
                                        ds.AppendChild(e);

                                        e = xmlDoc.CreateElement("sLine");
                                        t = xmlDoc.CreateTextNode(sTermLines[i1]);
                                        e.AppendChild(t);
                                        ds.AppendChild(e);
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }
                catch (Exception Exc)
                {
                }

                #region Additional Text Lines
                // The additional terms for a single order come from an item parameter equal to
                // "True". Reservation, on-request and any other line type each read their own
                // header and body reference types.
                string strResAdditional_ReservationTerms = _DBInterface.GetParam(Res.iItemId, ESystemParameters.bResAdditional_ReservationTerms.ToString());
                if (strResAdditional_ReservationTerms == true.ToString())
                {
                    string sData_Hdr = "";
                    string sData_Body = "";
                    CtblRemarkLine RemarkLine = new CtblRemarkLine(_DBInterface);
                    if (Res.eLineType == eOrderLineType_t.Reservation)
                        RemarkLine.etblTextRefType = etblTextRefType_t.ResAdditional_RTermsHdr;
                    else if (Res.eLineType == eOrderLineType_t.OnRequest)
                        RemarkLine.etblTextRefType = etblTextRefType_t.ResAdditional_OReqTermsHdr;
                    else
                        RemarkLine.etblTextRefType = etblTextRefType_t.ResAdditional_QTermsHdr;


                    RemarkLine.iItemId = Res.iItemId;
                    RemarkLine.iRefId = Res.iOrderId;
                    RemarkLine.LoadFromDB();
                    if (RemarkLine.sRemark != null && RemarkLine.sRemark.Length > 0)
                    {
                        sData_Hdr = RemarkLine.sRemark;
                    }
                    CtblTextLine TextLine = new CtblTextLine(_DBInterface);
                    if (Res.eLineType == eOrderLineType_t.Reservation)
                        TextLine.etblTextRefType = etblTextRefType_t.ResAdditional_RTermsBody;
                    else if (Res.eLineType == eOrderLineType_t.OnRequest)
                        TextLine.etblTextRefType = etblTextRefType_t.ResAdditional_OReqTermsBody;
                    else
                        TextLine.etblTextRefType = etblTextRefType_t.ResAdditional_QTermsBody;

                    TextLine.iItemId = Res.iItemId;
                    TextLine.iRefId = Res.iOrderId;
                    TextLine.LoadFromDB();

                    if (TextLine.sText != null && TextLine.sText.Length > 0)
                    {
                        sData_Body = TextLine.sText;
                    }

                    if (sData_Hdr.Length > 0 || sData_Body.Length > 0)
                    {
                        bRTermsUsed = true;

                        n = xmlDoc.CreateElement("ResTerms");
                        RootNode.AppendChild(n);

                        e = xmlDoc.CreateElement("iTermId");
                        // The extra term is written with the fixed id 18, whatever ids the
                        // configured terms took.
                        t = xmlDoc.CreateTextNode((18).ToString());
                        e.AppendChild(t);
                        n.AppendChild(e);

                        e = xmlDoc.CreateElement("bTermHeaderIsEmpty");
                        t = xmlDoc.CreateTextNode((sData_Hdr.Length == 0) ? "1" : "0");
                        e.AppendChild(t);
                        n.AppendChild(e);

                        e = xmlDoc.CreateElement("sTermHeader");
                        t = xmlDoc.CreateTextNode(sData_Hdr);
                        e.AppendChild(t);
                        n.AppendChild(e);

                        // Unlike the configured terms, the additional body goes out as a single
                        // text node: it is not split into lines and gets no line types or indexes.
                        e = xmlDoc.CreateElement("sTermLines");
                        t = xmlDoc.CreateTextNode(sData_Body);
                        e.AppendChild(t);
                        n.AppendChild(e);
                    }

                }
                #endregion

                // bHasResTerms is "1" when either a configured term or the additional term was
                // emitted.
                e = xmlDoc.CreateElement("bHasResTerms");
                t = xmlDoc.CreateTextNode(bRTermsUsed ? "1" : "0");
                e.AppendChild(t);
                RootNode.AppendChild(e);
                #endregion

                #region Add Bottom Lines

                try
                {
                    List<Int32> oIdsToAdd = new List<int>();

                    for (int i = 0; Res.lstSubItems_GroupBy != null && i < Res.lstSubItems_GroupBy.Count; i++)
                    {
                        oIdsToAdd.Add(Res.lstSubItems_GroupBy[i].iSubItemId);
                    }

                    // The bottom lines use the same filters as the terms. Each non-empty value
                    // becomes one BottomLine, and a failure drops the remaining ones silently.
                    List<BCResTermsSetting> lst_eResTermsSettings_LineType_BottomText = resTerms.GetValues(Item.iItemId, iItemBranchId, Item.iClientsItemId, iLang, eResTermsSettings_LineType_t.BottomText, iBranchFlag, Res.eLineType, bCallCenter, bCoupon, bResAgent, bResBEAgent, Res.iSalesSegment, Res.iSelfCustFld_0, oIdsToAdd, Res.lstDistinctExtras);

                    for (int i = 0; i < lst_eResTermsSettings_LineType_BottomText.Count; i++)
                    {
                        string sBottomTextLine = ((CResTermsSetting_BottomText)lst_eResTermsSettings_LineType_BottomText[i]).sValue;
                        if (sBottomTextLine == null) sBottomTextLine = "";

                        if (sBottomTextLine.Length > 0)
                        {
                            n = xmlDoc.CreateElement("BottomLine");
                            RootNode.AppendChild(n);

                            e = xmlDoc.CreateElement("sBottomLine");
                            t = xmlDoc.CreateTextNode(sBottomTextLine);
                            e.AppendChild(t);
                            n.AppendChild(e);
                        }
                    }
                }
                catch (Exception Exc)
                { }
                #endregion

                #region Surveys
                // Surveys need the ResSurvey bit in the item's license type.
                if ((_DBInterface.Item(Item.iItemId).iLicenseType & (int)eLicenseType_t.ResSurvey) > 0)
                {
                    List<BCResTermsSetting> lst_eResTermsSettings_LineType_Survey = resTerms.GetValues(Item.iItemId, iItemBranchId, Item.iClientsItemId, iLang, eResTermsSettings_LineType_t.Survey, iBranchFlag, Res.eLineType, bCallCenter, bCoupon, bResAgent, bResBEAgent, Res.iSalesSegment, Res.iSelfCustFld_0, null, Res.lstDistinctExtras);

                    foreach (CResTermsSetting_Survey item in lst_eResTermsSettings_LineType_Survey)
                    {
                        short iSurveyId = 0;
                        if (!string.IsNullOrEmpty(item.sValue))
                        {
                            // A setting value that does not parse as a 16-bit number is skipped by
                            // continue. Zero and negative ids are skipped by the check below.
                            try { iSurveyId = Convert.ToInt16(item.sValue); }
                            catch { continue; }

                            if (iSurveyId > 0)
                            {
                                XmlElement eS = xmlDoc.CreateElement("Survey");
                                RootNode.AppendChild(eS);

                                // The survey query carries the item, order, survey id, client
                                // language and branch. It is encrypted, URL-encoded and then
                                // HTML-encoded before being added to the fixed form address.
                                string sEncVal = CMyEncryptString.HtmlEncode(CMyEncryptString.UrlEncode(CMyEncryptString.Encrypt("ENCRYPTION_KEY_PLACEHOLDER", String.Format("ItemId={0}&OrderId={1}&SurveyId={2}&Lang={3}&BranchId={4}", Res.iItemId, Res.iOrderId, item.sValue, Client.iLang, iItemBranchId))));
                                string sUrl = string.Format("https://secure.reservations.example/Main/FillDisclaimer?{0}", sEncVal);
                                // The link and name go inside a second element also named Survey,
                                // so each survey appears as Survey/Survey/Link and
                                // Survey/Survey/Name.
                                XmlElement eL = xmlDoc.CreateElement("Survey");
                                
                                n = xmlDoc.CreateElement("Link");
                                t = xmlDoc.CreateTextNode(sUrl);
                                n.AppendChild(t);
                                eL.AppendChild(n);

                                n = xmlDoc.CreateElement("Name");
                                DataSet dsSrv = _DBInterface.dsSurveyHeader(Item.iParentItemId, iSurveyId);
                                // The survey name comes from the first row of the survey header
                                // under the parent item. There is no local catch here, so a
                                // missing row reaches the outer handler and the method returns
                                // false.
                                t = xmlDoc.CreateTextNode(dsSrv.Tables[0].Rows[0]["sDesc"].ToString());
                                n.AppendChild(t);
                                eL.AppendChild(n);

                                eS.AppendChild(eL);
                            }
                        }
                    }
                }
                #endregion

                #region Get images
                List<Int32> oIdsToAdd2 = new List<int>();
                for (int i = 0; Res.lstSubItems_GroupBy != null && i < Res.lstSubItems_GroupBy.Count; i++)
                {
                    oIdsToAdd2.Add(Res.lstSubItems_GroupBy[i].iSubItemId);
                }

                List<BCResTermsSetting> lst_eResTermsSettings_LineType_LinkedImages = resTerms.GetValues(Item.iItemId, iItemBranchId, Item.iClientsItemId, iLang, eResTermsSettings_LineType_t.ImgLink, iBranchFlag, Res.eLineType, bCallCenter, bCoupon, bResAgent, bResBEAgent, Res.iSalesSegment, Res.iSelfCustFld_0, oIdsToAdd2, Res.lstDistinctExtras);

                // The ImageLinks container is created only when at least one image setting comes
                // back.
                if (lst_eResTermsSettings_LineType_LinkedImages.Count > 0)
                {
                    n = xmlDoc.CreateElement("ImageLinks");
                    RootNode.AppendChild(n);
                }

                for (int i = 0; i < lst_eResTermsSettings_LineType_LinkedImages.Count; i++)
                {
                    BCResTermsSetting item = lst_eResTermsSettings_LineType_LinkedImages[i];
                    string sLnkUrl = ((CResTermsSetting_ImgLink)item).LnkUrl;
                    string sImageUrl = ((CResTermsSetting_ImgLink)item).ImageUrl;
                    if (sLnkUrl == null) sLnkUrl = "";
                    if (sImageUrl == null) sImageUrl = "";

                    if ((sLnkUrl.Length > 0) && (sImageUrl.Length > 0))
                    {
                        ds = xmlDoc.CreateElement("ImgLnk");
                        // The entries are added to n, which still points at ImageLinks because
                        // nothing in this loop reassigns it. Code that reuses n between the
                        // container and this loop would put the entries under the wrong parent. An
                        // entry needs both URLs, or it is skipped.
                        n.AppendChild(ds);

                        e = xmlDoc.CreateElement("sLnkUrl");
                        t = xmlDoc.CreateTextNode(sLnkUrl);
                        e.AppendChild(t);
                        ds.AppendChild(e);

                        e = xmlDoc.CreateElement("sImageUrl");
                        t = xmlDoc.CreateTextNode(sImageUrl);
                        e.AppendChild(t);
                        ds.AppendChild(e);
                    }
                }
                #endregion

                #region Get Attachment

                String sFile = "";
                Int32 iValue = 0;

                // Attachments use the same sub-item id list as the images and the same filters as
                // the terms.
                List<BCResTermsSetting> lst_eResTermsSettings_LineType_Attachments = resTerms.GetValues(Item.iItemId, iItemBranchId, Item.iClientsItemId, iLang, eResTermsSettings_LineType_t.AttachFiles, iBranchFlag, Res.eLineType, bCallCenter, bCoupon, bResAgent, bResBEAgent, Res.iSalesSegment, Res.iSelfCustFld_0, oIdsToAdd2, Res.lstDistinctExtras);

                for (int i = 0; i < lst_eResTermsSettings_LineType_Attachments.Count; i++)
                {
                    sFile = ((CResTermsSetting_AttachFile)lst_eResTermsSettings_LineType_Attachments[i]).sPath;
                    if (!string.IsNullOrEmpty(sFile))
                    {
                        n = xmlDoc.CreateElement("AttachFile");
                        RootNode.AppendChild(n);

                        bool bFileExists = false;
                        // Any path containing "http" or "www" is treated as a web link and counted
                        // as existing without a file check. Other paths are checked on the local
                        // file system, and a failed check reports "0".
                        bool bWebLink = (sFile.Contains("http") || sFile.Contains("www"));
                        try
                        {
                            bFileExists = bWebLink || System.IO.File.Exists(sFile);
                        }
                        catch { }

                        e = xmlDoc.CreateElement("sPath");
                        t = xmlDoc.CreateTextNode(sFile);
                        e.AppendChild(t);
                        n.AppendChild(e);

                        e = xmlDoc.CreateElement("bFileExists");
                        t = xmlDoc.CreateTextNode(bFileExists ? "1" : "0");
                        e.AppendChild(t);
                        n.AppendChild(e);


                        #region sFileName, iIndex and bWebLink
                        // The file name is taken after the last backslash; for example,
                        // "C:\Docs\terms.pdf" gives "terms.pdf". A path without backslashes is
                        // used whole.
                        string[] sFileParts = sFile.Split(Convert.ToChar("\\"));
                        string sFileName = sFileParts[sFileParts.Length - 1];

                        e = xmlDoc.CreateElement("sFileName");
                        t = xmlDoc.CreateTextNode(sFileName);
                        e.AppendChild(t);
                        n.AppendChild(e);

                        e = xmlDoc.CreateElement("iIndex");
                        // iIndex counts only the attachments actually emitted, 0, 1, 2 and so on,
                        // because iValue grows only inside the non-empty branch.
                        t = xmlDoc.CreateTextNode((iValue++).ToString());
                        e.AppendChild(t);
                        n.AppendChild(e);

                        e = xmlDoc.CreateElement("bWebLink");
                        t = xmlDoc.CreateTextNode(bWebLink ? "1" : "0");
                        e.AppendChild(t);
                        n.AppendChild(e);
                        #endregion
                    }
                }
                #endregion

                #region Add Payments
                // Payment schedules are built only for the ConfirmOnPayment tariff. The open lines
                // of the reservation are tried first.
                if (Res.eTariffType == eTariffType_t.ConfirmOnPayment)
                {
                    try
                    {
                        dsResTerms = _DBInterface.dsResLinesLines(Res.iItemId, Res.iOrderId, Res.eLineType, (short)eResLinesLines_LineType_t.Open);
                        if (dsResTerms.Tables[0].Rows.Count == 0)
                        {
                            // With no open lines, the header's total price and percentage discount
                            // drive a schedule built from the reservation lines.
                            dsResTerms = _DBInterface.dsResHeader(Res.iItemId, Res.iOrderId, (short)Res.eLineType);

                            DateTime dtDate_w;
                            short iNights_w;
                            decimal cUnitPrice_w;
                            decimal cFinalPrice_w;
                            decimal cDiscount_w;
                            decimal cTotalPrice_w = 0;
                            decimal cTotalDiscount_w = 0;

                            try
                            {
                                cTotalPrice_w = Convert.ToDecimal(dsResTerms.Tables[0].Rows[0]["cPrice"]);
                                cTotalDiscount_w = Convert.ToDecimal(dsResTerms.Tables[0].Rows[0]["cDiscount"]);
                            }
                            catch { }

                            DataView dvOrders = _DBInterface.dsResLines(Res.iItemId, Res.iOrderId, (short)Res.eLineType).Tables[0].DefaultView;
                            // Only reservation lines with status 1 take part in the schedule.
                            dvOrders.RowFilter = "iStatus=1";

                            for (int i = 0; i < dvOrders.Count; i++)
                            {
                                dtDate_w = Convert.ToDateTime(dvOrders[i]["dtStart"]);
                                // Nights count both ends of a line, so a line from day 3 to day 5
                                // gives 3.
                                iNights_w = Convert.ToInt16((Convert.ToDateTime(dvOrders[i]["dtEnd"]) - dtDate_w).Days + 1);
                                decimal cPrice_w = Convert.ToDecimal(dvOrders[i]["cPrice"]);
                                cUnitPrice_w = Convert.ToDecimal(dvOrders[i]["cUnitPrice"]);
                                cDiscount_w = Convert.ToDecimal(dvOrders[i]["cDiscount"]);
                                // Unit price less the line discount, less the header percentage.
                                // For example, unit 500, discount 50 and a header discount of 10
                                // give 450 - 45 = 405. The extended price applies only the
                                // percentage: a line price of 1000 gives 900.
                                cFinalPrice_w = cUnitPrice_w - cDiscount_w - ((cUnitPrice_w - cDiscount_w) * cTotalDiscount_w / 100);
                                decimal cFinalPrice_Ext = Convert.ToDecimal(cPrice_w - ((cPrice_w * cTotalDiscount_w) / 100));

                                // A positive header total is required. bPaymentList is appended
                                // once for each line written, so a schedule of three lines carries
                                // three bPaymentList elements.
                                if (cTotalPrice_w > 0)
                                {
                                    n = xmlDoc.CreateElement("bPaymentList");
                                    t = xmlDoc.CreateTextNode("1");
                                    n.AppendChild(t);
                                    RootNode.AppendChild(n);

                                    xmlPaymentList_NoRLL(dtDate_w, iNights_w, cFinalPrice_w, cFinalPrice_Ext, ref xmlDoc, ref RootNode);
                                }
                            }

                        }
                        else
                        {
                            n = xmlDoc.CreateElement("bPaymentList");
                            t = xmlDoc.CreateTextNode("1");
                            n.AppendChild(t);
                            RootNode.AppendChild(n);

                            // With open lines, xmlPaymentList builds the whole list from them, and
                            // the coordinate-payments flag is passed on from Params.
                            xmlPaymentList(dsResTerms, ref xmlDoc, ref RootNode, Params.bMnthlyPay_CoordinatePayments);
                        }
                    }
                    catch (Exception Exc)
                    {

                    }
                }
                #endregion

                #region Add Validation Link

                // The confirmation link is written only when the flag is set to true and the form
                // covers the whole reservation (line id 0). An unset flag or false writes nothing,
                // not even bConfirmLnk "0".
                if (Res.Flags.NeedSendConfirmLink.HasValue)
                {
                    if (Res.Flags.NeedSendConfirmLink.Value && iReservationLineId == 0)
                    {
                        n = xmlDoc.CreateElement("bConfirmLnk");
                        t = xmlDoc.CreateTextNode("1");
                        n.AppendChild(t);
                        RootNode.AppendChild(n);

                        string sToken;
                        // The token is iItemId + 77 × iOrderId, written as decimal text; item 12
                        // and order 1000 give "77012".
                        sToken = Convert.ToString(Res.iItemId + 77 * Res.iOrderId).ToString();

                        n = xmlDoc.CreateElement("sToken");
                        t = xmlDoc.CreateTextNode(sToken);
                        n.AppendChild(t);
                        RootNode.AppendChild(n);

                        // An empty confirmation method defaults to "0", the guest-confirm page,
                        // and "1" selects the sign page. Any other value leaves the link empty,
                        // apart from the path prefix below.
                        string sConfMethod = _DBInterface.GetParam(iItemId, "iResConfMethod");
                        if (string.IsNullOrEmpty(sConfMethod))
                        {
                            sConfMethod = "0";
                        }
                        string sConfirmLink = "";

                        string sCryptedLink = CMyEncryptString.HtmlEncode(CMyEncryptString.UrlEncode(CMyEncryptString.Encrypt("ENCRYPTION_KEY_PLACEHOLDER", String.Format("ItemId={0}&OrderId={1}&LineType={2}&Branch={3}&Lang={4}", Res.iItemId, Res.iOrderId, (short)Res.eLineType, iItemBranchId, Client.iLang))));

                        if (sConfMethod == "0")
                        {
                            sConfirmLink = $"https://secure.reservations.example/Main/GuestConfirm?{sCryptedLink}";
                        }
                        else if (sConfMethod == "1")
                        {
                            sConfirmLink = $"https://secure.reservations.example/Main/SignReservation?{sCryptedLink}";
                        }
                        string sTmpPath = _DBInterface.GetParam(Res.iItemId, "sGuestConfirmationPath");
                        if (!string.IsNullOrEmpty(sTmpPath))
                        {
                            // A configured confirmation path is put in front of the whole link as
                            // "path?link".
                            sConfirmLink = sTmpPath + "?" + sConfirmLink;
                        }
                        n = xmlDoc.CreateElement("iConfirmMethod");
                        // iConfirmMethod is written as "2" whatever confirmation method was chosen
                        // above.
                        t = xmlDoc.CreateTextNode("2");
                        n.AppendChild(t);
                        RootNode.AppendChild(n);

                        n = xmlDoc.CreateElement("sSignUrl");
                        t = xmlDoc.CreateTextNode(sConfirmLink);
                        n.AppendChild(t);
                        RootNode.AppendChild(n);
                    }
                }
                #endregion


                // Each self-service feature writes its flag element in both cases, "1" with a link
                // or "0" without, so a template can always find the flag. Self check-in encrypts
                // only the item and order.
                string strSelfCheckin = _DBInterface.GetParam(iItemId, "bSelfCheckIn");
                if (!string.IsNullOrEmpty(strSelfCheckin) && strSelfCheckin == true.ToString())
                {
                    n = xmlDoc.CreateElement("bSelfCheckin");
                    t = xmlDoc.CreateTextNode("1");
                    n.AppendChild(t);
                    RootNode.AppendChild(n);

                    string sSelfCheckinLink = CMyEncryptString.HtmlEncode(CMyEncryptString.UrlEncode(CMyEncryptString.Encrypt("ENCRYPTION_KEY_PLACEHOLDER", String.Format("ItemId={0}&OrderId={1}", Res.iItemId, Res.iOrderId))));
                  
                    string sLink = $"https://secure.reservations.example/Main/SelfCheck?{sSelfCheckinLink}";
                    n = xmlDoc.CreateElement("SelfCheckinLink");
                    t = xmlDoc.CreateTextNode(sLink);
                    n.AppendChild(t);
                    RootNode.AppendChild(n);
                }
                else
                {
                    n = xmlDoc.CreateElement("bSelfCheckin");
                    t = xmlDoc.CreateTextNode("0");
                    n.AppendChild(t);
                    RootNode.AppendChild(n);
                }

                string strSelfAddCC = _DBInterface.GetParam(iItemId, "bSelfAddCC");
                // The self add-card link also carries the line type, so the page knows which kind
                // of order it belongs to.
                if (!string.IsNullOrEmpty(strSelfAddCC) && strSelfAddCC == true.ToString())
                {
                    n = xmlDoc.CreateElement("bSelfAddCC");
                    t = xmlDoc.CreateTextNode("1");
                    n.AppendChild(t);
                    RootNode.AppendChild(n);

                    string sSelfAddCCLink = CMyEncryptString.HtmlEncode(CMyEncryptString.UrlEncode(CMyEncryptString.Encrypt("ENCRYPTION_KEY_PLACEHOLDER", String.Format("ItemId={0}&OrderId={1}&iLineType={2}", Res.iItemId, Res.iOrderId, (int)Res.eLineType))));

                    string sLink = $"https://secure.reservations.example/Main/SelfAddCC?{sSelfAddCCLink}";
                    n = xmlDoc.CreateElement("SelfAddCCLink");
                    t = xmlDoc.CreateTextNode(sLink);
                    n.AppendChild(t);
                    RootNode.AppendChild(n);
                }
                else
                {
                    n = xmlDoc.CreateElement("bSelfAddCC");
                    t = xmlDoc.CreateTextNode("0");
                    n.AppendChild(t);
                    RootNode.AppendChild(n);
                }

                string strShowAdvancedPayment = _DBInterface.GetParam(iItemId, "bShowAdvancedPayment");
                // Advanced payment is offered only for reservation lines. Its link carries the
                // reservation line id, so a form for one line pays against that line.
                if (!string.IsNullOrEmpty(strShowAdvancedPayment) && strShowAdvancedPayment == true.ToString() && Res.eLineType == eOrderLineType_t.Reservation)
                {
                    n = xmlDoc.CreateElement("bShowAdvancedPayment");
                    t = xmlDoc.CreateTextNode("1");
                    n.AppendChild(t);
                    RootNode.AppendChild(n);

                    string sSelfPayLink = CMyEncryptString.HtmlEncode(CMyEncryptString.UrlEncode(CMyEncryptString.Encrypt("ENCRYPTION_KEY_PLACEHOLDER", String.Format("ItemId={0}&OrderId={1}&ReservationLineId={2}", Res.iItemId, Res.iOrderId, iReservationLineId))));

                    string sLink = $"https://secure.reservations.example/Main/SelfPay?{sSelfPayLink}";
                    n = xmlDoc.CreateElement("SelfPayLink");
                    t = xmlDoc.CreateTextNode(sLink);
                    n.AppendChild(t);
                    RootNode.AppendChild(n);
                }
                else
                {
                    n = xmlDoc.CreateElement("bShowAdvancedPayment");
                    t = xmlDoc.CreateTextNode("0");
                    n.AppendChild(t);
                    RootNode.AppendChild(n);
                }

                string strShowSelfCancellation = _DBInterface.GetParam(iItemId, "bShowSelfCancellation");
                // Self cancellation is limited to reservation lines. Templates must match the
                // element name bShowOrderCacellation exactly as written.
                if (!string.IsNullOrEmpty(strShowSelfCancellation) && strShowSelfCancellation == true.ToString() && Res.eLineType == eOrderLineType_t.Reservation)
                {
                    n = xmlDoc.CreateElement("bShowOrderCacellation");
                    t = xmlDoc.CreateTextNode("1");
                    n.AppendChild(t);
                    RootNode.AppendChild(n);

                    string sSelfCancelLink = CMyEncryptString.HtmlEncode(CMyEncryptString.UrlEncode(CMyEncryptString.Encrypt("ENCRYPTION_KEY_PLACEHOLDER", String.Format("ItemId={0}&OrderId={1}", Res.iItemId, Res.iOrderId))));

                    string sLink = $"https://secure.reservations.example/Main/SelfCancel?{sSelfCancelLink}";
                    n = xmlDoc.CreateElement("SelfCancelLink");
                    t = xmlDoc.CreateTextNode(sLink);
                    n.AppendChild(t);
                    RootNode.AppendChild(n);
                }
                else
                {
                    n = xmlDoc.CreateElement("bShowOrderCacellation");
                    t = xmlDoc.CreateTextNode("0");
                    n.AppendChild(t);
                    RootNode.AppendChild(n);
                }

                try
                {
                    // The friendly order URL is rewritten to point at the reservation form page by
                    // replacing the "O?" segment. A failure leaves out ResFormLink.
                    string sFreindlyRes_url = new CSmsFriendlyLinkParams().OrderUrl(Res.iItemId, Res.iOrderId, (short)Res.eLineType);
                    sFreindlyRes_url = sFreindlyRes_url.Replace("O?", "Main/ReservationForm?");
                    n = xmlDoc.CreateElement("ResFormLink");
                    t = xmlDoc.CreateTextNode(sFreindlyRes_url);
                    n.AppendChild(t);
                    RootNode.AppendChild(n);
                }
                catch
                {
                }

                n = xmlDoc.CreateElement("iAgentId");
                t = xmlDoc.CreateTextNode(Res.iAgentId.ToString());
                n.AppendChild(t);
                RootNode.AppendChild(n);

                string sAgentName = "";

                if (Res.iAgentId > 0)
                {
                    // Forms that skipped the agent branch have no ClientDirectContact, so the
                    // agent's client id and full name are looked up here. These lookups have no
                    // local catch, and a missing row ends the method with false.
                    if (ClientDirectContact == null)
                    {
                        if (iDirectContactId == 0)
                        {
                            iDirectContactId = System.Convert.ToInt32(_DBInterface.dsAgents(Item.iClientsItemId, Res.iAgentId).Tables[0].Rows[0]["iClientId"]);
                        }
                        if (iDirectContactId > 0)
                        {
                            sAgentName = _DBInterface.dsClientDetails(Item.iClientsItemId, iDirectContactId).Tables[0].Rows[0]["sFullName"].ToString();
                        }
                    }
                    else
                    {
                        sAgentName = ClientDirectContact.sFullName;
                    }
                }
                n = xmlDoc.CreateElement("sAgentName");
                t = xmlDoc.CreateTextNode(sAgentName);
                n.AppendChild(t);
                RootNode.AppendChild(n);

                string sAdvertiserDesc = "";

                n = xmlDoc.CreateElement("iAdvertiserId");
                t = xmlDoc.CreateTextNode(Res.iAdvertiserId.ToString());
                n.AppendChild(t);
                RootNode.AppendChild(n);

                // The advertiser description comes from the parent item, and a missing row writes
                // an empty description.
                if (Res.iAdvertiserId > 0)
                {
                    try
                    {
                        sAdvertiserDesc = _DBInterface.dsAdvertisers(Item.iParentItemId, Res.iAdvertiserId).Tables[0].Rows[0]["sDesc"].ToString();
                    }
                    catch
                    { }
                }
                n = xmlDoc.CreateElement("sAdvertiserDesc");
                t = xmlDoc.CreateTextNode(sAdvertiserDesc);
                n.AppendChild(t);
                RootNode.AppendChild(n);

                n = xmlDoc.CreateElement("iSalesSegment");
                t = xmlDoc.CreateTextNode(Res.iSalesSegment.ToString());
                n.AppendChild(t);
                RootNode.AppendChild(n);

                // Without a positive sales segment the element holds the literal text
                // "sSalesSegment". A positive segment reads its description from the parent item's
                // "SalesSegment" status group.
                string sSalesSegment = "sSalesSegment";

                if (Res.iSalesSegment > 0)
                {
                    sSalesSegment = _DBInterface.dstblStatus(Item.iParentItemId, "SalesSegment", Res.iSalesSegment).Tables[0].Rows[0]["sDesc"].ToString();
                }
                n = xmlDoc.CreateElement("sSalesSegment");
                t = xmlDoc.CreateTextNode(sSalesSegment);
                n.AppendChild(t);
                RootNode.AppendChild(n);

                // Policies are added only for the fixed OsBooking agent with an agent order
                // reference longer than four characters. The stored text is split on "|" into
                // policies and each policy on ":" into name and value; for example,
                // "Pets:No|Smoking:No" yields two Policy elements.
                if (!string.IsNullOrEmpty(Res.sAgentOrderId) && Res.sAgentOrderId.Length > 4 && Res.iAgentId == (Int32)eFixedClients_t.OsBooking)
                {
                    string sPolicy = _DBInterface.dstblTexts(Res.iItemId, etblTextRefType_t.LoadFromOsBooking, 0).Tables[0].Rows[0]["sText"].ToString();
                    if (!string.IsNullOrEmpty(sPolicy))
                    {
                        string[] sPoliciesArr = sPolicy.Split('|');
                        if (sPoliciesArr != null)
                        {
                            for (int i = 0; i < sPoliciesArr.Length; i++)
                            {
                                XmlElement policyXml = xmlDoc.CreateElement("Policy");
                                RootNode.AppendChild(policyXml);
                                string[] sPoliciesDetails = sPoliciesArr[i].Split(':');

                                n = xmlDoc.CreateElement("Name");
                                t = xmlDoc.CreateTextNode(sPoliciesDetails[0]);
                                n.AppendChild(t);
                                policyXml.AppendChild(n);

                                n = xmlDoc.CreateElement("Value");
                                t = xmlDoc.CreateTextNode(sPoliciesDetails[1]);
                                n.AppendChild(t);
                                policyXml.AppendChild(n);
                            }
                        }
                    }
                }
            }
            catch (Exception Exc)
            {
                // Any exception that escapes the inner handlers lands here. The elements appended
                // before the failure stay under RootNode, and the caller learns of the failure
                // only through the false result.
                bRes = false;
            }
            return bRes;
        }
        #endregion
        #endregion
    }
}
