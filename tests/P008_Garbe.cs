using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using EldeTro;
using EZMisc;
using GarbeZa;
using Microsoft.PointOfService;
using Xunit;

namespace Enterprise.Tests
{
    public class P008_GarbePosPrinter
    {
        [Fact]
        public void PosPrinter_PrintsLinesOnTheReceiptPrinter()
        {
            string sOldDir = PosExplorer.sDevicesDir;
            PosExplorer.sDevicesDir = Path.Combine(Path.GetTempPath(), "P008_Pos_" + Guid.NewGuid().ToString("N"));
            try
            {
                var Printer = new CMyPosPrinter(eAlign_t.Left);
                Assert.True(Printer.Claim("Receipt1", 0, 0));
                var Line = new CPosPrintLine(30) { eLineType = eLineType_t.TotalList, eDir = eDir_t.ltr, sDesc = "Total", sDesc2 = "12.50" };
                Assert.True(Printer.PrintLine(Line));
                Assert.True(Printer.PrintLine_Bold("Thanks"));
                Printer.Release();

                string[] aLines = File.ReadAllLines(Path.Combine(PosExplorer.sDevicesDir, "Receipt1.txt"));
                Assert.Equal(2, aLines.Length);
                Assert.EndsWith("    12.50" + new string(' ', 16) + "Total", aLines[0]);
                Assert.Contains("\u001b|bC", aLines[1]);
                Assert.EndsWith("Thanks", aLines[1]);
            }
            finally
            {
                if (Directory.Exists(PosExplorer.sDevicesDir)) Directory.Delete(PosExplorer.sDevicesDir, true);
                PosExplorer.sDevicesDir = sOldDir;
            }
        }
    }

    public class P008_GarbeDayUse
    {
        [Fact]
        public void DayUsePriceList_StringFormKeepsTheNodesAndPrices()
        {
            var List = new GalvaRix.CDayUsePriceList();
            List.Add(new GalvaRix.CDayUsePriceListNode { iItemId = 3, iSubItemId = 7, bActive = true, cPrice = 100, iMinutesInPrice = 60, cPriceEachInterval = 15, iMinutesExtraInterval = 30 });
            List.Add(new GalvaRix.CDayUsePriceListNode { iItemId = 3, iSubItemId = 8, bActive = true, cPrice = 50 });

            var Read = new GalvaRix.CDayUsePriceList();
            Assert.True(Read.FromString(List.ToString()));

            Assert.Equal(List.ToString(), Read.ToString());
            // 10:00-11:40: the price covers the first hour, then one interval starts at 11:00 and one at 11:30.
            Assert.Equal(130m, Read.GetPrice(7, new DateTime(2026, 1, 1, 10, 0, 0), new DateTime(2026, 1, 1, 11, 40, 0)));
            Assert.Null(Read.GetNode(9));
        }
    }

    public class P008_GarbeRoomingList
    {
        [Fact]
        public void RoomingList_BulkLineShowsTheLinesThatPassTheFilter()
        {
            string sDir = Path.Combine(Path.GetTempPath(), "P008_RL_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(sDir);
            File.WriteAllBytes(sDir + "Calrarex.sdf", new byte[0]);
            try
            {
                var mdb = new EZdb.CMdb(new CInfoToken { sDataDir = sDir }, sDir + "log.txt");
                mdb.Upgrade4();
                var Bulk = new CRoomingList_BulkLine
                {
                    dtStart = new DateTime(2026, 3, 1),
                    dtEnd = new DateTime(2026, 3, 3),
                    lstLines = new List<CRoomingListLine>
                    {
                        new CRoomingListLine { sClientName = "Dana Levi", iAdults = 2, iSubItemId = 4, iRoomId = 12, sRoomName = "12", sSubItemName = "Suite", sRemark = "", sOperationRemark = "" },
                        new CRoomingListLine { sClientName = "Eli Cohen", iAdults = 1, iSubItemId = 4, iRoomId = 13, sRoomName = "13", sSubItemName = "Suite", sRemark = "", sOperationRemark = "" }
                    }
                };
                var List = new CRoomingList { iItemId = 3, iOrderId = 77, lstBulks = new List<CRoomingList_BulkLine> { Bulk }, sFilter_sClientName = "Dana" };

                XElement Xml = XElement.Parse(List.sXML(mdb, false, null, null));

                XElement BulkXml = Xml.Element("Bulk");
                Assert.Equal("3/4/2026", DateTime.Parse((string)BulkXml.Element("dtCheckOut")).ToString("M/d/yyyy", System.Globalization.CultureInfo.InvariantCulture));
                var Rooms = Xml.Descendants("Room").ToList();
                Assert.Single(Rooms);
                Assert.Equal("12", (string)Rooms[0].Element("iRoomId"));
            }
            finally { Directory.Delete(sDir, true); }
        }
    }

    public class P008_GarbePrice
    {
        [Fact]
        public void DayUsePrice_ComesFromTheListTheDayUseScreenSaves()
        {
            string sDir = Path.Combine(Path.GetTempPath(), "P008_Price_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(sDir);
            File.WriteAllBytes(sDir + "Calrarex.sdf", new byte[0]);
            try
            {
                var mdb = new EZdb.CMdb(new CInfoToken { sDataDir = sDir }, sDir + "log.txt");
                mdb.Upgrade4();
                var List = new GalvaRix.CDayUsePriceList();
                List.Add(new GalvaRix.CDayUsePriceListNode { iItemId = 3, iSubItemId = 7, bActive = true, cPrice = 100, iMinutesInPrice = 120, cPriceEachInterval = 20, iMinutesExtraInterval = 60 });
                // Saved the way the day-use price list screen saves it (Forms/DayUsePriceList.cs).
                var Line = new GalvaRix.CtblTextLine(new EZdb.CDBInterface(mdb)) { iItemId = 3, etblTextRefType = etblTextRefType_t.BnbItemActivities, iRefId = 1, sText = List.ToString() };
                Assert.True(Line.InsUpd());

                // 09:00-12:30: two hours in the price, then intervals starting 11:00 and 12:00.
                decimal cPrice = CCalcSIFullPrice.CalcSIFullPrice_DayUse(mdb, new CItem { iItemId = 3 }, 7, 0, new DateTime(2026, 5, 1, 9, 0, 0), new DateTime(2026, 5, 1, 12, 30, 0));
                Assert.Equal(140m, cPrice);
            }
            finally { Directory.Delete(sDir, true); }
        }
    }
}
