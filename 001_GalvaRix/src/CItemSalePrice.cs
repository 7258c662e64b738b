/*
 * Adds language-aware text and price arithmetic to a cached sale-price record. iYType picks the
 * sale kind: 20 and above means early check-in, 10 to 19 means reservation, and below 10 means
 * discount. Its units digit picks how cY applies: percent off, amount off or fixed price. iX is a
 * weekday bitmask for early check-in and a night count or week number otherwise. The description
 * properties render Hebrew or English from _eLang, GetExtraPrice_AfterSaleDiscount applies the
 * rule to a price, and ToString and FromString round-trip the record through CStringFactory and
 * CStringReader.
 */
using System;
using System.Linq;
using System.Text;
using RalteRia.Data.Types;

namespace GalvaRix
{
    public class CItemSalePrice: EldeTro.Cache.xItemSalePrice
    {
        /// <summary>
        /// Hebrew text is chosen only when this equals eLang_t.Heb; any other value gives English.
        /// </summary>
        private EldeTro.eLang_t _eLang;

        public CItemSalePrice(EldeTro.eLang_t eLang)
        {
            _eLang = eLang;
        }
        /// <summary>
        /// Write-only, so the language can be changed after construction; FromString also
        /// overwrites it.
        /// </summary>
        public EldeTro.eLang_t eLang
        {
            set { _eLang = value; }
        }

        /// <summary>
        /// An iYType of 25 gives EarlyCheckInSale, 12 gives ReservationSale and 3 gives
        /// DiscountSale.
        /// </summary>
        public EldeTro.eSaleType_t eSaleType
        {
            get
            {
                if (iYType >= 20)
                    return EldeTro.eSaleType_t.EarlyCheckInSale;
                else if (iYType >= 10)
                    return EldeTro.eSaleType_t.ReservationSale;

                return EldeTro.eSaleType_t.DiscountSale;
            }
        }

        public string sSaleDesc
        {
            get
            {
                string sDesc = "";
                switch (eSaleType)
                {
                    case EldeTro.eSaleType_t.EarlyCheckInSale:
                        // Bit i of iX stands for DayOfWeek i, with Sunday as 0, so an iX of 65
                        // sets bits 0 and 6 and gives "su+sa" with a count of 2.
                        int iCheckInDaysBitFlag = iX;
                        int iCheckInDaysCount = 0;
                        string sCheckInDays = "";
                        for (int i = 0; i <= 6; i++)
                        {
                            if ((Convert.ToInt32(Math.Pow(2, i)) & iCheckInDaysBitFlag) > 0)
                            {
                                iCheckInDaysCount += 1;
                                if (sCheckInDays.Length > 0)
                                    sCheckInDays += "+";
                                sCheckInDays += this.ToToday((DayOfWeek)i);
                            }
                        }
                        // With all seven bits set, no day text is added; with more than one day
                        // the English text gets "the", as in "on the su+sa ".
                        if (iCheckInDaysCount < 7)
                            sDesc += _eLang == EldeTro.eLang_t.Heb ? string.Format("{0} {1} ", "בימים", sCheckInDays) : string.Format("on {0} {1} ", (iCheckInDaysCount > 1 ? "the" : ""), sCheckInDays);
                        break;
                    case EldeTro.eSaleType_t.ReservationSale:
                        sDesc += (_eLang == EldeTro.eLang_t.Heb ? "*מבצע להזמנה" : "*Reservation Sale") + ", ";
                        // iX is shown as the starting night count, so an iX of 3 gives "from 3
                        // night " in English.
                        sDesc += _eLang == EldeTro.eLang_t.Heb ? string.Format("{0} {1} {2} ", "מ", this.iX, "לילות") : string.Format("{0} {1} {2} ", "from", this.iX, "night");
                        break;
                    case EldeTro.eSaleType_t.NWNightOffSale:
                        sDesc += _eLang == EldeTro.eLang_t.Heb ? string.Format("{0} {1} ", "ללילה", " השבוע השני") : string.Format("{0} {1} ", "for two weeks", " or more");
                        break;
                    case EldeTro.eSaleType_t.DiscountSale:
                        // Week numbers 1 to 5 become ordinal words, and any other iX is written as
                        // the number itself.
                        string _sTheWeek = this.iX.ToString();
                        switch (this.iX)
                        {
                            case 1: _sTheWeek = _eLang == EldeTro.eLang_t.Heb ? "ראשון" : "first"; break;
                            case 2: _sTheWeek = _eLang == EldeTro.eLang_t.Heb ? "שני" : "second"; break;
                            case 3: _sTheWeek = _eLang == EldeTro.eLang_t.Heb ? "שלישי" : "third"; break;
                            case 4: _sTheWeek = _eLang == EldeTro.eLang_t.Heb ? "רביעי" : "torth"; break;
                            case 5: _sTheWeek = _eLang == EldeTro.eLang_t.Heb ? "חמישי" : "fifth"; break;
                            default: _sTheWeek = this.iX.ToString(); break;
                        }
                        // The English format uses only two placeholders, so an iX of 2 yields "the
                        // second in ".
                        sDesc += _eLang == EldeTro.eLang_t.Heb ? string.Format("{0} {1} {2} ", "לילה", _sTheWeek, "ב") : string.Format("{0} {1} in ", "the", _sTheWeek, "night");
                        break;
                }

                int iTemp = 0;
                // The units digit of iYType sets the price wording: 0 appends a percentage, 2
                // appends nothing, and any other digit appends a price.
                Math.DivRem((int)this.iYType, 10, out iTemp);
                switch ((short)iTemp)
                {
                    case 2:
                        break;
                    case 0:
                        sDesc += _eLang == EldeTro.eLang_t.Heb ? "הנחה של" : "discount of";
                        // Whole values drop their decimals: a cY of 15 shows "15" because "15" and
                        // "15.00" parse equal, while 12.25 shows "12.25".
                        if (Convert.ToDecimal(cY.ToString("N0")) == Convert.ToDecimal(cY.ToString("N2")))
                            sDesc += string.Format(" {0} %", cY.ToString("N0"));
                        else
                            sDesc += string.Format(" {0} %", cY.ToString("N2"));
                        break;
                    default:
                        sDesc += _eLang == EldeTro.eLang_t.Heb ? "במחיר של" : "in price of";
                        if (Convert.ToDecimal(cY.ToString("N0")) == Convert.ToDecimal(cY.ToString("N2")))
                            sDesc += string.Format(" {0} ", cY.ToString("N0"));
                        else
                            sDesc += string.Format(" {0} ", cY.ToString("N2"));
                        break;
                }

                return sDesc;
            }
        }

        public string sDatesRangeDesc
        {
            get
            {
                string sDesc = "";

                // A sale that began before today shows only its end date. Otherwise both dates are
                // shown, and a range within one month and year shows only the start day before the
                // full end date, such as "03-10/MM/yyyy".
                if (dtStart < System.DateTime.Today)
                {
                    sDesc += (_eLang == EldeTro.eLang_t.Heb ? "תקף עד" : "Valid up to") + " " + dtEnd.ToString("dd/MM/yyyy");
                }
                else
                {
                    sDesc += _eLang == EldeTro.eLang_t.Heb ? "תקף בתאריכים" : "Valid on";
                    sDesc += ": ";
                    if (dtStart.Month == dtEnd.Month && dtStart.Year == dtEnd.Year)
                    {
                        sDesc += dtStart.ToString("dd") + "-" + dtEnd.ToString("dd/MM/yyyy");
                    }
                    else
                    {
                        sDesc += dtStart.ToString("dd/MM/yyyy") + "-" + dtEnd.ToString("dd/MM/yyyy");
                    }
                }

                return sDesc;
            }
        }

        /// <summary>
        /// Applies the sale without checking dtStart, dtEnd or the weekday bitmask.
        /// </summary>
        public decimal GetExtraPrice_AfterSaleDiscount(decimal cPrice)
        {
            bool bIgnore_dtDate = true;
            return _GetExtraPrice_AfterSaleDiscount(cPrice, DateTime.Today, bIgnore_dtDate);
        }

        /// <summary>
        /// Applies the sale only when dtDate lies between dtStart and dtEnd inclusive and, for
        /// early check-in, its weekday bit is set in iX.
        /// </summary>
        public decimal GetExtraPrice_AfterSaleDiscount(decimal cPrice, DateTime dtDate)
        {
            bool bIgnore_dtDate = false;
            return _GetExtraPrice_AfterSaleDiscount(cPrice, dtDate, bIgnore_dtDate);
        }

        private decimal _GetExtraPrice_AfterSaleDiscount(decimal cPrice, DateTime dtDate, bool bIgnore_dtDate)
        {
            // Only EarlyCheckInSale changes the price; reservation and discount sales return
            // cPrice unchanged.
            decimal cRet = cPrice;
            if (bIgnore_dtDate || (this.dtStart <= dtDate && dtDate <= this.dtEnd))
            {
                if (eSaleType == EldeTro.eSaleType_t.EarlyCheckInSale)
                {
                    int iCheckInDaysBitFlag = iX;
                    // dtDate's weekday picks the bit, so a Monday tests bit 1 (value 2) of iX.
                    if (bIgnore_dtDate || (Convert.ToInt32(Math.Pow(2, (int)dtDate.DayOfWeek)) & iCheckInDaysBitFlag) > 0)
                    {
                        int iTemp = 0;
                        Math.DivRem((int)this.iYType, 10, out iTemp);
                        // With a cPrice of 200 and a cY of 10, units digit 0 gives 180 (10 percent
                        // off), 1 gives 190 (10 off), and any other digit gives 10 as a fixed
                        // price.
                        switch ((short)iTemp)
                        {
                            case 0:
                                cRet = cPrice - (this.cY * cPrice / 100);
                                break;
                            case 1:
                                cRet = cPrice - this.cY;
                                break;
                            default:
                                cRet = this.cY;
                                break;
                        }
                    }
                }
            }
            return cRet;
        }

        /// <summary>
        /// Maps a weekday to a single Hebrew letter or a two-letter English code; a value outside
        /// the seven days returns an empty string.
        /// </summary>
        private string ToToday(DayOfWeek Day)
        {
            switch (Day)
            {
                case DayOfWeek.Sunday:
                    return _eLang == EldeTro.eLang_t.Heb ? "א" : "su";
                case DayOfWeek.Monday:
                    return _eLang == EldeTro.eLang_t.Heb ? "ב" : "mo";
                case DayOfWeek.Tuesday:
                    return _eLang == EldeTro.eLang_t.Heb ? "ג" : "tu";
                case DayOfWeek.Wednesday:
                    return _eLang == EldeTro.eLang_t.Heb ? "ד" : "we";
                case DayOfWeek.Thursday:
                    return _eLang == EldeTro.eLang_t.Heb ? "ה" : "th";
                case DayOfWeek.Friday:
                    return _eLang == EldeTro.eLang_t.Heb ? "ו" : "fr";
                case DayOfWeek.Saturday:
                    return _eLang == EldeTro.eLang_t.Heb ? "ש" : "sa";
            }
            return string.Empty;
        }

        /// <summary>
        /// Pushes the language first and then thirteen record fields; FromString must pop them in
        /// the same order with matching types.
        /// </summary>
        public override String ToString()
        {
            CStringFactory oFactory = new CStringFactory();
            oFactory.Push((int)_eLang);
            oFactory.Push(iItemId);
            oFactory.Push(iSaleId);
            oFactory.Push(iSubItemId);
            oFactory.Push(dtStart);
            oFactory.Push(dtEnd);
            oFactory.Push(sDesc);
            oFactory.Push(iX);
            oFactory.Push(iYType);
            oFactory.Push(cY);
            oFactory.Push(bMidweekOnly);
            oFactory.Push(bActive);
            oFactory.Push(iBoardBase);
            oFactory.Push(iFlag);

            return oFactory.GetString();
        }

        public void FromString(string sValue)
        {
            // Pops in exactly the order ToString pushed, so reordering either side misreads every
            // field after the change.
            CStringReader oReader = new CStringReader(sValue);
            _eLang = (EldeTro.eLang_t)oReader.Pop_Int();
            iItemId = oReader.Pop_Short();
            iSaleId = oReader.Pop_Int();
            iSubItemId = oReader.Pop_Int();
            dtStart = oReader.Pop_dt();
            dtEnd = oReader.Pop_dt();
            sDesc = oReader.Pop_Str();
            iX = oReader.Pop_Short();
            iYType = oReader.Pop_Short();
            cY = oReader.Pop_Decimal();
            bMidweekOnly = oReader.Pop_Bool();
            bActive = oReader.Pop_Bool();
            iBoardBase = oReader.Pop_Short();
            iFlag = oReader.Pop_Int();
        }

    }
}
