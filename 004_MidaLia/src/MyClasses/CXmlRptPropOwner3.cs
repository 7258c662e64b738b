/*
 * Builds the XML for a property-owner report from the first table of the given data set. Used
 * filter settings become a RowFilter on that table's default view. The view is sorted by line type
 * and handed back through dvData, and the same view then drives the XML. The document gets header
 * elements and one iFilter element per filter. It then gets one Table element per row holding
 * every column value, plus a formatted copy of each decimal column. Three running totals, currency
 * data and, when they load, the confirmation parameters close the root.
 */
using System;

using System.Xml;
using System.Data;
using GalvaRix;
using EZInvoice;

namespace MidaLia.MyClasses
{
	public class CXmlRptPropOwner3 : CalvoNix.BCXmlRptFactory
	{
		/// <summary>
		/// abUseFilter, asFilterName, asFilterValue and abZeroExists are read in step by the same
		/// index, so each is expected to be at least as long as abUseFilter.
		/// </summary>
		public override string sXml(EZMisc.CInfoToken _Token, string sRptName_UseForSourceName,
			string a_sRptName, DataSet ds, DataSet dsData_Prev,
			ref DataView dvData, ref string sFilter, ref string sSort,
			Array abUseFilter, Array asFilterName, Array asFilterValue, Array abZeroExists
           , bool bDetailedRpt)
		{
			XmlDocument objDoc = new XmlDocument();
			XmlDeclaration objDec = objDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement objSubEl, objEl;
            XmlText objText;
            string sVal;

            decimal cTotal = 0, cTotal_ProperyOwner = 0, cTotal_ProperyOwner_2 = 0;

            int iFilter, iFilterValue;

			DataView dv = ds.Tables[0].DefaultView;

			sFilter = "";

			// Each used filter adds one condition, and conditions are joined with " and ". For the
			// name sRoomId the value has the form item^room: "3^12" gives " iItemId = 3 and
			// iRoomId = 12", while an item part of "0" adds nothing.
			for (iFilter = 0; iFilter < abUseFilter.Length; iFilter++)
			{
				if ((bool)abUseFilter.GetValue(iFilter))
				{
					sVal = asFilterValue.GetValue(iFilter).ToString();
					if ("sRoomId".Equals(asFilterName.GetValue(iFilter)))
					{
						string[] asRoom = sVal.Split('^');
						if (asRoom[0] != "0")
						{
							if (sFilter.Length > 0)
								sFilter += " and ";
							sFilter += " iItemId = " + asRoom[0] + " and iRoomId = " + asRoom[1];
						}
					}
					else
					{
						// Other filters must parse as a positive whole number; text that does not
						// parse counts as 0 and is skipped, as is the filter named SimpleFilter.
						// When abZeroExists is true the stored value is one above the column
						// value, so a value of 5 gives name=4.
						try
						{
							iFilterValue = Convert.ToInt32(sVal);
						}
						catch
						{
							iFilterValue = 0;
						}

						if (iFilterValue > 0 && !"SimpleFilter".Equals(asFilterName.GetValue(iFilter)))
						{
							if (sFilter.Length > 0)
								sFilter += " and ";
							sFilter += asFilterName.GetValue(iFilter)?.ToString() + "=" + (Convert.ToBoolean(abZeroExists.GetValue(iFilter)) ? (Convert.ToInt32(sVal) - 1).ToString() : sVal);
						}
					}
				}
			}

			// The default view belongs to the table, so this filter and sort stay on ds.Tables[0]
			// after the call, and dvData refers to that same view object.
			dv.RowFilter = sFilter;
			dv.Sort = "iLineType";
			dvData = dv;

            string sItemFilterName = "";
            DataRowView drv;

            XmlElement objRoot;
            objRoot = objDoc.CreateElement("NewDataSet");
			objDoc.InsertBefore(objDec, objDoc.DocumentElement);
			objDoc.AppendChild(objRoot);

			objSubEl = objDoc.CreateElement("sdtNow");
			objText = objDoc.CreateTextNode(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString());
			objSubEl.AppendChild(objText);
			objRoot.AppendChild(objSubEl);

			objSubEl = objDoc.CreateElement("sRptName");
			objText = objDoc.CreateTextNode(a_sRptName + (sItemFilterName.Length > 0 ? " - " + sItemFilterName : ""));
			objSubEl.AppendChild(objText);
			objRoot.AppendChild(objSubEl);

			objSubEl = objDoc.CreateElement("iLang");
			objText = objDoc.CreateTextNode(((int)_Token.eLang).ToString());
			objSubEl.AppendChild(objText);
			objRoot.AppendChild(objSubEl);

			objSubEl = objDoc.CreateElement("dir");
			objText = objDoc.CreateTextNode(_Token.eLangDir.ToString());
			objSubEl.AppendChild(objText);
			objRoot.AppendChild(objSubEl);

			objSubEl = objDoc.CreateElement("bHeadOffice");
			objText = objDoc.CreateTextNode(_Token.bHeadOffice ? "1" : "0");
			objSubEl.AppendChild(objText);
			objRoot.AppendChild(objSubEl);

			// A value is written for every filter name, used or not, as iFilter, iFilter2,
			// iFilter3 and so on; an empty value is written as "0".
			for (iFilter = 0; iFilter < asFilterName.Length; iFilter++)
			{
				objSubEl = objDoc.CreateElement("iFilter" + (iFilter > 0 ? (iFilter + 1).ToString() : ""));
				objText = objDoc.CreateTextNode(asFilterValue.GetValue(iFilter).ToString() == "" ? "0" : asFilterValue.GetValue(iFilter).ToString());
				objSubEl.AppendChild(objText);
				objRoot.AppendChild(objSubEl);
			}
            

			decimal cPropertyOwner, cLocalAmount, cAmount;

			cAmount = cLocalAmount = cPropertyOwner = 0;

            short iCurrency, iCurrency_IncomeOnly;
			// 999 marks "no single currency". It is also kept when the view has no rows, which
			// makes the second owner total "---" and leaves the iCurrency element empty.
			iCurrency = 999;
			iCurrency_IncomeOnly = -1;
			for (int rc = 0; rc < dv.Count; rc++)
			{
				drv = dv[rc];

				// Detailed reports write client and agent names into the row before its columns
				// are copied, so they show up in that row's XML; an agent id of 0 or less gives an
				// empty agent name.
				if (bDetailedRpt)
				{
					short iItemId = Convert.ToInt16(drv["iItemId"]);
					int iClientId = Convert.ToInt32(drv["iClientId"]);
					short iAgentId = Convert.ToInt16(drv["iAgentId"]);
					drv["sClientName"] = _mdb.sClientName(_Token.GetItem(iItemId), iClientId);
					if (iAgentId > 0)
						drv["sAgentName"] = _mdb.sAgentName(_Token.GetItem(iItemId), iAgentId);
					else
						drv["sAgentName"] = "";
				}
			
				cAmount = 0;
				// cAmount comes from cLocalAmount; the two price conversions keep no result. If
				// cLocalAmount fails to convert, cAmount stays 0; if a price fails, cAmount keeps
				// the amount already converted.
				try
				{
					cAmount = Convert.ToDecimal(drv["cLocalAmount"]);
					Convert.ToDecimal(drv["cPrice_1"]);
					Convert.ToDecimal(drv["cPrice_0"]);
				}
				catch
				{
					cPropertyOwner = cLocalAmount = 0;
				}


				// The two owner shares are read separately, each falling back to 0:
				// cPropertyOwner_0 is summed into cTotal_ProperyOwner and cPropertyOwner_1 into
				// cTotal_ProperyOwner_2.
				try
				{
					cLocalAmount = Convert.ToDecimal(drv["cPropertyOwner_0"]);
				}
				catch
				{
					cLocalAmount = 0;
				}

				try
				{
					cPropertyOwner = Convert.ToDecimal(drv["cPropertyOwner_1"]);
				}
				catch
				{
					cPropertyOwner = 0;
				}

				cTotal += cAmount;
				cTotal_ProperyOwner_2 += cPropertyOwner;
                cTotal_ProperyOwner += cLocalAmount;
				
				objEl = objDoc.CreateElement("Table");
				objRoot.AppendChild(objEl);

				// iLineIndex is the row's position in the filtered, sorted view, starting at 0.
				objSubEl = objDoc.CreateElement("iLineIndex");
				objText = objDoc.CreateTextNode(rc.ToString());
				objSubEl.AppendChild(objText);
				objEl.AppendChild(objSubEl);

                short iLineCurrency = 0;
				for (int c = 0; c < ds.Tables[0].Columns.Count; c++)
				{
					// Types are matched on the full type name text, such as System.DateTime. A
					// date that cannot convert, DBNull among them, is shown as the current date.
					if (ds.Tables[0].Columns[c].DataType.ToString().IndexOf("DateTime") > -1)
					{
						try
						{
							sVal = Convert.ToDateTime(drv[c]).ToShortDateString();
						}
						catch
						{
							sVal = EldeTro.dt.Now().ToShortDateString();
						}
					}
					else if (ds.Tables[0].Columns[c].DataType.ToString().IndexOf("Decimal") > -1)
					{
						// Decimal columns get two elements: f plus the column name with N2 text,
						// such as 1,234.50 under en-US, and then the plain column name with the
						// raw value.
						try
						{
							sVal = ((decimal)drv[c]).ToString("N2");
						}
						catch
						{
							sVal = drv[c].ToString();
						}

						objSubEl = objDoc.CreateElement("f" + ds.Tables[0].Columns[c].ColumnName);
						objText = objDoc.CreateTextNode(sVal);
						objSubEl.AppendChild(objText);
						objEl.AppendChild(objSubEl);

						sVal = drv[c].ToString();
					}
					else
					{
						sVal = drv[c].ToString();
					}

					objSubEl = objDoc.CreateElement(ds.Tables[0].Columns[c].ColumnName);
					// Commas in decimal text become dots, so a culture that writes 1234,5 still
					// yields 1234.5 in the plain element.
					objText = ds.Tables[0].Columns[c].DataType.ToString().IndexOf("Decimal") > -1 ? objDoc.CreateTextNode(sVal.Replace(",", ".")) : objDoc.CreateTextNode(sVal);
					objSubEl.AppendChild(objText);
					objEl.AppendChild(objSubEl);

					// Currency codes above 3 add that currency's symbol to the row; for codes 3
					// and below only the root sCurrencySymbol from the token is written.
					if (ds.Tables[0].Columns[c].ColumnName == "iCurrency")
					{
						iLineCurrency = Convert.ToInt16(drv["iCurrency"]);
						if (iLineCurrency > 3)
						{
							objSubEl = objDoc.CreateElement("sCurrencySymbol");
							objText = objDoc.CreateTextNode(_Token.lstCurrencyInfo.GetCurrencyInfo(iLineCurrency).sCurrencySymbol);
							objSubEl.AppendChild(objText);
							objEl.AppendChild(objSubEl);
						}
					}
				}

				// The currency of the lines, kept while every line has the same one. Lines in
				// different currencies set it back to 999, which shows no second owner total.
				if (rc == 0)
					iCurrency = iLineCurrency;
				else if (iCurrency != iLineCurrency)
					iCurrency = 999;
			}

			// Root totals are written as N2 text. The second owner total is shown only when all
			// lines share one currency.
			objSubEl = objDoc.CreateElement("fcTotal_0");
			objText = objDoc.CreateTextNode(cTotal.ToString("N2"));
			objSubEl.AppendChild(objText);
			objRoot.AppendChild(objSubEl);

			objSubEl = objDoc.CreateElement("fcTotal_ProperyOwner_0");
			objText = objDoc.CreateTextNode(cTotal_ProperyOwner.ToString("N2"));
			objSubEl.AppendChild(objText);
			objRoot.AppendChild(objSubEl);

            objSubEl = objDoc.CreateElement("fcTotal_ProperyOwner_1");
			objText = objDoc.CreateTextNode(iCurrency == 999 ? "---" : cTotal_ProperyOwner_2.ToString("N2"));
			objSubEl.AppendChild(objText);
			objRoot.AppendChild(objSubEl);

			objSubEl = objDoc.CreateElement("iCountryCurrency");
			objText = objDoc.CreateTextNode(_Token.iCountryCurrency.ToString());
			objSubEl.AppendChild(objText);
			objRoot.AppendChild(objSubEl);

			objSubEl = objDoc.CreateElement("sCurrencySymbol");
			objText = objDoc.CreateTextNode(_Token.sCurrencySymbol);
			objSubEl.AppendChild(objText);
			objRoot.AppendChild(objSubEl);

			objSubEl = objDoc.CreateElement("iCurrency_IncomeOnly");
			objText = objDoc.CreateTextNode(iCurrency_IncomeOnly == 999 ? "" : iCurrency_IncomeOnly.ToString());
			objSubEl.AppendChild(objText);
			objRoot.AppendChild(objSubEl);

			objSubEl = objDoc.CreateElement("iCurrency");
			objText = objDoc.CreateTextNode(iCurrency == 999 ? "" : iCurrency.ToString());
			objSubEl.AppendChild(objText);
			objRoot.AppendChild(objSubEl);


			// Confirmation parameters are appended to the root when they load; any exception is
			// swallowed and the document is returned without them.
			try
			{
				GalvaRix.ResConfirmationParams objRCp = new ResConfirmationParams();
				objRCp.Fill(new EZdb.CDBInterface(_mdb), _Token.iItemId, _Token.iItemBranchId);
				objRCp.Xml(ref objDoc, ref objRoot, (short)(_Token.iLang), _Token.iItemBranchId);
			}
			catch
			{
			}

			return(objDoc.OuterXml);
		}
	}
}
