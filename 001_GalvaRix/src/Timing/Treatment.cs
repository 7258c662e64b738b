/*
 * Identifies a treatment by long id, description and department number.
 */
namespace GalvaRix.Timing
{
    public class Treatment
    {
        public long TreatId { get; set; }
        public string Desc { get; set; }
        public short DeptId { get; set; }
    }
}
