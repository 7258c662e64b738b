/*
 * Seeds rows with the Ins helper and drives the data classes the forms hand their work to: rooming
 * list save and read-back, the find-room reservation list, several settings editors, and the
 * department tree. Each check looks at a method's return value, at the rows queried back with SQL,
 * or at a second object loaded from the database. The constructor and Dispose give each test its
 * own offline token, database and temp directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EldeTro;
using EZdb;
using EZdb.MyClassess;
using EZMisc;
using GarbeZa;
using GarbeZa.Forms;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// The rooming list and the settings editors of 008 Forms, on a local database made by
    /// CMdb.Upgrade4. Their pages read the browser's DOM (none under Mono), so each job runs through
    /// the class its handler hands the save to.
    /// </summary>
    public class P008_Forms : IDisposable
    {
        readonly string _sDir = Path.Combine(Path.GetTempPath(), "P008_Forms_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        readonly CInfoToken _Token;
        readonly CMdb _mdb;

        public P008_Forms()
        {
            _Token = new CInfoToken { sDataDir = _sDir, iItemId = 1, iCurrUserId = 3, eAppMode = AppMode.OffLine };
            _mdb = Shared.LocalDb(_Token);
        }

        public void Dispose()
        {
            _mdb.Dispose();
            try { Directory.Delete(_sDir, true); } catch { }
        }

        /// <summary>
        /// Arguments alternate between column name and value, and are forwarded for this test's
        /// database.
        /// </summary>
        void Ins(string sTable, params object[] a)
        {
            Shared.Ins(_mdb, sTable, a);
        }

        [Fact]
        public void RoomingList_LineAssignedToARoomAndAGuest()
        {
            DateTime dt0 = new DateTime(2026, 6, 1);
            Ins("Items", "iItemId", (short)1, "iParentItemId", (short)0, "sName", "Hotel", "iItemType", (short)0);
            Ins("Clients", "iItemId", (short)1, "iClientId", 5, "sFullName", "Group", "bNoVat", false);
            Ins("Orders", "iItemId", (short)1, "iOrderId", 10, "iLineType", (short)0, "iClientId", 5, "iStatus", (short)1, "dtStart", dt0, "dtCreated", dt0, "bPriceWithNoVat", false);
            // Both reservation lines of order 10 start with no room (iRoomId 0) and the same
            // dates.
            for (int i = 1; i <= 2; i++)
                Ins("Reservations", "iItemId", (short)1, "iLineId", i, "iOrderId", 10, "iLineType", (short)0, "iResLineId", (short)i, "iSubItemId", 1, "iRoomId", (short)0,
                    "dtStart", dt0, "dtEnd", dt0.AddDays(2), "iAdults", (short)2, "cPrice", 200m, "cUnitPrice", 200m, "iStatus", (short)1, "iLineStatus", (short)1, "iClientId", 5);

            // What the page's btUpdate does with a line the guest name and room boxes changed.
            CRoomingList List = new CRoomingList();
            Assert.True(List.LoadFromDB(new CDBInterface(_mdb), 1, 10, eOrderLineType_t.Reservation));
            // lstLines[1] is the second line of the first bulk, which the queries below show to be
            // iLineId 2.
            CRoomingListLine Line = List.lstBulks[0].lstLines[1];
            Line.iRoomId = 102;
            Line.sClientName = "Dana Levi";
            // The chained assignment sets both flags. InsUpd is then expected to write the room
            // into Reservations and keep the guest name for the rooming list.
            Line.bResNeedUpdate = Line.bRoomingListNeedUpdate = true;
            Assert.True(List.InsUpd(_Token, _mdb, null));

            Assert.Equal("102", _mdb.ExecuteScaler("select iRoomId from Reservations where iItemId = 1 and iLineId = 2"));
            Assert.Equal("0", _mdb.ExecuteScaler("select iRoomId from Reservations where iItemId = 1 and iLineId = 1"));
            // A second list loaded from the database shows the name was stored, not just held in
            // memory.
            CRoomingList Read = new CRoomingList();
            Assert.True(Read.LoadFromDB(new CDBInterface(_mdb), 1, 10, eOrderLineType_t.Reservation));
            Assert.Equal("Dana Levi", Read.lstBulks[0].lstLines[1].sClientName);
        }

        [Fact]
        public void FindRoom_ListsTheRoomsCheckingInLeavingOrStaying()
        {
            DateTime dt0 = new DateTime(2026, 6, 1);
            Ins("Clients", "iItemId", (short)1, "iClientId", 5, "sFullName", "Dana");
            Ins("Reservations", "iItemId", (short)1, "iLineId", 1, "iOrderId", 10, "iLineType", (short)0, "iResLineId", (short)1, "iRoomId", (short)101,
                "dtStart", dt0, "dtEnd", dt0.AddDays(2), "iStatus", (short)1, "iLineStatus", (short)1, "iClientId", 5);
            CReservationList List = new CReservationList(new System.Windows.Forms.WebBrowser(), _mdb, _Token);

            // The third argument selects the kind of list. With 1 the line is listed on its start
            // date and not a day later. With 2 the client's name appears on its end date. With 3
            // it is listed mid-stay when filtered by client 5 and room 101, and it disappears when
            // the filter value is 11.
            Assert.Contains("<sId>Res;1;10;1</sId>", List.sXml(false, dt0, 1, 0, 0, 0, 0));
            Assert.DoesNotContain("<sId>", List.sXml(false, dt0.AddDays(1), 1, 0, 0, 0, 0));
            Assert.Contains("<sFullName>Dana</sFullName>", List.sXml(false, dt0.AddDays(2), 2, 0, 0, 0, 0));
            Assert.Contains("<sId>Res;1;10;1</sId>", List.sXml(false, dt0.AddDays(1), 3, 0, 5, 101, 0));
            Assert.DoesNotContain("<sId>", List.sXml(false, dt0.AddDays(1), 3, 11, 0, 0, 0));

            // A click on the row keeps the line FindRoom's check-out acts on.
            List.Click("Res;1;10;1");
            Assert.Equal(10, List.iOrderId);
            Assert.Equal((short)1, List.iResLineId);
        }

        [Fact]
        public void SettingsEditors_EachSaveOneRow()
        {
            // ActvTreatTypes: a new treatment gets the item's next id; a second save of it updates.
            CActvTreatType Treat = new CActvTreatType();
            // Clear runs before the fields are set, and the database goes in through the mdb
            // field.
            Treat.Clear();
            Treat.iItemId = 1; Treat.sDesc = "Massage"; Treat.iDeptId = 5; Treat.sColor = "#FF8000"; Treat.mdb = _mdb;
            // The first save returns the new id 1, and the second save returns the same id,
            // showing it was an update.
            Assert.Equal(1L, Treat.InsUpd());
            Treat.sDesc = "Massage 50";
            Assert.Equal(1L, Treat.InsUpd());
            Assert.Equal("1", _mdb.ExecuteScaler("select count(*) from ActvTreatTypes where iItemId = 1"));
            Assert.Equal("Massage 50", _mdb.ExecuteScaler("select sDesc from ActvTreatTypes where iItemId = 1 and iTreatId = 1"));

            // ActivityJoinExtras: a ticked activity joins the extra; unticking removes the link.
            CActivityJoinExtrasLine Join = new CActivityJoinExtrasLine { iActivityItemId = 1, iActivityId = 3, iExtraItemId = 1, iExtraId = 7, _mdb = _mdb };
            // Ins writes the link with bStatus 1.
            Assert.True(Join.Ins());
            Assert.Equal("1", _mdb.ExecuteScaler("select count(*) from ActivitiesJoinExtras where iExtraItemId = 1 and iExtraId = 7 and iActivityId = 3 and bStatus = 1"));
            // Del removes the row outright, leaving the table empty rather than holding an
            // inactive row.
            Assert.True(Join.Del());
            Assert.Equal("0", _mdb.ExecuteScaler("select count(*) from ActivitiesJoinExtras"));

            // ActivitiesTypes: the row the editor fills from its page.
            CActivityType Type = new CActivityType();
            Type.Clear();
            Type.iItemId = 1; Type.sDesc = "Pool"; Type.iQty = 4; Type.mdb = _mdb;
            // Only a positive return is required from this InsUpd.
            Assert.True(Type.InsUpd() > 0);
            Assert.Equal("Pool", _mdb.ExecuteScaler("select sDesc from ActivitiesTypes where iItemId = 1"));

            // frmDept: a new department gets the first free id from 10 up.
            Assert.Equal(10, new CalvoNix.CExtraDeptLine { sDesc = "Bar", mdb = _mdb }.InsUpd(1));

            // DynamicDuration_PriceList: an extra's price table and its possible durations are two texts of it.
            CDBInterface Data = new CDBInterface(_mdb);
            // The two texts share ref id 7 and differ by ref type, so both rows exist side by
            // side.
            Assert.True(new GalvaRix.CtblTextLine(Data) { iItemId = 1, etblTextRefType = etblTextRefType_t.ExtraByHourPriceList, iRefId = 7, sText = "prices" }.InsUpd());
            Assert.True(new GalvaRix.CtblTextLine(Data) { iItemId = 1, etblTextRefType = etblTextRefType_t.DynamicActvPossibleDurations, iRefId = 7, sText = "60~90" }.InsUpd());
            // Setting the key fields alone is enough for LoadFromDB to find the price text.
            GalvaRix.CtblTextLine Read = new GalvaRix.CtblTextLine(Data) { iItemId = 1, etblTextRefType = etblTextRefType_t.ExtraByHourPriceList, iRefId = 7 };
            Assert.True(Read.LoadFromDB());
            Assert.Equal("prices", Read.sText);
        }

        [Fact]
        public void DeptsTree_ADepartmentsSonsAreNotOfferedAsItsParent()
        {
            // frmDept leaves out of the parent list every department that lies below the one edited.
            Ins("ExtrasDepartments", "iItemId", (short)1, "iDeptId", 10, "iParentDeptId", -1, "sDesc", "Bar");
            Ins("ExtrasDepartments", "iItemId", (short)1, "iDeptId", 11, "iParentDeptId", 10, "sDesc", "Drinks");
            Ins("ExtrasDepartments", "iItemId", (short)1, "iDeptId", 12, "iParentDeptId", 11, "sDesc", "Wine");
            Ins("ExtrasDepartments", "iItemId", (short)1, "iDeptId", 13, "iParentDeptId", -1, "sDesc", "Spa");
            CDeptsExtrasTree Tree = new CDeptsExtrasTree(_Token, _mdb);
            // InitDepts builds the tree before any query on it.
            Tree.InitDepts();

            // 12 is a grandson of 10, so IsSonOf follows the whole chain down. A separate root is
            // not a son, and the order of the arguments matters.
            Assert.True(Tree.IsSonOf(10, 12));
            Assert.False(Tree.IsSonOf(10, 13));
            Assert.False(Tree.IsSonOf(12, 10));

            // The walk visits every department once, sons right after their father.
            List<short> lstWalk = new List<short>();
            // The walk starts at the root branch -1 and ends when the next node is null.
            for (CDeptsExtrasTree_Node oNode = Tree.GetTreeBranch(-1); oNode != null; oNode = Tree.Walk_Through_Tree_GetNextNode(oNode))
                lstWalk.Add(oNode.iDeptId);
            // The root -1 comes first, then 10's whole line down to 12, and then the other root
            // 13.
            Assert.Equal(new short[] { -1, 10, 11, 12, 13 }, lstWalk.ToArray());
        }
    }
}
