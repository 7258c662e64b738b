/*
 * Holds an id with an integer quantity.
 */
namespace RalteRia.Data.Entity
{
    public class Vacancy
    {
        public int Id { get; set; }
        public int Qty { get; set; }
    }
}
