/*
 * Data holder for one monthly payment installment and its invoice link.
 */
using System;


using System.Xml.Serialization;

namespace GarbeZa
{
	public class CResMonthlyPaymentLine
	{
		public int iPaymentIndex;
		public decimal cAmount;
		public decimal cPaid_ByClient;
		public int iInvoiceInternalKey;
		public DateTime dtDate;
	}
}
