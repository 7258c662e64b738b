/*
 * Holds day-use price nodes per sub-item and prices a stay between two times. Nodes sit in lstSI
 * with their sub-item ids at the same positions in lstSI_Index, and GetNode finds a node through
 * that id list. For this reason Add and FromString append to both lists together. In text form,
 * node strings are joined with '^' and each node is written as seven ';'-terminated fields.
 * GetPrice charges the base price for the first iMinutesInPrice minutes and one extra charge per
 * interval begun after that.
 */
using System;
using System.Collections;

namespace GarbeZa
{
	//Cada registro tiene la información de un Item
	public class CDayUsePriceList
	{        
        ArrayList lstSI = new ArrayList();
        ArrayList lstSI_Index = new ArrayList();

        /// <summary>
        /// A scratch field reused by FromString; ToString declares its own local of the same name.
        /// </summary>
        CDayUsePriceListNode Node;        

        public void Add(CDayUsePriceListNode Node)
        {
            lstSI.Add(Node);
            lstSI_Index.Add(Node.iSubItemId);
        }

        /// <summary>
        /// Appends to whatever is already held and does not clear first. Null or empty input adds
        /// nothing and returns true.
        /// </summary>
        public bool FromString(string sInput)
        {
            if (sInput == null)
            {
                sInput = "";
            }

            bool bRes = true;
            string[] arNodes = null;

            if (sInput.Length > 0)
            {
                arNodes = sInput.Split(Convert.ToChar("^"));
            }

            // Parsing stops at the first node that fails, but that node is still added with the
            // fields it managed to read, and false is returned.
            for(int i = 0; bRes && arNodes != null && i < arNodes.Length; i++)
            {
                Node = new CDayUsePriceListNode();
                bRes = Node.FromString(arNodes[i]);
                lstSI.Add(Node);
                lstSI_Index.Add(Node.iSubItemId);
            }

            return bRes;
        }

        public override string ToString()
        {
            string s = "";

            for(int i = 0; i < lstSI.Count; i++)
            {
                CDayUsePriceListNode Node = (CDayUsePriceListNode)lstSI[i];

                if (i > 0) { s += "^"; }

                s += Node.ToString();
            }

            return s;
        }

        public CDayUsePriceListNode GetNode(int iSubItemId)
        {
            // IndexOf returns the first match, so with duplicate sub-item ids the earliest node
            // wins. A missing id gives -1, the indexer throws, and the catch returns null.
            int i = lstSI_Index.IndexOf(iSubItemId);

            try
            {
                return (CDayUsePriceListNode)lstSI[i];
            }
            catch
            {
                return null;
            }
        }


        //nota: ojo esto debe coincidir con la función en la oficina.
        //CSubItemEdit
        public decimal GetPrice(int iSubItemId, DateTime tmStart, DateTime tmEnd)
        {
            decimal cTot = 0.0M;

            CDayUsePriceListNode Node = GetNode(iSubItemId);

            if (Node != null)
            {
                cTot = Node.cPrice;

                // Example: cPrice 100, iMinutesInPrice 60, interval 30, cPriceEachInterval 20,
                // start 10:00, end 11:45. The limits 11:00 and 11:30 lie before the end and add 20
                // each; 12:00 does not, so the price is 140. An end of exactly 11:00 adds nothing
                // because the test is strict.
                DateTime dtLimits = tmStart.AddMinutes(Node.iMinutesInPrice);

                // A zero or negative iMinutesExtraInterval adds no extra intervals.
                while(dtLimits < tmEnd && Node.iMinutesExtraInterval > 0)
                {
                    cTot += Node.cPriceEachInterval;
                    dtLimits = dtLimits.AddMinutes(Node.iMinutesExtraInterval);
                }
            }

            // An unknown sub-item is priced at 0.
            return cTot;
        }
    }

    public class CDayUsePriceListNode
    {
        public short iItemId = 0;
        public int iSubItemId = 0;
        public int iMinutesInPrice = 60;//tiempo que cubre
        public int iMinutesExtraInterval = 30;//cada cuando cobrar
        public bool bActive = false;
        public decimal cPrice = 0.0M;//cPrice es el precio del servicio por iMinutesInPrice minutos
        public decimal cPriceEachInterval = 0.0M;//cPriceEachInterval es el precio por cada intervalo adicional de iMinutesExtraInterval

        /// <summary>
        /// Every field is followed by ';', so the text ends with a separator and splits into eight
        /// parts, of which FromString reads seven.
        /// </summary>
        public override string ToString()
        {
            string s = "";
            
            s += iItemId.ToString();                        s += ";";
            s += iSubItemId.ToString();                     s += ";";
            s += bActive.ToString();                        s += ";";
            s += cPrice.ToString();                           s += ";";

            s += iMinutesInPrice.ToString();                s += ";";
            s += iMinutesExtraInterval.ToString();          s += ";";
            s += cPriceEachInterval.ToString();               s += ";";

            return s;
        }

        /// <summary>
        /// Fields are read in the order ToString writes them. A missing or unparsable field, or a
        /// null input, ends parsing and returns false; fields read before it stay set and later
        /// ones keep their old values.
        /// </summary>
        public bool FromString(string sInput)
        {
            int i = 0;

            bool bRes = true;

            try
            {
                string[] ar = sInput.Split(Convert.ToChar(";"));

                iItemId = Convert.ToInt16(ar[i++]);
                iSubItemId = Convert.ToInt32(ar[i++]);
                // Accepts the "True"/"False" text that bool.ToString writes.
                bActive = Convert.ToBoolean(ar[i++]);
                cPrice = Convert.ToDecimal(ar[i++]);

                iMinutesInPrice = Convert.ToInt32(ar[i++]);
                iMinutesExtraInterval = Convert.ToInt32(ar[i++]);
                cPriceEachInterval = Convert.ToDecimal(ar[i++]);
            }
            catch
            {
                bRes = false;
            }

            return bRes;
        }
    }
}
