/*
 * Offers the reservation form XML through three overloads. The first two supply defaults,
 * bShowPaid false and form type NotSet. The last overload hands the work to a new GalvaRix
 * CReservation that is bound to the station database.
 */
using EldeTro;
using EZdb;
using EZMisc;

namespace GarbeZa
{
    /// <summary>
    /// The reservation confirmation's XML (for ReservationForm.xsl): the order as the station
    /// database holds it, made by GalvaRix's reservation.
    /// </summary>
    public static class CData2
    {
        public static string xmlReservationForm(CInfoToken Token, CMdb mdb, short iItemId, int iOrderId, eOrderLineType_t eLineType, int iReservationsLineId)
        {
            return xmlReservationForm(Token, mdb, iItemId, iOrderId, eLineType, iReservationsLineId, false);
        }

        public static string xmlReservationForm(CInfoToken Token, CMdb mdb, short iItemId, int iOrderId, eOrderLineType_t eLineType, int iReservationsLineId, bool bShowPaid)
        {
            return xmlReservationForm(Token, mdb, iItemId, iOrderId, eLineType, iReservationsLineId, bShowPaid, eResFormType_t.NotSet);
        }

        public static string xmlReservationForm(CInfoToken Token, CMdb mdb, short iItemId, int iOrderId, eOrderLineType_t eLineType, int iReservationsLineId, bool bShowPaid, eResFormType_t eResFormType)
        {
            // A new reservation object is created on each call, with its database interface
            // wrapping the given CMdb.
            GalvaRix.CReservation Res = new GalvaRix.CReservation();
            Res.DBInterface = new CDBInterface(mdb);
            return Res.xmlReservationForm(iItemId, iOrderId, eLineType, iReservationsLineId, bShowPaid, eResFormType);
        }
    }
}
