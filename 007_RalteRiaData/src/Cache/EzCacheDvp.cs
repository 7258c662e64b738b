/*
 * Holds one cached day of vacancy, price, closure and minimum-stay values for an item's sub item,
 * keyed by ItemId, SubItemId and Date. Nearly every value is nullable, so an absent value stays
 * distinct from zero. The constructor marks each new instance as existing. ToString renders the
 * key and the three close flags.
 */
using System;
using RalteRia.Data.Types;

namespace RalteRia.Data.Cache
{
    public class EzCacheDvp
    {
        /// <summary>
        /// Exist starts true, so a row counts as absent only when some code clears the flag; a
        /// default bool would read false.
        /// </summary>
        public EzCacheDvp()
        {
            this.Exist = true;
        }

        public short ItemId { get; set; }

        public int SubItemId { get; set; }

        public byte? Vacancy { get; set; }

        public decimal? Price { get; set; }

        public decimal? Price_1 { get; set; }

        public int? PriceList_iLineId_0 { get; set; }

        public decimal? SinglePrice_0 { get; set; }

        public decimal? SinglePrice_1 { get; set; }

        public decimal? AgentManualPrice_0 { get; set; }

        public decimal? ManualPrice_0 { get; set; }

        public decimal? ManualPrice_1 { get; set; }

        public int? PriceList_iLineId_1 { get; set; }

        public decimal? DifferentialPricePercent { get; set; }

        public byte? CloseFlag { get; set; }

        public DateTime Date { get; set; }

        public bool Closed { get; set; }

        public bool Closed_2 { get; set; }

        public byte? CloseFlag_2 { get; set; }

        public bool Closed_3 { get; set; }

        public byte? CloseFlag_3 { get; set; }

        public byte? MinStay { get; set; }

        public byte? MinStay_HolesFill { get; set; }

        public byte? ManualMinStay { get; set; }

        public byte? MinStay_2 { get; set; }

        public byte? MinStay_3 { get; set; }

        public bool Exist { get; set; }

        /// <summary>
        /// Prints only the key fields and the close flags. Date uses the current culture's short
        /// date form, and a null flag prints as empty text.
        /// </summary>
        public override string ToString()
        {
            return string.Format(
                "DailyVacancyPrice: ItemId={0}, SubItemId={1}, Date={2}, CloseFlag={3}, CloseFlag_2={4}, CloseFlag_3={5}",
                this.ItemId, this.SubItemId, Date.ToShortDateString(), this.CloseFlag, this.CloseFlag_2, this.CloseFlag_3);
        }
    }
}
