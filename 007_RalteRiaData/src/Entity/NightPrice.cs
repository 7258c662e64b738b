/*
 * Holds the price for one night: the adult, child and infant counts, the price, board and active
 * flag, and a list of seats.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace RalteRia.Data.Entity
{
    public class NightPrice
    {
        public short Adults { get; set; }
        public short Children { get; set; }
        public short Infants { get; set; }
        public decimal Price { get; set; }
        public short Board { get; set; }
        public bool Active { get; set; }
        public List<OrderSeat> Seats { get; set; }
    }
}
