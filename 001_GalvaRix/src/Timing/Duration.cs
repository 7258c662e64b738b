/*
 * Holds a time length as a number, HhMm text and a description.
 */
namespace GalvaRix.Timing
{
    public class Duration
    {
        public int Value { get; set; }
        public string HhMm { get; set; }
        public string Desc { get; set; }
    }
}
