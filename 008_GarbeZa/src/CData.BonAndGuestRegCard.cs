/*
 * Builds the XML for an order's kitchen bon and for a guest registration card. Both the bon's Adds
 * query and the card's Orders query take their item and order parameters from OrderParams. A card
 * is first gathered into a GuestRegCardData by GetGuestRegCardData. The second xmlGuestRegCard
 * overload then flattens it into a single NewDataSet root: escaped header fields first, then
 * Client, Order and ResLine rows. The shorter overload runs the two steps in that order.
 */
using System;
using System.Data;
using System.Text;
using EldeTro;
using EZdb;
using EZMisc;
using GalvaRix;

namespace GarbeZa
{
    public partial class CData
    {
        private static EzSqlParam[] OrderParams(CItem Item, int iOrderId)
        {
            return new[] { new EzSqlParam(SqlDbType.SmallInt, Item.iItemId, "@iItemId"), new EzSqlParam(SqlDbType.Int, iOrderId, "@iOrderId") };
        }

        /// <summary>
        /// The kitchen bon of an order (Bon.xsl, CPrintingProcs.PosPrint_ExtraBon): the order, its
        /// client and one row per active extra with its quantity, day and remark.
        /// </summary>
        public static string xmlBon(CInfoToken _Token, CMdb _mdb, CItem Item, int iOrderId, eLang_t eLang)
        {
            // Only lines with iLineStatus 1 are listed, sorted by day and then by line id. Through
            // the left join, the price-list description wins, and the free-text sAdds is used when
            // no price-list row matches.
            DataSet ds = _mdb.Fill("select A.iLineId, ifnull(E.sDesc, A.sAdds) as sDesc, A.iQty, A.dtValue, A.sRemark from Adds A "
                + "left join ItemExtrasPriceList E on E.iItemId = A.iItemId and E.iExtraId = A.iExtraId "
                + "where A.iItemId = @iItemId and A.iOrderId = @iOrderId and A.iLineStatus = 1 order by A.dtValue, A.iLineId", OrderParams(Item, iOrderId));
            // Fixing the root name to NewDataSet is what the Replace calls below rely on to find
            // the opening tag.
            ds.DataSetName = "NewDataSet";
            // The client is joined under Item.iParentItemId and read only from the order's header
            // row (iLineType 0). A null result becomes an empty name below.
            string sClient = _mdb.ExecuteScaler("select C.sFullName from Orders O inner join Clients C on C.iItemId = @iParentItemId and C.iClientId = O.iClientId "
                + "where O.iItemId = @iItemId and O.iOrderId = @iOrderId and O.iLineType = 0",
                new[] { new EzSqlParam(SqlDbType.SmallInt, Item.iParentItemId, "@iParentItemId"), new EzSqlParam(SqlDbType.SmallInt, Item.iItemId, "@iItemId"), new EzSqlParam(SqlDbType.Int, iOrderId, "@iOrderId") });
            // An empty data set serialises as a self-closed <NewDataSet />, so it is first opened
            // into a start tag and an end tag. The order id and the escaped client name are then
            // inserted straight after the opening tag, ahead of the rows.
            return ds.GetXml().Replace("<NewDataSet />", "<NewDataSet></NewDataSet>").Replace("<NewDataSet>", "<NewDataSet><iOrderId>" + iOrderId + "</iOrderId><sClientName>"
                + System.Security.SecurityElement.Escape(sClient ?? "") + "</sClientName>");
        }

        /// <summary>
        /// What a guest registration card shows: the item's header (name, address, phones), the
        /// client, the order and its reservation lines (all of them, or line iResLineId).
        /// </summary>
        public static GuestRegCardData GetGuestRegCardData(CInfoToken _Token, CMdb _mdb, CItem Item, int iOrderId, int iResLineId, int iClientId, short iLang, int iCheckIn)
        {
            CDBInterface DBI = new CDBInterface(_mdb);
            GuestRegCardData Card = new GuestRegCardData(iLang);
            CItemResFormHeader Header = new CItemResFormHeader(DBI);
            Header.LoadFromDB(Item.iItemId, iLang, 0);
            Card.ItemResFormHeader = Header;
            // Client details are read under the parent item, like the client join in xmlBon.
            Card.DsClientDetails = DBI.dsClientDetails(Item.iParentItemId, iClientId);
            Card.DsOrder = _mdb.Fill("select * from Orders where iItemId = @iItemId and iOrderId = @iOrderId and iLineType = 0", OrderParams(Item, iOrderId));
            Card.DsSubItems = DBI.dsReservationFormLines(Item.iItemId, eOrderLineType_t.Reservation, iOrderId, iLang, iResLineId, false, eInvoiceType_t.Invoice, true);
            // The card's title and its phone and fax captions are translated into the card
            // language, with iLang cast to eLang_t.
            Card.Re = _Token.Dictionary.Translate("GuestRegCard", (eLang_t)iLang);
            Card.TelsDesc = _Token.Dictionary.Translate("tel", (eLang_t)iLang);
            Card.FaxDesc = _Token.Dictionary.Translate("fax", (eLang_t)iLang);
            return Card;
        }

        /// <summary>The guest registration card of line iResLineId of the order (GuestRegCard.xsl).</summary>
        public static string xmlGuestRegCard(CInfoToken _Token, CMdb _mdb, CItem Item, int iOrderId, int iResLineId, int iClientId, short iLang, short iCheckIn)
        {
            // Gathers the card data and serialises it in one call.
            return xmlGuestRegCard(GetGuestRegCardData(_Token, _mdb, Item, iOrderId, iResLineId, iClientId, iLang, iCheckIn), _Token, _mdb, Item, iLang);
        }

        /// <summary>
        /// The card as XML: the header fields of the item and the card, then the client, the order
        /// and its reservation lines as rows.
        /// </summary>
        public static string xmlGuestRegCard(GuestRegCardData Card, CInfoToken _Token, CMdb _mdb, CItem Item, short iLang)
        {
            StringBuilder sb = new StringBuilder("<NewDataSet>");
            // Each header field becomes one element. A null value gives an empty element, and
            // escaping keeps characters such as & or < from breaking the XML. The phone numbers
            // are joined with a comma and a space, so {"A", "B"} gives "A, B".
            foreach (var f in new[] { Tuple.Create("sRe", Card.Re), Tuple.Create("sBusiness", Card.Business), Tuple.Create("sAddress", Card.Address),
                Tuple.Create("sTels", string.Join(", ", Card.Tels)), Tuple.Create("sTelsDesc", Card.TelsDesc), Tuple.Create("sFax", Card.Fax), Tuple.Create("sFaxDesc", Card.FaxDesc),
                Tuple.Create("sEmail", Card.EMail), Tuple.Create("sWebSite", Card.WebSite), Tuple.Create("iLang", iLang.ToString()) })
            {
                sb.Append("<").Append(f.Item1).Append(">").Append(System.Security.SecurityElement.Escape(f.Item2 ?? "")).Append("</").Append(f.Item1).Append(">");
            }
            // The rows follow the header in a fixed order: Client, then Order, then ResLine.
            foreach (var t in new[] { Tuple.Create("Client", Card.DsClientDetails), Tuple.Create("Order", Card.DsOrder), Tuple.Create("ResLine", Card.DsSubItems) })
            {
                // A missing data set, or one with no tables, is skipped, and the card then simply
                // lacks those rows.
                if (t.Item2 == null || t.Item2.Tables.Count == 0) continue;
                // A DataTable can belong to only one DataSet, so the table is copied before it is
                // added. Renaming the copy sets the element name of each row.
                DataTable tbl = t.Item2.Tables[0].Copy();
                tbl.TableName = t.Item1;
                DataSet ds = new DataSet("NewDataSet");
                ds.Tables.Add(tbl);
                // Stripping the wrapper, including its self-closed form for an empty table, leaves
                // only the row elements to splice under the single outer root.
                sb.Append(ds.GetXml().Replace("<NewDataSet>", "").Replace("</NewDataSet>", "").Replace("<NewDataSet />", ""));
            }
            return sb.Append("</NewDataSet>").ToString();
        }
    }
}
