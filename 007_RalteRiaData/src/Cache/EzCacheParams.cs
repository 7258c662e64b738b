/*
 * Holds constant table-name strings, plus a date text format and a day count.
 */
namespace RalteRia.Data.Cache
{
    public static class EzCacheParams
    {
        public const string ItemBoarsTable = "ItemBoards";
        public const string RoomTypesTable = "RoomTypes";
        public const string ItemPriceTable = "ItemPrice";
        public const string ItemSalePriceTable = "ItemSalePrice";
        public const string DailyVacancyPriceTable = "DailyVacancyPrice";
        public const string HolidaysTable = "Holidays";
        public const string PackageHeaderTable = "PackageHeaders";
        public const string PackageLinesTable = "PackageLines";
        public const string PackageExtraPricesTable = "PackageExtraPrices";
        public const string ChannelRatesTable = "ChannelRates";
        public const string DailyRatePriceTable = "DailyRatePrice";

        /// <summary>
        /// These two are mutable static fields, not constants, so any code can change them at run
        /// time. The format puts a two-digit day and month before a four-digit year.
        /// </summary>
        public static string DateFormat = "dd-MM-yyyy";
        public static int DaysSpan = 400;
    }
}
