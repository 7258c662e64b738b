/*
 * Holds one meal-plan entry for a reservation line of an item: its index, active flag, an int
 * Meals value and a board byte.
 */
using System;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace RalteRia.Data.Entity
{
    public class MealPlan
    {
        public short ItemId { get;set;}
		public int ReservationsLineId { get;set;}
	    public short Index { get; set; }
	    public bool Active { get; set; }
	    public int Meals { get; set; }
	    public byte Board { get; set; }
    }
}
