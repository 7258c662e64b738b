/*
 * Declares CReservation, a subclass of BCReservation that adds no members.
 */
using EldeTro;
using RalteRia.Data;
using System.Data.SqlClient;


namespace GalvaRix
{
    public class CReservation : BCReservation
    {
        public CReservation()
        {
        }

        
    }
}
