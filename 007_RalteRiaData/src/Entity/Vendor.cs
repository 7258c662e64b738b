/*
 * Holds one vendor item's head-office flag, room count, license date and logo text.
 */
using System;

namespace RalteRia.Data.Entity
{
    public class Vendor
    {
        public short ItemId { get; set; }
        public bool HeadOffice { get; set; }
        public short Rooms { get; set; }
        public DateTime License { get; set; }
        public string Logo { get; set; }
    }
}
