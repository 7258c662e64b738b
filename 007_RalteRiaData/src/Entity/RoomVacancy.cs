/*
 * Holds the vacancy for one sub-item: an overall int count plus a list of Vacancy entries.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace RalteRia.Data.Entity
{
    public class RoomVacancy
    {
        public int SubItemId { get; set; }
        public int Vacancy { get; set; }
        public List<Vacancy> Vacancies { get; set; }
    }
}
