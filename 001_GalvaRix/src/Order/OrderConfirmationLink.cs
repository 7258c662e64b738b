/*
 * Builds the text of an order-confirmation SMS for one order and line type, ending with a link to
 * the order. The order header, reservation line, item branches and client details are each looked
 * up on first use and cached on the instance. Repeated reads of Text, ClientId or Client therefore
 * reuse the same results. The client comes from the reservation line, or from the order header
 * when the line has none.
 */
using EldeTro;
using EldeTro.Cache;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace GalvaRix.Order
{
    public class OrderConfirmationLink : SmsLink
    {
        public int OrderId { get; set; }
        public short LineType { get; set; }
        public int ReservationsLineId { get; set; }

        /// <summary>
        /// When the reservation line's client is 0 or less, the order header's client is used
        /// instead.
        /// </summary>
        public override int ClientId
        {
            get
            {
                if (ResLine.iClientId <= 0)
                    return Order.iClientId;
                else
                    return ResLine.iClientId;
            }
        }

        EldeTro.Cache.bxOrders _Order;
        private bxOrders Order
        {
            get
            {
                if (_Order == null)
                    _Order = Data.ResHeader(ItemId, OrderId, LineType);
                return _Order;
            }
        }

        bxReservations _ResLine;
        private bxReservations ResLine
        {
            get
            {
                // Without a positive ReservationsLineId, or when the lookup throws, an empty
                // xReservations is cached, so later reads do not query again.
                if (_ResLine == null)
                    if (ReservationsLineId > 0)
                    {
                        try
                        {
                            _ResLine = Data.ResLine(ItemId, ReservationsLineId);
                        }
                        catch
                        {
                            _ResLine = new EldeTro.Cache.xReservations();
                        }
                    }
                    else
                    {
                        _ResLine = new EldeTro.Cache.xReservations();
                    }
                return _ResLine;
            }
        }

        public override string Text
        {
            get
            {
                // The branch comes from the first reservation line's sub-item. If there are no
                // lines or a lookup throws, the id stays 0 and no branch name is used.
                short iItemBranchId = 0;
                try
                {
                    List<bxReservations> L = Data.ResLines(ItemId, OrderId, LineType);
                    iItemBranchId = Data.SubItems(ItemId, L[0].iSubItemId).iItemBranchId;
                }
                catch
                {
                }

                string sBranchName = string.Empty;
                if (iItemBranchId > 0)
                {
                    // Takes the first cached branch with that id; ToList()[0] throws if the list
                    // holds no such branch.
                    bxItemBranchx Branch = (from B in Branches where B.iItemBranchId == iItemBranchId select B).ToList()[0];
                    int iFlag = Branch.iFlag;
                    sBranchName = Branch.sName;
                }

                string _Text = Data.Msg(2140, ClientLang);
                _Text = _Text.Replace("@eLineType@", Data.Translate(((eOrderLineType_t)LineType).ToString(), ClientLang));
                // Replaces only the "&amp;" entity, so the name is not fully HTML-decoded.
                _Text = _Text.Replace("@CLIENTNAME@", Client.Tables[0].Rows[0]["sFullName"].ToString().Replace("&amp;", "&"));
                // Without a branch name, the item's own name fills @SITENAME@.
                if (string.IsNullOrEmpty(sBranchName))
                    sBranchName = Data.ItemName(ItemId, ClientLang);
                _Text = _Text.Replace("@SITENAME@", sBranchName);
                _Text = _Text.Replace("@RESID@", OrderId.ToString());
                try
                {
                    if (_Text.Contains("@ITEMID@"))
                        _Text = _Text.Replace("@ITEMID@", ItemId.ToString());
                }
                catch
                { }
                var F = new EldeTro.CSmsFriendlyLinkParams();
                string _URL = F.OrderUrl(ItemId, OrderId, LineType, ReservationsLineId);
                // The order URL is appended after an HTML line break at the end of the message.
                _Text += "<br />";
                _Text += _URL;
                return _Text;
            }
        }

        List<bxItemBranchx> _Branches;

        private List<bxItemBranchx> Branches
        {
            get
            {
                if (_Branches == null)
                    _Branches = Data.Branches(ItemId);
                return _Branches;
            }
        }

        DataSet _Client;
        protected override DataSet Client
        {
            get
            {
                // Details are fetched by ClientsItemId and the resolved ClientId, so the first
                // read may also trigger the reservation line and order header lookups.
                if (_Client == null)
                    _Client = Data.dsClientDetails(ClientsItemId, ClientId);
                return _Client;
            }
        }
    }
}
