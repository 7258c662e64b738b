/*
 * Pairs a client's numeric identifier with a display name.
 */
namespace GalvaRix.Timing
{
    public class Client
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
