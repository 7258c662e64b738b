/*
 * Holds the identity of a logged-in user: the id, full name, permission level and an int of flags.
 */
using System;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace RalteRia.Data.Entity
{
    public class LoginUser
    {
        public int UserId { get; set;}
        public string FullName { get; set;}
        public short Permission { get; set;}
        public int Flags { get; set;}
    }
}
