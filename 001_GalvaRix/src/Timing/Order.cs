/*
 * Pairs an order's numeric identifier with its description.
 */
namespace GalvaRix.Timing
{
    public class Order
    {
        public int Id { get; set; }
        public string Desc { get; set; }
    }
}
