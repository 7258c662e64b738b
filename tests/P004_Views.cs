/*
 * Loads every .xsl file in the repository's XmlXsl folder and compiles each one with
 * XslCompiledTransform. Each file is run over the sample XML its row in Cases gives, or over
 * DataSet with "Row;1" when no row names it. The output text must then hold every id listed after
 * the XML. The same loop scans each XSL's source text for '~' and for any '$' that does not close
 * a $key$ pair. After the loop, the toolbar and order-form pages in the sibling Scripts folder are
 * searched for the element ids and script function names the program looks up.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// The views shipped in 004_MidaLia/XmlXsl: every XSL compiles, transforms XML of its caller's shape and
    /// gives the element ids its form reads.
    /// </summary>
    public class P004_Views
    {
        /// <summary>
        /// Two Table rows with client ids 7 and 8. This is the input of several listed cases and of
        /// every file missing from Cases.
        /// </summary>
        const string DataSet = "<NewDataSet><Table><iClientId>7</iClientId><sName>Dana</sName></Table><Table><iClientId>8</iClientId><sName>Tal</sName></Table></NewDataSet>";

        /// <summary>
        /// One board row with a single filled cell at Row 2, Col 3. Both matrix views are expected
        /// to turn it into the id divBoardCell;2;3.
        /// </summary>
        const string Board = "<SpaBoardXml><dtDate>01/01/2026</dtDate><XmlBoard><Rows><XmlRow><Header>R</Header><Cols><XmlCol><ColSpan>1</ColSpan><Row>2</Row><Col>3</Col><Filled>true</Filled><Guest>g</Guest></XmlCol></Cols></XmlRow></Rows></XmlBoard></SpaBoardXml>";
        /// <summary>
        /// One session whose DateAsString is 01012026, the value both timing lists are expected to
        /// put into trSession;01012026.
        /// </summary>
        const string Timings = "<SpaTimings><Timings><Activity><Guest>g</Guest><DateAsString>01012026</DateAsString><StartTimeAsString>10:00</StartTimeAsString><Treat><Desc>t</Desc></Treat></Activity></Timings></SpaTimings>";

        /// <summary>XSL name, the XML its caller builds, the ids its form reads (a name not listed takes DataSet and "Row;1").</summary>
        static readonly string[][] Cases =
        {
            new[] { "SettingsTbl.xsl", "<NewDataSet><sTitle>Users</sTitle><bDelete>1</bDelete><sResult></sResult><Col><sName>iUserId</sName><sCaption>iUserId</sCaption></Col><Col><sName>sUserName</sName><sCaption>sUserName</sCaption></Col><Col><sName>bActive</sName><sCaption>bActive</sCaption></Col><Row><iRow>0</iRow><Cell><sCol>iUserId</sCol><sValue>1</sValue><bReadOnly>1</bReadOnly><bCheck>0</bCheck></Cell><Cell><sCol>sUserName</sCol><sValue>dana</sValue><bReadOnly>0</bReadOnly><bCheck>0</bCheck></Cell><Cell><sCol>bActive</sCol><sValue>True</sValue><bReadOnly>0</bReadOnly><bCheck>1</bCheck></Cell></Row><Row><iRow>1</iRow><Cell><sCol>iUserId</sCol><sValue>2</sValue><bReadOnly>1</bReadOnly><bCheck>0</bCheck></Cell><Cell><sCol>sUserName</sCol><sValue>avi</sValue><bReadOnly>0</bReadOnly><bCheck>0</bCheck></Cell><Cell><sCol>bActive</sCol><sValue>False</sValue><bReadOnly>0</bReadOnly><bCheck>1</bCheck></Cell></Row><Button><sId>btNew</sId><sCaption>New</sCaption></Button><Button><sId>btUpdate</sId><sCaption>Update</sCaption></Button><Button><sId>btClose</sId><sCaption>Close</sCaption></Button></NewDataSet>",
                "1;iUserId", "1;sUserName", "1;bActive", "btDelete;1", "btNew", "btUpdate", "btClose" },
            new[] { "ResNightsPrice.xsl", "<Nights bChangePrice=\"1\" bHidePersonsAndPrice=\"0\"><Night><iIndex>0</iIndex><dtDate>01/01/2026</dtDate><iAdults>2</iAdults><iChilds>0</iChilds><iInfants>0</iInfants><cPrice>100.00</cPrice></Night><Night><iIndex>1</iIndex><dtDate>02/01/2026</dtDate><iAdults>2</iAdults><iChilds>1</iChilds><iInfants>0</iInfants><cPrice>120.00</cPrice></Night></Nights>",
                "ddlAdults;1", "ddlChilds;1", "ddlInfants;1", "cPrice;1", "btUpdate", "btReset", "btCancel" },
            new[] { "MealsTimingSet.xsl", "<NewDataSet><bResExtra>0</bResExtra><Line><iIndex>0</iIndex><dtDate>01/01/2026</dtDate><sDay>a</sDay><iAdults>2</iAdults><iChilds>1</iChilds></Line><Line><iIndex>1</iIndex><dtDate>02/01/2026</dtDate><sDay>b</sDay><iAdults>2</iAdults><iChilds>1</iChilds></Line></NewDataSet>",
                "chkAll", "chk;1", "lblDate;1", "lblWeekDay;1", "btDate;1", "ddliAdults;1", "ddliChilds;1", "ddliSeat;1" },
            new[] { "BoardBaseSeats.xsl", "<NewDataSet><iRooms>2</iRooms><Line><iAdults>2</iAdults><iChilds>0</iChilds></Line><Rooms><Line><iSerialNo>1</iSerialNo><iIndex>0</iIndex><iAdults>2</iAdults><iChilds>0</iChilds></Line><Line><iSerialNo>2</iSerialNo><iIndex>1</iIndex><iAdults>1</iAdults><iChilds>0</iChilds></Line></Rooms><Total><Meal><iMeal>3</iMeal><Seat><iIndex>2</iIndex><sStartTime>19:00</sStartTime><iMaxQty>40</iMaxQty><iOcc>3</iOcc></Seat></Meal></Total></NewDataSet>",
                "ddliSeat;3", "ddliSeat_1;3", "ddliSeat_0;1", "Total3;2" },
            new[] { "ActvTreatsList.xsl", "<NewDataSet><Table><iCounter>0</iCounter><iTreatId>4</iTreatId><sDesc>x</sDesc></Table><Table><iCounter>1</iCounter><iTreatId>5</iTreatId><sDesc>y</sDesc></Table></NewDataSet>",
                "chk;0", "chk;1" },
            new[] { "MealsPlan.xsl", "<root><MealsList><Meals><Meal>B</Meal><iMealIndex>0</iMealIndex><iMealCode>1</iMealCode></Meals></MealsList><Day><dtDate>01/01/2026</dtDate><sDayWeek>a</sDayWeek><iIndex>2</iIndex><Meal><bValue>True</bValue><iMealIndex>0</iMealIndex></Meal></Day></root>",
                "MealHeader;0", "dtDate;2", "chkMeal;2;0" },
            new[] { "CalendarRooms_Header.xsl", "<NewDataSet><ePeriod>1</ePeriod><SubItems><SubItem><iSubItemId>3</iSubItemId><sSubItemName>Suite</sSubItemName></SubItem></SubItems><RoomsGroup><RoomGroup><iRoomGroup>1</iRoomGroup><sRoomGroupName>A</sRoomGroupName></RoomGroup></RoomsGroup><Day><D>01/01</D><DATE>01/01/2026</DATE><WD>a</WD></Day></NewDataSet>",
                "ddlSubItemId", "ddlRoomsGroup", "ddlPeriodMode", "btFindSI", "btFindRoomsGroup", "btFilter", "HeaderGuest", "HeaderDay;01/01/2026", "GDateButtons", "ActionBtns" },
            new[] { "CalendarRooms_HeaderCleanings.xsl", "<NewDataSet><Day><D>01/01</D><DATE>01/01/2026</DATE><WD>a</WD></Day></NewDataSet>",
                "ddlPeriodMode", "HeaderGuest", "HeaderDay;01/01/2026" },
            new[] { "CalendarRooms_2.xsl", "<NewDataSet><bCleaningMode>1</bCleaningMode><ddlCleanType><iValue>1</iValue><sValue>Full</sValue></ddlCleanType><Room><iItemId>1</iItemId><iRoomId>12</iRoomId><sName>12</sName><Day><CellKey>1_12_0_0_0_0_</CellKey></Day><Day><CellKey>1_12_1_0_0_0_</CellKey></Day></Room></NewDataSet>",
                "divResButtons", "btReservationForm", "btCheckOut", "1_12_1_0_0_0_", "ddlCleanType_12", "chkActiveClean_12", "lbldCleanTime_12", "lblSumCleanTime", "NoRmKey[1]" },
            new[] { "CalendarRooms_NonRoom.xsl", "<NewDataSet><Room><iItemId>1</iItemId><sName>x</sName><Day><iOrderId>9</iOrderId></Day></Room></NewDataSet>",
                "divNonRoom", "NonRoom;1;0" },
            new[] { "ImportCoupons.xsl", DataSet, "lblHeader", "Coupons" },
            new[] { "CouponRecieving.xsl", "<CouponRecieving><CouponTypes><CouponType value=\"1~3\">c</CouponType></CouponTypes><Coupon Row=\"0\" iLineId=\"4\" iLineCounter=\"1\" iCouponId=\"1~3\" sCouponNo=\"A\" bCouponRecieved=\"1\" sDesc=\"d\" Qty=\"1\" params=\"\" /><Coupon Row=\"1\" iLineId=\"5\" iLineCounter=\"1\" iCouponId=\"1~3\" sCouponNo=\"B\" bCouponRecieved=\"0\" sDesc=\"e\" Qty=\"2\" params=\"DTS;B\" /></CouponRecieving>",
                "bActive;1", "tbsLineType;1", "ddliCouponId;1", "tbsCouponNo;1", "imgCouponCompany;1", "lblRemark", "btUpdate", "btCancel" },
            new[] { "Selection.xsl", "<NewDataSet><sCaption>c</sCaption><iLang>0</iLang><Header><Col><sValue>h</sValue></Col></Header><Section><Line><Col><iLine>0</iLine><sValue>a</sValue></Col></Line><Line><Col><iLine>1</iLine><sValue>b</sValue></Col></Line></Section></NewDataSet>", "opt;1", "btOpt", "btCancel" },
            new[] { "CashRegister_SelectTable.xsl", "<NewDataSet><bShowFreeTablesOnly>0</bShowFreeTablesOnly><Table><iTableId>4</iTableId><sTableName>T4</sTableName><iDiners>2</iDiners><bSelected>1</bSelected></Table></NewDataSet>", "btTable;4" },
            new[] { "Activities_Matrix.xsl", Board, "divBoardCell;2;3" },
            new[] { "Activities_Matrix_Workers.xsl", Board, "divBoardCell;2;3" },
            new[] { "ActivityTiming_ListNew.xsl", Timings, "trSession;01012026" },
            new[] { "ActivityTiming_ListNewWorkers.xsl", Timings, "trSession;01012026" },
            new[] { "CouponBenefitList.xsl", "<Benefits><Items><XslItem><Item>1</Item><Name>a</Name><Check>0</Check></XslItem><XslItem><Item>1</Item><Name>b</Name><Check>1</Check></XslItem></Items></Benefits>", "check;1" },
            new[] { "CouponBenefitClient.xsl", "<BenefitClient><Rows><ClientRow><Name>n</Name><Value>v</Value></ClientRow></Rows></BenefitClient>", "tblClient" },
            new[] { "ClientList.xsl", "<NewDataSet><Table><iItemId>1</iItemId><iClientId>8</iClientId><sFullName>Dana</sFullName></Table></NewDataSet>", "1;8", "imgMark;1;8" },
            new[] { "ItemCalendar.xsl", "<root><iMonth>1</iMonth><iYear>2026</iYear><week><DayWeek><dtShort>01/01/2026</dtShort><iVacancy>3</iVacancy></DayWeek></week></root>", "Prev", "Next", "Cell;01/01/2026" },
            new[] { "CalendarMonths.xsl", DataSet, "Cell;8" },
            new[] { "ClientGreetingsList.xsl", DataSet, "8" },
            new[] { "ReservationList.xsl", DataSet, "8" },
            new[] { "RoomingList.xsl", "<root><iOrderType>0</iOrderType><bShowPrices>1</bShowPrices><iOrderId>5</iOrderId><SubItemsList><SubItem><iSubItemId>2</iSubItemId><sName>s</sName></SubItem></SubItemsList><Bulk><iBulk>0</iBulk><Room><iLineIndex>1</iLineIndex><iAdults>2</iAdults><iChilds>0</iChilds><iInfants>0</iInfants></Room></Bulk></root>",
                "tdlblOrderId", "BulkHeader;0", "tbsClientNameFilter;0", "ddlSubItemId;0;1", "ddlAdults;0;1", "ddliBoardBase;0;1", "tbcUnitPrice;0;1", "tbcPrice;0;1", "ddlRoomId;0;1", "bStaff;0;1", "tbcDiscount;0;1", "lbliTotalRows;0", "lbliTotalRows;-1",
                "tbsClientName;0;1", "bBlock;0;1", "bNoVat;0;1", "btRemark;0;1", "btOperationRemark;0;1", "tdddlRoomId;0;1" },
            new[] { "DayUseBoard.xsl", "<NewDataSet><dtDate>2026-01-01</dtDate><Line><iSubItemId>1</iSubItemId><iRoomId>102</iRoomId><sDesc>102</sDesc><Cell><iHour>10</iHour><iMinutes>0</iMinutes><iColspan>3</iColspan><bIsEmpty>0</bIsEmpty><iItemId>1</iItemId><iOrderId>12</iOrderId><sClientName>g</sClientName></Cell><Cell><iHour>13</iHour><iMinutes>0</iMinutes><iColspan>1</iColspan><bIsEmpty>1</bIsEmpty></Cell></Line></NewDataSet>", "Prev", "btToday", "Next", "Cell;1;12", "NewDayUse;1;102;13" },
            new[] { "AttractionsBoard.xsl", "<NewDataSet><dtDate>2026-01-01</dtDate><Table><iItemId>1</iItemId><iOrderId>5</iOrderId><iLineType>0</iLineType><sFullName>a</sFullName><iQty>2</iQty><bPaid>true</bPaid></Table></NewDataSet>", "Prev", "Next", "Order;1;5;0" },
            new[] { "ActvAirPortBoard.xsl", "<NewDataSet><sNow>10:00</sNow><Table><sStart>11:00</sStart></Table><Table><sStart>12:00</sStart></Table></NewDataSet>", "lblNow", "Row;1" },
            new[] { "WorkersSchedulerBoard.xsl", "<NewDataSet><root><Workers><iWorkerId>7</iWorkerId><sName>Dana</sName></Workers><Hour><iHour>12</iHour><iMinutes>0</iMinutes></Hour></root><root><Table><dtDate>01/01/2026</dtDate><Hour><bIsEmpty>0</bIsEmpty><iColspan>1</iColspan><iLineId>4</iLineId></Hour></Table></root></NewDataSet>", "ddlWorkers", "Day;0", "Line;4" },
            new[] { "Lockers.xsl", "<NewDataSet><iSelected>1</iSelected><Table><iIndex>0</iIndex><sLocker>1</sLocker></Table><Table><iIndex>1</iIndex><sLocker>2</sLocker></Table></NewDataSet>", "Locker;1", "Action;0", "Action;3" },
            new[] { "Marketing.xsl", "<NewDataSet><iClientId>5</iClientId><Header><iHeaderLineId>3</iHeaderLineId><sFullName>c</sFullName></Header><Line><iHeaderLineId>3</iHeaderLineId><sSummary>s</sSummary></Line></NewDataSet>", "btNew", "Header;3", "btAddLine;3" },
            new[] { "Inquiries.xsl", "<NewDataSet><dtStart>2026-01-01</dtStart><Table><iHeaderLineId>3</iHeaderLineId><sSummary>s</sSummary></Table></NewDataSet>", "Prev", "Next", "Close;3" },
        };

        /// <summary>
        /// A single test covers every file, so the first file that fails stops the checks for the
        /// rest.
        /// </summary>
        [Fact]
        public void EveryShippedXslTransformsItsCallersXmlIntoTheIdsItsFormReads()
        {
            // The path returned must end with a separator, because the Scripts pages are later
            // reached by appending "../Scripts/..." to it.
            string sXslDir = Shared.RepoDir("XmlXsl");
            string[] aFiles = Directory.GetFiles(sXslDir, "*.xsl");
            // A lower bound on the file count keeps a wrong or empty folder from passing with
            // nothing checked.
            Assert.True(aFiles.Length >= 40);
            foreach (string sFile in aFiles)
            {
                string sName = Path.GetFileName(sFile);
                // Array.Find returns null when no row has this file name, and the default then
                // applies. For example, an unlisted Foo.xsl gets { "Foo.xsl", DataSet, "Row;1" }.
                string[] aCase = Array.Find(Cases, c => c[0] == sName) ?? new[] { sName, DataSet, "Row;1" };
                // These two overrides come after the lookup, so they win over the default and over
                // any row in Cases.
                if (sName == "Activities_OneActivity.xsl") aCase = new[] { sName, DataSet, "trSession;1" };
                else if (sName == "CashRegister_ItemsList.xsl") aCase = new[] { sName, DataSet, "Col0;1" };

                // The raw text is kept for the character checks below, while the transform
                // compiles from the file path.
                string sXsl = File.ReadAllText(sFile);
                XslCompiledTransform xsl = new XslCompiledTransform();
                // Load throws on an XSL that does not compile, and that ends the test at this
                // file.
                xsl.Load(sFile);
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(aCase[1]);
                StringWriter sw = new StringWriter();
                // The null argument list passes no XSLT parameters, so every param in a view keeps
                // its default value.
                xsl.Transform(doc, null, sw);
                string sHtml = sw.ToString();
                // Index 0 is the name and index 1 the input, so the ids start at 2. Because the
                // match includes id=" and the closing quote, "Row;1" must be the whole attribute
                // value, not just part of it.
                for (int i = 2; i < aCase.Length; i++)
                    Assert.True(sHtml.Contains("id=\"" + aCase[i] + "\""), sName + " lacks id " + aCase[i]);
                // CWasMisc.TranslateScript reads '~' as a language block: none may stand in a shipped XSL
                Assert.True(sXsl.IndexOf('~') < 0, sName);
                // XslFactory runs CWasMisc.TranslateScript over the XSL: every '$' must pair into a $key$ (no XSL variables)
                Assert.True(System.Text.RegularExpressions.Regex.Replace(sXsl, "\\$[^$<>{}()=\"]*\\$", "").IndexOf('$') < 0, sName + " has a '$' outside a $key$");
            }
            // the toolbars hold every screen id Form1.bt_Click opens
            string sBars = File.ReadAllText(sXslDir + "../Scripts/MainToolBar.htm") + File.ReadAllText(sXslDir + "../Scripts/TopBar.htm");
            // The two pages are joined into one string, so each id may stand in either page.
            foreach (string sId in new[] { "frmReservations", "frmOccupancy", "DayUseBoard", "Reception", "frmStatistics", "frmReports", "frmInvoices", "frmCRM",
                "PlanningBoard", "Marketing", "Restaurant", "Inquiries", "CashRegister", "ActivitiesBoard", "AttractionsBoard", "ActvAirPortBoard",
                "btGroupReservations", "divGroupReservations", "BroupRes_Arrow_Down", "MainDiv", "lblActivitiesBoard", "btNarrow", "Logo", "Help", "ContactUs", "Exit" })
                Assert.True(sBars.Contains("id=\"" + sId + "\""), sId);
            // the order form's page holds the row templates frmOrder copies, the totals it writes and the script functions it calls
            string sOrder = File.ReadAllText(sXslDir + "../Scripts/frmOrder.htm");
            // The x and y in these ids are matched as literal text, just as they stand in the
            // page.
            foreach (string sId in new[] { "tdRegularRes;x", "tblRoomAddsLine;0;0", "ddlSubItems;x", "cPrice;x", "ddlsAdds;x;y", "tbcAdds;x;y", "ddliCurrency", "tbsPrice", "tbcResDiscount", "tbcDiscountPrice", "tbcTotal", "tbsAdvancePayment", "tbcBalance" })
                Assert.True(sOrder.Contains("id=\"" + sId + "\""), "frmOrder.htm " + sId);
            // The search text ends with "(", so "function AddOption(" does not match inside
            // "function AddOption2(", and each of the two needs its own definition.
            foreach (string sFn in new[] { "AddOption", "AddOption2", "ClearDdl", "Show", "Hide", "SubItem_AddRow", "SubItem_DelSpecificRow", "RoomAdds_AddRow" })
                Assert.True(sOrder.Contains("function " + sFn + "("), "frmOrder.htm " + sFn);
        }
    }
}
