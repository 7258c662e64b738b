/*
 * Sits at the top of the room tree: a list of branches, where each branch holds room types and
 * each room type holds rooms.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace RalteRia.Data.Entity
{
    public class RoomItem
    {
        public List<RoomBranch> Branches { get; set; }
    }
}
