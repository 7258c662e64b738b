/*
 * Holds the outcome of a login: a success flag, then the user's branch, full name, id, permission
 * level, item id and an int flag.
 */
using System.Xml.Serialization;
using System.Xml.Schema;

namespace RalteRia.Data.Entity
{
    public class Login
    {
        public bool Result { get; set;}
        public short Branch { get; set;}
        public string FullName { get; set;}
        public int UserId { get; set;}
        public short Permission { get; set;}
        public short Itemid { get; set;}
        public int Flag { get; set;}    
    }
}
