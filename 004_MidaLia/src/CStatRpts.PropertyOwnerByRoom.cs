/*
 * Builds the property-owner income report for one item and period as an XML string and returns it.
 * A root NewDataSet element gets header values first. Then each section adds its own rows:
 * reservation lines as Table, owner-side expenses and extras as ExtrasList, monthly extras as more
 * Table rows, expenses as TableExpenses and room maintenance as RoomMaintenance. Every section
 * reads named SQL templates from mdb, fills their @ placeholders by string replacement and can
 * narrow them to one property owner and one room. Reservation rows compute local amount, agent
 * share, owner share, management fee and a paid-by-client flag, and those values go out as
 * elements beside the raw row columns.
 */
using System;
using EZdb;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using GalvaRix;
using GalvaRix.Invoices;
using EldeTro;
using EZMisc;
using GalvaRix.Reports;

namespace MidaLia
{
	public static partial class CStatRpts
	{
		
		/// <summary>
		/// iItemId chooses the reservations item that the queries run on, while _Token.iItemId and
		/// _Token.iInvoiceItemId are used for parameter lookups. iPropertyOwnerId and a_iRoomId act
		/// as filters only when they are above zero. dtEnd is exclusive for the reservation, extras
		/// and monthly-extras queries and is passed as is to the expense and maintenance queries.
		/// </summary>
		public static string xmlIncome_Detailed_PropertyOwner2(CInfoToken _Token, bool bHeadOffice, CMdb mdb, short iItemId, 
			string sRptName, DateTime dtStart, DateTime dtEnd, eLang_t eLang, int iPropertyOwnerId, short a_iRoomId)
		{
			string sql;
			string[] aSql;
			DataSet ds;
			string sValue;
			decimal cValue;
			// Set once any reservation or monthly-extras row has a non-zero coupon amount, and
			// never reset, so the bHasCoupons element at the end covers all rows.
			bool bCoupon = false;
			// Decides how a positive cPropertyOwnerFixed on a row is used. PropOwner_Amount makes
			// it the owner's share. Lina_amount makes it replace the line amount before the
			// percentages are applied.
			eFixedField_t eFixedField;
			bool bCoordinateMonthlyPayments;
			DataRow dr;
			DateTime dtValue;
			bool bPaid;

			bool bHasNoVatItem = false;

			try
			{
				// If the parameter is missing or the lookup throws, the catch leaves the flag
				// false.
				bHasNoVatItem = mdb.GetParam("bRptsWithNoVat") == true.ToString();
			}
			catch
			{
			}

			eFixedField = eFixedField_t.PropOwner_Amount;
			// Only the exact string "1" selects Lina_amount. Any other value, including an empty
			// one, keeps PropOwner_Amount.
			if(mdb.GetParam(_Token.iItemId, "iPropMng_FixedAmountType") == "1")
				eFixedField = eFixedField_t.Lina_amount;
		
			// When set, the month window written for each monthly-extras row starts on the first
			// day of its month and not on the stay's own day of month.
			bCoordinateMonthlyPayments = mdb.GetParam(_Token.iItemId, "MnthlyPay_CoordinatePayments") == "1";

			decimal cLina_NoCoupons = 0;
			decimal cLina_NoCoupons_ForiegnCurrency;
			decimal cLina_CouponsOnly;
			decimal cLina_CouponsOnly_ForiegnCurrency;
			decimal cAgentFixed;
			decimal cAgent;
			decimal cExchangeRate;
			decimal cExchange1, cExchange2;
			decimal cPropertyOwnerFixed = 0, cPropertyOwner = 0;
			decimal cPropertyOwnerPercent = 0, cAgentPercent = 0, cManagementFee;
			DateTime dtStart2;
			DateTime dtEnd2;
			short iCurrency;
			short iRoomId = 0;
			int iOrderId = 0;
			short iMonth = 0;
			int iIndex2 = 0, iIndex3 = 0;

			// 7 / 2 is 3.5, and "N2" formats it as "3.50" in a dot culture or "3,50" in a comma
			// culture. Index 1 of that string is therefore the current culture's decimal
			// separator. The code swaps it for "." before parsing database values.
			decimal cVat = (Convert.ToDecimal(7) / Convert.ToDecimal(2));
			string sDecPoint = cVat.ToString("N2").Substring(1, 1);

			XmlDocument xmlDoc;
			XmlDeclaration xmlDec;
			XmlElement xmlParent;
			XmlElement topLevelNode, node;
			XmlText childValueNode;
			
			xmlDoc = new XmlDocument();
			xmlDec = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
			xmlParent = null;

			// The declaration is inserted before DocumentElement, which is still null at that
			// point, so it lands ahead of the root that is appended next.
			topLevelNode = xmlDoc.CreateElement("NewDataSet");
			xmlDoc.InsertBefore(xmlDec, xmlDoc.DocumentElement);
			xmlDoc.AppendChild(topLevelNode);

			node = xmlDoc.CreateElement("sRptName");
			childValueNode = xmlDoc.CreateTextNode(sRptName);
			node.AppendChild(childValueNode);
			topLevelNode.AppendChild(node);

			node = xmlDoc.CreateElement("dtNow");
			childValueNode = xmlDoc.CreateTextNode(dt.Now().ToShortTimeString() + " " + dt.Now().ToShortDateString());
			node.AppendChild(childValueNode);
			topLevelNode.AppendChild(node);

			node = xmlDoc.CreateElement("iLang");
			childValueNode = xmlDoc.CreateTextNode(Convert.ToInt32(eLang).ToString());
			node.AppendChild(childValueNode);
			topLevelNode.AppendChild(node);

			node = xmlDoc.CreateElement("bHeadOffice");
			childValueNode = xmlDoc.CreateTextNode(bHeadOffice == true ? "1" : "0");
			node.AppendChild(childValueNode);
			topLevelNode.AppendChild(node);
				
			node = xmlDoc.CreateElement("cExchangeRate_1");
			// Entries 1 and 2 of aExchangeRates are the rates that the queries and the currency
			// switch below pair with currency codes 1 and 2.
			childValueNode = xmlDoc.CreateTextNode(Convert.ToDecimal(_Token.aExchangeRates.GetValue(1)).ToString());
			node.AppendChild(childValueNode);
			topLevelNode.AppendChild(node);
				
			node = xmlDoc.CreateElement("cExchangeRate_2");
			childValueNode = xmlDoc.CreateTextNode(Convert.ToDecimal(_Token.aExchangeRates.GetValue(2)).ToString());
			node.AppendChild(childValueNode);
			topLevelNode.AppendChild(node);
				
			node = xmlDoc.CreateElement("sdtKey");
			// A compact start-date key with two-digit year, month and day.
			childValueNode = xmlDoc.CreateTextNode(dtStart.ToString("yyMMdd"));
			node.AppendChild(childValueNode);
			topLevelNode.AppendChild(node);
				


			// Called once for the same item before any report query is read below.
			UpdOrdes_CalcColumns(_Token, bHeadOffice, mdb, iItemId);


			// Reservations
			sql = mdb.SQLQuery("PropertyOwnerRpt2");

			// Placeholders are replaced as plain text, so each value goes into the SQL as written.
			// Rates get "," changed to "." so a comma culture still yields a valid SQL number.
			sql = sql.Replace("@iItemId", iItemId.ToString());
			sql = sql.Replace("@iInvoiceItemId", _Token.GetItem(iItemId).iInvoiceItemId.ToString());
			sql = sql.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
			// One day is taken off the exclusive end so the query can compare inclusively. An end
			// on the first of a month becomes the last day of the month before.
			sql = sql.Replace("@dtEnd", dtEnd.AddDays(-1).ToString("yyyy-MM-dd"));
			sql = sql.Replace("@iCountryCurrency", _Token.iCountryCurrency.ToString());
			sql = sql.Replace("@cExchangeRate_1", _Token.aExchangeRates.GetValue(1).ToString().Replace(",", "."));
			sql = sql.Replace("@cExchangeRate_2", _Token.aExchangeRates.GetValue(2).ToString().Replace(",", "."));
			sql = sql.Replace("@bByInvoices", "0".ToString());

			// 23/12/09 - ticket 1879
			Decimal cVatValue = 0;
			try
			{
				// Read from the invoice item's parameters. A missing or non-numeric value leaves 0
				// in the query.
				cVatValue = Convert.ToDecimal(mdb.GetParam(_Token.iInvoiceItemId, "cVat"));
			}
			catch
			{
			}
			sql = sql.Replace("@cVat", cVatValue.ToString().Replace(",", "."));


			// The template holds several queries separated by "~". Index 0 is reservations, 1
			// monthly extras, 2 owner-side expenses and 3 extras. Indexes 4 to 8 are the scalar
			// paid-amount lookups used per row.
			aSql = sql.Split(Convert.ToChar("~"));
			sql = aSql[0];
			// Replace changes every "WHERE" in the query, so each WHERE clause gets the condition.
			// When both filters apply, the room test is inserted last and so comes first: "WHERE
			// R.iRoomId = 5 and J3_POwner.iLeftId = 7 and ...".
			if(iPropertyOwnerId > 0)
				sql = sql.Replace("WHERE", "WHERE J3_POwner.iLeftId = " + iPropertyOwnerId.ToString() + " and ");
			if(a_iRoomId > 0)
				sql = sql.Replace("WHERE", "WHERE R.iRoomId = " + a_iRoomId.ToString() + " and ");

			bool bRecieptsOnly = mdb.GetParam(_Token.GetItem(iItemId).iInvoiceItemId, "bRecieptsOnly") == true.ToString();

			// Each row of this result becomes one Table element. The rows are also changed in
			// place, so the paid columns hold the recalculated amounts before they are written.
			ds = mdb.ds(sql);
			if(ds.Tables[0].Rows.Count > 0)
			{
				for(int i = 0; i < ds.Tables[0].Rows.Count; i++)
				{
					// Values are reset for every row so that a column missing or failing to parse
					// on one row does not carry the previous row's value. iMonth starts at -1 to
					// mean "not read".
					iRoomId = 0;
					iMonth = -1;
					iOrderId = 0;

					cLina_NoCoupons = cLina_NoCoupons_ForiegnCurrency = cLina_CouponsOnly = cLina_CouponsOnly_ForiegnCurrency = cAgentFixed = cPropertyOwnerFixed =
						cPropertyOwnerPercent = cAgentPercent = cExchangeRate = cManagementFee = Convert.ToDecimal(0);

					xmlParent = xmlDoc.CreateElement("Table");
					topLevelNode.AppendChild(xmlParent);

					node = xmlDoc.CreateElement("iLineIndex");
					// iIndex2 also numbers the monthly-extras Table rows added later, so line
					// indexes keep counting across both sections.
					childValueNode = xmlDoc.CreateTextNode((iIndex2++).ToString());
					node.AppendChild(childValueNode);
					xmlParent.AppendChild(node);

					//ticket #933 - paid amounts could be confusing
					decimal cPaid = decimal.Zero;

					// Must use a different query, to sum all paid ammounts for the specified reservationsline,
					// because the current query only returns the paid amount for the specified month and reservationsline
					sql = aSql[8];
					sql = sql.Replace("@iRefId", ds.Tables[0].Rows[i]["iReservationLineId"].ToString());
					// If iMonthIndex is missing or not numeric, iMonth stays -1 and the query
					// below receives 0.
					try{iMonth = Convert.ToInt16(ds.Tables[0].Rows[i]["iMonthIndex"]);}catch{}
					sql = sql.Replace("@iMonthIndex", (iMonth != -1 ? iMonth : 0).ToString());

					// The row's cPaid is overwritten only when this scalar is positive. A failed
					// or empty query keeps whatever the main query returned.
					try{cPaid = Convert.ToDecimal(mdb.ExecuteScaler(sql));}catch{}
					if(cPaid > decimal.Zero)
						ds.Tables[0].Rows[i]["cPaid"] = cPaid;

					// Discover if any of the reservation lines has coupons - and not in the property currency
					// Must search it here, because there will not be any when the query has moved to the next one!
					if(bCoupon == false)
					{
						// The flag is checked per row while the row is in hand. Once it is true,
						// later rows are not checked.
						if(Convert.ToDecimal(ds.Tables[0].Rows[i]["cLina_CouponsOnly_ForiegnCurrency"]) != decimal.Zero)
							bCoupon = true;
					}

					decimal cPaid_ByClient = decimal.Zero;
					// Query 4 sums client payments by reservation line and order. As with cPaid,
					// only a positive result replaces the row's column.
					sql = aSql[4];
					sql = sql.Replace("@iReservationsLineId", ds.Tables[0].Rows[i]["iReservationLineId"].ToString());
					sql = sql.Replace("@iOrderId", ds.Tables[0].Rows[i]["iOrderId"].ToString());
					try{cPaid_ByClient = Convert.ToDecimal(mdb.ExecuteScaler(sql));}catch{}
					if(cPaid_ByClient > decimal.Zero)
						ds.Tables[0].Rows[i]["cPaid_ByClient"] = cPaid_ByClient;

					// Walks the columns in result order. Known columns are captured into locals
					// for the calculation, and every column is also written into the row element.
					for(int j = 0; j < ds.Tables[0].Columns.Count; j++)
					{
						switch (ds.Tables[0].Columns[j].ColumnName)
						{
							case "cExchangeRate":
								try{cExchangeRate = Convert.ToDecimal(ds.Tables[0].Rows[i][j].ToString());}catch{}
							break;
							case "cAgentFixed":
								try{cAgentFixed = Convert.ToDecimal(ds.Tables[0].Rows[i][j].ToString());}catch{}
							break;
							case "cLina_NoCoupons":
								try{cLina_NoCoupons = Convert.ToDecimal(ds.Tables[0].Rows[i][j].ToString());}catch{}
							break;
							case "cLina_CouponsOnly_ForiegnCurrency":
								try{cLina_CouponsOnly_ForiegnCurrency = Convert.ToDecimal(ds.Tables[0].Rows[i][j].ToString());}catch{}
							break;
							case "cLina_NoCoupons_ForiegnCurrency":
								try{cLina_NoCoupons_ForiegnCurrency = Convert.ToDecimal(ds.Tables[0].Rows[i][j].ToString());}catch{}
								break;
							case "cPropertyOwnerPercent":
								try{cPropertyOwnerPercent = Convert.ToDecimal(ds.Tables[0].Rows[i][j].ToString());}catch{}
							break;
							case "cAgentPercent":
								try{cAgentPercent = Convert.ToDecimal(ds.Tables[0].Rows[i][j].ToString());}catch{}
							break;
							case "cManagementFee":
								try{cManagementFee = Convert.ToDecimal(ds.Tables[0].Rows[i][j].ToString());}catch{}
							break;
							case "cPropertyOwnerFixed":
								try{cPropertyOwnerFixed = Convert.ToDecimal(ds.Tables[0].Rows[i][j].ToString());}catch{}
							break;
							case "dtStart":
								try{dtStart2 = Convert.ToDateTime(ds.Tables[0].Rows[i][j].ToString());}catch{}
							break;
							case "dtEnd":
								try{dtEnd2 = Convert.ToDateTime(ds.Tables[0].Rows[i][j].ToString());}catch{}
							break;
							case "iRoomId":
								// A missing or non-numeric room id falls back to 0 instead of
								// keeping the earlier value.
								try{iRoomId = Convert.ToInt16(ds.Tables[0].Rows[i][j].ToString());}catch{iRoomId = 0;}
							break;
							case "iOrderId":
								try
								{
									iOrderId = Convert.ToInt32(ds.Tables[0].Rows[i][j].ToString());
								}
								catch{iOrderId = 0;}
								break;
							case "iMonthIndex":
								try{iMonth = Convert.ToInt16(ds.Tables[0].Rows[i][j].ToString());}catch{iMonth = 0;}
							break;
						}

						if(ds.Tables[0].Columns[j].DataType == typeof(DateTime))
						{
							// Date columns also get an "i"-prefixed element holding whole days
							// since 2001-01-01. For example, 2001-01-11 gives 10 and earlier dates
							// give negative numbers.
							node = xmlDoc.CreateElement("i" + ds.Tables[0].Columns[j].ColumnName);
							DateTime d1 = Convert.ToDateTime(ds.Tables[0].Rows[i][j]);
							childValueNode = xmlDoc.CreateTextNode((d1 - Convert.ToDateTime("2001-01-01")).Days.ToString());
							node.AppendChild(childValueNode);
							xmlParent.AppendChild(node);
							sValue = d1.ToShortDateString();
						}
						else if(ds.Tables[0].Columns[j].DataType == typeof(decimal))
						{
							// These three columns are held back here because they are written
							// after the fixed-amount and exchange-rate calculation, with their
							// recalculated values.
							if(ds.Tables[0].Columns[j].ColumnName == "cLina_NoCoupons")
								sValue = "DoNot";
							else if(ds.Tables[0].Columns[j].ColumnName == "cLina_NoCoupons_ForiegnCurrency")
								sValue = "DoNot";
							else if(ds.Tables[0].Columns[j].ColumnName == "cPropertyOwnerFixed")
								sValue = "DoNot";
							else
							{
								node = xmlDoc.CreateElement("f" + ds.Tables[0].Columns[j].ColumnName);
								// The "." in the raw text is swapped for the culture's currency
								// separator so Convert.ToDecimal reads it under the current
								// culture. Each decimal is written twice: "f"-prefixed in N2
								// format, and raw under its own name.
								cValue = Convert.ToDecimal(
									ds.Tables[0].Rows[i][j].ToString().Replace(
									".", 
									System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator));
								childValueNode = xmlDoc.CreateTextNode(cValue.ToString("N2"));
								node.AppendChild(childValueNode);
								xmlParent.AppendChild(node);
								sValue = cValue.ToString();
							}
						}
						else
							sValue = ds.Tables[0].Rows[i][j].ToString();

						// "DoNot" is a marker only. It stops the plain element from being written
						// for the three withheld columns.
						if(sValue != "DoNot")
						{
							node = xmlDoc.CreateElement(ds.Tables[0].Columns[j].ColumnName);
							childValueNode = xmlDoc.CreateTextNode(sValue);
							node.AppendChild(childValueNode);
							xmlParent.AppendChild(node);
						}
					}


					//	if there is a fixed amount, there's no need for discount as
					//	the fixed amount is what is important
					if(cPropertyOwnerFixed > Convert.ToDecimal(0) && eFixedField == eFixedField_t.Lina_amount)
					{
						// Under Lina_amount the fixed amount stands in for the foreign-currency
						// line total, so the agent and owner percentages below are taken from it.
						cLina_NoCoupons_ForiegnCurrency = cPropertyOwnerFixed;
					}
					// The local no-coupon figure is always recomputed from the foreign amount and
					// the row's rate. The value read from the column is discarded.
					cLina_NoCoupons = cLina_NoCoupons_ForiegnCurrency * cExchangeRate;
					// A positive fixed agent amount wins over the percentage. Otherwise, with 1000
					// foreign plus 200 coupons at 10%, the agent gets 120.
					if(cAgentFixed > Convert.ToDecimal(0))
					{
						cAgent = cAgentFixed;
					}
					else
					{
						cAgent = (cLina_NoCoupons_ForiegnCurrency + cLina_CouponsOnly_ForiegnCurrency) * (cAgentPercent / Convert.ToDecimal(100.0));
					}

					decimal cLocalAmount = decimal.Zero;
					iCurrency = Convert.ToInt16(ds.Tables[0].Rows[i]["iCurrency"]);
					int iReservationLineId = Convert.ToInt32(ds.Tables[0].Rows[i]["iReservationLineId"]);

					// For lines already in the country currency the row's own rate is used as is.
					// With rate 1 and the figures above, 1000 + 200 − 120 = 1080.
					if(iCurrency == _Token.iCountryCurrency)
					{
						cLocalAmount = cExchangeRate * (cLina_NoCoupons_ForiegnCurrency + cLina_CouponsOnly_ForiegnCurrency - cAgent);
					}
					else
					{
						// use the exchange rates of the invoices issued for the order
						decimal cInvoicedAmount = decimal.Zero;
						decimal cInvoicedLocalAmount = decimal.Zero;

						// All invoice lines of this order on the invoice item are read with their
						// sign, rate and reference. They are used to value the foreign-currency
						// line at the rates actually invoiced.
						sql = string.Format("select IH.iInvoiceType, IL.cAmount, IL.cExchangeRate, IL.iCurrency, IL.iRefType, IL.iRefId from InvoiceHeader as IH inner join InvoiceLines as IL on IH.iItemId = IL.iItemId and IH.iInvoiceInternalKey = IL.iInvoiceInternalKey where IH.iItemId = {0} and IH.iResItemId = {1} and IH.iOrderId = {2} ", _Token.GetItem(iItemId).iInvoiceItemId, iItemId, iOrderId);
						DataSet dsInvoiceLines = mdb.ds(sql);
						// Tender rows of invoice type 1 for the order. Here only their exchange
						// rates are used, to lower the fallback rate.
						sql = string.Format("select IH.dtCreated, IH.iInvoiceInternalKey, IH.iInvoiceType, IL.cAmount, IL.cExchangeRate, IL.iCurrency, 0 as iRefType, 0 as iRefId from InvoiceHeader as IH inner join InvoiceTender as IL on IH.iItemId = IL.iItemId and IH.iInvoiceInternalKey = IL.iInvoiceInternalKey where IH.iItemId = {0} and IH.iInvoiceType = 1 and IH.iResItemId = {1} and IH.iOrderId = {2} ", _Token.GetItem(iItemId).iInvoiceItemId, iItemId, iOrderId);
						DataSet dsInvoiceTender = mdb.ds(sql);

						// -1 means the count of open lines for the order has not been queried yet.
						// It is fetched lazily, at most once per reservation row.
						int iOpenLines = -1;
						decimal cLowestExchangeRate = cExchangeRate;
						bool bExchangeRateFound = false;
						// Each entry pairs a signed invoiced amount (Key) with its exchange rate
						// (Value). They feed the average-rate case below.
						List<KeyValuePair<decimal, decimal>> aInvoicedAmounts = new List<KeyValuePair<decimal, decimal>>();

						foreach(DataRow drLine in dsInvoiceLines.Tables[0].Rows)
						{
							short iInvoiceType = Convert.ToInt16(drLine["iInvoiceType"]);
							short iLineCurrency = Convert.ToInt16(drLine["iCurrency"]);
							short iRefType = Convert.ToInt16(drLine["iRefType"]);
							int iRefId = Convert.ToInt32(drLine["iRefId"]);

							// Only lines in this reservation's foreign currency count. Lines in
							// the country currency or in another currency are ignored.
							if(iLineCurrency != _Token.iCountryCurrency && iLineCurrency == iCurrency)
							{
								// The open-line count is only needed when a line does not point
								// directly at this reservation line, so the query runs only then.
								if(iRefType != 1 || iRefId != iReservationLineId)
								{
									if(iOpenLines == -1)
									{
										sql = string.Format("select count(iLineId) from Reservations where iItemId = {0} and iOrderId = {1} and iLineType = 0 and iLineStatus = 1", iItemId, iOrderId);
										try{iOpenLines = mdb.ExecuteIntScalar(sql);}catch{}
									}
								}

								decimal cLineExchangeRate = decimal.One;
								if(iRefType == 1)
								{
									// A line is attributed to this reservation when it references
									// this reservation line, or when the order has exactly one
									// open line and so no other line it could belong to. Invoice
									// type 3 enters with a negative sign.
									if(iOpenLines == 1 || iRefId == iReservationLineId)
									{
										decimal cLineAmount = Convert.ToDecimal(iInvoiceType == 3 ? -1 : 1) * Convert.ToDecimal(drLine["cAmount"]);
										cLineExchangeRate = Convert.ToDecimal(drLine["cExchangeRate"]);
										cInvoicedLocalAmount += cLineAmount * cLineExchangeRate;
										cInvoicedAmount += cLineAmount;
										aInvoicedAmounts.Add(new KeyValuePair<decimal, decimal>(cLineAmount, cLineExchangeRate));
									}
								}

								// The first non-one rate that is seen becomes the starting point.
								// After that, any lower rate on a matching line replaces it,
								// including lines that were not attributed to this reservation.
								if(bExchangeRateFound == false && cLineExchangeRate != decimal.One)
								{
									cLowestExchangeRate = cLineExchangeRate;
									bExchangeRateFound = true;
								}
								if(Convert.ToDecimal(drLine["cExchangeRate"]) < cLowestExchangeRate)
									cLowestExchangeRate = Convert.ToDecimal(drLine["cExchangeRate"]);
							}
						}

						foreach(DataRow drTender in dsInvoiceTender.Tables[0].Rows)
						{
							try
							{
								decimal cTenderExchangeRate = Convert.ToDecimal(drTender["cExchangeRate"]);
								// Tender rates of 1 or 0 are skipped. A non-numeric rate is caught
								// and the tender row ignored.
								if(cTenderExchangeRate != decimal.One && cTenderExchangeRate != decimal.Zero)
								{
									if(bExchangeRateFound == false)
									{
										cLowestExchangeRate = cTenderExchangeRate;
										bExchangeRateFound = true;
									}
									if(cTenderExchangeRate < cLowestExchangeRate)
										cLowestExchangeRate = cTenderExchangeRate;
								}
							}
							catch
							{
							}
						}

						// Fully invoiced case: the net foreign amount is no more than what was
						// invoiced. For example, 600 at 3.5 plus 400 at 4.0 gives 3700 / 1000 =
						// 3.7, so a net of 900 becomes 3330.
						if(cInvoicedAmount > decimal.Zero && cLina_NoCoupons_ForiegnCurrency + cLina_CouponsOnly_ForiegnCurrency - cAgent <= cInvoicedAmount && aInvoicedAmounts.Count > 0)
						{
							// fully invoiced - use the average exchange rate of the invoices
							decimal cTotalAmount = decimal.Zero;
							decimal cTotalLocalAmount = decimal.Zero;
							foreach(KeyValuePair<decimal, decimal> invoicedAmount in aInvoicedAmounts)
							{
								cTotalLocalAmount += invoicedAmount.Key * invoicedAmount.Value;
								cTotalAmount += invoicedAmount.Key;
							}
							decimal cAverageExchangeRate = cTotalLocalAmount / cTotalAmount;
							cLocalAmount = (cLina_NoCoupons_ForiegnCurrency + cLina_CouponsOnly_ForiegnCurrency - cAgent) * cAverageExchangeRate;
						}
						else
						{
							// Partly invoiced case: the invoiced part is kept at its invoiced
							// rates and the rest is valued at the lowest rate. With 600 invoiced
							// at 3.5, a net of 1080 and a lowest rate of 3.5, the result is 2100 +
							// 480 × 3.5 = 3780.
							cLocalAmount = cInvoicedLocalAmount;
							cLocalAmount += cLowestExchangeRate * (cLina_NoCoupons_ForiegnCurrency + cLina_CouponsOnly_ForiegnCurrency - cAgent - cInvoicedAmount);
						}
					}


					// Owner share as a percentage of the local amount. At 70%, 3780 gives 2646.
					cPropertyOwner = Convert.ToDecimal(cLocalAmount) * Convert.ToDecimal(cPropertyOwnerPercent / 100);



					decimal cManagementFeeForCalculation = Convert.ToDecimal(0);
					bool bManagementFeePercent = false;

					// Under PropOwner_Amount a positive fixed amount is the owner's share
					// outright, and no management fee is reported for the row.
					if(cPropertyOwnerFixed > Convert.ToDecimal(0) && eFixedField == eFixedField_t.PropOwner_Amount)
					{
						cPropertyOwner = cPropertyOwnerFixed;
						cManagementFee = Convert.ToDecimal(0);
						cManagementFeeForCalculation = Convert.ToDecimal(0);
					}
					else
					{
						// At exactly 100% the row's own cManagementFee column is kept as the fee.
						// Below 100 the fee is what is left over: 3780 − 2646 = 1134. The tariff
						// becomes the percentage 30, flagged as a percent.
						if(cPropertyOwnerPercent == 100)
						{
							cManagementFeeForCalculation = cManagementFee;
						}
						else
						{
							// managment fee - top down

							cManagementFee = cLocalAmount - cPropertyOwner;

							cManagementFeeForCalculation = 100 - cPropertyOwnerPercent;
							bManagementFeePercent = true;
						}
					}

					// The three elements held back in the column loop are written here with their
					// recalculated values.
					node = xmlDoc.CreateElement("cLina_NoCoupons");
					childValueNode = xmlDoc.CreateTextNode(cLina_NoCoupons.ToString());
					node.AppendChild(childValueNode);
					xmlParent.AppendChild(node);

					node = xmlDoc.CreateElement("cLina_NoCoupons_ForiegnCurrency");
					childValueNode = xmlDoc.CreateTextNode(cLina_NoCoupons_ForiegnCurrency.ToString());
					node.AppendChild(childValueNode);
					xmlParent.AppendChild(node);

					node = xmlDoc.CreateElement("fcLina_NoCoupons_ForiegnCurrency");
					cValue = Convert.ToDecimal(
						cLina_NoCoupons_ForiegnCurrency.ToString().Replace(
						".", 
						System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator));
					childValueNode = xmlDoc.CreateTextNode(cValue.ToString("N2"));
					node.AppendChild(childValueNode);
					xmlParent.AppendChild(node);

							
					node = xmlDoc.CreateElement("cPropertyOwnerFixed");
					childValueNode = xmlDoc.CreateTextNode(cPropertyOwnerFixed.ToString());
					node.AppendChild(childValueNode);
					xmlParent.AppendChild(node);
				
					node = xmlDoc.CreateElement("cPropertyOwner");
					childValueNode = xmlDoc.CreateTextNode(cPropertyOwner.ToString());
					node.AppendChild(childValueNode);
					xmlParent.AppendChild(node);

					// The fee element is written only when it is positive. Rows with no fee get no
					// cManagementFee_ForRpt at all.
					if(cManagementFee > decimal.Zero)
					{
						node = xmlDoc.CreateElement("cManagementFee_ForRpt");
						childValueNode = xmlDoc.CreateTextNode(Math.Round(cManagementFee, 2).ToString());
						node.AppendChild(childValueNode);
						xmlParent.AppendChild(node);
					}
				
					node = xmlDoc.CreateElement("cAgent");
					// cAgent is in the line's own currency here, so the local figure is the agent
					// amount times the row's rate.
					childValueNode = xmlDoc.CreateTextNode((cExchangeRate * cAgent).ToString());
					node.AppendChild(childValueNode);
					xmlParent.AppendChild(node);

					node = xmlDoc.CreateElement("cAgentForignCurrency");
					childValueNode = xmlDoc.CreateTextNode((cAgent).ToString());
					node.AppendChild(childValueNode);
					xmlParent.AppendChild(node);


					node = xmlDoc.CreateElement("fcAgent");
					childValueNode = xmlDoc.CreateTextNode((cExchangeRate * cAgent).ToString("N2"));
					node.AppendChild(childValueNode);
					xmlParent.AppendChild(node);

					// Under this name the agent amount is written unchanged, since cAgent is
					// already in the line currency in this section.
					node = xmlDoc.CreateElement("cAgent_div_cExchangeRate");
					childValueNode = xmlDoc.CreateTextNode((cAgent).ToString());
					node.AppendChild(childValueNode);
					xmlParent.AppendChild(node);

					node = xmlDoc.CreateElement("fcAgent_div_cExchangeRate");
					childValueNode = xmlDoc.CreateTextNode((cAgent).ToString("N2"));
					node.AppendChild(childValueNode);
					xmlParent.AppendChild(node);


					node = xmlDoc.CreateElement("cLocalAmount");
					childValueNode = xmlDoc.CreateTextNode(cLocalAmount.ToString());
					node.AppendChild(childValueNode);
					xmlParent.AppendChild(node);

					node = xmlDoc.CreateElement("fcLocalAmount");
					childValueNode = xmlDoc.CreateTextNode(cLocalAmount.ToString("N2"));
					node.AppendChild(childValueNode);
					xmlParent.AppendChild(node);

					node = xmlDoc.CreateElement("sCountryCurrencySymbol");
					childValueNode = xmlDoc.CreateTextNode(_Token.sCurrencySymbol);
					node.AppendChild(childValueNode);
					xmlParent.AppendChild(node);

					bool bPaidByClient = false;

					// ticket #933
					bPaidByClient = (cPaid_ByClient) + 1 + ((cPaid_ByClient) * Convert.ToDecimal(0.02)) >= cLocalAmount;

					node = xmlDoc.CreateElement("bPaidByClient");
					childValueNode = xmlDoc.CreateTextNode(bPaidByClient == true ? "1" : "0");
					node.AppendChild(childValueNode);
					xmlParent.AppendChild(node);

					node = xmlDoc.CreateElement("cLineTarrif");
					// Holds the percentage (100 − owner percent) when bManagementFeePercent is
					// set, and the fixed fee amount otherwise. Only the formatted version applies
					// N2, and only to amounts.
					childValueNode = xmlDoc.CreateTextNode(!bManagementFeePercent ? cManagementFeeForCalculation.ToString() : cManagementFeeForCalculation.ToString());
					node.AppendChild(childValueNode);
					xmlParent.AppendChild(node);

					node = xmlDoc.CreateElement("fcLineTarrif");
					childValueNode = xmlDoc.CreateTextNode(bManagementFeePercent ? cManagementFeeForCalculation.ToString() : cManagementFeeForCalculation.ToString("N2"));
					node.AppendChild(childValueNode);
					xmlParent.AppendChild(node);

					node = xmlDoc.CreateElement("bLineTarrifPercent");
					childValueNode = xmlDoc.CreateTextNode(bManagementFeePercent == true ? "1" : "0");
					node.AppendChild(childValueNode);
					xmlParent.AppendChild(node);

				}
			}


			// Expenses - calculated by property owner
			sql = aSql[2];
			sql = sql.Replace("@bHeadOffice", bHeadOffice == true ? "1" : "0");
			sql = sql.Replace("@iItemId", iItemId.ToString());
			sql = sql.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
			sql = sql.Replace("@dtEnd", dtEnd.AddDays(-1).ToString("yyyy-MM-dd"));
			sql = sql.Replace("@iCountryCurrency", _Token.iCountryCurrency.ToString());
			sql = sql.Replace("@cExchangeRate_1", _Token.aExchangeRates.GetValue(1).ToString().Replace(",", "."));
			sql = sql.Replace("@cExchangeRate_2", _Token.aExchangeRates.GetValue(2).ToString().Replace(",", "."));
			if(iPropertyOwnerId > 0)
				sql = sql.Replace("WHERE", "WHERE J3_POwner.iLeftId = " + iPropertyOwnerId.ToString() + " and ");
			if(a_iRoomId > 0)
				sql = sql.Replace("WHERE", "WHERE R.iRoomId = " + a_iRoomId.ToString() + " and ");

			ds = mdb.ds(sql);

			// The row count of this result is written as iExtrasList. The extras section further
			// down appends another element with the same name.
			node = xmlDoc.CreateElement("iExtrasList");
			childValueNode = xmlDoc.CreateTextNode(ds.Tables[0].Rows.Count.ToString());
			node.AppendChild(childValueNode);
			topLevelNode.AppendChild(node);

			decimal cExtras_PropertyOwner;
			decimal cPaid_ByClient2;

			if(ds.Tables[0].Rows.Count > 0)
			{
				for(int i = 0; i < ds.Tables[0].Rows.Count; i++)
				{
					//	make sure this is reset
					cPaid_ByClient2 = cExtras_PropertyOwner = Convert.ToDecimal(0);

					xmlParent = xmlDoc.CreateElement("ExtrasList");
					topLevelNode.AppendChild(xmlParent);

					node = xmlDoc.CreateElement("iLineIndex");
					childValueNode = xmlDoc.CreateTextNode((iIndex3++).ToString());
					node.AppendChild(childValueNode);
					xmlParent.AppendChild(node);

					for(int j = 0; j < ds.Tables[0].Columns.Count; j++)
					{
						switch (ds.Tables[0].Columns[j].ColumnName)
						{
							case "cExtras_PropertyOwner":
								// The "." in the text is swapped for the separator found from
								// "3.50", so the value parses under the current culture.
								try{cExtras_PropertyOwner = Convert.ToDecimal(ds.Tables[0].Rows[i][j].ToString().Replace(".", sDecPoint));}catch{}
						break;
							case "cPaid_ByClient":
								try{cPaid_ByClient2 = Convert.ToDecimal(ds.Tables[0].Rows[i][j].ToString().Replace(".", sDecPoint));}catch{}
						break;
					}

						// Every decimal column gets an "f" element in N2 format. A value that
						// cannot be converted, such as DBNull, is written as "0".
						if(ds.Tables[0].Columns[j].DataType == typeof(decimal))
						{
							node = xmlDoc.CreateElement("f" + ds.Tables[0].Columns[j].ColumnName);
							try
							{
								childValueNode = xmlDoc.CreateTextNode(Convert.ToDecimal(ds.Tables[0].Rows[i][j]).ToString("N2"));
							}
							catch
							{
								childValueNode = xmlDoc.CreateTextNode("0");
							}
							node.AppendChild(childValueNode);
							xmlParent.AppendChild(node);
						}


						node = xmlDoc.CreateElement(ds.Tables[0].Columns[j].ColumnName);
						childValueNode = xmlDoc.CreateTextNode(ds.Tables[0].Rows[i][j].ToString());
						node.AppendChild(childValueNode);
						xmlParent.AppendChild(node);
					}

					// ticket #933
					bool bPaidByClient2 = (cPaid_ByClient2) + 1 + ((cPaid_ByClient2) * Convert.ToDecimal(0.02)) >= cExtras_PropertyOwner;

					node = xmlDoc.CreateElement("bPaidByClient");
					childValueNode = xmlDoc.CreateTextNode(bPaidByClient2 == true ? "1" : "0");
					node.AppendChild(childValueNode);
					xmlParent.AppendChild(node);
				}
			}


			// Extras
			sql = aSql[1];
			if(iPropertyOwnerId > 0)
				sql = sql.Replace("WHERE", "WHERE J3_POwner.iLeftId = " + iPropertyOwnerId.ToString() + " and ");
			if(a_iRoomId > 0)
				sql = sql.Replace("WHERE", "WHERE R.iRoomId = " + a_iRoomId.ToString() + " and ");
			ds = mdb.ds(sql);

			// Parallel lists: position k holds a room id and the calendar month (1 to 12) already
			// charged a management fee. Together they limit the fee to one per room and month
			// across this section.
			ArrayList aRoomIdLine = new ArrayList();
			ArrayList aMonthIndexLine = new ArrayList();

			bool bCoupon2;
			decimal cExtrasValue, cDiscountPercent, cExtrasAmount, cVat2;

			if(ds.Tables[0].Rows.Count > 0)
			{
				for(int i = 0; i < ds.Tables[0].Rows.Count; i++)
				{
					// Dates reset to 2001-01-01 so a row missing dtStart or dtEnd does not reuse
					// the dates of the previous row.
					iRoomId = 0;
					iMonth = -1;
					cManagementFee = decimal.Zero;
					cLina_NoCoupons = cPropertyOwnerPercent = decimal.Zero;
					dtStart2 = dtEnd2 = Convert.ToDateTime("2001-01-01");

					xmlParent = xmlDoc.CreateElement("Table");
					topLevelNode.AppendChild(xmlParent);

					node = xmlDoc.CreateElement("iLineIndex");
					childValueNode = xmlDoc.CreateTextNode((iIndex2++).ToString());
					node.AppendChild(childValueNode);
					xmlParent.AppendChild(node);

					// Unlike the reservation section this read is not guarded, so a DBNull or
					// non-numeric iMonthIndex throws out of the method.
					iMonth = Convert.ToInt16(ds.Tables[0].Rows[i]["iMonthIndex"]);

					//ticket #933 - paid amounts could be confusing
					decimal cPaid = decimal.Zero;

					// Must use a different query, to sum all paid ammounts for the specified reservationsline,
					// because the current query only returns the paid amount for the specified month and reservationsline
					sql = aSql[8];
					sql = sql.Replace("@iRefId", ds.Tables[0].Rows[i]["iReservationLineId"].ToString());
					sql = sql.Replace("@iMonthIndex", (iMonth != -1 ? iMonth : 0).ToString());

					try{cPaid = Convert.ToDecimal(mdb.ExecuteScaler(sql));}catch{}
					if(cPaid > decimal.Zero)
						ds.Tables[0].Rows[i]["cPaid"] = cPaid;

					// Discover if any of the reservation lines has coupons - and not in the property currency
					// Must search it here, because there will not be any when the query has moved to the next one!
					if(bCoupon == false)
					{
						// In this result the coupon amount is read from cLina_CouponsOnly rather
						// than the foreign-currency column.
						if(Convert.ToDecimal(ds.Tables[0].Rows[i]["cLina_CouponsOnly"]) != decimal.Zero)
							bCoupon = true;
					}

					decimal cPaid_ByClient = decimal.Zero;
					// Query 5 sums client payments by reservation line and month index, so each
					// monthly row is matched against its own month's payments.
					sql = aSql[5];
					sql = sql.Replace("@iReservationsLineId", ds.Tables[0].Rows[i]["iReservationLineId"].ToString());
					sql = sql.Replace("@iMonthIndex", ds.Tables[0].Rows[i]["iMonthIndex"].ToString());
					try{cPaid_ByClient = Convert.ToDecimal(mdb.ExecuteScaler(sql));}catch{}
					if(cPaid_ByClient > decimal.Zero)
						ds.Tables[0].Rows[i]["cPaid_ByClient"] = cPaid_ByClient;

					for(int j = 0; j < ds.Tables[0].Columns.Count; j++)
					{
						bool bDecline = false;
						switch (ds.Tables[0].Columns[j].ColumnName)
						{
							case "cLina_NoCoupons":
								try{cLina_NoCoupons = Convert.ToDecimal(ds.Tables[0].Rows[i][j].ToString().Replace(".", sDecPoint));}catch{}
							break;
							case "cPropertyOwnerPercent":
								try{cPropertyOwnerPercent = Convert.ToDecimal(ds.Tables[0].Rows[i][j].ToString().Replace(".", sDecPoint));}catch{}
							break;
							case "cPropertyOwnerFixed":
								// bDecline is set only when cPropertyOwnerFixed parses. Then the
								// generic element is skipped and the column is written later as a
								// rounded value.
								try{cPropertyOwnerFixed = Convert.ToDecimal(ds.Tables[0].Rows[i][j].ToString().Replace(".", sDecPoint)); bDecline = true;}catch{}
							break;
							case "cManagementFee":
								try{cManagementFee = Convert.ToDecimal(ds.Tables[0].Rows[i][j].ToString().Replace(".", sDecPoint));}catch{}
							break;
							case "dtStart":
								try{dtStart2 = Convert.ToDateTime(ds.Tables[0].Rows[i][j].ToString());}catch{}
							break;
							case "dtEnd":
								try{dtEnd2 = Convert.ToDateTime(ds.Tables[0].Rows[i][j].ToString());}catch{}
							break;
							case "iRoomId":
								try{iRoomId = Convert.ToInt16(ds.Tables[0].Rows[i][j].ToString());}catch{iRoomId = 0;}
							break;
							case "iMonthIndex":
								try{iMonth = Convert.ToInt16(ds.Tables[0].Rows[i][j].ToString());}catch{iMonth = 0;}
							break;
						}

						// For all other columns the same per-type output as in the reservation
						// section applies, except that date text which fails to parse is written
						// empty.
						if(!bDecline)
						{
							if(ds.Tables[0].Columns[j].DataType == typeof(DateTime))
							{
								node = xmlDoc.CreateElement("i" + ds.Tables[0].Columns[j].ColumnName);
								childValueNode = xmlDoc.CreateTextNode((Convert.ToDateTime(ds.Tables[0].Rows[i][j]) - Convert.ToDateTime("2001-01-01")).Days.ToString());
								node.AppendChild(childValueNode);
								xmlParent.AppendChild(node);
								try
								{
									sValue = Convert.ToDateTime(ds.Tables[0].Rows[i][j].ToString()).ToShortDateString();
								}
								catch
								{
									sValue = "";
								}
							}
							else if(ds.Tables[0].Columns[j].DataType == typeof(decimal))
							{
								node = xmlDoc.CreateElement("f" + ds.Tables[0].Columns[j].ColumnName);
								cValue = Convert.ToDecimal(
									ds.Tables[0].Rows[i][j].ToString().Replace(
									".", 
									System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator));
								childValueNode = xmlDoc.CreateTextNode(cValue.ToString("N2"));
								node.AppendChild(childValueNode);
								xmlParent.AppendChild(node);
								sValue = cValue.ToString();
							}
							else
								sValue = ds.Tables[0].Rows[i][j].ToString();

							node = xmlDoc.CreateElement(ds.Tables[0].Columns[j].ColumnName);
							childValueNode = xmlDoc.CreateTextNode(sValue);
							node.AppendChild(childValueNode);
							xmlParent.AppendChild(node);
						}
					}

					iOrderId = Convert.ToInt32(ds.Tables[0].Rows[i]["iOrderId"]);

					node = xmlDoc.CreateElement("dtStart_ForRpt");
					
					// The month window is the stay start plus iMonth months. With coordinated
					// payments it moves to the first of that month. It is then cut to the stay's
					// end, and pulled back to the stay's start when the move went earlier, which
					// only happens for month 0.
					DateTime dtMonthIndexStart = dtStart2.AddMonths(iMonth);

					// coordinated monthly payments start on the first day of the month
					if(bCoordinateMonthlyPayments)
						dtMonthIndexStart = dtMonthIndexStart.AddDays((dtMonthIndexStart.Day * -1) + 1);

					DateTime dtMonthIndexEnd = dtMonthIndexStart.AddMonths(1);

					if(dtMonthIndexEnd > dtEnd2)
						dtMonthIndexEnd = dtEnd2;

					if(dtMonthIndexStart < dtStart2)
						dtMonthIndexStart = dtStart2;
					
					childValueNode = xmlDoc.CreateTextNode(dtMonthIndexStart.ToShortDateString());
					node.AppendChild(childValueNode);
					xmlParent.AppendChild(node);

					node = xmlDoc.CreateElement("dtEnd_ForRpt");
					childValueNode = xmlDoc.CreateTextNode(dtMonthIndexEnd.ToShortDateString());
					node.AppendChild(childValueNode);
					xmlParent.AppendChild(node);


					// These three values are read again inside the try below. This first read is
					// unguarded and throws on a non-numeric value.
					cLina_CouponsOnly = Convert.ToDecimal(ds.Tables[0].Rows[i]["cLina_CouponsOnly"].ToString().Replace(".", sDecPoint));
					cAgent = Convert.ToDecimal(ds.Tables[0].Rows[i]["cAgent"].ToString().Replace(".", sDecPoint));

					cExchangeRate = Convert.ToDecimal(ds.Tables[0].Rows[i]["cExchangeRate"].ToString().Replace(".", sDecPoint));

	
					try
					{
						// Any failure in this block sends the row to the catch, which zeroes the
						// amounts and uses currency 0 with rate 1.
						iCurrency = Convert.ToInt16(ds.Tables[0].Rows[i]["iCurrency"]);
						cExchange1 = Convert.ToDecimal(_Token.aExchangeRates.GetValue(1));
						cExchange2 = Convert.ToDecimal(_Token.aExchangeRates.GetValue(2));

						cLina_NoCoupons_ForiegnCurrency = Convert.ToDecimal(ds.Tables[0].Rows[i]["cLina_NoCoupons_ForiegnCurrency"].ToString().Replace(".", sDecPoint));
						cPropertyOwnerFixed = Convert.ToDecimal(0);

						// Under Lina_amount a positive fixed amount is scaled by the row's
						// quantity, taken as foreign amount ÷ unit price. Fixed 80, amount 1000
						// and unit price 100 give 10 × 80 = 800, and the local figure becomes 800
						// × rate.
						if (eFixedField == eFixedField_t.Lina_amount)
						{
							// factor in percentage to calculate fixed amount
							try{cPropertyOwnerFixed = Convert.ToDecimal(ds.Tables[0].Rows[i]["cPropertyOwnerFixed"]);}catch{}
							if (cPropertyOwnerFixed > Convert.ToDecimal(0))
							{
								decimal cUnitPrice = Convert.ToDecimal(0);
								try{cUnitPrice = Convert.ToDecimal(ds.Tables[0].Rows[i]["cUnitPrice"]);}catch{}
								if (cUnitPrice > Convert.ToDecimal(0))
								{
									cLina_NoCoupons_ForiegnCurrency = 
										cPropertyOwnerFixed * (cLina_NoCoupons_ForiegnCurrency / cUnitPrice);

									cLina_NoCoupons =
										cLina_NoCoupons_ForiegnCurrency *
										cExchangeRate;
								}

								// used below to check of the owner is getting paid
								cPropertyOwnerFixed = Convert.ToDecimal(0);
							}
						}

						cLina_CouponsOnly = Convert.ToDecimal(ds.Tables[0].Rows[i]["cLina_CouponsOnly"].ToString().Replace(".", sDecPoint));
						cAgent = Convert.ToDecimal(ds.Tables[0].Rows[i]["cAgent"].ToString().Replace(".", sDecPoint));
						cExchangeRate = Convert.ToDecimal(ds.Tables[0].Rows[i]["cExchangeRate"].ToString().Replace(".", sDecPoint));
					}
					catch
					{
						iCurrency = 0;
						cAgent = cLina_CouponsOnly = cLina_NoCoupons_ForiegnCurrency = cExchange2 = cExchange1 = Convert.ToDecimal(0);
						cExchangeRate = 1;
					}

					decimal cForiegnCurrencyAmount = decimal.Zero;
				
					// Currencies 1 and 2 fall back to the token's rate for that currency when the
					// row's rate is exactly 1. The agent amount is divided by the row's rate, so
					// here it is taken to be in local currency. Any other currency uses the local
					// columns directly.
					switch(iCurrency)
					{
						case 1:
							cForiegnCurrencyAmount = (cExchangeRate == 1 ? cExchange1 : cExchangeRate) * (cLina_NoCoupons_ForiegnCurrency + cLina_CouponsOnly - cAgent / cExchangeRate);
							break;
						case 2:
							cForiegnCurrencyAmount = (cExchangeRate == 1 ? cExchange2 : cExchangeRate) * (cLina_NoCoupons_ForiegnCurrency + cLina_CouponsOnly - cAgent / cExchangeRate);
							break;
						default:
							cForiegnCurrencyAmount = cLina_NoCoupons + cLina_CouponsOnly- cAgent;
							break;
					}

					// Owner share is taken on the local amount computed above, whatever branch of
					// the currency switch produced it.
					cPropertyOwner = Convert.ToDecimal(cForiegnCurrencyAmount) * Convert.ToDecimal(cPropertyOwnerPercent / 100);

					node = xmlDoc.CreateElement("cPropertyOwner");
					childValueNode = xmlDoc.CreateTextNode(cPropertyOwner.ToString());
					node.AppendChild(childValueNode);
					xmlParent.AppendChild(node);




					decimal cManagementFeeForCalculation = Convert.ToDecimal(0);
					bool bManagementFeePercent = false;

					// A positive fixed fee is charged only on the first row for each room and
					// calendar month. Later rows with the same pair get 0 because the month number
					// is compared, not the full date.
					if(cManagementFee > Convert.ToDecimal(0))
					{
						// only allow one management fee per room and month
						bool bCalcManagementFee = false;
						int iArrayIndex = aRoomIdLine.IndexOf(iRoomId);
						while(bCalcManagementFee == false && iArrayIndex > -1)
						{
							if(Convert.ToInt32(aMonthIndexLine[iArrayIndex]) == dtStart2.AddMonths(iMonth).Month)
								bCalcManagementFee = true;
							else
								iArrayIndex = aRoomIdLine.IndexOf(iRoomId, iArrayIndex + 1);
						}
						if(bCalcManagementFee == false)
						{
							aRoomIdLine.Add(iRoomId);
							aMonthIndexLine.Add(dtStart2.AddMonths(iMonth).Month);
						}
						else
						{
							cManagementFee = Convert.ToDecimal(0);
						}

						cManagementFeeForCalculation = cManagementFee;
						bManagementFeePercent = false;
					}
					else
					{
						// Without a fixed fee the same rule as for reservations applies. At 100%
						// the 0 fee stays. Otherwise the fee is the remainder and the tariff is
						// the remaining percentage.
						if(cPropertyOwnerPercent == 100)
						{
							cManagementFeeForCalculation = cManagementFee;
						}
						else
						{
							// managment fee - top down

							cManagementFee = cForiegnCurrencyAmount - cPropertyOwner;

							cManagementFeeForCalculation = 100 - cPropertyOwnerPercent;
							bManagementFeePercent = true;
						}
					}	


					// Written after the recalculation, so under Lina_amount with a positive fixed
					// amount this is 0 here.
					node = xmlDoc.CreateElement("cPropertyOwnerFixed");
					childValueNode = xmlDoc.CreateTextNode(Math.Round(cPropertyOwnerFixed, 2).ToString());
					node.AppendChild(childValueNode);
					xmlParent.AppendChild(node);

					node = xmlDoc.CreateElement("fcPropertyOwnerFixed");
					childValueNode = xmlDoc.CreateTextNode(cPropertyOwnerFixed.ToString("N2"));
					node.AppendChild(childValueNode);
					xmlParent.AppendChild(node);

					node = xmlDoc.CreateElement("cManagementFee_ForRpt");
					childValueNode = xmlDoc.CreateTextNode(Math.Round(cManagementFee, 2).ToString());
					node.AppendChild(childValueNode);
					xmlParent.AppendChild(node);

					node = xmlDoc.CreateElement("cLineTarrif");
					childValueNode = xmlDoc.CreateTextNode(!bManagementFeePercent ? cManagementFeeForCalculation.ToString() : cManagementFeeForCalculation.ToString());
					node.AppendChild(childValueNode);
					xmlParent.AppendChild(node);

					node = xmlDoc.CreateElement("fcLineTarrif");
					childValueNode = xmlDoc.CreateTextNode(bManagementFeePercent ? cManagementFeeForCalculation.ToString() : cManagementFeeForCalculation.ToString("N2"));
					node.AppendChild(childValueNode);
					xmlParent.AppendChild(node);

					node = xmlDoc.CreateElement("bLineTarrifPercent");
					childValueNode = xmlDoc.CreateTextNode(bManagementFeePercent == true ? "1" : "0");
					node.AppendChild(childValueNode);
					xmlParent.AppendChild(node);

	
					
					// In this section the element named cLocalAmount carries
					// cForiegnCurrencyAmount, which is the local figure computed by the currency
					// switch.
					node = xmlDoc.CreateElement("cLocalAmount");
					childValueNode = xmlDoc.CreateTextNode(cForiegnCurrencyAmount.ToString());
					node.AppendChild(childValueNode);
					xmlParent.AppendChild(node);

					node = xmlDoc.CreateElement("fcLocalAmount");
					childValueNode = xmlDoc.CreateTextNode(cForiegnCurrencyAmount.ToString("N2"));
					node.AppendChild(childValueNode);
					xmlParent.AppendChild(node);

					node = xmlDoc.CreateElement("fcLina_NoCoupons_ForiegnCurrency");
					childValueNode = xmlDoc.CreateTextNode(cLina_NoCoupons_ForiegnCurrency.ToString("N2"));
					node.AppendChild(childValueNode);
					xmlParent.AppendChild(node);
				
					node = xmlDoc.CreateElement("fcLina_CouponsOnly_ForiegnCurrency");
					childValueNode = xmlDoc.CreateTextNode(cLina_CouponsOnly.ToString("N2"));
					node.AppendChild(childValueNode);
					xmlParent.AppendChild(node);

					node = xmlDoc.CreateElement("fcAgent_div_cExchangeRate");
					// Here the agent amount is divided by the row's rate to express it in the line
					// currency. The catch branch sets the rate to 1, so that path never divides by
					// zero.
					childValueNode = xmlDoc.CreateTextNode((cAgent / cExchangeRate).ToString("N2"));
					node.AppendChild(childValueNode);
					xmlParent.AppendChild(node);

					node = xmlDoc.CreateElement("sCountryCurrencySymbol");
					childValueNode = xmlDoc.CreateTextNode(_Token.sCurrencySymbol);
					node.AppendChild(childValueNode);
					xmlParent.AppendChild(node);
					

					bCoupon2 = false;
					// ticket #933
					bCoupon2 = (cPaid_ByClient) + 1 + ((cPaid_ByClient) * Convert.ToDecimal(0.02)) >= cForiegnCurrencyAmount;

					node = xmlDoc.CreateElement("bPaidByClient");
					childValueNode = xmlDoc.CreateTextNode(bCoupon2 == true ? "1" : "0");
					node.AppendChild(childValueNode);
					xmlParent.AppendChild(node);

				}
			}
			
			// Get extras
			sql = aSql[3];
			sql = sql.Replace("@bHeadOffice", bHeadOffice == true ? "1" : "0");
			sql = sql.Replace("@iItemId", iItemId.ToString());
			sql = sql.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
			sql = sql.Replace("@dtEnd", dtEnd.AddDays(-1).ToString("yyyy-MM-dd"));
			sql = sql.Replace("@iCountryCurrency", _Token.iCountryCurrency.ToString());
			sql = sql.Replace("@cExchangeRate_1", _Token.aExchangeRates.GetValue(1).ToString().Replace(",", "."));
			sql = sql.Replace("@cExchangeRate_2", _Token.aExchangeRates.GetValue(2).ToString().Replace(",", "."));
			sql = sql.Replace("@bByInvoices", "0".ToString());
			if(iPropertyOwnerId > 0)
				sql = sql.Replace("WHERE", "WHERE J3_POwner.iLeftId = " + iPropertyOwnerId.ToString() + " and ");
			if(a_iRoomId > 0)
				sql = sql.Replace("WHERE", "WHERE R.iRoomId = " + a_iRoomId.ToString() + " and ");

			ds = mdb.ds(sql);

			// This second iExtrasList counts every extras row returned, including rows the date
			// test below leaves out.
			node = xmlDoc.CreateElement("iExtrasList");
			childValueNode = xmlDoc.CreateTextNode(ds.Tables[0].Rows.Count.ToString());
			node.AppendChild(childValueNode);
			topLevelNode.AppendChild(node);

			if(ds.Tables[0].Rows.Count > 0)
			{
				for(int i = 0; i < ds.Tables[0].Rows.Count; i++)
				{
					dr = ds.Tables[0].Rows[i];

					dtValue = Convert.ToDateTime(dr["dtValue"]);
					bPaid = Convert.ToBoolean(dr["bPaid"]);
					// A row is kept if it is dated on or after the start, or if it is unpaid and
					// dated up to three months before the start. Either way it must be dated
					// before the exclusive end.
					if(dtValue >= dtStart || (dtValue >= dtStart.AddMonths(-3) && bPaid == false))
					{
						if(dtValue < dtEnd)
						{
							iMonth = Convert.ToInt16(dr["iMonthIndex"]);
							int iAddsLineId = Convert.ToInt32(dr["iAddsLineId"]);
							int iInvoiceInternalKey = 0;

							decimal cPaid_ByClient3 = decimal.Zero;
							// A non-negative month index uses the per-month paid query 7. A
							// negative one uses query 6 for the whole extras line.
							sql = (iMonth >= 0 ? aSql[7] : aSql[6]);
							sql = sql.Replace("@iAddsLineId", ds.Tables[0].Rows[i]["iAddsLineId"].ToString());
							sql = sql.Replace("@iMonthIndex", ds.Tables[0].Rows[i]["iMonthIndex"].ToString());
							try{cPaid_ByClient3 = Convert.ToDecimal(mdb.ExecuteScaler(sql));}catch{}
							if(cPaid_ByClient3 > decimal.Zero)
								ds.Tables[0].Rows[i]["cPaid_ByClient"] = cPaid_ByClient3;
							
							bool bCoupon3 = Convert.ToBoolean(dr["bCoupon"]);
							bool bPriceWithNoVat = Convert.ToBoolean(dr["bPriceWithNoVat"]);

							// Discount, VAT and owner share are all percentages and are each
							// divided by 100 below.
							cDiscountPercent = Convert.ToDecimal(dr["cDiscount"].ToString().Replace(".", sDecPoint));
							cExtrasValue = Convert.ToDecimal(dr["cAdds"].ToString().Replace(".", sDecPoint));
							cExchangeRate = Convert.ToDecimal(dr["cExchangeRate"].ToString().Replace(".", sDecPoint));
							cVat2 = Convert.ToDecimal(dr["cVat"].ToString().Replace(".", sDecPoint));
							cPropertyOwnerPercent = Convert.ToDecimal(dr["cPropertyOwnerPercent"].ToString().Replace(".", sDecPoint));
							
							xmlParent = xmlDoc.CreateElement("ExtrasList");
							topLevelNode.AppendChild(xmlParent);

							// calculate for forign currency
							if(bCoupon3 == true)
								cExtrasAmount = 0;
							else
							{
								// Coupon extras count as 0. Otherwise, value 100 with a 10%
								// discount gives 90. If the price excludes VAT at 17 this becomes
								// 105.3, and a 50% owner share gives 52.65.
								cExtrasAmount = cExtrasValue - ((cExtrasValue) * (cDiscountPercent / 100));
								if(bPriceWithNoVat == true)
									cExtrasAmount *= Convert.ToDecimal(1) + (cVat2 / 100);
							}

							cExtrasAmount = cExtrasAmount * cPropertyOwnerPercent / 100;

							node = xmlDoc.CreateElement("cExtras_ForiegnCurrency_PropertyOwner");
							childValueNode = xmlDoc.CreateTextNode(cExtrasAmount.ToString());
							node.AppendChild(childValueNode);
							xmlParent.AppendChild(node);

							sValue = cExtrasAmount.ToString("N2");
							node = xmlDoc.CreateElement("fcExtras_ForiegnCurrency_PropertyOwner");
							childValueNode = xmlDoc.CreateTextNode(sValue);
							node.AppendChild(childValueNode);
							xmlParent.AppendChild(node);

							// calculate for forign currency  - no vat
							if(bCoupon3 == true)
								cExtrasAmount = 0;
							else
							{
								// The no-VAT variant strips VAT only from prices that include it.
								// 90 including 17% VAT becomes 90 / 1.17.
								cExtrasAmount = cExtrasValue - ((cExtrasValue) * (cDiscountPercent / 100));
								if(bPriceWithNoVat == false)
									cExtrasAmount /= Convert.ToDecimal(1) + (cVat2 / 100);
							}

							cExtrasAmount = cExtrasAmount * cPropertyOwnerPercent / 100;

							node = xmlDoc.CreateElement("cExtras_ForiegnCurrency_PropertyOwner_NoVat");
							childValueNode = xmlDoc.CreateTextNode(cExtrasAmount.ToString());
							node.AppendChild(childValueNode);
							xmlParent.AppendChild(node);

							sValue = cExtrasAmount.ToString("N2");
							node = xmlDoc.CreateElement("fcExtras_ForiegnCurrency_PropertyOwner_NoVat");
							childValueNode = xmlDoc.CreateTextNode(sValue);
							node.AppendChild(childValueNode);
							xmlParent.AppendChild(node);





							// calculate
							if(bCoupon3 == true)
								cExtrasAmount = 0;
							else
							{
								// The same with-VAT amount as above, converted with the row's rate
								// before the owner share is applied. This value is the one the
								// paid check compares against.
								cExtrasAmount = cExtrasValue - ((cExtrasValue) * (cDiscountPercent / 100));
								if(bPriceWithNoVat == true)
									cExtrasAmount *= Convert.ToDecimal(1) + (cVat2 / 100);
							}

							cExtrasAmount *= cExchangeRate;
							cExtrasAmount = cExtrasAmount * cPropertyOwnerPercent / 100;

							decimal cExtras_PropertyOwner2 = cExtrasAmount;


							node = xmlDoc.CreateElement("cExtras_PropertyOwner");
							childValueNode = xmlDoc.CreateTextNode(cExtrasAmount.ToString());
							node.AppendChild(childValueNode);
							xmlParent.AppendChild(node);

							sValue = cExtrasAmount.ToString("N2");
							node = xmlDoc.CreateElement("fcExtras_PropertyOwner");
							childValueNode = xmlDoc.CreateTextNode(sValue);
							node.AppendChild(childValueNode);
							xmlParent.AppendChild(node);

							// calculate no vat
							if(bCoupon3 == true)
								cExtrasAmount = 0;
							else
							{
								// The no-VAT amount, converted with the row's rate and then
								// reduced by the owner share.
								cExtrasAmount = cExtrasValue - ((cExtrasValue) * (cDiscountPercent / 100));
								if(bPriceWithNoVat == false)
									cExtrasAmount /= Convert.ToDecimal(1) + (cVat2 / 100);
							}

							cExtrasAmount *= cExchangeRate;
							cExtrasAmount = cExtrasAmount * cPropertyOwnerPercent / 100;

							sValue = cExtrasAmount.ToString("N2");
							node = xmlDoc.CreateElement("cExtras_PropertyOwner_NoVat");
							childValueNode = xmlDoc.CreateTextNode(cExtrasAmount.ToString());
							node.AppendChild(childValueNode);
							xmlParent.AppendChild(node);

							node = xmlDoc.CreateElement("fcExtras_PropertyOwner_NoVat");
							childValueNode = xmlDoc.CreateTextNode(sValue);
							node.AppendChild(childValueNode);
							xmlParent.AppendChild(node);


							// iLineIndex is added after the computed elements here, continuing the
							// numbering from the owner-side expenses.
							node = xmlDoc.CreateElement("iLineIndex");
							childValueNode = xmlDoc.CreateTextNode((iIndex3++).ToString());
							node.AppendChild(childValueNode);
							xmlParent.AppendChild(node);
							
							for(int j = 0; j < ds.Tables[0].Columns.Count; j++)
							{
								// The invoice key is captured while the columns are written. A
								// DBNull or unreadable value leaves it at 0.
								if(ds.Tables[0].Columns[j].ColumnName == "iPaid_InvoiceInternalKey")
								{
									try
									{
										if(ds.Tables[0].Rows[i].IsNull(j) == false)
											iInvoiceInternalKey = Convert.ToInt32(ds.Tables[0].Rows[i][j]);
									}
									catch
									{
									}
								}

								if(ds.Tables[0].Columns[j].DataType == typeof(DateTime))
								{
									try
									{
										sValue = Convert.ToDateTime(ds.Tables[0].Rows[i][j].ToString()).ToShortDateString();
									}
									catch
									{
										sValue = "";
									}
								}
								else if(ds.Tables[0].Columns[j].DataType == typeof(decimal))
								{
									try
									{
										sValue = Convert.ToDecimal(ds.Tables[0].Rows[i][j].ToString()).ToString();
									}
									catch
									{
										sValue = "";
									}
								}
								else
									sValue = ds.Tables[0].Rows[i][j].ToString();

								node = xmlDoc.CreateElement(ds.Tables[0].Columns[j].ColumnName);
								childValueNode = xmlDoc.CreateTextNode(sValue);
								node.AppendChild(childValueNode);
								xmlParent.AppendChild(node);
							}

							// The comparison uses the paid sum from query 6 or 7, not the row's
							// original column. If that sum is 0 or not positive the row counts as
							// unpaid unless the amount is at most 1.
							decimal cLocalAmount2 = cPaid_ByClient3;

							// ticket #933
							bool bPaidByClient3 = (cLocalAmount2) + 1 + ((cLocalAmount2) * Convert.ToDecimal(0.02)) >= cExtras_PropertyOwner2;

							bool bAddMessage = false;
							if(bPaidByClient3 == false)
								bAddMessage = iInvoiceInternalKey > 0 || iInvoiceInternalKey == -1;
							

							node = xmlDoc.CreateElement("bPaidByClient");
							childValueNode = xmlDoc.CreateTextNode((bPaidByClient3 == true || bAddMessage == true) ? "1" : "0");
							node.AppendChild(childValueNode);
							xmlParent.AppendChild(node);

							node = xmlDoc.CreateElement("bForcePaidByClient");
							childValueNode = xmlDoc.CreateTextNode(bAddMessage == true ? "1" : "0");
							node.AppendChild(childValueNode);
							xmlParent.AppendChild(node);

						}
					}
				}
			}



			// Expenses - not calculated by property owner - ticket 227
			sql = mdb.SQLQuery("RptExpensesGroupByRoom");
			// This template is split on "~" too, and only its first query is used. From here aSql
			// refers to the new template.
			aSql = sql.Split(Convert.ToChar("~"));

			sql = aSql[0];
			sql = sql.Replace("@bHeadOffice", bHeadOffice == true ? "1" : "0");
			sql = sql.Replace("@iItemId", iItemId.ToString());
			sql = sql.Replace("@iSubItemId", "0");
			sql = sql.Replace("@iHPIndex", "-1");
			sql = sql.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
			sql = sql.Replace("@dtEnd", dtEnd.ToString("yyyy-MM-dd"));
			// The first condition, on sub-item and parent line, is inserted before the owner and
			// room filters. Those are each prepended in turn, so they end up in front of it.
			sql = sql.Replace("WHERE", "WHERE E.iSubItemId > 0 and E.iParentLineId = 0 and ");
			if(iPropertyOwnerId > 0)
				sql = sql.Replace("WHERE", "WHERE J3_POwner.iLeftId = " + iPropertyOwnerId.ToString() + " and ");
			if(a_iRoomId > 0)
				sql = sql.Replace("WHERE", "WHERE E.iRoomId = " + a_iRoomId.ToString() + " and ");

			ds = mdb.ds(sql);

			if(ds.Tables[0].Rows.Count > 0)
			{
				for(int i = 0; i < ds.Tables[0].Rows.Count; i++)
				{
					dr = ds.Tables[0].Rows[i];

					dtValue = Convert.ToDateTime(dr["dtValue"]);
					bPaid = Convert.ToBoolean(dr["bPaid"]);
					// The same date rule as the extras section. Here dtEnd is the one passed in,
					// and it is also what the query received.
					if(dtValue >= dtStart || (dtValue >= dtStart.AddMonths(-3) && bPaid == false))
					{
						if(dtValue < dtEnd)
						{
							xmlParent = xmlDoc.CreateElement("TableExpenses");
							topLevelNode.AppendChild(xmlParent);

							node = xmlDoc.CreateElement("iLineIndex");
							// The index is the row position in the result, so rows left out by the
							// date test leave gaps in the numbering.
							childValueNode = xmlDoc.CreateTextNode(i.ToString());
							node.AppendChild(childValueNode);
							xmlParent.AppendChild(node);


							for(int j = 0; j < ds.Tables[0].Columns.Count; j++)
							{
								if(ds.Tables[0].Columns[j].DataType == typeof(DateTime))
								{
									try
									{
										sValue = Convert.ToDateTime(ds.Tables[0].Rows[i][j].ToString()).ToShortDateString();
									}
									catch
									{
										sValue = "";
									}
								}
								else if(ds.Tables[0].Columns[j].DataType == typeof(decimal))
								{
									try
									{
										sValue = Convert.ToDecimal(ds.Tables[0].Rows[i][j].ToString()).ToString();
									}
									catch
									{
										sValue = "";
									}
								}
								else
									sValue = ds.Tables[0].Rows[i][j].ToString();

								node = xmlDoc.CreateElement(ds.Tables[0].Columns[j].ColumnName);
								childValueNode = xmlDoc.CreateTextNode(sValue);
								node.AppendChild(childValueNode);
								xmlParent.AppendChild(node);
							}


							decimal cPropOwner = Convert.ToDecimal(dr["cPropOwner"]);
							// The owner's part of the expense, rounded to a whole number with
							// Math.Round's default to-even rule. For example, 250 at 30% gives 75.
							decimal cLineTotal = Convert.ToDecimal(dr["cInputAmount"]) * cPropOwner / 100;


							node = xmlDoc.CreateElement("cLineTotal");
							childValueNode = xmlDoc.CreateTextNode(Math.Round(cLineTotal).ToString());
							node.AppendChild(childValueNode);
							xmlParent.AppendChild(node);
						}
					}
				}
			}

			// Maintenance rows come from query 4 of a third template, with the room filter on RN
			// rather than R.
			sql = mdb.SQLQuery("RoomMaintenance");
			aSql = sql.Split(Convert.ToChar("~"));

			sql = aSql[4];
			sql = sql.Replace("@bHeadOffice", bHeadOffice == true ? "1" : "0");
			sql = sql.Replace("@iItemId", iItemId.ToString());
			sql = sql.Replace("@iSubItemId", "0");
			sql = sql.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
			sql = sql.Replace("@dtEnd", dtEnd.ToString("yyyy-MM-dd"));
			if(iPropertyOwnerId > 0)
				sql = sql.Replace("WHERE", "WHERE J3_POwner.iLeftId = " + iPropertyOwnerId.ToString() + " and ");
			if(a_iRoomId > 0)
				sql = sql.Replace("WHERE", "WHERE RN.iRoomId = " + a_iRoomId.ToString() + " and ");

			ds = mdb.ds(sql);

			if(ds.Tables[0].Rows.Count > 0)
			{
				for(int i = 0; i < ds.Tables[0].Rows.Count; i++)
				{
					dr = ds.Tables[0].Rows[i];

					dtValue = Convert.ToDateTime(dr["dtValue"]);
					bPaid = Convert.ToBoolean(dr["bPaid"]);
					if(dtValue >= dtStart || (dtValue >= dtStart.AddMonths(-3) && bPaid == false))
					{
						if(dtValue < dtEnd)
						{
							xmlParent = xmlDoc.CreateElement("RoomMaintenance");
							topLevelNode.AppendChild(xmlParent);

							node = xmlDoc.CreateElement("iLineIndex");
							childValueNode = xmlDoc.CreateTextNode(i.ToString());
							node.AppendChild(childValueNode);
							xmlParent.AppendChild(node);


							for(int j = 0; j < ds.Tables[0].Columns.Count; j++)
							{
								if(ds.Tables[0].Columns[j].DataType == typeof(DateTime))
								{
									try
									{
										sValue = Convert.ToDateTime(ds.Tables[0].Rows[i][j].ToString()).ToShortDateString();
									}
									catch
									{
										sValue = "";
									}
								}
								else
									sValue = ds.Tables[0].Rows[i][j].ToString();

								node = xmlDoc.CreateElement(ds.Tables[0].Columns[j].ColumnName);
								childValueNode = xmlDoc.CreateTextNode(sValue);
								node.AppendChild(childValueNode);
								xmlParent.AppendChild(node);
							}

							node = xmlDoc.CreateElement("cPropOwner");
							// Maintenance rows always carry 100 as the owner percentage.
							childValueNode = xmlDoc.CreateTextNode(100.ToString());
							node.AppendChild(childValueNode);
							xmlParent.AppendChild(node);
						}
					}
				}
			}


			// Written after every section, so it reflects coupons found in both the reservation
			// and the monthly-extras rows.
			node = xmlDoc.CreateElement("bHasCoupons");
			childValueNode = xmlDoc.CreateTextNode(bCoupon == true ? "1" : "0");
			node.AppendChild(childValueNode);
			topLevelNode.AppendChild(node);

			try
			{
				// Adds the item's confirmation parameters to the same document under the root. Any
				// exception here is swallowed, and the report is returned without them.
				ResConfirmationParams p = new ResConfirmationParams();
				p.Fill(new CDBInterface(mdb), _Token.iItemId, _Token.iItemBranchId);
				p.Xml(ref xmlDoc, ref topLevelNode, (short)_Token.iLang, _Token.iItemBranchId);
			}
			catch
			{

			}

			// The whole document is returned as text, including the XML declaration.
			return xmlDoc.OuterXml;

		}
		

	}
}
