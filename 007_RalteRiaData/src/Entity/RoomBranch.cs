/*
 * Groups room types under one branch, whose id is a byte.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace RalteRia.Data.Entity
{
    public class RoomBranch
    {
        public byte BranchId { get; set; }
        public List<RoomType> RoomTypes { get; set; }
    }
}
