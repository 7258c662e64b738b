/*
 * Defines the payloads for updating cached data. An EzCacheUpd names an item and a table and
 * carries lists of daily vacancy-price rows and daily rate-price rows. Each row type keeps its
 * date both as a DateTime and as a string. Only the string form is written by Newtonsoft.Json. The
 * ToString overrides give one-line text summaries, and EzLookup wraps one search response.
 */
using System;
using System.Collections.Generic;

namespace RalteRia.Data.Cache
{
    public class EzCacheUpd
    {
        public short ItemId { get; set; }
        public string Table { get; set; }
        public List<DailyVacancyPrice> Dvp { get; set; }
        public List<DailyRatePrice> Drp { get; set; }
    }

    public class DailyVacancyPrice
    {
        public short ItemId { get; set; }
        public int SubItemId { get; set; }
        public byte? CloseFlag { get; set; }
        /// <summary>
        /// JsonIgnore excludes Date in both directions, so after deserialization Date stays
        /// default(DateTime) unless other code fills it from DateAsString.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public DateTime Date { get; set; }
        public string DateAsString { get; set; }
        public byte? Vacancy { get; set; }
        public decimal? AgentManualPrice_0 { get; set; }       
        public decimal? ManualPrice_0 { get; set; }
        public decimal? Price { get; set; }
        public decimal? DifferentialPricePercent { get; set; }
        public decimal? ManualPrice_1 { get; set; }
        public decimal? Price_1 { get; set; }
        public byte? MinStay { get; set; }
        public byte? MinStay_HolesFill { get; set; }
        public byte? ManualMinStay { get; set; }
        public decimal? SinglePrice_0 { get; set; }
        public byte? CloseFlag_2 { get; set; }
        public byte? CloseFlag_3 { get; set; }
        public int? PriceList_iLineId_0 { get; set; }
        public decimal? SinglePrice_1 { get; set; }
        public int? PriceList_iLineId_1 { get; set; }
        public byte? ManualMinStay_2 { get; set; }
        public byte? ManualMinStay_3 { get; set; }
        /// <summary>
        /// Only the key, date and close fields are printed; prices and stay values are left out.
        /// Null values format as empty text.
        /// </summary>
        public override string ToString()
        {
            return string.Format(
                "DailyVacancyPrice: ItemId={0}, SubItemId={1}, Date={2}, DateAsString={3}, CloseFlag={4}, CloseFlag_2={5}, CloseFlag_3={6}",
                this.ItemId, this.SubItemId, 
                this.Date.ToShortDateString(), this.DateAsString, 
                this.CloseFlag,this.CloseFlag_2, CloseFlag_3);
        }
    }
    public class DailyRatePrice
    {
        public short ItemId { get; set; }
        public int SubItemId { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public DateTime Date { get; set; }
        public string DateAsString { get; set; }
        public decimal? Price { get; set; }
        public decimal? Single { get; set; }
        public short RateId { get; set; }
        /// <summary>
        /// A missing Price or Single is printed as -1, not as empty text.
        /// </summary>
        public override string ToString()
        {
            return string.Format(
                "DailyRatePrice: ItemId={0}, SubItemId={1}, Date={2}, DateAsString={3}, Price={4}, Single={5}, RateId={6}",
                this.ItemId, this.SubItemId, 
                this.Date.ToShortDateString(), this.DateAsString,
                this.Price.HasValue ? this.Price.Value : -1, this.Single.HasValue ? this.Single.Value : -1,
                this.RateId);
        }
    }
    public class EzLookup 
    {
        public Response.wsSearchHorels_Response Response { get; set; }
    }
}
