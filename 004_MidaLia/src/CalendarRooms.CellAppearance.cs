/*
 * Builds what each room-day cell on the board shows, working from Cell.RoomDay and its MoreData
 * record. CellTitle returns the cell's multi-line text, CellStyle writes an inline style string,
 * CellClass writes a class name built from the room status, and CellFirstDiv fills the first div
 * with marker images and its style. The three private methods change the cell they receive and
 * return that same instance, so their calls can be chained in any order without one overwriting
 * another's field. All four read shared form state: _Token for translation and language, and
 * _ePeriodMode for the period view. CellFirstDiv also needs webBrowser2 to hold a loaded Document
 * to create its elements.
 */
using GalvaRix.RoomsBoard;
using EldeTro;
using EZMisc;
using GarbeZa;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace MidaLia
{
    public partial class CalendarRooms : Form, IDragCell, IChangeRoomStatus, IBrainUser, IBlockRoom, IDynamicCheckInOutDayUse, IRoomingListLine, IBezeqAlarmSystem
    {
        /// <summary>
        /// Returns one of three texts depending on bVacancy and iOrderId. With bVacancy true and a
        /// positive order id, it builds a detailed multi-line summary. With bVacancy true and an
        /// order id of zero or less, it returns a single line. With bVacancy false, it returns only
        /// the translated "order" word. Lines are joined with Environment.NewLine, and every label
        /// comes from _Token.Dictionary, so the output follows the active language.
        /// </summary>
        public string CellTitle(EzCell Cell)
        {
            // Starts empty and is replaced or appended to, so the three branches below never mix
            // their outputs.
            string WriteOnCell = string.Empty;
            if (Cell.RoomDay.bVacancy)
            {
                if (Cell.RoomDay.iOrderId > 0)
                {
                    // The first line always holds the reservation number. Later lines are appended
                    // to it in a fixed order: client name, persons, nights, check-out, remarks,
                    // then the early/late times.
                    WriteOnCell = string.Format("{0}: {1}", _Token.Dictionary.Translate("reservationNo"), Cell.RoomDay.iOrderId);
                    // The client name is added only in the Daily, Weekly or Monthly period modes.
                    // In any other mode it is left out even when it is present.
                    if (_ePeriodMode == EldeTro.ePeriod_t.Daily || _ePeriodMode == EldeTro.ePeriod_t.Weekly || _ePeriodMode == EldeTro.ePeriod_t.Monthly)
                    {
                        if (!string.IsNullOrEmpty(Cell.RoomDay.sClientName))
                        {
                            WriteOnCell += string.Format("{0}{1}: {2}", Environment.NewLine, _Token.Dictionary.Translate("ClientName"), Cell.RoomDay.sClientName);
                        }
                    }
                    // MoreData is dereferenced without a null check below, so any cell with a
                    // positive order id must carry it.
                    CRoomInfo RoomInfo = Cell.RoomDay.MoreData;
                    // Prints the three counts joined by plus signs. For example, 2 adults, 1 child
                    // and 0 infants give "persons: 2 + 1 + 0", with the label translated.
                    WriteOnCell += string.Format("{0}{1}: {2} + {3} + {4}", Environment.NewLine, _Token.Dictionary.Translate("persons"), RoomInfo.iAdults, RoomInfo.iChilds, RoomInfo.iInfants);
                    WriteOnCell += string.Format("{0}{1}: {2}", Environment.NewLine, _Token.Dictionary.Translate("Nights"), RoomInfo.iNights);

                    // The shown check-out date is the day after dtEnd when the range is in order.
                    // For example, dtStart on the 10th and dtEnd on the 12th give a check-out of
                    // the 13th. If dtEnd is before dtStart, dtStart itself is shown.
                    DateTime EndDate = Cell.RoomDay.dtStart;
                    if (Cell.RoomDay.dtStart <= Cell.RoomDay.dtEnd)
                    {
                        EndDate = Cell.RoomDay.dtEnd.AddDays(1);
                    }
                    WriteOnCell += string.Format("{0}{1}: {2}", Environment.NewLine, _Token.Dictionary.Translate("dtCheckOut"), EndDate.ToShortDateString());

                    // The outer test only lets the block run when at least one remark exists. Each
                    // remark then gets its own line, and both can appear.
                    if (!string.IsNullOrEmpty(RoomInfo.sRemark) || !string.IsNullOrEmpty(RoomInfo.sOperationRemark))
                    {
                        if (!string.IsNullOrEmpty(RoomInfo.sRemark))
                        {
                            // The room remark is printed as stored, with a two-word translated
                            // label.
                            WriteOnCell += string.Format("{0}{1} {2}: {3}", Environment.NewLine, _Token.Dictionary.Translate("Room"), _Token.Dictionary.Translate("Remark"), RoomInfo.sRemark);
                        }
                        if (!string.IsNullOrEmpty(RoomInfo.sOperationRemark))
                        {
                            // The operation remark is trimmed before printing, so leading or
                            // trailing whitespace in it does not show up.
                            WriteOnCell += string.Format("{0}{1}: {2}", Environment.NewLine, _Token.Dictionary.Translate("operation"), RoomInfo.sOperationRemark.Trim());
                        }
                    }
                    // Each of the four early/late lines needs both its flag on the cell and a
                    // non-empty time string. A flag with no stored time adds nothing.
                    if (Cell.EarlyCheckIn == true)
                        if (!string.IsNullOrEmpty(RoomInfo.sCheckInTime))
                        {
                            WriteOnCell += string.Format("{0}{1}: {2}", Environment.NewLine, _Token.Dictionary.Translate("EarlyCheckIn"), RoomInfo.sCheckInTime);
                        }
                    if (Cell.LateCheckOut == true)
                        if (!string.IsNullOrEmpty(RoomInfo.sCheckOutTime))
                        {
                            WriteOnCell += string.Format("{0}{1}: {2}", Environment.NewLine, _Token.Dictionary.Translate("LateCheckOut"), RoomInfo.sCheckOutTime);
                        }
                    // Both the early and the late check-in lines read sCheckInTime, and both
                    // check-out lines read sCheckOutTime. If two flags of the same kind are set,
                    // the same time is printed twice under different labels.
                    if (Cell.LateCheckIn == true)
                        if (!string.IsNullOrEmpty(RoomInfo.sCheckInTime))
                        {
                            WriteOnCell += string.Format("{0}{1}: {2}", Environment.NewLine, _Token.Dictionary.Translate("LateCheckIn"), RoomInfo.sCheckInTime);
                        }

                    if (Cell.EarlyCheckOut == true)
                        if (!string.IsNullOrEmpty(RoomInfo.sCheckOutTime))
                        {
                            WriteOnCell += string.Format("{0}{1}: {2}", Environment.NewLine, _Token.Dictionary.Translate("EarlyCheckOut"), RoomInfo.sCheckOutTime);
                        }
                }
                else
                {
                    // Produces "label - id - name". The id is printed as stored, such as 0, and a
                    // missing name leaves the line ending in "- ".
                    WriteOnCell = string.Format("{0} - {1} - {2}", _Token.Dictionary.Translate("OOO"), Cell.RoomDay.iOrderId, string.IsNullOrEmpty(Cell.RoomDay.sClientName) ? string.Empty : Cell.RoomDay.sClientName);
                }
            }
            else
            {
                // For cells where bVacancy is false, only this single translated word is returned,
                // with no reservation details.
                WriteOnCell = _Token.Dictionary.Translate("order");
            }
            return WriteOnCell;
        }

        /// <summary>
        /// Writes an inline style string to Cell.Style and returns the same cell. When bVacancy is
        /// true and EchResGetColor is false, no branch sets the string, so Style becomes empty.
        /// When bVacancy is true and the flag is set, the id is reduced to a two-character key that
        /// picks a background image and text colour. When bVacancy is false, it writes a
        /// transparent style, or a light blue one for today's date.
        /// </summary>
        private EzCell CellStyle(EzCell Cell, bool EchResGetColor)
        {
            string CellStyle = string.Empty;
            if (Cell.RoomDay.bVacancy)
            {
                if (EchResGetColor)
                {
                    // All cells of one reservation share its order id, so they get the same style.
                    // Cells with no positive order id fall back to the cell's own ItemId.
                    string Color = Cell.RoomDay.iOrderId > 0 ? Cell.RoomDay.iOrderId.ToString() : Cell.ItemId.ToString();
                    // Keeps only the last two digits. For example, 1234 becomes "34", and 100
                    // becomes "00".
                    if (Color.Length > 2) { Color = Color.Substring(Color.Length - 2); }
                    // Values above 50 are shifted down by 50, which folds the keys into the 00–50
                    // range of the switch. For example, "87" becomes 37 and "51" becomes 1. A
                    // value of exactly 50 stays 50.
                    if (Convert.ToInt32(Color) > 50)
                    {
                        // After subtracting 50, a one-digit result such as 1 is left as "1". The
                        // padding step below turns it back into the two-character key "01".
                        Color = (Convert.ToInt32(Color) - 50).ToString();
                    }
                    // Left-pads single digits so they match the two-character case labels. For
                    // example, an order id of 7 gives "7", which becomes "07".
                    if (Color.Length == 1)
                    {
                        Color = "0" + Color;
                    }

                    CellStyle = "color:white;background-image:url(" + ToImageSrc("BK_01.png") + ");background-repeat:repeat;background-color1:red;cursor:pointer;border:1px solid black";

                    // Each case sets a text colour, a repeating background image, a pointer cursor
                    // and a black border. Several images are used by more than one key, such as
                    // BK_15 for "05", "13" and "15", so different ids can look alike. The default
                    // arm is reached only when the key matches no label, for example ItemId -5,
                    // which stays "-5".
                    switch (Color)
                    {
                        case "00": CellStyle = "color:white;background-image:url(" + ToImageSrc("BK_02.png") + ");background-repeat:repeat;background-color1:#FF5050;cursor:pointer;border:1px solid black"; break;
                        case "01": CellStyle = "color:white;background-image:url(" + ToImageSrc("BK_03.png") + ");background-repeat:repeat;background-color1:#903C39;cursor:pointer;border:1px solid black"; break;
                        case "02": CellStyle = "color:black;background-image:url(" + ToImageSrc("BK_24.png") + ");background-repeat:repeat;background-color1:#758C48;cursor:pointer;border:1px solid black"; break;
                        case "03": CellStyle = "color:white;background-image:url(" + ToImageSrc("BK_05.png") + ");background-repeat:repeat;background-color1:#456287;cursor:pointer;border:1px solid black"; break;
                        case "04": CellStyle = "color:black;background-image:url(" + ToImageSrc("BK_06.png") + ");background-repeat:repeat;background-color1:#3B8194;cursor:pointer;border:1px solid black"; break;
                        case "05": CellStyle = "color:black;background-image:url(" + ToImageSrc("BK_15.png") + ");background-repeat:repeat;background-color1:#BA1419;cursor:pointer;border:1px solid black"; break;
                        case "06": CellStyle = "color:black;background-image:url(" + ToImageSrc("BK_08.png") + ");background-repeat:repeat;background-color1:silver;cursor:pointer;border:1px solid black"; break;
                        case "07": CellStyle = "color:black;background-image:url(" + ToImageSrc("BK_09.png") + ");background-repeat:repeat;background-color1:#6F3198;cursor:pointer;border:1px solid black;"; break;
                        case "08": CellStyle = "color:black;background-image:url(" + ToImageSrc("BK_10.png") + ");background-repeat:repeat;background-color1:#0094FF;cursor:pointer;border:1px solid black"; break;
                        case "09": CellStyle = "color:white;background-image:url(" + ToImageSrc("BK_11.png") + ");background-repeat:repeat;background-color1:#FF6A00;cursor:pointer;border:1px solid black"; break;
                        case "10": CellStyle = "color:white;background-image:url(" + ToImageSrc("BK_12.png") + ");background-repeat:repeat;background-color1:#22B14C;cursor:pointer;border:1px solid black"; break;
                        case "11": CellStyle = "color:white;background-image:url(" + ToImageSrc("BK_13.png") + ");background-repeat:repeat;background-color1:#F59D56;cursor:pointer;border:1px solid black"; break;
                        case "12": CellStyle = "color:white;background-image:url(" + ToImageSrc("BK_14.png") + ");background-repeat:repeat;background-color1:#8066A0;cursor:pointer;border:1px solid black"; break;
                        case "13": CellStyle = "color:white;background-image:url(" + ToImageSrc("BK_15.png") + ");background-repeat:repeat;background-color1:#9DBB61;cursor:pointer;border:1px solid black"; break;
                        case "14": CellStyle = "color:white;background-image:url(" + ToImageSrc("BK_16.png") + ");background-repeat:repeat;background-color1:#C0504D;cursor:pointer;border:1px solid black"; break;
                        case "15": CellStyle = "color:white;background-image:url(" + ToImageSrc("BK_15.png") + ");background-repeat:repeat;background-color1:#5C83B4;cursor:pointer;border:1px solid black"; break;
                        case "16": CellStyle = "color:white;background-image:url(" + ToImageSrc("BK_16.png") + ");background-repeat:repeat;background-color1:#1F497D;cursor:pointer;border:1px solid black"; break;
                        case "17": CellStyle = "color:white;background-image:url(" + ToImageSrc("BK_17.png") + ");background-repeat:repeat;background-color1:#4800FF;cursor:pointer;border:1px solid black"; break;
                        case "18": CellStyle = "color:black;background-image:url(" + ToImageSrc("BK_18.png") + ");background-repeat:repeat;background-color1:#FF006E;cursor:pointer;border:1px solid black"; break;
                        case "19": CellStyle = "color:white;background-image:url(" + ToImageSrc("BK_19.png") + ");background-repeat:repeat;background-color1:#B200FF;cursor:pointer;border:1px solid black"; break;
                        case "20": CellStyle = "color:white;background-image:url(" + ToImageSrc("BK_20.png") + ");background-repeat:repeat;background-color1:#22B14C;cursor:pointer;border:1px solid black"; break;
                        case "21": CellStyle = "color:black;background-image:url(" + ToImageSrc("BK_21.png") + ");background-repeat:repeat;background-color1:#DFE5ED;cursor:pointer;border:1px solid black"; break;
                        case "22": CellStyle = "color:black;background-image:url(" + ToImageSrc("BK_22.png") + ");background-repeat:repeat;background-color1:#00FFFF;cursor:pointer;border:1px solid black"; break;
                        case "23": CellStyle = "color:black;background-image:url(" + ToImageSrc("BK_23.png") + ");background-repeat:repeat;background-color1:#FF00DC;cursor:pointer;border:1px solid black"; break;
                        case "24": CellStyle = "color:black;background-image:url(" + ToImageSrc("BK_04.png") + ");background-repeat:repeat;background-color1:#FCE6D4;cursor:pointer;border:1px solid black"; break;
                        case "25": CellStyle = "color:white;background-image:url(" + ToImageSrc("BK_25.png") + ");background-repeat:repeat;background-color1:#D1EAF0;cursor:pointer;border:1px solid black"; break;
                        case "26": CellStyle = "color:white;background-image:url(" + ToImageSrc("BK_26.png") + ");background-repeat:repeat;background-color1:#DFDBE7;cursor:pointer;border:1px solid black"; break;
                        case "27": CellStyle = "color:white;background-image:url(" + ToImageSrc("BK_27.png") + ");background-repeat:repeat;background-color1:#FF0000;cursor:pointer;border:1px solid black"; break;
                        case "28": CellStyle = "color:black;background-image:url(" + ToImageSrc("BK_28.png") + ");background-repeat:repeat;background-color1:#EFD3D2;cursor:pointer;border:1px solid black"; break;
                        case "29": CellStyle = "color:black;background-image:url(" + ToImageSrc("BK_29.png") + ");background-repeat:repeat;background-color1:#D6DFEC;cursor:pointer;border:1px solid black"; break;
                        case "30": CellStyle = "color:white;background-image:url(" + ToImageSrc("BK_30.png") + ");background-repeat:repeat;background-color1:#F9CDAA;cursor:pointer;border:1px solid black"; break;
                        case "31": CellStyle = "color:white;background-image:url(" + ToImageSrc("BK_31.png") + ");background-repeat:repeat;background-color1:#2F3650;cursor:pointer;border:1px solid black"; break;
                        case "32": CellStyle = "color:white;background-image:url(" + ToImageSrc("BK_32.png") + ");background-repeat:repeat;background-color1:#0072BC;cursor:pointer;border:1px solid black"; break;
                        case "33": CellStyle = "color:white;background-image:url(" + ToImageSrc("BK_33.png") + ");background-repeat:repeat;background-color1:#22B14C;cursor:pointer;border:1px solid black"; break;
                        case "34": CellStyle = "color:white;background-image:url(" + ToImageSrc("BK_34.png") + ");background-repeat:repeat;background-color1:#A7DA4E;cursor:pointer;border:1px solid black"; break;
                        case "35": CellStyle = "color:black;background-image:url(" + ToImageSrc("BK_35.png") + ");background-repeat:repeat;background-color1:#FFF200;cursor:pointer;border:1px solid black"; break;
                        case "36": CellStyle = "color:black;background-image:url(" + ToImageSrc("BK_36.png") + ");background-repeat:repeat;background-color1:#FFC20E;cursor:pointer;border:1px solid black"; break;
                        case "37": CellStyle = "color:white;background-image:url(" + ToImageSrc("BK_43.png") + ");background-repeat:repeat;background-color1:#FF3399;cursor:pointer;border:1px solid black"; break;
                        case "38": CellStyle = "color:black;background-image:url(" + ToImageSrc("BK_38.png") + ");background-repeat:repeat;background-color1:#BA1419;cursor:pointer;border:1px solid black"; break;
                        case "39": CellStyle = "color:black;background-image:url(" + ToImageSrc("BK_39.png") + ");background-repeat:repeat;background-color1:#fcfda4;cursor:pointer;border:1px solid black"; break;
                        case "40": CellStyle = "color:white;background-image:url(" + ToImageSrc("BK_40.png") + ");background-repeat:repeat;background-color1:#22B14C;cursor:pointer;border:1px solid black"; break;
                        case "41": CellStyle = "color:white;background-image:url(" + ToImageSrc("BK_41.png") + ");background-repeat:repeat;background-color1:#A4D5E2;cursor:pointer;border:1px solid black"; break;
                        case "42": CellStyle = "color:white; background-image:url(" + ToImageSrc("BK_42.png") + ");background-repeat:repeat;background-color1:#BFB2CF;cursor:pointer;border:1px solid black"; break;
                        case "43": CellStyle = "color:white; background-image:url(" + ToImageSrc("BK_37.png") + ");background-repeat:repeat;background-color1:#CDDCAF;cursor:pointer;border:1px solid black"; break;
                        case "44": CellStyle = "color:black;background-image:url(" + ToImageSrc("BK_44.png") + ");background-repeat:repeat;background-color1:#DFA7A5;cursor:pointer;border:1px solid black"; break;
                        case "45": CellStyle = "color:white;background-image:url(" + ToImageSrc("BK_45.png") + ");background-repeat:repeat;background-color1:#ADC0D9;cursor:pointer;border:1px solid black"; break;
                        case "46": CellStyle = "color:black;background-image:url(" + ToImageSrc("BK_46.png") + ");background-repeat:repeat;background-color1:#8EA3BD;cursor:pointer;border:1px solid black"; break;
                        case "47": CellStyle = "color:black;background-image:url(" + ToImageSrc("BK_47.png") + ");background-repeat:repeat;background-color1:#A29D96;cursor:pointer;border:1px solid black"; break;
                        case "48": CellStyle = "color:black;background-image:url(" + ToImageSrc("BK_48.png") + ");background-repeat:repeat;background-color1:#727272;cursor:pointer;border:1px solid black"; break;
                        case "49": CellStyle = "color:black;background-image:url(" + ToImageSrc("BK_49.png") + ");background-repeat:repeat;background-color1:#BFBFBF;cursor:pointer;border:1px solid black"; break;
                        case "50": CellStyle = "color:black;background-image:url(" + ToImageSrc("BK_50.png") + ");background-repeat:repeat;background-color1:#7A4E2B;cursor:pointer;border:1px solid black"; break;
                        default: CellStyle = "background-color:black;"; break;
                    }
                }
            }
            else
            {
                // This branch applies when bVacancy is false. It gives a transparent background
                // with a pointer cursor.
                CellStyle = "background-color:transparent;cursor:pointer;";
                // Both dates are compared as short-date strings in the current culture, so only
                // the calendar day matters and the time of day is ignored. A cell dated today gets
                // the light blue background instead.
                if (Cell.Date.ToShortDateString() == DateTime.Now.ToShortDateString())
                    CellStyle = "background-color000:#E8F1F8;background-color:#E6F4FF;cursor:pointer";
            }

            // The style is written even when it is empty, so any earlier Style value on the cell
            // is always replaced.
            Cell.Style = CellStyle;
            return Cell;
        }

        /// <summary>
        /// Sets Cell.Class only when bVacancy is true. Otherwise the class is left exactly as it
        /// came in.
        /// </summary>
        private EzCell CellClass(EzCell Cell, bool RoomBoard_CellDblHeight)
        {
            if (Cell.RoomDay.bVacancy)
            {
                if (Cell.RoomDay.iOrderId > 0)
                {
                    // The flag picks a Tall or Short prefix, and the room status number is
                    // appended. For example, status 3 with the flag on gives
                    // "TallBoardCell_Status_3".
                    if (RoomBoard_CellDblHeight)
                    {
                        Cell.Class = string.Format("TallBoardCell_Status_{0}", Cell.RoomDay.MoreData.iRoomStatus);
                    }
                    else
                    {
                        Cell.Class = string.Format("ShortBoardCell_Status_{0}", Cell.RoomDay.MoreData.iRoomStatus);
                    }
                }
                else
                {
                    // Cells with no positive order id get one fixed class, whatever their room
                    // status.
                    Cell.Class = "BoardCell_OOO";
                }
            }
            return Cell;
        }

        /// <summary>
        /// Acts only on cells where bVacancy is true and only in the Monthly period mode. It sets
        /// FirstDivStyle and, if ShowImgsOnMonthly is on, appends small marker images to
        /// Cell.FirstDiv. The images are appended in the order the checks appear below, which is
        /// the order they end up in the collection. With ShowImgsOnMonthly off, the style is still
        /// set but no images are added.
        /// </summary>
        private EzCell CellFirstDiv(EzCell Cell, bool ShowImgsOnMonthly)
        {
            if (Cell.RoomDay.bVacancy)
            {
                if (_ePeriodMode == EldeTro.ePeriod_t.Monthly)
                {
                    // Text is aligned right when the language is eLang_t.Heb and left for every
                    // other language.
                    Cell.FirstDivStyle = _Token.eLang == eLang_t.Heb ? "text-align:right" : "text-align:left";

                    // When iOTH_HU equals 2, this style replaces the whole alignment style set
                    // just above rather than adding to it.
                    if (Cell.RoomDay.MoreData.iOTH_HU == 2)
                        Cell.FirstDivStyle = "border:3px solid yellow;background-color:yellow";


                    // DateTime equality compares the time of day as well, so this marker appears
                    // only when Cell.Date matches dtStart exactly.
                    if (Cell.Date == Cell.RoomDay.dtStart)
                    {
                        if (ShowImgsOnMonthly)
                        {
                            var Img = webBrowser2.Document.CreateElement("Img");
                            Img.SetAttribute("src", ToImageSrc("Talia/TinyMarks_CheckIn2.png"));
                            Img.SetAttribute("title", _Token.Dictionary.Translate("checkin"));
                            Cell.FirstDiv.Add(Img);
                        }
                    }

                    // A room id of 0 adds a marker whose tooltip uses the "RoomNotChosen" text.
                    if (Cell.RoomDay.MoreData.iRoomId == 0)
                    {
                        if (ShowImgsOnMonthly)
                        {
                            var Img = webBrowser2.Document.CreateElement("Img");
                            // The element is added to FirstDiv before its attributes are set.
                            // Because the same element reference is changed afterwards, the
                            // attributes still end up on the added image.
                            Cell.FirstDiv.Add(Img);
                            Img.SetAttribute("src", ToImageSrc("Talia/TinyMark_NotBlocked.png"));
                            Img.SetAttribute("title", _Token.Dictionary.Translate("RoomNotChosen"));
                        }
                    }


                    // Applies on the first or last day of the stay when EarlyCheckIn is set. It
                    // always uses the early check-in image, and its title may be replaced below.
                    if (Cell.Date == Cell.RoomDay.dtEnd || Cell.Date == Cell.RoomDay.dtStart)
                        if (Cell.EarlyCheckIn)
                        {
                            if (ShowImgsOnMonthly)
                            {
                                var Img = webBrowser2.Document.CreateElement("Img");
                                Cell.FirstDiv.Add(Img);
                                Img.SetAttribute("src", ToImageSrc("Talia/TinyMark_EarlyCheckIn.png"));
                                Img.SetAttribute("title", _Token.Dictionary.Translate("EarlyCheckIn"));

                                // On a one-day stay where dtStart and dtEnd both equal Cell.Date
                                // and LateCheckOut is also set, the title combines both texts.
                                // Otherwise, on the end day with LateCheckOut set, the title
                                // becomes LateCheckOut only.
                                if (Cell.LateCheckOut && Cell.EarlyCheckIn && (Cell.RoomDay.dtEnd == Cell.Date && Cell.RoomDay.dtStart == Cell.Date))
                                {
                                    Img.SetAttribute("title", string.Format("{0} + {1}", _Token.Dictionary.Translate("LateCheckOut"), _Token.Dictionary.Translate("EarlyCheckIn$")));
                                }
                                else if (Cell.LateCheckOut && (Cell.RoomDay.dtEnd == Cell.Date))
                                {
                                    Img.SetAttribute("title", _Token.Dictionary.Translate("LateCheckOut"));
                                }
                            }
                        }


                    // Because && binds tighter than ||, this reads as (end day and EarlyCheckOut)
                    // or (start day and LateCheckIn). It reuses the early check-in image.
                    if (Cell.RoomDay.dtEnd == Cell.Date && Cell.EarlyCheckOut || Cell.RoomDay.dtStart == Cell.Date && Cell.LateCheckIn)
                    {
                        if (ShowImgsOnMonthly)
                        {
                            var Img = webBrowser2.Document.CreateElement("Img");
                            Cell.FirstDiv.Add(Img);
                            Img.SetAttribute("src", ToImageSrc("Talia/TinyMark_EarlyCheckIn.png"));
                            Img.SetAttribute("title", _Token.Dictionary.Translate("LateCheckIn"));
                            // The LateCheckIn title is replaced whenever EarlyCheckOut is set,
                            // even if the start-day LateCheckIn test is what matched. For example,
                            // a one-day stay with both flags ends up titled EarlyCheckOut.
                            if (Cell.EarlyCheckOut)
                            {
                                Img.SetAttribute("title", _Token.Dictionary.Translate("EarlyCheckOut"));
                            }
                        }
                    }
                    if (Cell.RoomDay.MoreData.bInternetRes)
                    {
                        if (ShowImgsOnMonthly)
                        {
                            var Img = webBrowser2.Document.CreateElement("Img");
                            Cell.FirstDiv.Add(Img);
                            Img.SetAttribute("src", ToImageSrc("Talia/TinyMarks_Internet.png"));
                            Img.SetAttribute("title", string.Format("{0} - {1}", _Token.Dictionary.Translate("Internet"), _Token.Dictionary.Translate("NewReservation")));
                        }
                    }

                    // Flag bits 128, 2 and 4 are tested in that order as one else-if chain, so at
                    // most one of these three guest markers is added. When bit 128 is set, the
                    // blue marker wins even if bits 2 or 4 are also set.
                    if ((Cell.RoomDay.MoreData.iFlag & 128) != 0)
                    {
                        if (ShowImgsOnMonthly)
                        {
                            var Img = webBrowser2.Document.CreateElement("Img");
                            Cell.FirstDiv.Add(Img);
                            Img.SetAttribute("src", ToImageSrc("Talia/TinyMark_V_Blue.png"));
                            Img.SetAttribute("title", string.Format("{0} - {1}", _Token.Dictionary.Translate("guest"), _Token.Dictionary.Translate("arrival confirmation")));
                        }
                    }
                    else if ((Cell.RoomDay.MoreData.iFlag & 2) != 0)
                    {
                        if (ShowImgsOnMonthly)
                        {
                            var Img = webBrowser2.Document.CreateElement("Img");
                            Cell.FirstDiv.Add(Img);
                            Img.SetAttribute("src", ToImageSrc("Talia/TinyMark_V_Orange.png"));
                            Img.SetAttribute("title", string.Format("{0} - {1} {2}", _Token.Dictionary.Translate("guest"), _Token.Dictionary.Translate("not"), _Token.Dictionary.Translate("confirmed")));
                        }
                    }
                    else if ((Cell.RoomDay.MoreData.iFlag & 4) != 0)
                    {
                        if (ShowImgsOnMonthly)
                        {
                            var Img = webBrowser2.Document.CreateElement("Img");
                            Cell.FirstDiv.Add(Img);
                            Img.SetAttribute("src", ToImageSrc("Talia/TinyMark_V_Green.png"));
                            Img.SetAttribute("title", string.Format("{0} - {1}", _Token.Dictionary.Translate("guest"), _Token.Dictionary.Translate("confirmed")));
                        }
                    }

                    // Bit 256 is tested on its own, outside the chain above, so it can add a
                    // second blue image next to any guest marker. This image gets no title.
                    if ((Cell.RoomDay.MoreData.iFlag & 256) == 256)
                    {
                        if (ShowImgsOnMonthly)
                        {
                            var Img = webBrowser2.Document.CreateElement("Img");
                            Cell.FirstDiv.Add(Img);
                            Img.SetAttribute("src", ToImageSrc("Talia/TinyMark_V_Blue.png"));
                        }
                    }

                    // A room with bRoomBlock set gets a lock marker whose title pairs the
                    // translated "room" and "locked" texts.
                    if (Cell.RoomDay.MoreData.bRoomBlock)
                    {
                        if (ShowImgsOnMonthly)
                        {
                            var Img = webBrowser2.Document.CreateElement("Img");
                            Cell.FirstDiv.Add(Img);
                            Img.SetAttribute("src", ToImageSrc("Talia/TinyMarks_RoomBlock.png"));
                            Img.SetAttribute("title", string.Format("{0} - {1}", _Token.Dictionary.Translate("room"), _Token.Dictionary.Translate("locked")));
                        }
                    }
                }
            }
            // The same cell instance is returned, whether or not any image or style was added.
            return Cell;
        }
    }
}
