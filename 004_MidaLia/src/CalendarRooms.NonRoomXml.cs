/*
 * Builds the XML for extra lanes of the rooms board, labelled with the "ResWithNoLina" translation
 * and given placeholder room ids. The method runs the second section of the "RoomsBoard" query for
 * the calendar range and files each returned row by its start-day offset into a per-day list of
 * "~"-joined strings. It then lays those lists out as Room lanes with one Day element per column.
 * Coupon flags from the query are refined through CDBInterface lookups, in which DiscountCoupon
 * decides which vouchers count. Display switches, period mode, column width and language are
 * written as header elements ahead of the lanes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;


using EZdb;
using EldeTro;
using EZMisc;
using GalvaRix;
using GalvaRix.RoomsBoard;
using EZInvoice;
using System.Runtime.CompilerServices;
using System.Linq;

namespace MidaLia
{
    public partial class CalendarRooms : System.Windows.Forms.Form, IDragCell, IChangeRoomStatus, IBrainUser, IBlockRoom, IDynamicCheckInOutDayUse, IRoomingListLine, IBezeqAlarmSystem
    {
        #region Methods

            /// <summary>
            /// Produces the lane XML as a string. The per-day lists filled in the first loop feed
            /// the later loops: the longest list sets the number of Room elements, and Room y takes
            /// the yth entry of each day, so one lane can show different orders on different days.
            /// The _RoomCal range and _ePeriodMode must be set before the call, since they drive
            /// both the query and the columns.
            /// </summary>
            private string GetNonRoomXml()
            {
                // Inclusive day count: a range that ends two days after it starts gives 3 slots,
                // with index 0 for dtStart.
                int DaysCount = _RoomCal.dtEnd.Subtract(_RoomCal.dtStart).Days + 1;
                // One slot per day, each holding an ArrayList of packed row strings. A slot stays
                // null until a row lands on that day.
                System.Collections.ArrayList[] lstPrPoDay = (System.Collections.ArrayList[])Array.CreateInstance(typeof(System.Collections.ArrayList), DaysCount);
                string sSQL = _mdb.SQLQuery("RoomsBoard");

                sSQL = _mdb.RemoveRemarks(sSQL);
                // The stored query text holds sections separated by "~". After remarks are
                // stripped, only the second section (index 1) is run, so the text must contain at
                // least one "~".
                sSQL = sSQL.Split(new char[] { Convert.ToChar("~") })[1];
                // Placeholders are filled by plain text replacement, so each name must appear
                // literally in the query text. bHeadOffice becomes 1 or 0.
                sSQL = sSQL.Replace("@bHeadOffice", _Token.bHeadOffice ? "1" : "0");
                sSQL = sSQL.Replace("@iItemId", _Token.iItemId.ToString());

                // In TwoDaysBefeorToEndDate mode the query gets dtEnd for both date placeholders.
                // The column loop below also skips slot 0 in this mode.
                if (_ePeriodMode == ePeriod_t.TwoDaysBefeorToEndDate)
                    sSQL = sSQL.Replace("@dtStart", _RoomCal.dtEnd.ToString("yyyy-MM-dd"));
                else
                    sSQL = sSQL.Replace("@dtStart", _RoomCal.dtStart.ToString("yyyy-MM-dd"));
                // Query dates use the fixed yyyy-MM-dd form, which does not depend on the current
                // culture.
                sSQL = sSQL.Replace("@dtEnd", _RoomCal.dtEnd.ToString("yyyy-MM-dd"));

                DataSet ds = _mdb.ds(sSQL);

                // Lookup object for the add and coupon-type queries below, also passed into
                // DiscountCoupon. It is built with no web service and the token's cache.
                CDBInterface Data = new CDBInterface(_mdb, (CWebService)null, _Token.Cache);

                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    // The slot index is the row's start date minus the calendar start, in whole
                    // days. A row starting three days after _RoomCal.dtStart goes to slot 3. Each
                    // row's start must fall inside the range, because the offset indexes the
                    // array.
                    int iDay = Convert.ToDateTime(ds.Tables[0].Rows[i]["dtStart"]).Subtract(_RoomCal.dtStart).Days;

                    System.Collections.ArrayList lstPrPoDayTemp = (System.Collections.ArrayList)lstPrPoDay.GetValue(iDay);

                    // For the first row on a day, a new list is made here and stored by the
                    // SetValue at the end of the loop body.
                    if (lstPrPoDayTemp == null)
                    {
                        lstPrPoDayTemp = new System.Collections.ArrayList();
                    }

                    // Flags arrive as 0/1 bytes and may be replaced below before they are packed.
                    byte bCoupon = Convert.ToByte(ds.Tables[0].Rows[i]["bCoupon"]);
                    byte bCouponRecieved = Convert.ToByte(ds.Tables[0].Rows[i]["bCouponRecieved"]);
                    int iOrderId = Convert.ToInt32(ds.Tables[0].Rows[i]["iOrderId"]);
                    // Only rows the query marks as coupon rows are checked against their adds.
                    // Other rows keep the query flags unchanged.
                    if (bCoupon == 1)
                    {
                        System.Collections.Generic.List<EldeTro.Cache.bxAdds> lstAdds = Data.Adds(_Token.iItemId, iOrderId, Convert.ToInt16(ds.Tables[0].Rows[i]["iLineType"]));
                        if (lstAdds != null)
                        {
                            // Keeps only adds that belong to a package parent line and carry a
                            // coupon id.
                            lstAdds = lstAdds.Where(a => a.iPackageParentLineId > 0 && a.iCouponId > 0).ToList();
                            if (lstAdds.Count > 0)
                            {
                                // Of those, keeps adds whose coupon type DiscountCoupon accepts,
                                // then one add per coupon id (the first in list order), cast to
                                // xAdds so its flags can be read. If none pass, bCoupon stays 1 as
                                // the query gave it.
                                List<EldeTro.Cache.xAdds> xLinaAdds = lstAdds.Where(item => DiscountCoupon(Data, _Token.iItemId, item.iCouponId)).GroupBy(a => a.iCouponId).Select(b=>(EldeTro.Cache.xAdds)b.First()).ToList();

                                // When a related voucher group exists, only the first one decides
                                // the flags, and the row values from the query are overwritten. A
                                // voucher that is not marked as a coupon cannot count as received.
                                if (xLinaAdds.Count > 0)
                                {
                                    bCoupon = (byte)(xLinaAdds[0].bCoupon ? 1 : 0);
                                    bCouponRecieved = (byte)(xLinaAdds[0].bCouponRecieved ? 1 : 0);
                                }

                                if (bCoupon == 0)
                                {
                                    bCouponRecieved = 0;
                                }
                                
                            }
                        }
                    }

                    // Packs eleven fields into one "~"-joined string in a fixed order: item id,
                    // order id, paid, client id, client name, coupon, coupon received, room
                    // status, flag, board base, remark. The XML loop reads them back by positions
                    // 0 to 10, so this order and those indexes must change together.
                    string sParams = ds.Tables[0].Rows[i]["iItemId"].ToString() + "~" + iOrderId.ToString() + "~" + ds.Tables[0].Rows[i]["bPaid"].ToString() + "~" + ds.Tables[0].Rows[i]["iClientId"].ToString() + "~" + ds.Tables[0].Rows[i]["sClientName"].ToString();
                    sParams = sParams + "~" + bCoupon.ToString() + "~" + bCouponRecieved.ToString() + "~" + ds.Tables[0].Rows[i]["iRoomStatus"].ToString();
                    sParams = sParams + "~" + ds.Tables[0].Rows[i]["iFlag"].ToString();
                    sParams = sParams + "~" + ds.Tables[0].Rows[i]["iBoardBase"].ToString();
                    sParams = sParams + "~" + ds.Tables[0].Rows[i]["sRemark"].ToString();
                    lstPrPoDayTemp.Add(sParams);
                    // Storing the list back keeps a list created above. For an existing list it
                    // rewrites the same reference.
                    lstPrPoDay.SetValue(lstPrPoDayTemp, iDay);
                }
                // The lane count equals the largest number of rows on any single day. Example: 2
                // rows on day 0 and 3 on day 1 give 3 Room elements, and day 0 is vacant in lane
                // 2. With no rows it stays 0 and only header elements are written.
                int iMaxRow = 0;
                for (int i = 0; i < DaysCount; i++)
                {
                    System.Collections.ArrayList lstPrPoDayTemp = (System.Collections.ArrayList)lstPrPoDay.GetValue(i);
                    if (lstPrPoDayTemp != null)
                        if (lstPrPoDayTemp.Count > iMaxRow)
                            iMaxRow = lstPrPoDayTemp.Count;
                }

                bool bShowResWithNoLinaColor = false;
                // This read and the bWeeklyAllwaysFromSunday read are wrapped, so a failing lookup
                // leaves the flag false. The other parameter reads are not wrapped, and any
                // exception from them leaves the method.
                try
                {
                    // A parameter counts as on only when its text equals true.ToString(), which is
                    // "True", exactly. Values such as "true" or "1" read as off.
                    bShowResWithNoLinaColor = _mdb.GetParam("bEchResGetColor") == true.ToString();
                }
                catch { }

                bool bRoomBoard_CellDblHeight = false;
                bRoomBoard_CellDblHeight = _mdb.GetParam("bRoomBoard_CellDblHeight") == true.ToString();

                bool bShowRoomBoard = _mdb.GetParam("bShowRoomBoard") == true.ToString();

                bool bOnToday_Show_Yesturday = false;
                bOnToday_Show_Yesturday = _mdb.GetParam("bOnToday_Show_Yesturday") == true.ToString();

                bool bWeeklyAllwaysFromSunday = false;
                try
                {
                    bWeeklyAllwaysFromSunday = _mdb.GetParam("bWeeklyAllwaysFromSunday") == true.ToString();
                }
                catch { }

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);

                // NewDataSet is the single root. Header elements come first, and the Room elements
                // follow as its direct children.
                XmlElement NewDataSet = xmlDoc.CreateElement("NewDataSet");
                xmlDoc.AppendChild(NewDataSet);

                XmlElement xmlNodeElement;

                XmlText xmlNodeText;

                xmlNodeElement = xmlDoc.CreateElement("ePeriod");
                xmlNodeText = xmlDoc.CreateTextNode(Convert.ToInt32(_ePeriodMode).ToString());
                xmlNodeElement.AppendChild(xmlNodeText);
                NewDataSet.AppendChild(xmlNodeElement);

                xmlNodeElement = xmlDoc.CreateElement("iRoomNameColWidth");
                xmlNodeText = xmlDoc.CreateTextNode(_RoomCal.iRoomNameColWidth.ToString());
                xmlNodeElement.AppendChild(xmlNodeText);
                NewDataSet.AppendChild(xmlNodeElement);

                xmlNodeElement = xmlDoc.CreateElement("iLang");
                xmlNodeText = xmlDoc.CreateTextNode(_Token.iLang.ToString());
                xmlNodeElement.AppendChild(xmlNodeText);
                NewDataSet.AppendChild(xmlNodeElement);

                xmlNodeElement = xmlDoc.CreateElement("bEchResGetColor");
                xmlNodeText = xmlDoc.CreateTextNode(bShowResWithNoLinaColor ? "1" : "0");
                xmlNodeElement.AppendChild(xmlNodeText);
                NewDataSet.AppendChild(xmlNodeElement);

                // This switch, bShowPersonsCount and bFilterOn are written as fixed values, not
                // read from parameters.
                xmlNodeElement = xmlDoc.CreateElement("iShowResWithNoLinaLine");
                xmlNodeText = xmlDoc.CreateTextNode("1");
                xmlNodeElement.AppendChild(xmlNodeText);
                NewDataSet.AppendChild(xmlNodeElement);

                xmlNodeElement = xmlDoc.CreateElement("bShowPersonsCount");
                xmlNodeText = xmlDoc.CreateTextNode("1");
                xmlNodeElement.AppendChild(xmlNodeText);
                NewDataSet.AppendChild(xmlNodeElement);

                xmlNodeElement = xmlDoc.CreateElement("bRoomBoard_CellDblHeight");
                xmlNodeText = xmlDoc.CreateTextNode(bRoomBoard_CellDblHeight ? "1" : "0");
                xmlNodeElement.AppendChild(xmlNodeText);
                NewDataSet.AppendChild(xmlNodeElement);

                xmlNodeElement = xmlDoc.CreateElement("bShowRoomBoard");
                xmlNodeText = xmlDoc.CreateTextNode(bShowRoomBoard ? "1" : "0");
                xmlNodeElement.AppendChild(xmlNodeText);
                NewDataSet.AppendChild(xmlNodeElement);

                xmlNodeElement = xmlDoc.CreateElement("bOnToday_Show_Yesturday");
                xmlNodeText = xmlDoc.CreateTextNode(bOnToday_Show_Yesturday ? "1" : "0");
                xmlNodeElement.AppendChild(xmlNodeText);
                NewDataSet.AppendChild(xmlNodeElement);

                xmlNodeElement = xmlDoc.CreateElement("bWeeklyAllwaysFromSunday");
                xmlNodeText = xmlDoc.CreateTextNode(bWeeklyAllwaysFromSunday ? "1" : "0");
                xmlNodeElement.AppendChild(xmlNodeText);
                NewDataSet.AppendChild(xmlNodeElement);

                // mark show img on monthly
                xmlNodeElement = xmlDoc.CreateElement("bShowImgOnMonthly");
                xmlNodeText = xmlDoc.CreateTextNode(_RoomCal.ShowImgOnMonthly ? "1" : "0");
                xmlNodeElement.AppendChild(xmlNodeText);
                NewDataSet.AppendChild(xmlNodeElement);

                //mark to display res without lina
                xmlNodeElement = xmlDoc.CreateElement("bDisplayResWithNoLina");
                xmlNodeText = xmlDoc.CreateTextNode(_RoomCal.bDisplayResWithNoLina ? "1" : "0");
                xmlNodeElement.AppendChild(xmlNodeText);
                NewDataSet.AppendChild(xmlNodeElement);


                xmlNodeElement = xmlDoc.CreateElement("bFilterOn");
                xmlNodeText = xmlDoc.CreateTextNode("0");
                xmlNodeElement.AppendChild(xmlNodeText);
                NewDataSet.AppendChild(xmlNodeElement);

                bool bMarkCleanRooms;
                // Unlike the other switches, this one is read through the item-scoped overload
                // with the token's item id.
                bMarkCleanRooms = _mdb.GetParam(_Token.iItemId, "bMarkCleanRooms") == true.ToString();

                xmlNodeElement = xmlDoc.CreateElement("bMarkCleanRooms");
                xmlNodeText = xmlDoc.CreateTextNode(bMarkCleanRooms ? "1" : "0");
                xmlNodeElement.AppendChild(xmlNodeText);
                NewDataSet.AppendChild(xmlNodeElement);


                //// mark to today
                xmlNodeElement = xmlDoc.CreateElement("dtToday");
                // Today's date and each column date are written in the current culture's short
                // date format, so their text varies with culture.
                xmlNodeText = xmlDoc.CreateTextNode(DateTime.Now.ToShortDateString());
                xmlNodeElement.AppendChild(xmlNodeText);
                NewDataSet.AppendChild(xmlNodeElement);

                XmlElement Room;

                // One Room per lane y. Every lane carries the same item id, sort values and label
                // and differs only in iRoomId.
                for (int y = 0; y < iMaxRow; y++)
                {
                    Room = xmlDoc.CreateElement("Room");//Room
                    NewDataSet.AppendChild(Room);

                    xmlNodeElement = xmlDoc.CreateElement("iItemId"); //iItemId
                    xmlNodeText = xmlDoc.CreateTextNode(_Token.iItemId.ToString());
                    xmlNodeElement.AppendChild(xmlNodeText);
                    Room.AppendChild(xmlNodeElement);

                    xmlNodeElement = xmlDoc.CreateElement("iItemsSort");//iItemsSort
                    xmlNodeText = xmlDoc.CreateTextNode("999");
                    xmlNodeElement.AppendChild(xmlNodeText);
                    Room.AppendChild(xmlNodeElement);

                    xmlNodeElement = xmlDoc.CreateElement("iSubItemId");//iSubItemId
                    // The sub-item id is 1000000 plus the item id, so item 12 gives 1000012.
                    xmlNodeText = xmlDoc.CreateTextNode((1000000 + Convert.ToInt32(_Token.iItemId)).ToString());
                    xmlNodeElement.AppendChild(xmlNodeText);
                    Room.AppendChild(xmlNodeElement);

                    xmlNodeElement = xmlDoc.CreateElement("sRoomType");//sRoomType
                    xmlNodeText = xmlDoc.CreateTextNode(_mdb.Translate("ResWithNoLina", _Token.eLang));
                    xmlNodeElement.AppendChild(xmlNodeText);
                    Room.AppendChild(xmlNodeElement);

                    xmlNodeElement = xmlDoc.CreateElement("iRoomId");//iRoomId
                    // Lane ids run 999, 1000, 1001 and upward with y.
                    xmlNodeText = xmlDoc.CreateTextNode((999 + y).ToString());
                    xmlNodeElement.AppendChild(xmlNodeText);
                    Room.AppendChild(xmlNodeElement);

                    xmlNodeElement = xmlDoc.CreateElement("sName");//sName
                    xmlNodeText = xmlDoc.CreateTextNode("");
                    xmlNodeElement.AppendChild(xmlNodeText);
                    Room.AppendChild(xmlNodeElement);

                    xmlNodeElement = xmlDoc.CreateElement("iSort");//iSort
                    xmlNodeText = xmlDoc.CreateTextNode("999");
                    xmlNodeElement.AppendChild(xmlNodeText);
                    Room.AppendChild(xmlNodeElement);

                    xmlNodeElement = xmlDoc.CreateElement("bHide");
                    xmlNodeText = xmlDoc.CreateTextNode("0");
                    xmlNodeElement.AppendChild(xmlNodeText);
                    Room.AppendChild(xmlNodeElement);

                    // Columns start at slot 1 in TwoDaysBefeorToEndDate mode and at 0 otherwise.
                    // CDate is dtStart plus the slot index in both cases.
                    for (int x = _ePeriodMode == ePeriod_t.TwoDaysBefeorToEndDate ? 1 : 0; x < DaysCount; x++)
                    {
                        XmlElement Day = xmlDoc.CreateElement("Day");
                        Room.AppendChild(Day);

                        DateTime CDate = _RoomCal.dtStart.AddDays(x);

                        xmlNodeElement = xmlDoc.CreateElement("dtDate");
                        xmlNodeText = xmlDoc.CreateTextNode(CDate.ToShortDateString());
                        xmlNodeElement.AppendChild(xmlNodeText);
                        Day.AppendChild(xmlNodeElement);


                        System.Collections.ArrayList lstPrPoDayTemp = (System.Collections.ArrayList)lstPrPoDay.GetValue(x);
                        // A day that has a yth packed row becomes an occupied cell. Otherwise it
                        // gets a vacant cell with Vacancy 1 and zero ids.
                        if (lstPrPoDayTemp != null && lstPrPoDayTemp.Count > y)
                        {
                            // Splitting on "~" yields the fields in packing order. sTemp[1] is the
                            // order id, and sTemp[5] and sTemp[6] are the possibly adjusted coupon
                            // flags.
                            string[] sTemp = ((string)lstPrPoDayTemp[y]).Split(new char[] { Convert.ToChar("~") });
                            xmlNodeElement = xmlDoc.CreateElement("Vacancy");
                            xmlNodeText = xmlDoc.CreateTextNode("0");
                            xmlNodeElement.AppendChild(xmlNodeText);
                            Day.AppendChild(xmlNodeElement);

                            xmlNodeElement = xmlDoc.CreateElement("iItemId");
                            xmlNodeText = xmlDoc.CreateTextNode(sTemp[0]);
                            xmlNodeElement.AppendChild(xmlNodeText);
                            Day.AppendChild(xmlNodeElement);

                            xmlNodeElement = xmlDoc.CreateElement("iOrderId");
                            xmlNodeText = xmlDoc.CreateTextNode(sTemp[1]);
                            xmlNodeElement.AppendChild(xmlNodeText);
                            Day.AppendChild(xmlNodeElement);

                            // sOrderId keeps the last two characters of the order id, left-padded
                            // to two: 7 gives "07" and 12345 gives "45".
                            string sOrderId = sTemp[1];
                            if (sOrderId.Length < 2) sOrderId = "0" + sOrderId;
                            else if (sOrderId.Length > 2) sOrderId = sOrderId.Substring(sOrderId.Length - 2);

                            xmlNodeElement = xmlDoc.CreateElement("sOrderId");
                            xmlNodeText = xmlDoc.CreateTextNode(sOrderId);
                            xmlNodeElement.AppendChild(xmlNodeText);
                            Day.AppendChild(xmlNodeElement);

                            xmlNodeElement = xmlDoc.CreateElement("iResLineId");
                            xmlNodeText = xmlDoc.CreateTextNode("0");
                            xmlNodeElement.AppendChild(xmlNodeText);
                            Day.AppendChild(xmlNodeElement);

                            xmlNodeElement = xmlDoc.CreateElement("bPaid");
                            xmlNodeText = xmlDoc.CreateTextNode(sTemp[2]);
                            xmlNodeElement.AppendChild(xmlNodeText);
                            Day.AppendChild(xmlNodeElement);

                            xmlNodeElement = xmlDoc.CreateElement("iClientId");
                            xmlNodeText = xmlDoc.CreateTextNode(sTemp[3]);
                            xmlNodeElement.AppendChild(xmlNodeText);
                            Day.AppendChild(xmlNodeElement);

                            xmlNodeElement = xmlDoc.CreateElement("sClientName");
                            xmlNodeText = xmlDoc.CreateTextNode(sTemp[4]);
                            xmlNodeElement.AppendChild(xmlNodeText);
                            Day.AppendChild(xmlNodeElement);

                            xmlNodeElement = xmlDoc.CreateElement("bCoupon");
                            xmlNodeText = xmlDoc.CreateTextNode(sTemp[5]);
                            xmlNodeElement.AppendChild(xmlNodeText);
                            Day.AppendChild(xmlNodeElement);

                            xmlNodeElement = xmlDoc.CreateElement("bCouponRecieved");
                            xmlNodeText = xmlDoc.CreateTextNode(sTemp[6]);
                            xmlNodeElement.AppendChild(xmlNodeText);
                            Day.AppendChild(xmlNodeElement);

                            // The color index comes from those two digits and is folded to 50 or
                            // below: "45" stays 45, "78" becomes 28 and "00" stays 0.
                            int iColor = Convert.ToInt16(sOrderId);
                            if (iColor > 50)
                                iColor = iColor - 50;

                            xmlNodeElement = xmlDoc.CreateElement("iColor");
                            xmlNodeText = xmlDoc.CreateTextNode(iColor.ToString());
                            xmlNodeElement.AppendChild(xmlNodeText);
                            Day.AppendChild(xmlNodeElement);

                            // Guest counts and iResLineId are written as 0 for these cells because
                            // they are not part of the packed row.
                            xmlNodeElement = xmlDoc.CreateElement("iAdults");
                            xmlNodeText = xmlDoc.CreateTextNode("0");
                            xmlNodeElement.AppendChild(xmlNodeText);
                            Day.AppendChild(xmlNodeElement);

                            xmlNodeElement = xmlDoc.CreateElement("iChilds");
                            xmlNodeText = xmlDoc.CreateTextNode("0");
                            xmlNodeElement.AppendChild(xmlNodeText);
                            Day.AppendChild(xmlNodeElement);

                            xmlNodeElement = xmlDoc.CreateElement("iInfants");
                            xmlNodeText = xmlDoc.CreateTextNode("0");
                            xmlNodeElement.AppendChild(xmlNodeText);
                            Day.AppendChild(xmlNodeElement);

                            xmlNodeElement = xmlDoc.CreateElement("iRoomStatus");
                            xmlNodeText = xmlDoc.CreateTextNode(sTemp[7]);
                            xmlNodeElement.AppendChild(xmlNodeText);
                            Day.AppendChild(xmlNodeElement);

                            xmlNodeElement = xmlDoc.CreateElement("iFlag");
                            xmlNodeText = xmlDoc.CreateTextNode(sTemp[8]);
                            xmlNodeElement.AppendChild(xmlNodeText);
                            Day.AppendChild(xmlNodeElement);

                            xmlNodeElement = xmlDoc.CreateElement("iBoardBase");
                            xmlNodeText = xmlDoc.CreateTextNode(sTemp[9]);
                            xmlNodeElement.AppendChild(xmlNodeText);
                            Day.AppendChild(xmlNodeElement);

                            xmlNodeElement = xmlDoc.CreateElement("sRemark");
                            xmlNodeText = xmlDoc.CreateTextNode(sTemp[10]);
                            xmlNodeElement.AppendChild(xmlNodeText);
                            Day.AppendChild(xmlNodeElement);

                        }
                        else
                        {
                            // Vacant cells carry only Vacancy, the id fields and bPaid. They omit
                            // the client, coupon, color, status, flag, board base and remark
                            // elements.
                            xmlNodeElement = xmlDoc.CreateElement("Vacancy");
                            xmlNodeText = xmlDoc.CreateTextNode("1");
                            xmlNodeElement.AppendChild(xmlNodeText);
                            Day.AppendChild(xmlNodeElement);

                            xmlNodeElement = xmlDoc.CreateElement("iItemId");
                            xmlNodeText = xmlDoc.CreateTextNode("0");
                            xmlNodeElement.AppendChild(xmlNodeText);
                            Day.AppendChild(xmlNodeElement);

                            xmlNodeElement = xmlDoc.CreateElement("iOrderId");
                            xmlNodeText = xmlDoc.CreateTextNode("0");
                            xmlNodeElement.AppendChild(xmlNodeText);
                            Day.AppendChild(xmlNodeElement);

                            xmlNodeElement = xmlDoc.CreateElement("sOrderId");
                            xmlNodeText = xmlDoc.CreateTextNode("0");
                            xmlNodeElement.AppendChild(xmlNodeText);
                            Day.AppendChild(xmlNodeElement);

                            xmlNodeElement = xmlDoc.CreateElement("iResLineId");
                            xmlNodeText = xmlDoc.CreateTextNode("0");
                            xmlNodeElement.AppendChild(xmlNodeText);
                            Day.AppendChild(xmlNodeElement);

                            xmlNodeElement = xmlDoc.CreateElement("bPaid");
                            xmlNodeText = xmlDoc.CreateTextNode("0");
                            xmlNodeElement.AppendChild(xmlNodeText);
                            Day.AppendChild(xmlNodeElement);

                        }
                    }
                }

                // Serializes the whole tree from NewDataSet down into one string.
                return xmlDoc.OuterXml;
            }


            /// <summary>
            /// Returns true only when the coupon type exists and has the DiscountCoupon
            /// flag set. An unknown coupon type returns false.
            /// </summary>
            private bool DiscountCoupon(EZdb.CDBInterface Data, short ItemId, short CouponId)
            {
                EldeTro.Cache.bxCouponTypes bx = null;
                // Looks up the coupon type for the given item and coupon id through the
                // CDBInterface passed in by the caller.
                bx = Data.CouponType(ItemId, CouponId);
                if(bx == null)
                {
                    return false;
                }
                // Bitwise test: the result is positive when iFlag shares any set bit with the
                // DiscountCoupon flag value.
                if((bx.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.DiscountCoupon)) > 0)
                {
                    return true;
                }
                return false;
            }

            #endregion
        }
}
