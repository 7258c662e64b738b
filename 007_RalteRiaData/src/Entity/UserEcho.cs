/*
 * Holds a message with an error code, an id and text, plus byte codes for buttons, icon, line,
 * field and action.
 */
using System;
using System.Data.SqlClient;
using System.Runtime.Serialization.Json;
using Newtonsoft.Json;
using RalteRia.Data.Common;

namespace RalteRia.Data.Entity
{
    public class UserEcho
    {
        public short Error { get; set; }
        public string Id { get; set; }
        public byte Buttons { get; set; }
        public byte Icon { get; set; }
        public byte Line { get; set; }
        public byte Field { get; set; }
        public byte Action { get; set; }
        public string Msg { get; set; }
    }
}
