namespace GalvaRix
{
    // Code sets that the business files of this assembly compare stored numbers with and that no
    // lower part declares. Values that a comment or a name gives are kept; the others are only
    // distinct.

    /// <summary>
    /// Card kind of a room-log tender (iCCType), as CAccKupa looks up its cash-register accounts;
    /// the number in each name is its value.
    /// </summary>
    public enum eRoomLogTenderCreditCard_t
    {
        No_0 = 0,
        Yes_1 = 1,
        FixedRate_2 = 2,
        Onlineplus_5 = 5,
        FixedRateAddon_6 = 6,
        UICredit = 7
    }

    /// <summary>
    /// Tender kind of an invoice (iTenderId) as the bookkeeping export reads it.
    /// </summary>
    public enum eTenderInvoiceType_t
    {
        Reservation_3 = 3
    }

    /// <summary>
    /// Revenue departments of RptRevenueByInv. Other lines take their extra type (0 to 6) as
    /// department, so these start above them.
    /// </summary>
    public static class BTOrderDept
    {
        public enum eDept
        {
            Room = 10,
            Meals = 11,
            CenterSpa = 12,
            Restaurant = 13,
            ItemsFolio = 14
        }
    }

    /// <summary>
    /// Tax deal kind of an invoice-form line (iTaxDealType).
    /// </summary>
    public enum bInvoiceItemTaxDealType_t
    {
        normal = 0,
        preSale = 1
    }

    /// <summary>
    /// Choices of the invoice form's VAT list: 0 = prices include VAT, 1 = prices are without VAT
    /// (the form's default is `bPriceWithNoVat ? 1 : 0`).
    /// </summary>
    public enum eBVatIncludedType_t
    {
        bvtPriceIsWithVat = 0,
        bvtPriceIsWithoutVat = 1
    }

    /// <summary>
    /// Line type of a day line of a room (iLineType): a stay.
    /// </summary>
    public enum eDayLineType
    {
        STAY = 0
    }

    /// <summary>
    /// Agents (client ids) that stand for a booking channel. Their ids are not in this repository,
    /// so they are negative and match no agent.
    /// </summary>
    public enum eFixedClients_t
    {
        BEAgents = -1,
        OsBooking = -2
    }

    /// <summary>
    /// Names of item parameters (CDBInterface.GetParam takes the name as text).
    /// </summary>
    public enum ESystemParameters
    {
        bEventsNConferences,
        bResAdditional_ReservationTerms
    }

    /// <summary>
    /// Bits of a reservation line's iFlag.
    /// </summary>
    public enum eFlags_Room
    {
        eSmoking = 1
    }

    /// <summary>
    /// Transaction kind (J) of a card-gateway request: Authorize only checks and holds the card.
    /// </summary>
    public enum eJType
    {
        Regular = 0,
        Authorize = 5
    }

    /// <summary>
    /// Item ids that the invoice form treats apart. Apartamens, whose remark gets no night count,
    /// is not among the items of this repository, so it is -1 (no item).
    /// </summary>
    public enum v001s
    {
        Apartamens = -1
    }
}
