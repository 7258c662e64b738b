/*
 * Holds one treat: its id, description, department id and display text, active flag, color and
 * item.
 */
namespace RalteRia.Data.Entity
{
    public class Treat
    {
        public long TreatId { get; set; }
        public string Desc { get; set; }
        public short DeptId { get; set; }
        public bool Active { get; set; }
        public string Color { get; set; }
        public short ItemId { get; set; }
        public string DisplayDept { get; set; }
    }
}
