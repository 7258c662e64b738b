/*
 * Holds a user's id, name text, permission, timestamp and a list of item ids.
 */
using System.Collections.Generic;

namespace RalteRia.Data.Entity
{
    public class UserPayload
    {
        public int UserId { get; set; }

        public List<short> Items { get; set; }

        public double TimeStamp { get; set; }

        public string User { get; set; }

        public short Permission { get; set; }
    }
}
