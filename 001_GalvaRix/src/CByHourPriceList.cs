/*
 * Stores per-sub-item pricing for time-based stays and converts it to and from strings.
 * CByHourPriceList and CByHourPriceListNode write their fields through CStringFactory and read
 * them back through CStringReader in the same order, with the list writing a count before each
 * node's own string. CDayUsePriceList instead joins its nodes with '^', and each
 * CDayUsePriceListNode joins its fields with ';'. CDayUsePriceList also keeps a parallel list of
 * sub-item ids for lookup and prices a stay from the node it finds for a sub-item.
 */
using RalteRia.Data.Types;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web; 
namespace GalvaRix
{
    public class CByHourPriceList
    {
        /// <summary>
        /// FromString replaces this list rather than appending to it.
        /// </summary>
        public List<CByHourPriceListNode> lst = new List<CByHourPriceListNode>();


        /// <summary>
        /// Reads the count first, then exactly that many node strings, so the input has to be text
        /// in the layout ToString writes; a null or empty value leaves an empty list.
        /// </summary>
        public void FromString(string sValue)
        {
            CStringReader sInput = new CStringReader(sValue);
            lst = new List<CByHourPriceListNode>();
            if (!string.IsNullOrEmpty(sValue))
            {
                int iCount = sInput.Pop_Int();
                for (int i = 0; i < iCount; i++)
                {
                    CByHourPriceListNode Node = new CByHourPriceListNode();
                    Node.FromString(sInput.Pop_Str());
                    lst.Add(Node);
                }
            }

        }

        public override string ToString()
        {
            CStringFactory sOut = new CStringFactory();
            // The count goes first so FromString knows how many node strings to pop.
            sOut.Push(lst.Count);
            foreach (CByHourPriceListNode i in lst)
            {
                sOut.Push(i.ToString());
            }
            return sOut.GetString();
        }

    }

    public class CDayUsePriceList
    {
        /// <summary>
        /// lstSI holds the nodes and lstSI_Index holds their sub-item ids at the same positions;
        /// Add and FromString push to both lists so that positions stay aligned for GetNode.
        /// </summary>
        private System.Collections.ArrayList lstSI = new System.Collections.ArrayList();
        private System.Collections.ArrayList lstSI_Index = new System.Collections.ArrayList();
        private CDayUsePriceListNode Node;

        public void Add(CDayUsePriceListNode Node)
        {
            lstSI.Add(Node);
            lstSI_Index.Add(Node.iSubItemId);
        }

        /// <summary>
        /// Appends to the nodes already held rather than replacing them. Null or empty input adds
        /// nothing and returns true; otherwise the loop stops after the first row whose fields fail
        /// to parse and returns false.
        /// </summary>
        public bool FromString(string sInput)
        {
            if (sInput == null) sInput =  "";
            bool bOK = true;
            string[] aRows = null;
            if (sInput.Length > 0 ) aRows = sInput.Split(Convert.ToChar("^"));
            for (int i = 0; bOK && aRows != null && i < aRows.Length; i++)
            {
                Node = new CDayUsePriceListNode();
                bOK = Node.FromString(aRows[i]); 
                lstSI.Add(Node);
                lstSI_Index.Add(Node.iSubItemId);
            }
            return bOK;
        }

        public override string ToString()
        {
            string sOut = "";
            CDayUsePriceListNode Node;
            for (int i = 0; i < lstSI.Count; i++)
            {
                Node = (CDayUsePriceListNode)lstSI[i];
                if (i > 0)
                    sOut += "^"; 
                sOut += Node.ToString();
            }
            return sOut;
        }
        /// <summary>
        /// When sub-item ids repeat, the first match wins. An unknown id gives IndexOf -1, indexing
        /// lstSI at -1 throws, and the catch turns that into null.
        /// </summary>
        public CDayUsePriceListNode GetNode(int iSubItemId)
        {
            int ix = lstSI_Index.IndexOf(iSubItemId);
            
            try
            {
                return (CDayUsePriceListNode)lstSI[ix];
            }
            catch { return null; }
        }
        /// <summary>
        /// The base price covers iMinutesInPrice, and each started extra interval after that adds
        /// cPriceEachInterval. For example, with 60 minutes included and 30-minute intervals, a
        /// stay from 10:00 to 11:40 costs cPrice plus two intervals, one at 11:00 and one at 11:30.
        /// A zero or negative interval adds no extra intervals.
        /// </summary>
        public decimal GetPrice(int iSubItemId, DateTime tmStart, DateTime tmEnd)
        {
            // An unknown sub-item leaves the price at 0.
            decimal cVal = 0;
            CDayUsePriceListNode Node = GetNode(iSubItemId);
            if (Node != null)
            {
                cVal = Node.cPrice;
                DateTime tm = tmStart.AddMinutes(Node.iMinutesInPrice);
                // The strict < means a stay that ends exactly when the included minutes run out
                // adds nothing: from 10:00 to 11:00 with 60 minutes included, tm is 11:00 and the
                // loop never runs.
                while (tm < tmEnd && Node.iMinutesExtraInterval > 0)
                {
                    cVal += Node.cPriceEachInterval;
                    tm = tm.AddMinutes(Node.iMinutesExtraInterval);
                }
            }
            
            return cVal;
        }
    }
    public class CDayUsePriceListNode
    {
        public Int16 iItemId;
        public int iSubItemId;
        public bool bActive;
        public decimal cPrice;
        public int iMinutesInPrice = 60;
        public decimal cPriceEachInterval;
        public int iMinutesExtraInterval = 30;

        /// <summary>
        /// The field order here must match the reads in FromString, with the interval length
        /// written before the interval price; the trailing ';' leaves an empty last element that
        /// FromString never reads.
        /// </summary>
        public override string ToString()
        {
            return "" +
                  iItemId.ToString() + ";" +
                  iSubItemId.ToString() + ";" +
                  bActive.ToString() + ";" +
                  cPrice.ToString() + ";" +
                  iMinutesInPrice.ToString() + ";" +
                  iMinutesExtraInterval.ToString() + ";" +
                  cPriceEachInterval.ToString()+ ";"
                  ;
        }
        /// <summary>
        /// Too few fields make the indexer throw and unparsable values make Convert throw; either
        /// way the method returns false and keeps whatever fields were assigned before the failure.
        /// </summary>
        public bool FromString(string sInput)
        {
            int ix = 0;
            bool bOK = true;
            try
            {

                string[] aRows = sInput.Split(Convert.ToChar(";"));
                iItemId = Convert.ToInt16(aRows[ix++]); ;
                iSubItemId = Convert.ToInt32(aRows[ix++]);
                bActive = Convert.ToBoolean(aRows[ix++]);

                cPrice = Convert.ToDecimal(aRows[ix++]);
                iMinutesInPrice = Convert.ToInt32(aRows[ix++]);
                iMinutesExtraInterval = Convert.ToInt32(aRows[ix++]);
                cPriceEachInterval = Convert.ToDecimal(aRows[ix++]);
            }
            catch
            {
                bOK = false;
            }
            return bOK;
        }
    }

    public class CByHourPriceListNode
    {
        public Int16 iItemId;
        public int iSubItemId;
        public bool bActive;
        public decimal cPrice;

        public decimal cWeekendPrice;


        public int iMinutesInPrice = 60;
        public decimal cPriceEachInterval;

        public decimal cWeekendPriceEachInterval;

        public int iMinutesExtraInterval = 30;

        /// <summary>
        /// The Push order is the format, and FromString must pop the same nine values in this
        /// order.
        /// </summary>
        public override string ToString()
        {
            CStringFactory sOut = new CStringFactory();

            sOut.Push(iItemId);
            sOut.Push(iSubItemId);
            sOut.Push(bActive);

            sOut.Push(cPrice);
            sOut.Push(cWeekendPrice);
            sOut.Push(iMinutesInPrice);
            sOut.Push(iMinutesExtraInterval);
            sOut.Push(cPriceEachInterval);
            sOut.Push(cWeekendPriceEachInterval);
            
            return sOut.GetString();
        }
        /// <summary>
        /// Null or empty input reads nothing, keeps the field defaults and still returns true.
        /// </summary>
        public bool FromString(string sInput)
        {
            bool bOK = true;

            try
            {
                CStringReader sIn = new CStringReader(sInput);

                if (!string.IsNullOrEmpty(sInput))
                {
                    iItemId = sIn.Pop_Short();
                    iSubItemId = sIn.Pop_Int();
                    bActive = sIn.Pop_Bool();

                    cPrice = sIn.Pop_Decimal();
                    cWeekendPrice = sIn.Pop_Decimal();
                    iMinutesInPrice = sIn.Pop_Int();
                    iMinutesExtraInterval = sIn.Pop_Int();
                    cPriceEachInterval = sIn.Pop_Decimal();
                    cWeekendPriceEachInterval = sIn.Pop_Decimal();
                }

            }
            catch
            {
                bOK = false;
            }
            return bOK;
        }
    }

}
