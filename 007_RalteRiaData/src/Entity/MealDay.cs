/*
 * Holds one day of meals: a header, the meal slots, and the date and weekday as text.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace RalteRia.Data.Entity
{
    public class MealDay
    {
        public MealHeader Header { get; set; }
        public List<Meal> Meals { get; set; }
        public string Date { get; set; }
        public string WeekDay { get; set; }
    }
}
