/*
 * Holds one payment: an int type, the amount and currency, and separate Cash, Cheque, Vaucher,
 * Credit and Transfer detail objects. Each of these objects stays null until it is assigned.
 */
using System;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace RalteRia.Data.Entity
{
        public class Payment
        {
            public int Type { get; set; }
            public decimal Amount { get; set; }
            public short Currency { get; set; }
            public Cash Cash { get; set; }
    	    public Cheque Cheque { get; set; }
    	    public Vaucher Vaucher { get; set; }
    	    public CreditTrans Credit { get; set; }
    	    public Transfer Transfer { get; set; }
    }
}
