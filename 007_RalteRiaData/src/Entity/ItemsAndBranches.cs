/*
 * Bundles a list of items with a list of branches so that both can be passed around together.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace RalteRia.Data.Entity
{
    public class ItemsAndBranches
    {
         public List<Item> Items { get; set;}
        public List<Branch> Branches { get; set;}
}
}
