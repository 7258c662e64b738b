/*
 * Data shapes for a SpaPlus price update, and a sender that posts an update as JSON. Send reads
 * the endpoint from the "SpaPlus.Url" app setting on each call, falling back to the built-in
 * address. It blocks until the response arrives and throws when the status is not a success code,
 * so callers learn of failure only through the exception.
 */
using TorteLin.External.Services.SpaPlus;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TorteLin.External.Services.SpaPlus
{
    public class SpaPlusPricePusher
    {
        public void Send(SpaPlus_Price_Push Push)
        {
            using (var client = new System.Net.Http.HttpClient())
            {
                // PostAsJsonAsync serializes the whole Push object, including the nested price
                // list and board settings, with the default JSON formatter.
                var Task = System.Net.Http.HttpClientExtensions.PostAsJsonAsync(client, System.Configuration.ConfigurationManager.AppSettings["SpaPlus.Url"] ?? "https://www.vii.co.il/api/brameVo/prices.php", Push);
                // Blocks the calling thread. Connection failures come out as an AggregateException
                // rather than as the HttpRequestException below.
                var Response = Task.Result;
                var ResponseStr = Response.Content.ReadAsStringAsync().Result;
                if (!Response.IsSuccessStatusCode)
                    throw new System.Net.Http.HttpRequestException("Price push failed with status " + (int)Response.StatusCode + ": " + ResponseStr);
            }
        }
    }

    public class SpaPlus_Price_Push
    {
        /// <summary>
        /// One entry per item, room type, sub-item and date, sent together with the item's board
        /// settings.
        /// </summary>
        public List<Daily_Price> Prices { get; set; }
        public Item_Boards Boards { get; set; }
    }

    // Defines price per subitem/date
    public class Daily_Price
    {
        public short ItemId { get; set; }
        public byte ChnlMgrRoomType { get; set; }
        public int SubItemId { get; set; }
        /// <summary>
        /// Serialized with the DateTime as set, so any time-of-day part is sent too.
        /// </summary>
        public DateTime Date { get; set; }
        // 222.33 NIS, not 22233
        public decimal Price_ILS { get; set; }
        // 111.55 NIS, not 11155
        public decimal SinglePrice_ILS { get; set; }
        // Did prices change
        public bool PriceChanged { get; set; }
        // Minimum predefined stay
        public byte MinStay { get; set; }
        // Did min-stay change
        public bool MinStayChanged { get; set; }
        public bool Close { get; set; }
        public bool OpenForWebSite { get; set; }
        public bool CloseCheckIn { get; set; }
        public bool CloseCheckOut { get; set; }
        public bool CloseFlagChanged { get; set; }
        /// <summary>
        /// The _2 and _3 groups repeat the five unsuffixed flags as independent sets, each with its
        /// own changed flag.
        /// </summary>
        public bool Close_2 { get; set; }
        public bool OpenForWebSite_2 { get; set; }
        public bool CloseCheckIn_2 { get; set; }
        public bool CloseCheckOut_2 { get; set; }
        public bool CloseFlagChanged_2 { get; set; }
        public bool Close_3 { get; set; }
        public bool OpenForWebSite_3 { get; set; }
        public bool CloseCheckIn_3 { get; set; }
        public bool CloseCheckOut_3 { get; set; }
        public bool CloseFlagChanged_3 { get; set; }
        // Included adults in the price
        public byte AdultsIncInPrice_ILS { get; set; }
        /// <summary>
        /// Decimal amounts in whole units with fractions, like Price_ILS.
        /// </summary>
        public decimal ExtraAdult_ILS { get; set; }
        public decimal ExtraChild_ILS { get; set; }
        public decimal Infant_ILS { get; set; }
    }

    public class Item_Boards
    {
        /// <summary>
        /// Board settings for a single item, sent once per push alongside its daily prices.
        /// </summary>
        public Int16 ItemId { get; set; }
        public Byte Base_BaseBoard { get; set; }
        public Int16 Add_RO_0 { get; set; }
        public Int16 Add_BB_0 { get; set; }
        public Int16 Add_HB_0 { get; set; }
        public Int16 Add_FB_0 { get; set; }
        public Int16 Add_RO_WE_0 { get; set; }
        public Int16 Add_BB_WE_0 { get; set; }
        public Int16 Add_HB_WE_0 { get; set; }
        public Int16 Add_FB_WE_0 { get; set; }
        public Int32 WeekEndDays { get; set; }
        public Byte RestrictionPlan_RO { get; set; }
        public Byte RestrictionPlan_BB { get; set; }
        public Byte RestrictionPlan_HB { get; set; }
        public Byte RestrictionPlan_FB { get; set; }
    }
}
