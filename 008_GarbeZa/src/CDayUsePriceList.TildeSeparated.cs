/*
 * Holds day-use price entries keyed by sub-item id and converts them to and from text in which
 * fields are joined by "|" and entries by "~". FromString appends the parsed entries, GetNode
 * returns the first entry with a matching id, and AddNode replaces an entry with the same id.
 * CalcSIFullPrice_DayUse decodes stored text with FromString and then looks up one entry.
 */
using System;
using System.Collections.Generic;
using EZMisc;

namespace GarbeZa
{
    public class CDayUsePriceList
    {
        /// <summary>
        /// Splitting uses only the first character of each delimiter, while ToString_Encoded writes
        /// the whole string, so a delimiter longer than one character would not survive a round
        /// trip.
        /// </summary>
        public static string STR_Delimiter_Nodes = "~";
        public static string STR_Delimiter_Items = "|";

        private List<CDayUsePriceListNode> mlstItems = new List<CDayUsePriceListNode>();

        /// <summary>
        /// Replaces rather than duplicates: an earlier node with the same sub-item id is removed,
        /// and the new node goes to the end of the list.
        /// </summary>
        public void AddNode(CDayUsePriceListNode a_Node)
        {
            if (this.GetNode(a_Node.iSubItemId) != null)
                mlstItems.Remove(this.GetNode(a_Node.iSubItemId));
            if (mlstItems == null)
                mlstItems = new List<CDayUsePriceListNode>();
            mlstItems.Add(a_Node);
        }

        public CDayUsePriceListNode GetNode(int a_iSubItemId)
        {
            if (mlstItems == null)
                return null;
            for (int i = 0; i < mlstItems.Count; i++)
                if (mlstItems[i].iSubItemId == a_iSubItemId)
                    return mlstItems[i];
            return null;
        }

        public void RemoveNode_BySubItemId(int a_iSubItemId)
        {
            this.RemoveNode(this.GetNode(a_iSubItemId));
        }
        public void RemoveNode(CDayUsePriceListNode a_Node)
        {
            if (mlstItems == null)
                return;
            mlstItems.Remove(a_Node);

        }

        /// <summary>
        /// Each "~" segment needs exactly five "|" fields: id, price, included minutes, price per
        /// extra interval and minutes per extra interval. Empty segments, such as the one after a
        /// trailing "~", and segments with another field count are skipped. Nodes are appended
        /// without clearing or de-duplicating, so GetNode finds the first of any repeats. A
        /// non-numeric field makes Convert throw. For example, "5|100|60|20|30~" yields one node
        /// for sub-item 5.
        /// </summary>
        public void FromString(string a_sValEncoded)
        {
            if (string.IsNullOrEmpty(a_sValEncoded))
                return;
            string[] szParams;
            string[] szNode;
            szParams = a_sValEncoded.Split(CDayUsePriceList.STR_Delimiter_Nodes[0]);
            for (int i = 0; i < szParams.Length; i++)
            {
                if (string.IsNullOrEmpty(szParams[i]))
                    continue;
                szNode = szParams[i].Split(CDayUsePriceList.STR_Delimiter_Items[0]);
                if (szNode.Length != 5)
                    continue;

                CDayUsePriceListNode oDayUsePriceListNode = new CDayUsePriceListNode();
                oDayUsePriceListNode.iSubItemId = Convert.ToInt32(szNode[0]);
                oDayUsePriceListNode.cPrice = Convert.ToDecimal(szNode[1]);
                oDayUsePriceListNode.iMinutesInPrice = Convert.ToInt32(szNode[2]);
                oDayUsePriceListNode.cPriceEachInterval = Convert.ToDecimal(szNode[3]);
                oDayUsePriceListNode.iMinutesExtraInterval = Convert.ToInt32(szNode[4]);

                mlstItems.Add(oDayUsePriceListNode);
            }
        }

        /// <summary>
        /// Every node is followed by "~", so the output ends with a delimiter, and FromString skips
        /// the empty segment after it; decimals are written with the current culture.
        /// </summary>
        public string ToString_Encoded()
        {
            string sEncodedStr = string.Empty;
            for (int i = 0; i < mlstItems.Count; i++)
            {
                sEncodedStr += mlstItems[i].iSubItemId
                         + CDayUsePriceList.STR_Delimiter_Items + mlstItems[i].cPrice
                         + CDayUsePriceList.STR_Delimiter_Items + mlstItems[i].iMinutesInPrice
                         + CDayUsePriceList.STR_Delimiter_Items + mlstItems[i].cPriceEachInterval
                         + CDayUsePriceList.STR_Delimiter_Items + mlstItems[i].iMinutesExtraInterval
                         + CDayUsePriceList.STR_Delimiter_Nodes;
            }
            return sEncodedStr;
        }

    }
}
