/*
 * Abstract data holder for one day's meal timing on an adds line: the date, adult and child
 * counts, extra type and seat.
 */
using System;

namespace EldeTro
{
    public abstract class BCMealTimingLine
    {
        public short iItemId;
        public int iAddsLineId;
        public DateTime dtDate;
        public short iAdults;
        public short iChilds;

        public RalteRia.Data.Types.eExtraType_t eExtraType;
        public short iSeat;
    }
}
