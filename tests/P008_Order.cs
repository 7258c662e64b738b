using EldeTro;
using GarbeZa;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>The order form's price rules for an extra's unit price (COrderProcs, as CGui_Extra calls it).</summary>
    public class P008_Order
    {
        [Fact]
        public void ExtraUnitPrice_FollowsTheVatOfThePriceListTheOrderAndTheClient()
        {
            var Params = new CfrmOrderParams { cVat = 17, bPriceWithNoVat = true, Client = new EZdb.CClient(null) { iClientId = 5 } };
            var Procs = new COrderProcs(null, Params);

            // A gross list price on an order priced without VAT loses the VAT.
            Assert.Equal(100.00m, Procs.ManipulateVatPrice(1, false, 117m, false, false, 17, eExtraPriceListIncVat_e.IncVat));
            // A VAT-free extra keeps its price.
            Assert.Equal(117m, Procs.ManipulateVatPrice(1, false, 117m, false, true, 17, eExtraPriceListIncVat_e.IncVat));

            // A net list price on an order with VAT gets the VAT, unless the extra is tourist-exempt
            // and the saved client pays no VAT.
            Params.bPriceWithNoVat = false;
            Assert.Equal(117.00m, Procs.ManipulateVatPrice(1, false, 100m, true, false, 17, eExtraPriceListIncVat_e.NotIncVat));
            Params.Client.bNoVat = true;
            Assert.Equal(100m, Procs.ManipulateVatPrice(1, true, 100m, true, false, 17, eExtraPriceListIncVat_e.NotIncVat));
        }
    }
}
