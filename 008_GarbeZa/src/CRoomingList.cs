/*
 * Extends the base rooming list with saving and XML output for its bulks of reservation lines.
 * InsUpd walks every line of every bulk, saves the ones flagged as changed and passes this object
 * to each line as its IRoomingListLine callback. The token and database stored during that walk
 * are what ShowFatalError, the history methods and LicenseType read later, so those callbacks
 * depend on InsUpd having run. sXML turns the header values, either report details or sub-item and
 * room pick lists, plus the lines that pass the filter fields, into an XML string, and it queries
 * the database for each shown line to decide dorm handling.
 */
using System;
using System.Windows.Forms;
using System.Xml;

using CalvoNix;
using EldeTro;
using EZMisc;
using EZdb;

using System.Data;


using EzModelData =RalteRia.Data;

namespace GarbeZa {
    /// <summary>
    /// Filter values, bulks, dates and order data come from RoomingList; this class adds only
    /// saving, XML output and the callback members.
    /// </summary>
    public class CRoomingList : RoomingList, IRoomingListLine {
        /// <summary>
        /// Set by InsUpd before each line save and by sXML; read by the callback methods and by the
        /// dorm checks in sXML.
        /// </summary>
        public CMdb _mdb = null;
        /// <summary>
        /// Assigned only in InsUpd, so ShowFatalError, the history methods and LicenseType throw a
        /// null reference error unless InsUpd has run first.
        /// </summary>
        public CInfoToken _Token = null;
        private CWebService _Service;

        /// <summary>
        /// Returns true when no line needs saving. Once any line's save returns false, the bRetV
        /// test skips every remaining line, so the first failure stops further saving and false is
        /// returned.
        /// </summary>
        public bool InsUpd(CInfoToken a_Token, CMdb a_mdb, CWebService a_Service)  {
            bool bRetV = true;

            // Lines are visited bulk by bulk in list order, the same order in which sXML writes
            // them.
            for (int i1 = 0; i1 < lstBulks.Count; i1++) {
                CRoomingList_BulkLine b = lstBulks[i1];

                for (int i = 0; i < b.lstLines.Count; i++) {
                    CRoomingListLine l = b.lstLines[i];

                    // A line is saved when either its reservation data or its rooming list entry
                    // changed; both flags lead to the same InsUpd call.
                    if (bRetV && (l.bResNeedUpdate || l.bRoomingListNeedUpdate)) {
                        // Stored before each save because this object is passed to the line as its
                        // callback, and the callback methods read these fields.
                        _Token = a_Token;
                        _mdb = a_mdb;
                        // A new CDBInterface that wraps the given database and service is built
                        // for each line saved.
                        bRetV = l.InsUpd(
                            new CDBInterface(a_mdb, a_Service), iOrderId, eLineType, a_Token.iLicenseType, a_Token.iCurrUserId, this
                            );
                    }
                }
             }
           
            return bRetV;

        }
        

        
        /// <summary>
        /// Builds the XML as a string. When bRpt is true, report header fields are written.
        /// Otherwise the first tables of dsSubItems (iSubItemId, sName) and drRoomsList (iRoomId,
        /// sRoomName) become pick lists, and a null DataSet gives an empty list. Booleans are
        /// written as "1" or "0", and dates use the current culture's short date format.
        /// </summary>
        public string sXML(CMdb a_mdb, bool bRpt, DataSet dsSubItems, DataSet drRoomsList) {
            _mdb = a_mdb;

            XmlDocument dom = new XmlDocument();
            dom.CreateXmlDeclaration("1.0", "utf-8", null);

            XmlElement myTag;
            XmlElement Node;
            XmlElement FilterNode;
            XmlText myText;

            XmlElement root = dom.CreateElement("root");
            // Every other element is a child of this root, so the result is a single root element.
            dom.AppendChild(root);


            myTag = dom.CreateElement("iItemId");
            myText = dom.CreateTextNode(iItemId.ToString());
            myTag.AppendChild(myText);
            root.AppendChild(myTag);


            myTag = dom.CreateElement("bRpt");
            myText = dom.CreateTextNode(bRpt ? "1" : "0");
            myTag.AppendChild(myText);
            root.AppendChild(myTag);


            myTag = dom.CreateElement("bNoVat");
            // bNoVat carries the client-level flag; each written line also carries its own iNoVat.
            myText = dom.CreateTextNode(bClientNoVat ? "1" : "0");
            myTag.AppendChild(myText);
            root.AppendChild(myTag);



            // The report header holds the order id, stay dates, night count and group name.
            if (bRpt) {
                myTag = dom.CreateElement("iOrderId");
                myText = dom.CreateTextNode(iOrderId.ToString());
                myTag.AppendChild(myText);
                root.AppendChild(myTag);

                myTag = dom.CreateElement("dtStart");
                myText = dom.CreateTextNode(dtStart.ToShortDateString());
                myTag.AppendChild(myText);
                root.AppendChild(myTag);

                myTag = dom.CreateElement("dtCheckOut");
                // dtEnd is treated as the last night, so checkout is the following day. With
                // dtStart on the 10th and dtEnd on the 12th, dtCheckOut is the 13th and iNights is
                // (12 - 10) + 1 = 3.
                myText = dom.CreateTextNode((dtEnd.AddDays(1)).ToShortDateString());
                myTag.AppendChild(myText);
                root.AppendChild(myTag);


                myTag = dom.CreateElement("iNights");
                myText = dom.CreateTextNode(((dtEnd - dtStart).Days + 1).ToString());
                myTag.AppendChild(myText);
                root.AppendChild(myTag);

                myTag = dom.CreateElement("sGroupName");
                myText = dom.CreateTextNode(sGroupName.ToString());
                myTag.AppendChild(myText);
                root.AppendChild(myTag);


            }
            else {
                // Outside report mode every supplied sub item and room is listed, whatever the
                // line filters are.
                FilterNode = dom.CreateElement("SubItemsList");
                root.AppendChild(FilterNode);

                // The null test comes first, so a missing DataSet ends the loop before Tables[0]
                // is touched; a non-null DataSet must contain at least one table.
                for (int i = 0; dsSubItems != null && i < dsSubItems.Tables[0].Rows.Count; i++) {
                    Node = dom.CreateElement("SubItem");
                    FilterNode.AppendChild(Node);

                    myTag = dom.CreateElement("iSubItemId");
                    myText = dom.CreateTextNode(dsSubItems.Tables[0].Rows[i]["iSubItemId"].ToString());
                    myTag.AppendChild(myText);
                    Node.AppendChild(myTag);

                    myTag = dom.CreateElement("sName");
                    myText = dom.CreateTextNode(dsSubItems.Tables[0].Rows[i]["sName"].ToString());
                    myTag.AppendChild(myText);
                    Node.AppendChild(myTag);
                }

                FilterNode = dom.CreateElement("RoomsList");
                root.AppendChild(FilterNode);

                for (int i = 0; drRoomsList != null &&  i < drRoomsList.Tables[0].Rows.Count; i++) {
                    Node = dom.CreateElement("Room");
                    FilterNode.AppendChild(Node);

                    myTag = dom.CreateElement("iRoomId");
                    myText = dom.CreateTextNode(drRoomsList.Tables[0].Rows[i]["iRoomId"].ToString());
                    myTag.AppendChild(myText);
                    Node.AppendChild(myTag);

                    myTag = dom.CreateElement("sRoomName");
                    myText = dom.CreateTextNode(drRoomsList.Tables[0].Rows[i]["sRoomName"].ToString());
                    myTag.AppendChild(myText);
                    Node.AppendChild(myTag);
                }
            }

            // Counts only the rows actually written in the current bulk and drives the alternating
            // bEven flag.
            int iCounterToPresent = 0;
            bool bFilterApplied = false;


            // A filter counts as applied when any text filter is non-empty or any id filter is
            // above 0. The text filters must not be null, since their Length is read.
            if (sFilter_sClientName.Length > 0 || sFilter_Adults.Length > 0 || sFilter_Childs.Length > 0 || iFilter_SubItemId > 0 || iFilter_RoomId > 0) {
                bFilterApplied = true;
            }

            myTag = dom.CreateElement("bFilterApplied");
            myText = dom.CreateTextNode(bFilterApplied ? "1" : "0");
            myTag.AppendChild(myText);
            root.AppendChild(myTag);

            for (int i = 0; i < lstBulks.Count; i++) {
                // Reset for each bulk, so the alternation starts again at "1" in each Bulk
                // element.
                iCounterToPresent = 0;
                
                CRoomingList_BulkLine b = lstBulks[i];

                // One Bulk element is written per bulk even when the filters hide all its lines,
                // so a bulk can appear with no Room children.
                XmlElement RoomingList = dom.CreateElement("Bulk");
                root.AppendChild(RoomingList);

                myTag = dom.CreateElement("iBulk");
                // iBulk is the zero-based position in lstBulks, not a stored id.
                myText = dom.CreateTextNode(i.ToString());
                myTag.AppendChild(myText);
                RoomingList.AppendChild(myTag);

                myTag = dom.CreateElement("dtStart");
                myText = dom.CreateTextNode(b.dtStart.ToShortDateString());
                myTag.AppendChild(myText);
                RoomingList.AppendChild(myTag);

                myTag = dom.CreateElement("dtCheckOut");
                // Bulk dates follow the same last-night rule as the header: checkout is dtEnd plus
                // one day.
                myText = dom.CreateTextNode((b.dtEnd.AddDays(1)).ToShortDateString());
                myTag.AppendChild(myText);
                RoomingList.AppendChild(myTag);
                // Check-in and check-out times come from the bulk's first line. For an empty bulk
                // the index throws, the catch swallows the error, and both elements are left out.
                try {
                    CRoomingListLine l = b.lstLines[0];

                    myTag = dom.CreateElement("sCheckInTime");
                    myText = dom.CreateTextNode(l.sCheckInTime);
                    myTag.AppendChild(myText);
                    RoomingList.AppendChild(myTag);

                    myTag = dom.CreateElement("sCheckOutTime");
                    myText = dom.CreateTextNode(l.sCheckOutTime);
                    myTag.AppendChild(myText);
                    RoomingList.AppendChild(myTag);
                }
                catch { }


                // Created at most once per call and reused for every night-priced line; each use
                // reloads it through FromString.
                CResNightPriceList cr = null;
                String _sClientName = "";
                for (int j = 0; j < b.lstLines.Count; j++) {

                    CRoomingListLine l = ((CRoomingListLine)b.lstLines[j]);

                    _sClientName = l.sClientName;

                    // The client name filter is a case-sensitive prefix match. With the filter
                    // "Ab", the name "Abcd" is cut to "Ab" and matches, while a name shorter than
                    // the filter stays uncut and cannot match.
                    if (sFilter_sClientName.Length > 0 && _sClientName.Length > sFilter_sClientName.Length) {
                        _sClientName = _sClientName.Substring(0, sFilter_sClientName.Length);
                    }
                    
                    if (sFilter_sClientName.Length == 0 || sFilter_sClientName == _sClientName) {
                        // The guest-count filters compare text with the number's string form, so
                        // "2" matches 2 adults but "02" does not; the id filters use 0 to mean no
                        // filter.
                        if (sFilter_Adults.Length == 0 || sFilter_Adults == l.iAdults.ToString()) {
                            if (sFilter_Childs.Length == 0 || sFilter_Childs == l.iChilds.ToString()) {
                                if(iFilter_SubItemId == 0 || iFilter_SubItemId == l.iSubItemId) {
                                    if(iFilter_RoomId == 0 || iFilter_RoomId == l.iRoomId) {

                                        // A Room element is written only when all five filters
                                        // pass, and a disabled filter always passes.
                                        Node = dom.CreateElement("Room");
                                        RoomingList.AppendChild(Node);

                                        myTag = dom.CreateElement("iCounter");
                                        // iCounter is the one-based position within the whole
                                        // bulk, so the numbers shown have gaps when a filter hides
                                        // rows; iLineIndex gives the zero-based index back into
                                        // lstLines.
                                        myText = dom.CreateTextNode((j+1).ToString());
                                        myTag.AppendChild(myText);
                                        Node.AppendChild(myTag);

                                        myTag = dom.CreateElement("iLineIndex");
                                        myText = dom.CreateTextNode(j.ToString());
                                        myTag.AppendChild(myText);
                                        Node.AppendChild(myTag);

                                        int iIsItEven = 0;
                                        // The remainder of the running count of shown rows picks
                                        // the flag: the first shown row gives remainder 0 and "1",
                                        // the second gives "0", and so on, counting only rows that
                                        // passed the filters.
                                        Math.DivRem(iCounterToPresent++, 2, out iIsItEven);
                                        myTag = dom.CreateElement("bEven");
                                        myText = dom.CreateTextNode((iIsItEven == 0) ? "1" : "0");
                                        myTag.AppendChild(myText);
                                        Node.AppendChild(myTag);

                                        myTag = dom.CreateElement("iSubItemId");
                                        myText = dom.CreateTextNode(l.iSubItemId.ToString());
                                        myTag.AppendChild(myText);
                                        Node.AppendChild(myTag);

                                        myTag = dom.CreateElement("iReservationsLineId");
                                        myText = dom.CreateTextNode(l.iReservationsLineId.ToString());
                                        myTag.AppendChild(myText);
                                        Node.AppendChild(myTag);

                                        bool bIfDorm = false;
                                        bool bIsMngByBed = false;

                                        // At most two database lookups per written line. IsDorm is
                                        // asked only when the sub item is not managed by bed, and
                                        // bDorm is "1" when either check holds.
                                        bIsMngByBed = _mdb.IsMngByBed(l.iSubItemId);
                                        if (!bIsMngByBed) {
                                            bIfDorm = _mdb.IsDorm(l.iSubItemId);
                                        }


                                        // Lines without a sub item name get a Room element that
                                        // holds only counter, index, bEven, sub item id and
                                        // reservation line id.
                                        if (l.sSubItemName != null) {
                                            myTag = dom.CreateElement("dtStart");
                                            // These per-room dates repeat the bulk's dates, not
                                            // the line's own dtStart and dtEnd.
                                            myText = dom.CreateTextNode(b.dtStart.ToShortDateString());
                                            myTag.AppendChild(myText);
                                            Node.AppendChild(myTag);


                                            myTag = dom.CreateElement("dtCheckOut");
                                            myText = dom.CreateTextNode((b.dtEnd.AddDays(1)).ToShortDateString());
                                            myTag.AppendChild(myText);
                                            Node.AppendChild(myTag);

                                            myTag = dom.CreateElement("bDorm");
                                            myText = dom.CreateTextNode((bIsMngByBed || bIfDorm) ? "1" : "0");
                                            myTag.AppendChild(myText);
                                            Node.AppendChild(myTag);

                                            myTag = dom.CreateElement("sSubItemName");
                                            myText = dom.CreateTextNode(l.sSubItemName.ToString());
                                            myTag.AppendChild(myText);
                                            Node.AppendChild(myTag);

                                            myTag = dom.CreateElement("iRoomId");
                                            myText = dom.CreateTextNode(l.iRoomId.ToString());
                                            myTag.AppendChild(myText);
                                            Node.AppendChild(myTag);

                                            myTag = dom.CreateElement("bBlock");
                                            myText = dom.CreateTextNode(l.bBlock ? "1" : "0");
                                            myTag.AppendChild(myText);
                                            Node.AppendChild(myTag);

                                            myTag = dom.CreateElement("iBoardBase");
                                            // Enum values are written as their integer value, as
                                            // iNoVat is further down.
                                            myText = dom.CreateTextNode(Convert.ToInt32(l.eBoardBase).ToString());
                                            myTag.AppendChild(myText);
                                            Node.AppendChild(myTag);

                                            myTag = dom.CreateElement("sSeats");
                                            myText = dom.CreateTextNode(l.sSeats);
                                            myTag.AppendChild(myText);
                                            Node.AppendChild(myTag);

                                            myTag = dom.CreateElement("sRoomName");
                                            myText = dom.CreateTextNode(l.sRoomName.ToString());
                                            myTag.AppendChild(myText);
                                            Node.AppendChild(myTag);


                                            myTag = dom.CreateElement("iAdults");
                                            myText = dom.CreateTextNode(l.iAdults.ToString());
                                            myTag.AppendChild(myText);
                                            Node.AppendChild(myTag);

                                            myTag = dom.CreateElement("iChilds");
                                            myText = dom.CreateTextNode(l.iChilds.ToString());
                                            myTag.AppendChild(myText);
                                            Node.AppendChild(myTag);

                                            myTag = dom.CreateElement("iInfants");
                                            myText = dom.CreateTextNode(l.iInfants.ToString());
                                            myTag.AppendChild(myText);
                                            Node.AppendChild(myTag);

                                            myTag = dom.CreateElement("cUnitPrice");
                                            myText = dom.CreateTextNode(l.cUnitPrice.ToString());
                                            myTag.AppendChild(myText);
                                            Node.AppendChild(myTag);

                                            myTag = dom.CreateElement("cDiscount");
                                            myText = dom.CreateTextNode(l.cDiscount.ToString());
                                            myTag.AppendChild(myText);
                                            Node.AppendChild(myTag);

                                            myTag = dom.CreateElement("cPrice");
                                            myText = dom.CreateTextNode(l.cPrice.ToString());
                                            myTag.AppendChild(myText);
                                            Node.AppendChild(myTag);


                                            myTag = dom.CreateElement("sClientName");
                                            myText = dom.CreateTextNode(l.sClientName.ToString());
                                            myTag.AppendChild(myText);
                                            Node.AppendChild(myTag);

                                            myTag = dom.CreateElement("bStaff");
                                            myText = dom.CreateTextNode(l.bStaff ? "1" : "0");
                                            myTag.AppendChild(myText);
                                            Node.AppendChild(myTag);

                                            myTag = dom.CreateElement("iClientId");
                                            myText = dom.CreateTextNode(l.iClientId.ToString());
                                            myTag.AppendChild(myText);
                                            Node.AppendChild(myTag);

                                            myTag = dom.CreateElement("iNoVat");
                                            myText = dom.CreateTextNode(((int)l.eNoVat).ToString());
                                            myTag.AppendChild(myText);
                                            Node.AppendChild(myTag);


                                            // sRemark and sOperationRemark must not be null here,
                                            // because their Length is written next to the text.
                                            myTag = dom.CreateElement("sRemark");
                                            myText = dom.CreateTextNode(l.sRemark.ToString());
                                            myTag.AppendChild(myText);
                                            Node.AppendChild(myTag);

                                            myTag = dom.CreateElement("iRemarkLen");
                                            myText = dom.CreateTextNode(l.sRemark.Length.ToString());
                                            myTag.AppendChild(myText);
                                            Node.AppendChild(myTag);

                                            myTag = dom.CreateElement("sOperationRemark");
                                            myText = dom.CreateTextNode(l.sOperationRemark);
                                            myTag.AppendChild(myText);
                                            Node.AppendChild(myTag);

                                            myTag = dom.CreateElement("iOperationRemarkLen");
                                            myText = dom.CreateTextNode(l.sOperationRemark.Length.ToString());
                                            myTag.AppendChild(myText);
                                            Node.AppendChild(myTag);





                                            myTag = dom.CreateElement("bPaid");
                                            myText = dom.CreateTextNode(l.bPaid ? "1" : "0");
                                            myTag.AppendChild(myText);
                                            Node.AppendChild(myTag);


                                            myTag = dom.CreateElement("bNightPrice");
                                            myText = dom.CreateTextNode(l.bNightPrice ? "1" : "0");
                                            myTag.AppendChild(myText);
                                            Node.AppendChild(myTag);

                                             // Per-night detail is written only in report mode and
                                             // only for lines priced night by night.
                                             if (bRpt && l.bNightPrice) {

                                                if (cr == null) {
                                                    cr = new CResNightPriceList(new CDBInterface(_mdb, _Service));
                                                }

                                                cr.FromString(l.sNightPrice);

                                                // Nights are listed only when they differ in board
                                                // base or in persons; when all nights share both,
                                                // the line-level values already describe the stay.
                                                // This if has no braces and governs the whole
                                                // foreach.
                                                if(!cr.bAllSameBoardBase || !cr.bAllSamePersons)

                                                    foreach (CResNightPrice N in cr.lst) {
                                                        XmlElement NightNode = dom.CreateElement("NightNode");
                                                        Node.AppendChild(NightNode);

                                                        myTag = dom.CreateElement("dtDate");
                                                        // Night dates count from the line's own dtStart, not
                                                        // the bulk's: N.iIndex 2 on a line that starts on
                                                        // the 10th gives the 12th.
                                                        myText = dom.CreateTextNode(l.dtStart.AddDays(N.iIndex).ToShortDateString());
                                                        myTag.AppendChild(myText);
                                                        NightNode.AppendChild(myTag);

                                                        myTag = dom.CreateElement("iBoardBase");
                                                        myText = dom.CreateTextNode(Convert.ToInt32(N.eBoardBase).ToString());
                                                        myTag.AppendChild(myText);
                                                        NightNode.AppendChild(myTag);

                                                        myTag = dom.CreateElement("iAdults");
                                                        myText = dom.CreateTextNode(N.iAdults.ToString());
                                                        myTag.AppendChild(myText);
                                                        NightNode.AppendChild(myTag);

                                                        myTag = dom.CreateElement("iChilds");
                                                        myText = dom.CreateTextNode(N.iChilds.ToString());
                                                        myTag.AppendChild(myText);
                                                        NightNode.AppendChild(myTag);

                                                        myTag = dom.CreateElement("iInfants");
                                                        myText = dom.CreateTextNode(N.iInfants.ToString());
                                                        myTag.AppendChild(myText);
                                                        NightNode.AppendChild(myTag);


                                                    }

                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

            }

            // Returns the markup of the document node, which here is the root element and
            // everything under it.
            return dom.OuterXml;
        }

        

        
        /// <summary>
        /// Shows database messages 40 and 41 in the token's language, joined by a newline, in an
        /// error box; both _Token and _mdb must be set.
        /// </summary>
        public void ShowFatalError() {
            CMsg.Show(_Token, _mdb.Msg(40, _Token.eLang) + "\n" + _mdb.Msg(41, _Token.eLang), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
        }

        /// <summary>
        /// Both history methods forward to EZdb.History with the stored token and database.
        /// </summary>
        public bool ResLinesHistory_InsertBaseLine(short iItemId, int iLineId) {
            return EZdb.History.ResLinesHistory_InsertBaseLine(_Token, _mdb, iItemId, iLineId);
        }
        public bool ResLinesHistory_Log(short iItemId, int iLineId, int iColsChanged, String sHistoryValue) {
            // The log entry is stamped with the current user id narrowed to short, which throws
            // OverflowException above 32767, and with local DateTime.Now.
            return EZdb.History.ResLinesHistory_Log(_Token, _mdb, iItemId, iLineId, iColsChanged, sHistoryValue, Convert.ToInt16(_Token.iCurrUserId), DateTime.Now);
        }


        /// <summary>
        /// Reads the license flags from the stored token, so it also depends on InsUpd having run.
        /// </summary>
        public int LicenseType { get { return _Token.iLicenseType; } }
    }
}
