/*
 * Holds one user's name, id and active flag.
 */
namespace RalteRia.Data.Entity
{
    public class User
    {
        public string Name { get; set; }
        public short UserId { get; set; }
        public bool Active { get; set; }
    }
}
