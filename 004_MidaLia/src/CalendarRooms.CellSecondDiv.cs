/*
 * Builds the second row of content inside one room-calendar cell. CellSecondDiv works only when
 * RoomDay.bVacancy is set and the cell has an order: it appends CSS declarations to the cell's
 * SecondDivStyle and switches a series of marker images and labels on or off. Each marker is added
 * to SecondDiv only when its OnOff(true) call returns true. Which markers are considered, and in
 * what order, depends on _ePeriodMode: Monthly and Roll share one sequence, NetRes uses another,
 * and any other mode leaves the cell as it came in. Texts come from _Token.Dictionary.Translate
 * and image sources from ToImageSrc. When bVacancy is false, every marker is switched off, and the
 * same cell object is always returned.
 */
using GalvaRix;
using RalteRia.Data;
using System;
using System.Windows.Forms;
using GalvaRix.RoomsBoard;
using EldeTro;

namespace MidaLia
{
    public partial class CalendarRooms : Form, IDragCell, IChangeRoomStatus, IBrainUser, IBlockRoom, IDynamicCheckInOutDayUse, IRoomingListLine, IBezeqAlarmSystem
    {
        #region Second Div


        /// <summary>
        /// Changes the passed EzCell in place and returns it. EchResGetColor turns on the
        /// status-symbol label and, in Monthly and Roll mode, changes some colour declarations.
        /// ShowRoomBoard enables the board-type image. RoomBoard_CellDblHeight picks between two
        /// style cascades and, in NetRes mode, re-runs the board logic. ShowPersonsCount enables
        /// the adults+children+infants span, which only Monthly and Roll mode shows.
        /// </summary>
        private EzCell CellSecondDiv(EzCell Cell, bool EchResGetColor, bool ShowRoomBoard, bool RoomBoard_CellDblHeight, bool ShowPersonsCount)
        {
            // Cell, RoomDay and RoomDay.MoreData are dereferenced here before any other check, so
            // all three must be non-null on every call, even for cells that end in the
            // marker-clearing branch. Math.Pow(2, 4) is 16, so the flag test reads bit 4. For
            // example, iFlag 18 gives 18 & 16 = 16 and counts as paid, while iFlag 4 gives 0 and
            // leaves the result to the two bPaid fields.
            bool bHasPayments = Cell.RoomDay.MoreData.bPaid || Cell.RoomDay.bPaid ||
                                (Cell.RoomDay.MoreData.iFlag & Convert.ToInt32(Math.Pow(2, 4))) > 0;
            // When bVacancy is false, control goes to the final else, which switches every marker
            // off. When it is true but the mode is not Monthly, Roll or NetRes, or the order id is
            // not positive, nothing below runs and the cell keeps whatever style and markers it
            // already had.
            if (Cell.RoomDay.bVacancy)
            {
                // Monthly and Roll views share this branch; NetRes has its own branch further
                // down, and any other _ePeriodMode value falls through with no change to the cell.
                if (_ePeriodMode == ePeriod_t.Monthly || _ePeriodMode == ePeriod_t.Roll)
                {
                    // Only cells tied to an order (iOrderId above zero) get styling and markers;
                    // an order id of zero or below leaves this cell untouched and it is returned
                    // as it came in.
                    if (Cell.RoomDay.iOrderId > 0)
                    {
                        // The alignment declaration is appended without a leading semicolon, and
                        // every fragment appended after it starts with one, so the pieces join
                        // into a single declaration list. eLang_t.Heb aligns right; any other
                        // language aligns left.
                        Cell.SecondDivStyle += (_Token.eLang == eLang_t.Heb
                            ? "text-align:right"
                            : "text-align:left");
                        // Double-height and single-height cells run separate else-if cascades. In
                        // each cascade only the first matching test appends its declarations, so
                        // the order of the tests decides the final look.
                        if (RoomBoard_CellDblHeight)
                        {
                            // The == operator binds tighter than &, and & binds tighter than &&,
                            // so this reads (iOTH_HU == 2) & bHasPayments && couponOk. The
                            // non-short-circuit & on two bools gives the same result as && here.
                            // The coupon part is true when there is no coupon or the coupon has
                            // been received. A booking with bCoupon true and bCouponRecieved false
                            // therefore never gets the paid underline, neither from this test nor
                            // from the later one.
                            if (Cell.RoomDay.MoreData.iOTH_HU == 2 & bHasPayments &&
                                ((Cell.RoomDay.MoreData.bCoupon == false) ||
                                 (Cell.RoomDay.MoreData.bCoupon == true &&
                                  Cell.RoomDay.MoreData.bCouponRecieved == true)))
                            {
                                // Status 9 adds line-through to the underline and white text on
                                // the yellow background; any other status keeps just the underline
                                // on yellow. When this first test fails, the next one still
                                // catches iOTH_HU 2 with status 9. For example, an unpaid iOTH_HU
                                // 2 booking with status 9 gets line-through on yellow without the
                                // underline.
                                if (Cell.RoomDay.MoreData.iRoomStatus == 9)
                                    Cell.SecondDivStyle +=
                                        ";overflow:hidden;text-decoration:underline line-through;color:white;background-color:yellow"
                                    ;
                                else
                                    Cell.SecondDivStyle +=
                                        ";overflow:hidden;text-decoration:underline;background-color:yellow"
                                    ;
                            }
                            else if (Cell.RoomDay.MoreData.iOTH_HU == 2 && Cell.RoomDay.MoreData.iRoomStatus == 9)
                                Cell.SecondDivStyle +=
                                    ";overflow:hidden;text-decoration:line-through;background-color:yellow"
                                ;
                            else if (bHasPayments &&
                                     (Cell.RoomDay.MoreData.bCoupon == false ||
                                      (Cell.RoomDay.MoreData.bCoupon == true &&
                                       Cell.RoomDay.MoreData.bCouponRecieved == true)))
                            {
                                // Reached only when iOTH_HU is not 2, because any iOTH_HU 2
                                // booking with a payment and an acceptable coupon state was
                                // already taken by the first test. Status 9 again adds
                                // line-through to the underline.
                                if (Cell.RoomDay.MoreData.iRoomStatus == 9)
                                {
                                    // EchResGetColor changes only the colour declaration written
                                    // for a paid, status-9 booking: color000:white when it is set,
                                    // color:white when it is not.
                                    if (EchResGetColor)
                                        Cell.SecondDivStyle +=
                                            ";overflow:hidden;text-decoration:underline line-through;color000:white"
                                        ;
                                    else
                                        Cell.SecondDivStyle +=
                                            ";overflow:hidden;text-decoration:underline line-through;color:white"
                                        ;
                                }
                                else
                                {
                                    // A paid booking with any status other than 9 gets the
                                    // underline only, with no background colour.
                                    Cell.SecondDivStyle +=
                                        ";overflow:hidden;text-decoration:underline;"
                                    ;
                                }
                            }
                            else if (Cell.RoomDay.MoreData.iRoomStatus == 9)
                            {
                                // Unpaid bookings, and bookings whose coupon is not yet received,
                                // get a line-through for status 9. iOTH_HU 2 never reaches this
                                // test with status 9, because the second test already caught that
                                // case.
                                if (EchResGetColor)
                                    Cell.SecondDivStyle +=
                                        ";overflow:hidden;text-decoration:line-through;color000:white"
                                    ;
                                else
                                    Cell.SecondDivStyle +=
                                        ";overflow:hidden;text-decoration:line-through;color:white"
                                    ;
                            }
                            else if (Cell.RoomDay.MoreData.iOTH_HU == 2)
                                Cell.SecondDivStyle +=
                                    ";overflow:hidden;border:3px solid yellow;background-color:yellow"
                                ;
                            else
                                Cell.SecondDivStyle += ";overflow:hidden";
                        }
                        else
                        {
                            // In the single-height cascade the first three tests match the
                            // double-height ones apart from whitespace. It then adds an iOTH_HU 1
                            // case and ends with color:none instead of a bare overflow:hidden.
                            if (Cell.RoomDay.MoreData.iOTH_HU == 2 & bHasPayments &&
                                ((Cell.RoomDay.MoreData.bCoupon == false) ||
                                 (Cell.RoomDay.MoreData.bCoupon == true &&
                                  Cell.RoomDay.MoreData.bCouponRecieved == true)))
                            {
                                // Same outcome as the double-height cascade: yellow background,
                                // plus line-through and white text for status 9.
                                if (Cell.RoomDay.MoreData.iRoomStatus == 9)
                                    Cell.SecondDivStyle +=
                                        ";overflow:hidden;text-decoration:underline line-through;color:white;background-color:yellow"
                                    ;
                                else
                                    Cell.SecondDivStyle +=
                                        ";overflow:hidden;text-decoration:underline;background-color: yellow"
                                    ;
                            }
                            else if (Cell.RoomDay.MoreData.iOTH_HU == 2 && Cell.RoomDay.MoreData.iRoomStatus == 9)
                                Cell.SecondDivStyle +=
                                    ";overflow:hidden;text-decoration:line-through;background-color:yellow"
                                ;
                            else if (bHasPayments &&
                                     (Cell.RoomDay.MoreData.bCoupon == false ||
                                      (Cell.RoomDay.MoreData.bCoupon == true &&
                                       Cell.RoomDay.MoreData.bCouponRecieved == true)))
                            {
                                // As in the double-height cascade, this is reached only for paid
                                // bookings with iOTH_HU other than 2.
                                if (Cell.RoomDay.MoreData.iRoomStatus == 9)
                                {
                                    // With EchResGetColor set, the declaration written is
                                    // color000:white; otherwise it is color:white.
                                    if (EchResGetColor)
                                        Cell.SecondDivStyle +=
                                            ";overflow:hidden;text-decoration:underline line-through;color000:white"
                                        ;
                                    else
                                        Cell.SecondDivStyle +=
                                            ";overflow:hidden;text-decoration:underline line-through;color:white"
                                        ;
                                }
                                else
                                {
                                    // A paid iOTH_HU 1 booking is underlined here, so the iOTH_HU
                                    // 1 test below only ever sees unpaid bookings or bookings
                                    // whose coupon is still outstanding.
                                    Cell.SecondDivStyle +=
                                        ";overflow:hidden;text-decoration:underline;"
                                    ;
                                }
                            }
                            else if (Cell.RoomDay.MoreData.iOTH_HU == 1)
                                Cell.SecondDivStyle +=
                                    ";overflow:hidden;text-decoration:underline;"
                                ;
                            else if (Cell.RoomDay.MoreData.iRoomStatus == 9)
                            {
                                // Status 9 is tested after iOTH_HU 1, so an unpaid iOTH_HU 1
                                // booking with status 9 is underlined rather than struck through.
                                // With EchResGetColor set, no colour is written; without it the
                                // text is white.
                                if (EchResGetColor)
                                    Cell.SecondDivStyle +=
                                        ";overflow:hidden;text-decoration:line-through;"
                                    ;
                                else
                                    Cell.SecondDivStyle +=
                                        ";overflow:hidden;text-decoration:line-through;color:white"
                                    ;
                            }
                            else if (Cell.RoomDay.MoreData.iOTH_HU == 2)
                                Cell.SecondDivStyle +=
                                    ";overflow:hidden;border:3px solid yellow;background-color: yellow"
                                ;
                            else
                                Cell.SecondDivStyle += ";overflow:hidden;color:none";
                        }

                        // The agent marker is shown for any positive iAgentId. The title is set
                        // only when OnOff(true) returns true, while Src below is recomputed on
                        // every call for a cell with an agent.
                        if (Cell.RoomDay.MoreData.iAgentId > 0)
                        {
                            // Every Add in this method depends on an OnOff(true) result, either
                            // directly as here or through a bool that stored it.
                            if (Cell.AgentImg.OnOff(true))
                            {
                                // The image element goes into SecondDiv before its title is set;
                                // both steps happen only inside this guard.
                                Cell.SecondDiv.Add(Cell.AgentImg.Img);
                                Cell.AgentImg.Title = _Token.Dictionary.Translate("Agent");
                            }

                            // Ten listed agent ids have their own image named after the id, and
                            // every other positive id falls back to channels_0.png. For example,
                            // iAgentId 233 gives Agents/channels_233.png, and iAgentId 500 gives
                            // Agents/channels_0.png.
                            if (Cell.RoomDay.MoreData.iAgentId == 180 || Cell.RoomDay.MoreData.iAgentId == 210 ||
                                Cell.RoomDay.MoreData.iAgentId == 233 || Cell.RoomDay.MoreData.iAgentId == 234 ||
                                Cell.RoomDay.MoreData.iAgentId == 242 || Cell.RoomDay.MoreData.iAgentId == 244 ||
                                Cell.RoomDay.MoreData.iAgentId == 251 || Cell.RoomDay.MoreData.iAgentId == 252 ||
                                Cell.RoomDay.MoreData.iAgentId == 191 || Cell.RoomDay.MoreData.iAgentId == 254)
                            {
                                // string.Format inserts the numeric id directly, so the file name
                                // for each listed id is fixed by the id itself.
                                Cell.AgentImg.Src =
                                    ToImageSrc(string.Format("Agents/channels_{0}.png",
                                                             Cell.RoomDay.MoreData.iAgentId));
                            }
                            else
                            {
                                // This fallback is used for every positive id not in the list
                                // above.
                                Cell.AgentImg.Src = ToImageSrc("Agents/channels_0.png");
                            }
                        }
                        else
                        {
                            // Zero or negative agent ids switch the marker off.
                            Cell.AgentImg.OnOff(false);
                        }

                        // The check-in marker appears only on the cell whose Date equals
                        // RoomDay.dtStart, so a booking spanning several cells shows it once, on
                        // its first day.
                        if (Cell.Date == Cell.RoomDay.dtStart)
                        {
                            if (Cell.CheckinImg.OnOff(true))
                            {
                                Cell.SecondDiv.Add(Cell.CheckinImg.Img);
                                // Src and Title are set only inside the guard, at the same moment
                                // the image is added.
                                Cell.CheckinImg.Src = ToImageSrc("Dana/TinyMarks_CheckIn2.png");
                                Cell.CheckinImg.Title = _Token.Dictionary.Translate("checkin");
                            }
                        }
                        else
                        {
                            Cell.CheckinImg.OnOff(false);
                        }

                        // When MoreData.iRoomId is 0, the not-selected marker is shown with the
                        // RoomNotChosen title; any other value, negatives included, switches it
                        // off.
                        if (Cell.RoomDay.MoreData.iRoomId == 0)
                        {
                            if (Cell.NotSelectedImg.OnOff(true))
                            {
                                Cell.SecondDiv.Add(Cell.NotSelectedImg.Img);
                                Cell.NotSelectedImg.Src = ToImageSrc("Dana/TinyMark_NotBlocked.png");
                                Cell.NotSelectedImg.Title = _Token.Dictionary.Translate("RoomNotChosen");
                            }
                        }
                        else
                        {
                            Cell.NotSelectedImg.OnOff(false);
                        }

                        // The long-stay marker is set when the cell is the end day and
                        // LateCheckOut is set, or the start day and EarlyCheckIn is set. The flags
                        // come from the cell and the dates from RoomDay.
                        if ((Cell.RoomDay.dtEnd == Cell.Date && Cell.LateCheckOut) ||
                            (Cell.RoomDay.dtStart == Cell.Date && Cell.EarlyCheckIn))
                        {
                            if (Cell.LongStayImg.OnOff(true))
                            {
                                Cell.SecondDiv.Add(Cell.LongStayImg.Img);
                                // The Src of LongStayImg is set only when the image is added, but
                                // its Title below is recomputed on every call that reaches this
                                // branch.
                                Cell.LongStayImg.Src = ToImageSrc("Dana/TinyMark_EarlyCheckIn.png");
                            }
                            // For a one-day booking (dtStart and dtEnd both equal to Date) with
                            // both flags set, the two translated texts are joined with " + ".
                            // Otherwise late check-out wins when it applies to this day. The
                            // remaining case must be the start-day EarlyCheckIn that opened the
                            // branch.
                            if (Cell.LateCheckOut && Cell.EarlyCheckIn && Cell.RoomDay.dtEnd == Cell.Date &&
                                Cell.RoomDay.dtStart == Cell.Date)
                            {
                                Cell.LongStayImg.Title = String.Format("{0} + {1}",
                                                                       _Token.Dictionary.Translate("LateCheckOut"),
                                                                       _Token.Dictionary.Translate("EarlyCheckIn"));
                            }
                            else if (Cell.LateCheckOut && Cell.RoomDay.dtEnd == Cell.Date)
                            {
                                // Reached for an end-day cell with LateCheckOut, whether or not
                                // the booking also started that day.
                                Cell.LongStayImg.Title = _Token.Dictionary.Translate("LateCheckOut");
                            }
                            else
                            {
                                Cell.LongStayImg.Title = _Token.Dictionary.Translate("EarlyCheckIn");
                            }
                        }
                        else
                        {
                            Cell.LongStayImg.OnOff(false);
                        }

                        // The short-stay marker is the mirror case: end day with EarlyCheckOut, or
                        // start day with LateCheckIn. It uses the same image file as the long-stay
                        // marker, so only the title tells them apart.
                        if ((Cell.RoomDay.dtEnd == Cell.Date && Cell.EarlyCheckOut) ||
                            (Cell.RoomDay.dtStart == Cell.Date && Cell.LateCheckIn))
                        {
                            if (Cell.ShortStayImg.OnOff(true))
                            {
                                Cell.SecondDiv.Add(Cell.ShortStayImg.Img);
                                Cell.ShortStayImg.Src = ToImageSrc("Dana/TinyMark_EarlyCheckIn.png");
                            }
                            // The title tests only the EarlyCheckOut flag, not the date. A
                            // start-day cell with LateCheckIn that also has EarlyCheckOut set
                            // therefore shows the EarlyCheckOut title.
                            if (Cell.EarlyCheckOut)
                            {
                                Cell.ShortStayImg.Title = _Token.Dictionary.Translate("EarlyCheckOut");
                            }
                            else
                            {
                                // Otherwise the start-day LateCheckIn case is what triggered the
                                // marker.
                                Cell.ShortStayImg.Title = _Token.Dictionary.Translate("LateCheckIn");
                            }
                        }
                        else
                        {
                            Cell.ShortStayImg.OnOff(false);
                        }

                        // The room-block marker follows MoreData.bRoomBlock; its title joins the
                        // translated words for room and locked with a space.
                        if (Cell.RoomDay.MoreData.bRoomBlock)
                        {
                            if (Cell.RoomBlockImg.OnOff(true))
                            {
                                Cell.SecondDiv.Add(Cell.RoomBlockImg.Img);
                                Cell.RoomBlockImg.Src = ToImageSrc("Dana/TinyMarks_RoomBlock.png");
                                Cell.RoomBlockImg.Title = String.Format("{0} {1}", _Token.Dictionary.Translate("room"), _Token.Dictionary.Translate("locked"));
                            }
                        }
                        else
                        {
                            Cell.RoomBlockImg.OnOff(false);
                        }

                        // The internet-reservation marker follows MoreData.bInternetRes; its title
                        // joins the two translated texts with " - ".
                        if (Cell.RoomDay.MoreData.bInternetRes)
                        {
                            if (Cell.NetImg.OnOff(true))
                            {
                                Cell.SecondDiv.Add(Cell.NetImg.Img);
                                Cell.NetImg.Src = ToImageSrc("Dana/TinyMarks_Internet.png");
                                Cell.NetImg.Title = String.Format("{0} - {1}", _Token.Dictionary.Translate("Internet"),
                                                                  _Token.Dictionary.Translate("NewReservation"));
                            }
                        }
                        else
                        {
                            Cell.NetImg.OnOff(false);
                        }

                        // The three confirmation tests below read single bits with integer
                        // division and modulo: / 128 % 2 is bit 7, / 2 % 2 is bit 1, and / 4 % 2
                        // is bit 2. For example, iFlag 130 gives 130 / 128 = 1 and 1 % 2 = 1, so
                        // the blue mark shows. iFlag 6 fails bit 7, then 6 / 2 = 3 and 3 % 2 = 1
                        // gives the orange mark, so bit 2 of that value is never examined.
                        Int32 iFlag = Convert.ToInt32(Cell.RoomDay.MoreData.iFlag);
                        if ((iFlag / 128 % 2 == 1)) // arrive not confirmed
                        {
                            // Bit 7 and bit 1 share NotConfirmedImg and differ only in image and
                            // title; bit 7 is tested first, so it wins when both are set.
                            if (Cell.NotConfirmedImg.OnOff(true))
                            {
                                Cell.SecondDiv.Add(Cell.NotConfirmedImg.Img);
                                Cell.NotConfirmedImg.Src = ToImageSrc("Dana/TinyMark_V_Blue.png");
                                Cell.NotConfirmedImg.Title = String.Format("{0} - {1}",
                                                                           _Token.Dictionary.Translate("guest"),
                                                                           _Token.Dictionary.Translate(
                                                                               "arrival confirmation"));
                            }
                        }
                        else if ((iFlag / 2 % 2 == 1)) // not confirmed
                        {
                            // The orange variant's title joins the translated guest, not and
                            // confirmed.
                            if (Cell.NotConfirmedImg.OnOff(true))
                            {
                                Cell.SecondDiv.Add(Cell.NotConfirmedImg.Img);
                                Cell.NotConfirmedImg.Src = ToImageSrc("Dana/TinyMark_V_Orange.png");
                                Cell.NotConfirmedImg.Title = String.Format("{0} - {1} {2}",
                                                                           _Token.Dictionary.Translate("guest"),
                                                                           _Token.Dictionary.Translate("not"),
                                                                           _Token.Dictionary.Translate("confirmed"));
                            }
                        }
                        else
                        {
                            // With neither bit 7 nor bit 1 set, NotConfirmedImg is switched off
                            // and bit 2 alone decides the green marker. ConfirmedImg is switched
                            // on or off only in this branch.
                            Cell.NotConfirmedImg.OnOff(false);
                            // For example, iFlag 4 gives 4 / 128 = 0, then 4 / 2 = 2 and 2 % 2 =
                            // 0, and finally 4 / 4 = 1, so the green marker shows.
                            if ((iFlag / 4 % 2 == 1)) // confirmed
                            {
                                if (Cell.ConfirmedImg.OnOff(true))
                                {
                                    Cell.SecondDiv.Add(Cell.ConfirmedImg.Img);
                                    Cell.ConfirmedImg.Src = ToImageSrc("Dana/TinyMark_V_Green.png");
                                    Cell.ConfirmedImg.Title = String.Format("{0} - {1}",
                                                                            _Token.Dictionary.Translate("guest"),
                                                                            _Token.Dictionary.Translate("confirmed"));
                                }
                            }
                            else
                            {
                                Cell.ConfirmedImg.OnOff(false);
                            }
                        }

                        // Bit 8 (value 256) drives the survey marker. Because && short-circuits,
                        // OnOff(true) is called only when the bit is set. If the bit is set but
                        // OnOff(true) returns false, neither branch runs and Src is not written.
                        // The marker uses the same blue image as the arrival-confirmation mark and
                        // gets no title.
                        if ((iFlag & 256) == 256 && Cell.SurveyImg.OnOff(true))
                        {
                            Cell.SecondDiv.Add(Cell.SurveyImg.Img);
                            Cell.SurveyImg.Src = ToImageSrc("Dana/TinyMark_V_Blue.png");
                        }
                        else if ((iFlag & 256) != 256)
                        {
                            Cell.SurveyImg.OnOff(false);
                        }

                        // The status symbol appears only when EchResGetColor is set; otherwise the
                        // label is switched off whatever the status.
                        if (EchResGetColor)
                        {
                            Boolean bShowStatus = false;
                            // Five iRoomStatus codes map to short symbols, for example 5 to "+"
                            // and 102 to "!!". Any other code, including the 9 that drives the
                            // line-through styling above, switches the label off. Txt is written
                            // even when OnOff(true) returns false.
                            switch (Cell.RoomDay.MoreData.iRoomStatus)
                            {
                                case 5:
                                    // bShowStatus stays false in the default case, so no Add
                                    // happens for codes outside the five listed.
                                    bShowStatus = Cell.StatLbl.OnOff(true);
                                    Cell.StatLbl.Txt = "+";
                                    break;
                                case 8:
                                    bShowStatus = Cell.StatLbl.OnOff(true);
                                    Cell.StatLbl.Txt = "*";
                                    break;
                                case 101:
                                    bShowStatus = Cell.StatLbl.OnOff(true);
                                    Cell.StatLbl.Txt = "%";
                                    break;
                                case 102:
                                    bShowStatus = Cell.StatLbl.OnOff(true);
                                    Cell.StatLbl.Txt = "!!";
                                    break;
                                case 103:
                                    bShowStatus = Cell.StatLbl.OnOff(true);
                                    Cell.StatLbl.Txt = "~";
                                    break;
                                default:
                                    Cell.StatLbl.OnOff(false);
                                    break;
                            }
                            // The label is added once, after the switch, and only if the matching
                            // case's OnOff(true) returned true.
                            if (bShowStatus)
                                Cell.SecondDiv.Add(Cell.StatLbl.Lbl);
                        }
                        else
                        {
                            Cell.StatLbl.OnOff(false);
                        }
                        // A coupon booking gets a "#" label, and Txt is written only when
                        // OnOff(true) returns true. bCouponRecieved plays no part here, only in
                        // the styling above.
                        if (Cell.RoomDay.MoreData.bCoupon)
                        {
                            if (Cell.HashLbl.OnOff(true))
                            {
                                Cell.HashLbl.Txt = "#";
                                Cell.SecondDiv.Add(Cell.HashLbl.Lbl);
                            }
                        }
                        else
                        {
                            Cell.HashLbl.OnOff(false);
                        }
                        // The board marker appears only with ShowRoomBoard. iBoardBase 3, 11 and
                        // 15 each get their own image and title; 20 to 22 share a generic image
                        // titled BoardBase. Any other value, including 0, switches the image off.
                        if (ShowRoomBoard)
                        {
                            Boolean bShowBoardType = false;
                            switch (Cell.RoomDay.MoreData.iBoardBase)
                            {
                                case 3: // BB Board
                                    bShowBoardType = Cell.BoardImg.OnOff(true);
                                    Cell.BoardImg.Src = ToImageSrc("Dana/TinyMarks_BB.png");
                                    Cell.BoardImg.Title = _Token.Dictionary.Translate("BB");
                                    break;
                                case 11: // HB Board
                                    bShowBoardType = Cell.BoardImg.OnOff(true);
                                    Cell.BoardImg.Src = ToImageSrc("Dana/TinyMarks_HB.png");
                                    Cell.BoardImg.Title = _Token.Dictionary.Translate("HB");
                                    break;
                                case 15: // FB Board
                                    bShowBoardType = Cell.BoardImg.OnOff(true);
                                    Cell.BoardImg.Src = ToImageSrc("Dana/TinyMarks_FB.png");
                                    Cell.BoardImg.Title = _Token.Dictionary.Translate("FB");
                                    break;
                                case 20:
                                case 21:
                                case 22: // DefaultBoard
                                    bShowBoardType = Cell.BoardImg.OnOff(true);
                                    Cell.BoardImg.Src = ToImageSrc("Dana/TinyMarks_Board_0.png");
                                    Cell.BoardImg.Title = _Token.Dictionary.Translate("BoardBase");
                                    break;
                                default:
                                    Cell.BoardImg.OnOff(false);
                                    break;
                            }
                            if (bShowBoardType)
                                Cell.SecondDiv.Add(Cell.BoardImg.Img);
                        }
                        else
                        {
                            Cell.BoardImg.OnOff(false);
                        }
                        // The persons span is added when OnOff(true) returns true, but its text
                        // below is rebuilt on every call whatever that call returned.
                        if (ShowPersonsCount)
                        {
                            if (Cell.PeopleSpn.OnOff(true))
                                Cell.SecondDiv.Add(Cell.PeopleSpn.Spn);
                            // Assigning rather than appending discards any earlier text before the
                            // children and infant counts are added.
                            Cell.PeopleSpn.Txt = string.Format("{0}", Cell.RoomDay.MoreData.iAdults);
                            if (Cell.RoomDay.MoreData.iChilds > 0)
                                Cell.PeopleSpn.Txt += string.Format("+{0}", Cell.RoomDay.MoreData.iChilds);
                            // When there are infants but no children, a literal +0 is inserted so
                            // the third number stays the infant count. For example, 2 adults, 0
                            // children and 1 infant give "2+0+1", while 2 adults, 1 child and 0
                            // infants give "2+1".
                            if (Cell.RoomDay.MoreData.iInfants > 0)
                            {
                                if (Cell.RoomDay.MoreData.iChilds > 0)
                                    Cell.PeopleSpn.Txt += string.Format("+{0}", Cell.RoomDay.MoreData.iInfants);
                                else
                                    Cell.PeopleSpn.Txt += string.Format("+0+{0}", Cell.RoomDay.MoreData.iInfants);
                            }
                            // "1+2+3" as 1 adults,2 children,3 infants
                        }
                        else
                        {
                            Cell.PeopleSpn.OnOff(false);
                        }

                        // iOTH_HU 1 and 2 pick the translated OTH-Long or HU-Long text followed by
                        // " - ". This label is added before the client name label, which comes
                        // next; any other value switches it off.
                        if (Cell.RoomDay.MoreData.iOTH_HU == 1) // OTH
                        {
                            if (Cell.OthLbl.OnOff(true))
                                Cell.SecondDiv.Add(Cell.OthLbl.Lbl);
                            Cell.OthLbl.Txt = _Token.Dictionary.Translate("OTH-Long") + " - ";
                        }
                        else if (Cell.RoomDay.MoreData.iOTH_HU == 2) // HU
                        {
                            if (Cell.OthLbl.OnOff(true))
                                Cell.SecondDiv.Add(Cell.OthLbl.Lbl);
                            Cell.OthLbl.Txt = _Token.Dictionary.Translate("HU-Long") + " - ";
                        }
                        else
                        {
                            Cell.OthLbl.OnOff(false);
                        }

                        // Every order cell in Monthly and Roll mode switches the client name label
                        // on, whatever the other flags say.
                        if (Cell.ClientNameLbl.OnOff(true))
                            Cell.SecondDiv.Add(Cell.ClientNameLbl.Lbl);
                        // RoomDay.sClientName is copied as is, with no translation.
                        Cell.ClientNameLbl.Txt = Cell.RoomDay.sClientName;
                    }
                }
                else if (_ePeriodMode == ePeriod_t.NetRes) // Netres mode
                {
                    // NetRes mode uses the same order-id gate and alignment, but a different
                    // marker set and order. It has no agent marker and no persons span, and it
                    // adds the OTH/HU label after the client name.
                    if (Cell.RoomDay.iOrderId > 0)
                    {
                        Cell.SecondDivStyle += (_Token.eLang == eLang_t.Heb
                            ? "text-align:right"
                            : "text-align:left");
                        // Single-height is tested first here. The two NetRes cascades append the
                        // same declarations apart from a space after some background-color colons.
                        // Neither writes a color declaration for paid or status-9 bookings, and
                        // neither consults EchResGetColor.
                        if (RoomBoard_CellDblHeight == false)
                        {
                            // Same grouping as the Monthly cascades: iOTH_HU 2 with a payment and
                            // an acceptable coupon state.
                            if (Cell.RoomDay.MoreData.iOTH_HU == 2 & bHasPayments &&
                                ((Cell.RoomDay.MoreData.bCoupon == false) ||
                                 (Cell.RoomDay.MoreData.bCoupon == true &&
                                  Cell.RoomDay.MoreData.bCouponRecieved == true)))
                            {
                                if (Cell.RoomDay.MoreData.iRoomStatus == 9)
                                    Cell.SecondDivStyle +=
                                        ";overflow:hidden;text-decoration:underline line-through;color:white;background-color:yellow"
                                    ;
                                else
                                    Cell.SecondDivStyle +=
                                        ";overflow:hidden;text-decoration:underline;background-color:yellow"
                                    ;
                            }
                            else if (Cell.RoomDay.MoreData.iOTH_HU == 2 && Cell.RoomDay.MoreData.iRoomStatus == 9)
                                Cell.SecondDivStyle +=
                                    ";overflow:hidden;text-decoration:line-through;background-color: yellow"
                                ;
                            else if (bHasPayments &&
                                     (Cell.RoomDay.MoreData.bCoupon == false ||
                                      (Cell.RoomDay.MoreData.bCoupon == true &&
                                       Cell.RoomDay.MoreData.bCouponRecieved == true)))
                            {
                                // A paid booking with iOTH_HU other than 2 gets the underline,
                                // plus line-through for status 9, with no colour change in this
                                // mode.
                                if (Cell.RoomDay.MoreData.iRoomStatus == 9)
                                    Cell.SecondDivStyle +=
                                        ";overflow:hidden;text-decoration:underline line-through;"
                                    ;
                                else
                                    Cell.SecondDivStyle +=
                                        ";overflow:hidden;text-decoration:underline;"
                                    ;
                            }
                            else if (Cell.RoomDay.MoreData.iRoomStatus == 9)
                                Cell.SecondDivStyle +=
                                    ";overflow:hidden;text-decoration:line-through;"
                                ;
                            else if (Cell.RoomDay.MoreData.iOTH_HU == 2)
                                Cell.SecondDivStyle +=
                                    ";overflow:hidden;border:3px solid yellow;background-color: yellow"
                                ;
                            else
                                Cell.SecondDivStyle += ";overflow:hidden";
                        }
                        else
                        {
                            // The double-height NetRes cascade produces the same outcomes as the
                            // single-height one above.
                            if (Cell.RoomDay.MoreData.iOTH_HU == 2 & bHasPayments &&
                                ((Cell.RoomDay.MoreData.bCoupon == false) ||
                                 (Cell.RoomDay.MoreData.bCoupon == true &&
                                  Cell.RoomDay.MoreData.bCouponRecieved == true)))
                            {
                                if (Cell.RoomDay.MoreData.iRoomStatus == 9)
                                    Cell.SecondDivStyle +=
                                        ";overflow:hidden;text-decoration:underline line-through;color:white;background-color:yellow"
                                    ;
                                else
                                    Cell.SecondDivStyle +=
                                        ";overflow:hidden;text-decoration:underline;background-color:yellow"
                                    ;
                            }
                            else if (Cell.RoomDay.MoreData.iOTH_HU == 2 && Cell.RoomDay.MoreData.iRoomStatus == 9)
                                Cell.SecondDivStyle +=
                                    ";overflow:hidden;text-decoration:line-through;background-color:yellow"
                                ;
                            else if (bHasPayments &&
                                     (Cell.RoomDay.MoreData.bCoupon == false ||
                                      (Cell.RoomDay.MoreData.bCoupon == true &&
                                       Cell.RoomDay.MoreData.bCouponRecieved == true)))
                            {
                                if (Cell.RoomDay.MoreData.iRoomStatus == 9)
                                    Cell.SecondDivStyle +=
                                        ";overflow:hidden;text-decoration:underline line-through;"
                                    ;
                                else
                                    Cell.SecondDivStyle +=
                                        ";overflow:hidden;text-decoration:underline;"
                                    ;
                            }
                            else if (Cell.RoomDay.MoreData.iRoomStatus == 9)
                                Cell.SecondDivStyle +=
                                    ";overflow:hidden;text-decoration:line-through;"
                                ;
                            else if (Cell.RoomDay.MoreData.iOTH_HU == 2)
                                Cell.SecondDivStyle +=
                                    ";overflow:hidden;border:3px solid yellow;background-color:yellow"
                                ;
                            else
                                Cell.SecondDivStyle += ";overflow:hidden";
                        }

                        // The literal client names "90000" and "92000" are checked before anything
                        // else. For them the cell gets only the OTH-Long or HU-Long label, without
                        // the " - " suffix. No other marker, not even the client name label, is
                        // switched on or off in these two branches.
                        if (Cell.RoomDay.sClientName == "90000")
                        {
                            if (Cell.OthLbl.OnOff(true))
                                Cell.SecondDiv.Add(Cell.OthLbl.Lbl);
                            Cell.OthLbl.Txt = _Token.Dictionary.Translate("OTH-Long");
                        }
                        else if (Cell.RoomDay.sClientName == "92000")
                        {
                            if (Cell.OthLbl.OnOff(true))
                                Cell.SecondDiv.Add(Cell.OthLbl.Lbl);
                            Cell.OthLbl.Txt = _Token.Dictionary.Translate("HU-Long");
                        }
                        else
                        {
                            // For any other client name the full marker sequence follows, starting
                            // with the status symbol handled the same way as in Monthly mode.
                            if (EchResGetColor)
                            {
                                Boolean bShowStatus = false;
                                switch (Cell.RoomDay.MoreData.iRoomStatus)
                                {
                                    case 5:
                                        bShowStatus = Cell.StatLbl.OnOff(true);
                                        Cell.StatLbl.Txt = "+";
                                        break;
                                    case 8:
                                        bShowStatus = Cell.StatLbl.OnOff(true);
                                        Cell.StatLbl.Txt = "*";
                                        break;
                                    case 101:
                                        bShowStatus = Cell.StatLbl.OnOff(true);
                                        Cell.StatLbl.Txt = "%";
                                        break;
                                    case 102:
                                        bShowStatus = Cell.StatLbl.OnOff(true);
                                        Cell.StatLbl.Txt = "!!";
                                        break;
                                    case 103:
                                        bShowStatus = Cell.StatLbl.OnOff(true);
                                        Cell.StatLbl.Txt = "~";
                                        break;
                                    default:
                                        Cell.StatLbl.OnOff(false);
                                        break;
                                }
                                if (bShowStatus)
                                    Cell.SecondDiv.Add(Cell.StatLbl.Lbl);
                            }
                            else
                            {
                                Cell.StatLbl.OnOff(false);
                            }

                            // The check-in and not-selected markers below still set Src and Title
                            // only inside the OnOff(true) guard, as in Monthly mode.
                            if (Cell.RoomDay.dtStart == Cell.Date)
                            {
                                if (Cell.CheckinImg.OnOff(true))
                                {
                                    Cell.SecondDiv.Add(Cell.CheckinImg.Img);
                                    Cell.CheckinImg.Src = ToImageSrc("Dana/TinyMarks_CheckIn2.png");
                                    Cell.CheckinImg.Title = _Token.Dictionary.Translate("checkin");
                                }
                            }
                            else
                            {
                                Cell.CheckinImg.OnOff(false);
                            }

                            // Same room-id rule as in Monthly mode: only an iRoomId of exactly 0
                            // shows the not-selected marker.
                            if (Cell.RoomDay.MoreData.iRoomId == 0)
                            {
                                if (Cell.NotSelectedImg.OnOff(true))
                                {
                                    Cell.SecondDiv.Add(Cell.NotSelectedImg.Img);
                                    Cell.NotSelectedImg.Src = ToImageSrc("Dana/TinyMark_NotBlocked.png");
                                    Cell.NotSelectedImg.Title = _Token.Dictionary.Translate("RoomNotChosen");
                                }
                            }
                            else
                            {
                                Cell.NotSelectedImg.OnOff(false);
                            }

                            // From this marker on, Src, Title and Txt are written after the
                            // OnOff(true) check whatever it returned, and only the Add depends on
                            // it.
                            if ((Cell.RoomDay.dtEnd == Cell.Date && Cell.LateCheckOut) ||
                                (Cell.RoomDay.dtStart == Cell.Date && Cell.EarlyCheckIn))
                            {
                                // The image is added only when OnOff(true) returns true, but the
                                // Src and title lines that follow run either way.
                                if (Cell.LongStayImg.OnOff(true))
                                    Cell.SecondDiv.Add(Cell.LongStayImg.Img);
                                Cell.LongStayImg.Src = ToImageSrc("Dana/TinyMark_EarlyCheckIn.png");

                                if (Cell.LateCheckOut && Cell.EarlyCheckIn && Cell.RoomDay.dtEnd == Cell.Date &&
                                    Cell.RoomDay.dtStart == Cell.Date)
                                {
                                    Cell.LongStayImg.Title = String.Format("{0} + {1}",
                                                                           _Token.Dictionary.Translate("LateCheckOut"),
                                                                           _Token.Dictionary.Translate("EarlyCheckIn"));
                                }
                                else if (Cell.LateCheckOut && Cell.RoomDay.dtEnd == Cell.Date)
                                {
                                    Cell.LongStayImg.Title = _Token.Dictionary.Translate("LateCheckOut");
                                }
                                else
                                {
                                    Cell.LongStayImg.Title = _Token.Dictionary.Translate("EarlyCheckIn");
                                }
                            }
                            else
                            {
                                Cell.LongStayImg.OnOff(false);
                            }

                            // The short-stay title rule matches Monthly mode: only the
                            // EarlyCheckOut flag picks between the two titles.
                            if ((Cell.RoomDay.dtEnd == Cell.Date && Cell.EarlyCheckOut) ||
                                (Cell.RoomDay.dtStart == Cell.Date && Cell.LateCheckIn))
                            {
                                if (Cell.ShortStayImg.OnOff(true))
                                    Cell.SecondDiv.Add(Cell.ShortStayImg.Img);
                                Cell.ShortStayImg.Src = ToImageSrc("Dana/TinyMark_EarlyCheckIn.png");
                                if (Cell.EarlyCheckOut)
                                {
                                    Cell.ShortStayImg.Title = _Token.Dictionary.Translate("EarlyCheckOut");
                                }
                                else
                                {
                                    Cell.ShortStayImg.Title = _Token.Dictionary.Translate("LateCheckIn");
                                }
                            }
                            else
                            {
                                Cell.ShortStayImg.OnOff(false);
                            }

                            // The room-block and internet markers follow the same flags as in
                            // Monthly mode, but here they set their texts outside the guard.
                            if (Cell.RoomDay.MoreData.bRoomBlock)
                            {
                                if (Cell.RoomBlockImg.OnOff(true))
                                    Cell.SecondDiv.Add(Cell.RoomBlockImg.Img);
                                Cell.RoomBlockImg.Src = ToImageSrc("Dana/TinyMarks_RoomBlock.png");
                                Cell.RoomBlockImg.Title = String.Format("{0} {1}", _Token.Dictionary.Translate("room"),
                                                                        _Token.Dictionary.Translate("locked"));
                            }
                            else
                            {
                                Cell.RoomBlockImg.OnOff(false);
                            }

                            if (Cell.RoomDay.MoreData.bInternetRes)
                            {
                                if (Cell.NetImg.OnOff(true))
                                    Cell.SecondDiv.Add(Cell.NetImg.Img);
                                Cell.NetImg.Src = ToImageSrc("Dana/TinyMarks_Internet.png");
                                Cell.NetImg.Title = String.Format("{0} - {1}",
                                                                  _Token.Dictionary.Translate("Internet"),
                                                                  _Token.Dictionary.Translate("NewReservation"));
                            }
                            else
                            {
                                Cell.NetImg.OnOff(false);
                            }

                            // Bits are read the same way as in Monthly mode: bit 7 first, then bit
                            // 1, then bit 2 only when both are clear.
                            Int32 iFlag = Convert.ToInt32(Cell.RoomDay.MoreData.iFlag);
                            if ((iFlag / 128 % 2 == 1)) // arrive not confirmed
                            {
                                if (Cell.NotConfirmedImg.OnOff(true))
                                    Cell.SecondDiv.Add(Cell.NotConfirmedImg.Img);
                                Cell.NotConfirmedImg.Src = ToImageSrc("Dana/TinyMark_V_Blue.png");
                                Cell.NotConfirmedImg.Title = String.Format("{0} - {1}",
                                                                           _Token.Dictionary.Translate("guest"),
                                                                           _Token.Dictionary.Translate(
                                                                               "arrival confirmation"));
                            }
                            else if ((iFlag / 2 % 2 == 1)) // not confirmed
                            {
                                if (Cell.NotConfirmedImg.OnOff(true))
                                    Cell.SecondDiv.Add(Cell.NotConfirmedImg.Img);
                                Cell.NotConfirmedImg.Src = ToImageSrc("Dana/TinyMark_V_Orange.png");
                                Cell.NotConfirmedImg.Title = String.Format("{0} - {1} {2}",
                                                                           _Token.Dictionary.Translate("guest"),
                                                                           _Token.Dictionary.Translate("not"),
                                                                           _Token.Dictionary.Translate("confirmed"));
                            }
                            else
                            {
                                Cell.NotConfirmedImg.OnOff(false);
                                if ((iFlag / 4 % 2 == 1)) // confirmed
                                {
                                    if (Cell.ConfirmedImg.OnOff(true))
                                        Cell.SecondDiv.Add(Cell.ConfirmedImg.Img);
                                    Cell.ConfirmedImg.Src = ToImageSrc("Dana/TinyMark_V_Green.png");
                                    Cell.ConfirmedImg.Title = String.Format("{0} - {1}",
                                                                            _Token.Dictionary.Translate("guest"),
                                                                            _Token.Dictionary.Translate("confirmed"));
                                }
                                else
                                {
                                    Cell.ConfirmedImg.OnOff(false);
                                }
                            }

                            // Here the survey test is a plain if/else, so OnOff(false) runs
                            // whenever bit 8 is clear and OnOff(true) is always called when it is
                            // set.
                            if ((iFlag & 256) == 256)
                            {
                                if (Cell.SurveyImg.OnOff(true))
                                    Cell.SecondDiv.Add(Cell.SurveyImg.Img);
                                Cell.SurveyImg.Src = ToImageSrc("Dana/TinyMark_V_Blue.png");
                            }
                            else
                            {
                                Cell.SurveyImg.OnOff(false);
                            }

                            // The "#" text is assigned on every call for a coupon booking, not
                            // only when OnOff(true) returns true.
                            if (Cell.RoomDay.MoreData.bCoupon)
                            {
                                if (Cell.HashLbl.OnOff(true))
                                    Cell.SecondDiv.Add(Cell.HashLbl.Lbl);
                                Cell.HashLbl.Txt = "#";
                            }
                            else
                            {
                                Cell.HashLbl.OnOff(false);
                            }
                            // The board marker from ShowRoomBoard may be overridden by the
                            // RoomBoard_CellDblHeight block further down, which runs later.
                            if (ShowRoomBoard)
                            {
                                Boolean bShowBoardType = false;
                                switch (Cell.RoomDay.MoreData.iBoardBase)
                                {
                                    case 3: // BB Board
                                        bShowBoardType = Cell.BoardImg.OnOff(true);
                                        Cell.BoardImg.Src = ToImageSrc("Dana/TinyMarks_BB.png");
                                        Cell.BoardImg.Title = _Token.Dictionary.Translate("BB");
                                        break;
                                    case 11: // HB Board
                                        bShowBoardType = Cell.BoardImg.OnOff(true);
                                        Cell.BoardImg.Src = ToImageSrc("Dana/TinyMarks_HB.png");
                                        Cell.BoardImg.Title = _Token.Dictionary.Translate("HB");
                                        break;
                                    case 15: // FB Board
                                        bShowBoardType = Cell.BoardImg.OnOff(true);
                                        Cell.BoardImg.Src = ToImageSrc("Dana/TinyMarks_FB.png");
                                        Cell.BoardImg.Title = _Token.Dictionary.Translate("FB");
                                        break;
                                    case 20:
                                    case 21:
                                    case 22: // DefaultBoard
                                        bShowBoardType = Cell.BoardImg.OnOff(true);
                                        Cell.BoardImg.Src = ToImageSrc("Dana/TinyMarks_Board_0.png");
                                        Cell.BoardImg.Title = _Token.Dictionary.Translate("BoardBase");
                                        break;
                                    default:
                                        Cell.BoardImg.OnOff(false);
                                        break;
                                }
                                if (bShowBoardType)
                                    Cell.SecondDiv.Add(Cell.BoardImg.Img);
                            }
                            else
                            {
                                Cell.BoardImg.OnOff(false);
                            }

                            // In this mode the client name label is added before the OTH/HU label,
                            // the reverse of the Monthly order.
                            if (Cell.ClientNameLbl.OnOff(true))
                                Cell.SecondDiv.Add(Cell.ClientNameLbl.Lbl);
                            Cell.ClientNameLbl.Txt = Cell.RoomDay.sClientName;

                            // The OTH-Long and HU-Long texts here carry no " - " suffix.
                            if (Cell.RoomDay.MoreData.iOTH_HU == 1) // OTH
                            {
                                if (Cell.OthLbl.OnOff(true))
                                    Cell.SecondDiv.Add(Cell.OthLbl.Lbl);
                                Cell.OthLbl.Txt = _Token.Dictionary.Translate("OTH-Long");
                            }
                            else if (Cell.RoomDay.MoreData.iOTH_HU == 2) // HU
                            {
                                if (Cell.OthLbl.OnOff(true))
                                    Cell.SecondDiv.Add(Cell.OthLbl.Lbl);
                                Cell.OthLbl.Txt = _Token.Dictionary.Translate("HU-Long");
                            }
                            else
                            {
                                Cell.OthLbl.OnOff(false);
                            }

                            // This second board block runs after the ShowRoomBoard one and decides
                            // the final state. With RoomBoard_CellDblHeight false, the board image
                            // is switched off even when ShowRoomBoard showed it. With both flags
                            // true, the same switch runs twice, and Add is called again if
                            // OnOff(true) returns true again.
                            if (RoomBoard_CellDblHeight)
                            {
                                Boolean bShowBoardType = false;
                                switch (Cell.RoomDay.MoreData.iBoardBase)
                                {
                                    case 3: // BB Board
                                        bShowBoardType = Cell.BoardImg.OnOff(true);
                                        Cell.BoardImg.Src = ToImageSrc("Dana/TinyMarks_BB.png");
                                        Cell.BoardImg.Title = _Token.Dictionary.Translate("BB");
                                        break;
                                    case 11: // HB Board
                                        bShowBoardType = Cell.BoardImg.OnOff(true);
                                        Cell.BoardImg.Src = ToImageSrc("Dana/TinyMarks_HB.png");
                                        Cell.BoardImg.Title = _Token.Dictionary.Translate("HB");
                                        break;
                                    case 15: // FB Board
                                        bShowBoardType = Cell.BoardImg.OnOff(true);
                                        Cell.BoardImg.Src = ToImageSrc("Dana/TinyMarks_FB.png");
                                        Cell.BoardImg.Title = _Token.Dictionary.Translate("FB");
                                        break;
                                    case 20:
                                    case 21:
                                    case 22: // DefaultBoard
                                        bShowBoardType = Cell.BoardImg.OnOff(true);
                                        Cell.BoardImg.Src = ToImageSrc("Dana/TinyMarks_Board_0.png");
                                        Cell.BoardImg.Title = _Token.Dictionary.Translate("BoardBase");
                                        break;
                                    default:
                                        Cell.BoardImg.OnOff(false);
                                        break;
                                }
                                if (bShowBoardType)
                                    Cell.SecondDiv.Add(Cell.BoardImg.Img);
                            }
                            else
                            {
                                // This OnOff(false) runs after the ShowRoomBoard block, so its
                                // result is the state the cell keeps.
                                Cell.BoardImg.OnOff(false);
                            }
                        }
                    }
                }
            }
            else
            {
                // A cell that is not a vacancy day has its markers cleared, so a reused cell shows
                // none of a previous stay's marks.
                Cell.AgentImg.OnOff(false);
                Cell.RoomBlockImg.OnOff(false);
                Cell.SurveyImg.OnOff(false);
                Cell.CheckinImg.OnOff(false);
                Cell.NotSelectedImg.OnOff(false);
                Cell.LongStayImg.OnOff(false);
                Cell.ShortStayImg.OnOff(false);
                // SelectedImg is only ever switched off in this method, here; none of the vacancy
                // branches touches it.
                Cell.SelectedImg.OnOff(false);
                Cell.NetImg.OnOff(false);
                Cell.NotConfirmedImg.OnOff(false);
                Cell.ConfirmedImg.OnOff(false);
                Cell.StatLbl.OnOff(false);
                Cell.HashLbl.OnOff(false);
                Cell.BoardImg.OnOff(false);
                Cell.PeopleSpn.OnOff(false);
                Cell.OthLbl.OnOff(false);
                // Clearing the client name label as well means a cell with bVacancy false shows no
                // name in SecondDiv.
                Cell.ClientNameLbl.OnOff(false);
            }

            // The same EzCell instance that was passed in is returned after the in-place changes,
            // so callers may use either reference.
            return Cell;
        }

        #endregion
    }
}
