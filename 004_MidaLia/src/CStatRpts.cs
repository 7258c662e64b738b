/*
 * Builds report data for day-by-day check-in, stay and check-out lists and for clerk production
 * and follow-up, all from SQL templates fetched by name through CMdb. Each template is split on
 * '~' into separate queries, and its '@' placeholders are filled by plain text replacement, so
 * every value ends up inside the query text. RptCheckInOutStay runs one set of queries per day and
 * writes the results into an XML string of Day and Group nodes. dsClerkProduction and
 * dsClerkFollowUp share the first segment of the "ClerkProduction" template, can rewrite its
 * date-range conditions, and enrich the rows through FillUp_ClientDetails while mdb.bKeepConnOpen
 * is set. dsClerkFollowUp also gives each line an iFollowUp code and returns a copy holding only
 * the flagged lines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data;
using System.Drawing.Imaging;
using System.Net.Mail;
using System.Net.Security;
using System.Text;
using System.Xml;
using EldeTro;
using EZMisc;
using EZdb;
using RalteRia.Data;
using GarbeZa;
using GarbeZa.MyClasses;
using MidaLia;
using System.Security.AccessControl;

namespace MidaLia {
	public static partial class CStatRpts {
        /// <summary>
        /// Returns an XML string with a root "NewDataSet" that holds report header values and then
        /// one Day element per date from dtStart.Date up to but not including dtEnd. Each Day holds
        /// Group elements whose rows come from the template's queries for that date, chosen by
        /// eGroupBy and bCheckInOnly.
        /// </summary>
        public static string RptCheckInOutStay(CInfoToken _Token, bool bHeadOffice, CMdb mdb, Int16 iItemId, Int16 iItemBranchId, string sRptName, DateTime dtStart, DateTime dtEnd, eLang_t eLang, eGroupBy_t eGroupBy, bool bCheckInOnly) {                 
            string s, sQuery;
      		string[] sa;       
			System.Data.DataSet _tmp, mds     = null,
									  mds_ins = null,
									  mds_stay= null,
									  dsRoomServices = null;
            // The template is filled once here with the fixed parameters; @dtDate is filled per
            // day inside the loop below.
            s = mdb.SQLQuery("CheckOutList");
            s = s.Replace("@bHeadOffice", bHeadOffice ? "1" : "0");
            s = s.Replace("@iItemId", iItemId.ToString());
            s = s.Replace("@iItemBranchId", iItemBranchId.ToString());
            // GetParam must return exactly "True" (the text of true.ToString()) for prices to be
            // hidden; any other value, including "true" or "1", leaves them shown. The lookup uses
            // the token's item id, not the iItemId argument.
            bool bHidePrice = mdb.GetParam(_Token.iItemId, "bRptCheckIn_HidePrice") == true.ToString();
            System.Xml.XmlDocument xmlDoc = new XmlDocument();
            System.Xml.XmlDeclaration d = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            System.Xml.XmlElement t, trow;
            System.Xml.XmlText v;
            System.Xml.XmlElement xmlRoot = xmlDoc.CreateElement("NewDataSet");            
            // The document has no element yet, so the declaration goes in as its first child and
            // the root is appended after it; OuterXml then starts with the declaration.
            xmlDoc.InsertBefore(d, xmlDoc.DocumentElement);
            xmlDoc.AppendChild(xmlRoot);
            t    = xmlDoc.CreateElement("bCheckInOnly");
            v    = xmlDoc.CreateTextNode(bCheckInOnly ? "1" : "0");
            t.AppendChild(v);
            xmlRoot.AppendChild(t);
            t = xmlDoc.CreateElement("bHidePrice");
            v = xmlDoc.CreateTextNode(bHidePrice ? "1" : "0");
            t.AppendChild(v);
            xmlRoot.AppendChild(t);
            t    = xmlDoc.CreateElement("eGroupBy");
            v    = xmlDoc.CreateTextNode(eGroupBy.ToString());
            t.AppendChild(v);
            xmlRoot.AppendChild(t);
            t    = xmlDoc.CreateElement("sRptName");
            v    = xmlDoc.CreateTextNode(sRptName);
            t.AppendChild(v);
            xmlRoot.AppendChild(t);
            t = xmlDoc.CreateElement("dtNow");
            // Holds the short time followed by the short date, separated by a space, both in the
            // current culture's format.
            v = xmlDoc.CreateTextNode(dt.Now().ToShortTimeString() + " " + dt.Now().ToShortDateString());
            t.AppendChild(v);
            xmlRoot.AppendChild(t);
			t = xmlDoc.CreateElement("iFilter");
			v = xmlDoc.CreateTextNode("0");
			t.AppendChild(v);
			xmlRoot.AppendChild(t);
            t = xmlDoc.CreateElement("iFilter2");
            v = xmlDoc.CreateTextNode("0");
            t.AppendChild(v);
            xmlRoot.AppendChild(t);
            t = xmlDoc.CreateElement("iItemId");
            v = xmlDoc.CreateTextNode(iItemId.ToString());
            t.AppendChild(v);
            xmlRoot.AppendChild(t);
            t = xmlDoc.CreateElement("bHeadOffice");
            v = xmlDoc.CreateTextNode(bHeadOffice ? "1" : "0");
            t.AppendChild(v);
            xmlRoot.AppendChild(t);
            t    = xmlDoc.CreateElement("dtStart");
            v    = xmlDoc.CreateTextNode(dtStart.ToShortDateString());
            t.AppendChild(v);
            xmlRoot.AppendChild(t);
            t    = xmlDoc.CreateElement("dtEnd");
            // dtEnd is exclusive in the day loop, so the header shows the last day actually
            // reported: for dtStart = 1st and dtEnd = 4th the days are 1st, 2nd and 3rd, and dtEnd
            // prints as the 3rd.
            v = xmlDoc.CreateTextNode(dtEnd.AddDays(-1).ToShortDateString());
            t.AppendChild(v);
            xmlRoot.AppendChild(t);

			System.Xml.XmlElement nd1, nd2, nd3, nd4;
			// ddt starts at midnight of dtStart and steps one day at a time while it is before
			// dtEnd; if dtEnd is not after dtStart, no Day nodes are written.
			for (DateTime ddt = dtStart.Date; ddt < dtEnd; ddt = ddt.AddDays(1)) {
                sQuery = s.Replace("@dtDate", ddt.ToString("yyyy-MM-dd"));
                // The segments are used by position: 0 to 3 for per-room mode, 6 to 9 for
                // per-order mode, and 10 for the per-order price lines, so the template needs at
                // least 11 '~'-separated parts.
                sa = sQuery.Split(Convert.ToChar("~"));
                // Per-room mode always loads check-in rows (segment 2) and room-service rows
                // (segment 3); check-out and stay rows load only when the report is not limited to
                // check-ins.
                if (eGroupBy == eGroupBy_t.PerRoom) {

                    mds_ins = mdb.ds(sa[2]);
                    dsRoomServices = mdb.ds(sa[3]);

                    if (!bCheckInOnly) {
                        mds = mdb.ds(sa[0]);
                        mds_stay = mdb.ds(sa[1]);
                    }
                    else {
                        // In check-in-only mode, mds and mds_stay are never assigned, so they stay
                        // null for the whole loop. Instead, the prices from segment 10 are added
                        // onto the check-in and room-service rows for each order.
                        System.Data.DataView dv, dv2;
                        Dictionary<int, int> da;
                        dv = mds_ins.Tables[0].DefaultView;
                        da = new Dictionary<int, int>();
                        // The dictionary serves only as a set of distinct iOrderId values, so each
                        // order's price lines are queried once even when the order has several
                        // rows.
                        for (int i = 0; i < mds_ins.Tables[0].Rows.Count; i++) {
                            int iOrderId;
                            iOrderId = Convert.ToInt32(mds_ins.Tables[0].Rows[i]["iOrderId"]);
                            if (!da.ContainsKey(iOrderId))
                            {
                                da.Add(iOrderId, iOrderId);
                            }
                        }
                        foreach (KeyValuePair<int, int> t_oi in da) 
                        {
                            int iOrderId;
                            iOrderId = t_oi.Key;
                            // The filter narrows the view to the current order's rows. The filter
                            // left over from the last order does not affect the XML output, which
                            // walks Tables[0].Rows and not the view.
                            dv.RowFilter = "iOrderId=" + iOrderId.ToString();
                            _tmp = mdb.ds(sa[10].Replace("@iOrderId", iOrderId.ToString()));
                            for (int i = 0; i < _tmp.Tables[0].Rows.Count; i++) {
                                int iReservationsLineId;
                                decimal cPrice;
                                iReservationsLineId = Convert.ToInt32(_tmp.Tables[0].Rows[i]["iReservationsLineId"]);
                                cPrice = Convert.ToDecimal(_tmp.Tables[0].Rows[i]["cPrice"]);
                                bool b_found = false;
                                // Each price line is added to at most one row: the first row of
                                // the order whose iReservationsLineId matches, or the first row of
                                // the order when the price line's id is 0. If nothing matches, the
                                // price is dropped. Example: line id 0 with cPrice 30 and an order
                                // whose first row has cPrice 100 leaves that row at 130.
                                for (int ii=0; !b_found && ii < dv.Count; ii++)
                                {
                                    if (iReservationsLineId == 0 || Convert.ToInt32(dv[ii]["iReservationsLineId"]) == iReservationsLineId)
                                    {
                                        // Writing through the DataRowView changes the underlying
                                        // DataRow, so the summed price is what the XML loop below
                                        // prints.
                                        dv[ii]["cPrice"] = Convert.ToDecimal(dv[ii]["cPrice"]) + cPrice;
                                        b_found = true;
                                    }
                                }
                            }
                        }
                        // Same price merge as above, applied to the room-service rows and their
                        // orders.
                        dv2 = dsRoomServices.Tables[0].DefaultView;
                        da = new Dictionary<int, int>();
                        for (int i = 0; i < dsRoomServices.Tables[0].Rows.Count; i++)
                        {
                            int iOrderId;
                            iOrderId = Convert.ToInt32(dsRoomServices.Tables[0].Rows[i]["iOrderId"]);
                            if (!da.ContainsKey(iOrderId))
                            {
                                da.Add(iOrderId, iOrderId);
                            }
                        }
                        foreach (KeyValuePair<int, int> t_oi in da)
                        {
                            int iOrderId;
                            iOrderId = t_oi.Key;
                            dv2.RowFilter = "iOrderId=" + iOrderId.ToString();
                            _tmp = mdb.ds(sa[10].Replace("@iOrderId", iOrderId.ToString()));
                            for (int i = 0; i < _tmp.Tables[0].Rows.Count; i++)
                            {
                                int iReservationsLineId;
                                decimal cPrice;
                                iReservationsLineId = Convert.ToInt32(_tmp.Tables[0].Rows[i]["iReservationsLineId"]);
                                cPrice = Convert.ToDecimal(_tmp.Tables[0].Rows[i]["cPrice"]);
                                bool b_found = false;
                                for (int ii = 0; !b_found && ii < dv2.Count; ii++)
                                {
                                    if (iReservationsLineId == 0 || Convert.ToInt32(dv2[ii]["iReservationsLineId"]) == iReservationsLineId)
                                    {
                                        dv2[ii]["cPrice"] = Convert.ToDecimal(dv2[ii]["cPrice"]) + cPrice;
                                        b_found = true;
                                    }
                                }
                            }
                        }
                    }
                }
                else if (eGroupBy == eGroupBy_t.PerOrder) {
                    // Per-order mode uses segments 8, 6, 7 and 9 for check-in, check-out, stay and
                    // room services, and it always loads all four.
                    mds_ins = mdb.ds(sa[8]);
                    mds = mdb.ds(sa[6]);
                    mds_stay = mdb.ds(sa[7]);
                    
                    dsRoomServices = mdb.ds(sa[9]);
                }
                else {
                    // Any other grouping leaves all four result sets null.
                    dsRoomServices = null;
                    mds_stay = null;
                    mds = null;
                    mds_ins = null;
                }

				// Each Day repeats the iFilter and iFilter2 elements at "0", as the root does.
				nd1	  = xmlDoc.CreateElement("Day"); xmlRoot.AppendChild(nd1);
				t     = xmlDoc.CreateElement("dtDate");
				v     = xmlDoc.CreateTextNode(ddt.ToShortDateString());
				t.AppendChild(v);
				nd1.AppendChild(t);
                t = xmlDoc.CreateElement("iFilter");
                v = xmlDoc.CreateTextNode("0");
                t.AppendChild(v);
                nd1.AppendChild(t);
                t = xmlDoc.CreateElement("iFilter2");
                v = xmlDoc.CreateTextNode("0");
                t.AppendChild(v);
                nd1.AppendChild(t);
                
                // The check-in group is always written, with iGroupNo 99; the other three groups
                // appear only when their data set is not null.
                _tmp = mds_ins; nd2 = xmlDoc.CreateElement("Group"); nd1.AppendChild(nd2);
				t     = xmlDoc.CreateElement("sGroupName");
				v     = xmlDoc.CreateTextNode(mdb.Translate("CheckIn", eLang));
				t.AppendChild(v);
				nd2.AppendChild(t);
				t     = xmlDoc.CreateElement("iGroupNo");
				v     = xmlDoc.CreateTextNode("99");
				t.AppendChild(v);
				nd2.AppendChild(t);
				if (_tmp.Tables[0].Rows.Count > 0) {
					for (int i = 0; i < _tmp.Tables[0].Rows.Count; i++) {
						trow = xmlDoc.CreateElement("Table"); nd2.AppendChild(trow);
						t = xmlDoc.CreateElement("iLineIndex");
						// iLineIndex numbers rows from 1 within each group, and the count restarts
						// for every group and day.
						v = xmlDoc.CreateTextNode((i+1).ToString()); t.AppendChild(v);
						trow.AppendChild(t);
						for (int j = 0; j < _tmp.Tables[0].Columns.Count; j++) {
							// Decimal columns produce two elements: "f" plus the column name,
							// holding the value formatted with N0 (grouped and rounded to a whole
							// number, e.g. 1234.56 becomes "1,235" under en-US), and the plain
							// column holding the raw ToString text.
							if (_tmp.Tables[0].Columns[j].DataType == typeof(decimal)) {
								t = xmlDoc.CreateElement("f" + _tmp.Tables[0].Columns[j].ColumnName);
								try {
									v = xmlDoc.CreateTextNode(Convert.ToDecimal(_tmp.Tables[0].Rows[i][j]).ToString("N0"));
								}
								catch {
									// Convert.ToDecimal throws on DBNull, so a null decimal prints
									// as "0" in the formatted element, while the raw element is
									// empty.
									v = xmlDoc.CreateTextNode("0");
								}
								t.AppendChild(v);
								trow.AppendChild(t);
							}
							// Column names are used directly as element names, so every query
							// column must have a name that is valid in XML, or CreateElement
							// throws.
							t = xmlDoc.CreateElement(_tmp.Tables[0].Columns[j].ColumnName);
                            v = xmlDoc.CreateTextNode(_tmp.Tables[0].Rows[i][j].ToString());
							t.AppendChild(v);
							trow.AppendChild(t);
						}
                        // In per-room mode every check-in row must have iCurrency and
                        // sClientInRoomName columns; the symbol comes from the token, and the name
                        // length is counted in characters.
                        if (eGroupBy == eGroupBy_t.PerRoom) {
                            Int16 iCurr = Convert.ToInt16(_tmp.Tables[0].Rows[i]["iCurrency"]);
                            t = xmlDoc.CreateElement("sCurrencySymbol");
                            v = xmlDoc.CreateTextNode(_Token.GetCurrencySymbol(iCurr));
                            t.AppendChild(v);
                            trow.AppendChild(t);
                            t = xmlDoc.CreateElement("iLen_sClientInRoomName");
                            v = xmlDoc.CreateTextNode(_tmp.Tables[0].Rows[i]["sClientInRoomName"].ToString().Length.ToString());
                            t.AppendChild(v);
                            trow.AppendChild(t);
                        }
                        // sTel1 and sOperationRemark are optional columns: if a query lacks one,
                        // the row indexer throws, and the catch just skips that length element.
                        try {
                            t = xmlDoc.CreateElement("iLen_sTel1");
                            v = xmlDoc.CreateTextNode(_tmp.Tables[0].Rows[i]["sTel1"].ToString().Length.ToString());
                            t.AppendChild(v);
                            trow.AppendChild(t);
                        }
                        catch {
                        }
                        try {
                            t = xmlDoc.CreateElement("iLen_sOperationRemark");
                            v = xmlDoc.CreateTextNode(_tmp.Tables[0].Rows[i]["sOperationRemark"].ToString().Length.ToString());
                            t.AppendChild(v);
                            trow.AppendChild(t);
                        }
                        catch {
                        }
                    }
                }

                if (dsRoomServices != null) {
                    // The room-service group has iGroupNo 102 and gets the same decimal formatting
                    // and per-room currency symbol as check-ins, but no length elements.
                    _tmp = dsRoomServices; nd3 = xmlDoc.CreateElement("Group"); nd1.AppendChild(nd3);
                    t = xmlDoc.CreateElement("sGroupName");
                    v = xmlDoc.CreateTextNode(mdb.Translate("DayUse", eLang));
                    t.AppendChild(v);
                    nd3.AppendChild(t);
                    t = xmlDoc.CreateElement("iGroupNo");
                    v = xmlDoc.CreateTextNode("102");
                    t.AppendChild(v);
                    nd3.AppendChild(t);
                    if (_tmp.Tables[0].Rows.Count > 0) {
                        for (int i = 0; i < _tmp.Tables[0].Rows.Count; i++) {
                            trow = xmlDoc.CreateElement("Table"); nd3.AppendChild(trow);
                            t = xmlDoc.CreateElement("iLineIndex");
                            v = xmlDoc.CreateTextNode((i + 1).ToString()); t.AppendChild(v);
                            trow.AppendChild(t);
                            for (int j = 0; j < _tmp.Tables[0].Columns.Count; j++) {
                                if (_tmp.Tables[0].Columns[j].DataType == typeof(decimal)) {
                                    t = xmlDoc.CreateElement("f" + _tmp.Tables[0].Columns[j].ColumnName);
                                    try {
                                        v = xmlDoc.CreateTextNode(Convert.ToDecimal(_tmp.Tables[0].Rows[i][j]).ToString("N0"));
                                    }
                                    catch {
                                        v = xmlDoc.CreateTextNode("0");
                                    }
                                    t.AppendChild(v);
                                    trow.AppendChild(t);
                                }
                                t = xmlDoc.CreateElement(_tmp.Tables[0].Columns[j].ColumnName);
                                v = xmlDoc.CreateTextNode(_tmp.Tables[0].Rows[i][j].ToString());
                                t.AppendChild(v);
                                trow.AppendChild(t);
                            }
                            if (eGroupBy == eGroupBy_t.PerRoom) {
                                Int16 iCurr = Convert.ToInt16(_tmp.Tables[0].Rows[i]["iCurrency"]);
                                t = xmlDoc.CreateElement("sCurrencySymbol");
                                v = xmlDoc.CreateTextNode(_Token.GetCurrencySymbol(iCurr));
                                t.AppendChild(v);
                                trow.AppendChild(t);
                            }
                        }
                    }
                }

                if (mds_stay != null) {
                    // The stay group (iGroupNo 100) writes only the raw column text, with no "f"
                    // elements and no currency symbol.
                    _tmp = mds_stay; nd4 = xmlDoc.CreateElement("Group"); nd1.AppendChild(nd4);
                    t = xmlDoc.CreateElement("sGroupName");
                    v = xmlDoc.CreateTextNode(mdb.Translate("Stay", eLang));
                    t.AppendChild(v);
                    nd4.AppendChild(t);
                    t = xmlDoc.CreateElement("iGroupNo");
                    v = xmlDoc.CreateTextNode("100");
                    t.AppendChild(v);
                    nd4.AppendChild(t);
                    if (_tmp.Tables[0].Rows.Count > 0) {
                        for (int i = 0; i < _tmp.Tables[0].Rows.Count; i++) {
                            trow = xmlDoc.CreateElement("Table"); nd4.AppendChild(trow);
                            t = xmlDoc.CreateElement("iLineIndex");
                            v = xmlDoc.CreateTextNode((i + 1).ToString()); t.AppendChild(v);
                            trow.AppendChild(t);
                            for (int j = 0; j < _tmp.Tables[0].Columns.Count; j++) {
                                t = xmlDoc.CreateElement(_tmp.Tables[0].Columns[j].ColumnName);
                                v = xmlDoc.CreateTextNode(_tmp.Tables[0].Rows[i][j].ToString());
                                t.AppendChild(v);
                                trow.AppendChild(t);
                            }
                        }
                    }
                }

                if (mds != null) {
                    // The check-out group (iGroupNo 101) is written last in each Day and, like the
                    // stay group, writes only the raw column text.
                    _tmp = mds; nd3 = xmlDoc.CreateElement("Group"); nd1.AppendChild(nd3);
                    t = xmlDoc.CreateElement("sGroupName");
                    v = xmlDoc.CreateTextNode(mdb.Translate("CheckOut", eLang));
                    t.AppendChild(v);
                    nd3.AppendChild(t);
                    t = xmlDoc.CreateElement("iGroupNo");
                    v = xmlDoc.CreateTextNode("101");
                    t.AppendChild(v);
                    nd3.AppendChild(t);
                    if (_tmp.Tables[0].Rows.Count > 0) {
                        for (int i = 0; i < _tmp.Tables[0].Rows.Count; i++) {
                            trow = xmlDoc.CreateElement("Table"); nd3.AppendChild(trow);
                            t = xmlDoc.CreateElement("iLineIndex");
                            v = xmlDoc.CreateTextNode((i + 1).ToString()); t.AppendChild(v);
                            trow.AppendChild(t);
                            for (int j = 0; j < _tmp.Tables[0].Columns.Count; j++) {
                                t = xmlDoc.CreateElement(_tmp.Tables[0].Columns[j].ColumnName);
                                v = xmlDoc.CreateTextNode(_tmp.Tables[0].Rows[i][j].ToString());
                                t.AppendChild(v);
                                trow.AppendChild(t);
                            }
                        }
                    }
                }
            }
            return xmlDoc.OuterXml;
        }
        
		/// <summary>
		/// Runs the first segment of the "ClerkProduction" template, filtered by item, call-centre
		/// item, clerk and date range, and returns its DataSet after trying to fill in client
		/// details. eByDateType picks which dates the range is applied to.
		/// </summary>
		public static DataSet dsClerkProduction(CInfoToken _Token, bool bHeadOffice, CMdb mdb, CItem Item, int iLang, string sRptName, DateTime dtStart, DateTime dtEnd, int a_iClerkId, eByDateType_t eByDateType) {
			StringBuilder		sb;
			ArrayList			alClients,
								alClerks,
								alColumns;
			string				s, sQuery;
			string[]			sa;
			System.Data.DataSet	ds;
			bool				bShowCouponValue,
								bHideAgentValue,
                                bOnlyNewClients,
                                bAllResLinesToMainClerk;            

			sb			= new StringBuilder();

			alClients	= new ArrayList();
			alClerks	= new ArrayList();
			alColumns	= new ArrayList();

			// These flags are true only when the stored parameter is exactly "True".
			bShowCouponValue	= mdb.GetParam(Item.iItemId, "b_ClerkProd_ShowCouponValue") == true.ToString();
			bHideAgentValue		= mdb.GetParam(Item.iItemId, "b_ClerkProd_HideAgentValue") == true.ToString();
			bOnlyNewClients		= mdb.GetParam(Item.iItemId, "bClerkProd_OnlyNewClients") == true.ToString();

			s					= mdb.SQLQuery("ClerkProduction");
			sa					= s.Split(Convert.ToChar("~"));
			// Only the first '~'-separated segment of the template is kept; any later segments are
			// discarded before the placeholders are filled.
			s                   = sa[0];

            // The flag is true, and the placeholder gets "1", when the parent item's parameter is
            // the string "0"; any other value gives "0".
            bAllResLinesToMainClerk = mdb.GetParam(Item.iParentItemId, "bAllResLinesToMainClerk") == "0";
            s = s.Replace("@bAllResLinesToMainClerk", bAllResLinesToMainClerk ? "1" : "0");

            s = s.Replace("@bHeadOffice", bHeadOffice ? "1" : "0");
			s = s.Replace("@iItemId", Item.iItemId.ToString());
			s = s.Replace("@iCallCntr_ItemId", Item.iCallCntrItemId.ToString());
			s = s.Replace("@iClerkId",a_iClerkId.ToString());
			s = s.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
			s = s.Replace("@dtEnd", dtEnd.ToString("yyyy-MM-dd"));
            // Exchange rates at indexes 1 and 2 are written with a '.' decimal separator, so a
            // rate shown as "3,75" in a comma culture becomes 3.75 in the SQL. Decimal ToString
            // adds no group separators, so no other commas occur.
            s = s.Replace("@cExchangeRate_1", Convert.ToDecimal(_Token.aExchangeRates.GetValue(1)).ToString().Replace(",", "."));
            s = s.Replace("@cExchangeRate_2", Convert.ToDecimal(_Token.aExchangeRates.GetValue(2)).ToString().Replace(",", "."));
            s = s.Replace("@iCountryCurrency", _Token.iCountryCurrency.ToString());

            sa = s.Split(Convert.ToChar("~"));
            // The date rewrites below work by exact text replacement, so they take effect only if
            // the segment contains those conditions with exactly this spacing and these aliases.
            if (eByDateType == eByDateType_t.dtCreate) {
                s = sa[0];
            }
            else if (eByDateType == eByDateType_t.dtStart) {
                s = sa[0];
                // By start date, the range that was tested against O.dtCreated is tested against
                // R.dtStart, and the range tested against R.dtCreated is tested against O.dtStart.
                s = s.Replace("<= O.dtCreated AND O.dtCreated <", "<= R.dtStart AND R.dtStart <");
                s = s.Replace("<= R.dtCreated AND R.dtCreated <", "<= O.dtStart AND O.dtStart <");
            }
            else { //dtEnd
                s = sa[0];
                // By end date, R.dtEnd plus one day must fall in the range, so a stay ending on
                // the day before dtStart is counted on dtStart.
                s = s.Replace("<= O.dtCreated AND O.dtCreated <", "<= dateadd(d, 1, R.dtEnd) AND dateadd(d, 1, R.dtEnd) <");
                s = s.Replace("<= R.dtCreated AND R.dtCreated <", "<= O.dtStart AND O.dtStart <");
            }

            sQuery = s;
            ds = mdb.ds(sQuery);

            try
            {
                // The flag is set only for the FillUp_ClientDetails call and is cleared in finally
                // even if the call throws. Any exception is swallowed, so the rows are still
                // returned without the extra details.
                mdb.bKeepConnOpen = true;
                CFill_MetaData t_fmd = new CFill_MetaData(new CDBInterface(mdb));
                DataView dv = ds.Tables[0].DefaultView;
                t_fmd.FillUp_ClientDetails(ref dv, _Token, true);
            }
            catch { }
            finally
            {
                mdb.bKeepConnOpen = false;

            }

            // The view passed by ref is not used afterwards; the caller gets ds itself.
            return ds;
            
		}

		/// <summary>
		/// Runs the same "ClerkProduction" query, but without the active-status conditions, and
		/// tags each line with an iFollowUp code. It returns a new DataSet holding only the lines
		/// whose code is greater than 0. Codes set here: 1 for an active first line at zero or
		/// negative price, 2 for a price rise on the next line, 3 for an inactive first line, 4 or
		/// 5 for iOTH_HU of 1 or more, and 6 for a discount.
		/// </summary>
		public static DataSet dsClerkFollowUp(CInfoToken _Token, bool bHeadOffice, CMdb mdb, CItem Item, int iLang, string sRptName, DateTime dtStart, DateTime dtEnd, int a_iClerkId, int ByCreatedDate0_byOrderDate1) {
			DataSet			t_ds = new DataSet();
			string			s, sQuery;
			string[]		sa;
			DataSet			ds;
			DataTable		dt;
			int				j;
			bool			bShowCouponValue,
							bHideAgentValue,
							bAllResLinesToMainClerk;
            decimal cPrice;

			cPrice = 0;

			bShowCouponValue	= mdb.GetParam(Item.iItemId, "b_ClerkProd_ShowCouponValue") == true.ToString();
			bHideAgentValue		= mdb.GetParam(Item.iItemId, "b_ClerkProd_HideAgentValue") == true.ToString();

			s				    = mdb.SQLQuery("ClerkProduction");
			sa				    = s.Split(Convert.ToChar("~"));
			s    				= sa[0];

			bAllResLinesToMainClerk = mdb.GetParam(Item.iParentItemId, "bAllResLinesToMainClerk") == "0";
			s					= s.Replace("@bAllResLinesToMainClerk", bAllResLinesToMainClerk ? "1" : "0");

            s = s.Replace("@bHeadOffice", bHeadOffice ? "1" : "0");
			s					= s.Replace("@iItemId", Item.iItemId.ToString());
			s					= s.Replace("@iCallCntr_ItemId", Item.iCallCntrItemId.ToString());
			s					= s.Replace("@iClerkId",a_iClerkId.ToString());
			s					= s.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
			s					= s.Replace("@dtEnd", dtEnd.ToString("yyyy-MM-dd"));
            s = s.Replace("@cExchangeRate_1", Convert.ToDecimal(_Token.aExchangeRates.GetValue(1)).ToString().Replace(",", "."));
            s = s.Replace("@cExchangeRate_2", Convert.ToDecimal(_Token.aExchangeRates.GetValue(2)).ToString().Replace(",", "."));
            s = s.Replace("@iCountryCurrency", _Token.iCountryCurrency.ToString());

			sa					= s.Split(Convert.ToChar("~"));
			// 0 keeps the created-date ranges; any other value applies the same start-date rewrite
			// as dsClerkProduction.
			if(ByCreatedDate0_byOrderDate1 == 0) {
				s = sa[0];
			}
			else {
				s = sa[0];
				s = s.Replace("<= O.dtCreated AND O.dtCreated <", "<= R.dtStart AND R.dtStart <");
				s = s.Replace("<= R.dtCreated AND R.dtCreated <", "<= O.dtStart AND O.dtStart <");
			}

			// Dropping this exact condition brings back lines of any order or line status, which
			// the status-based codes below need.
			s                   = s.Replace("AND O.iStatus = 1 AND R.iLineStatus = 1", "");

			sQuery				= s;
			ds					= mdb.ds(sQuery);
            // The added column starts as DBNull and gets a value for every row in the loop below.
            ds.Tables[0].Columns.Add("cDiscountPercent", typeof(decimal));
            
            DataView dv;
			dv				    = ds.Tables[0].DefaultView;
			// Sorting groups each order's lines together, ordered by Res0_1Add, active status
			// first, then line id, so a chain's first line (iPrevLineId 0) is normally seen before
			// the lines that follow it.
			dv.Sort				= "iOrderId, Res0_1Add, iLineStatus desc, iLineId";

            try
            {
                mdb.bKeepConnOpen = true;
                CFill_MetaData t_fmd = new CFill_MetaData(new CDBInterface(mdb));
                // dv is passed by ref, so the loop below works on whatever view the call leaves in
                // dv; a failure is swallowed and the loop runs on the sorted view.
                t_fmd.FillUp_ClientDetails(ref dv, _Token, true);
            }
            catch { }
            finally
            {
                mdb.bKeepConnOpen = false;

            }
            // The iLastLineWhenTransferedClient values and iCurrId remember only the most recent
            // first line (iPrevLineId 0). Its id, status, price and view position are used to
            // detect a price rise on a line that points back to it.
            DataRowView    drw;
			int				x, y, iPrevId, 
                            iCurrId=-1, iPrevStatus = 0;
            int iOTHUsed = 0;
            int iLastLineWhenTransferedClient = -1;
            int iLastLineWhenTransferedClient_Status = 1;
            decimal cLastLineWhenTransferedClient_Price = 0;
            decimal cPriceDiscounted, cLineDiscount;
            decimal cDiscount, cPrice_AsIs;
            
			// Only iFollowUp, cLineDiscount and cDiscountPercent are written here; none of them is
			// a sort key, so view positions stay fixed and dv[iCurrId] still refers to the
			// remembered row.
			for(int i = 0; i < dv.Count; i++) {
				drw = dv[i];
				drw["iFollowUp"] = 0;
				x = Convert.ToInt32(drw["Res0_1Add"]);
                y = Convert.ToInt32(drw["iLineId"]);
				cPrice = Convert.ToDecimal(drw["cPrice"]);
                cPrice_AsIs = Convert.ToDecimal(drw["cPrice_AsIs"]);
                j = Convert.ToInt32(drw["iNights"]);
                // Despite its name, iPrevStatus holds the current row's iLineStatus.
                iPrevStatus = Convert.ToInt32(drw["iLineStatus"]);
                
                iPrevId = Convert.ToInt32(drw["iPrevLineId"]);
                iOTHUsed = Convert.ToInt32(drw["iOTH_HU"]);

                // For a first line, status 0 gives code 3, and status 1 with cPrice <= 0 gives
                // code 1. Either way, this line becomes the reference for the lines that follow.
                if (iPrevId == 0) { // First line
                    if (iPrevStatus == 0)
                    {
                        drw["iFollowUp"] = 3;
                    }
                    else if (iPrevStatus == 1 && cPrice <= 0)
                    {
                        drw["iFollowUp"] = 1;
                    }

                    cLastLineWhenTransferedClient_Price = Convert.ToDecimal(drw["cPrice"]);
                    iLastLineWhenTransferedClient = Convert.ToInt32(drw["iLineId"]);
                    iCurrId = i;
                    iLastLineWhenTransferedClient_Status = iPrevStatus;
                }
                else if (iPrevId == iLastLineWhenTransferedClient && iLastLineWhenTransferedClient_Status == 1 && cPrice > cLastLineWhenTransferedClient_Price) {
                    drw["iFollowUp"] = 2;

                    if (iCurrId > -1)
                    {
                        dv[iCurrId]["iFollowUp"] = 2;
                    }
                }

                // These codes apply only if no earlier rule set a code: exactly 1 gives 4, and any
                // larger value gives 5.
                if (iOTHUsed > 0 && Convert.ToInt32(drw["iFollowUp"]) == 0)
                {
                    drw["iFollowUp"] = (iOTHUsed == 1 ? 4 : 5);
                }

                cDiscount = Convert.ToDecimal(drw["O_cDiscount"]);
                drw["cDiscountPercent"] = 0;
                // Only active lines still at code 0 are checked for a discount. They get code 6
                // when either the order or the line discount is positive, and cDiscountPercent is
                // computed for them even when no discount applies.
                if (iPrevStatus == 1 && Convert.ToInt32(drw["iFollowUp"]) == 0)
                {
                    drw["iFollowUp"] = (cDiscount > 0 
                        || Convert.ToDecimal(drw["cLineDiscount"]) > 0 
                        ? 6 : 0);

                    try
                    {
                        // A line discount that cannot be converted, such as DBNull, counts as 0
                        // here.
                        cPriceDiscounted = Convert.ToDecimal(drw["cLineDiscount"]);
                    }
                    catch
                    {
                        cPriceDiscounted = 0;
                    }

                    cLineDiscount = cPriceDiscounted;
                    // The order's percentage discount on cPrice_AsIs is added to the line discount
                    // and written back to cLineDiscount. Example: line discount 50, cPrice_AsIs
                    // 200 and 10% gives 50 + 20 = 70.
                    if (cDiscount > 0)
                    {
                        cPriceDiscounted += cPrice_AsIs * cDiscount / 100;
                        drw["cLineDiscount"] = cPriceDiscounted;
                    }

                    // The percentage is based on the as-is price plus the original line discount,
                    // not on the amount written back above. Example: cPrice_AsIs 200, line
                    // discount 50, cPrice 150 gives 100 * (1 - 150/250) = 40; a zero total gives
                    // 0.
                    decimal dt_total = cPrice_AsIs + cLineDiscount;
                    drw["cDiscountPercent"] = (dt_total != 0 ? 100 * (1 - cPrice / dt_total) : 0);
                }
            }

			// The copy below walks ds.Tables[0].Rows, so the returned rows follow the table's
			// order, not this view's sort.
			dv.Sort	= "iClerkId, iOrderId, Res0_1Add, iLineStatus, iLineId";
			t_ds			= new System.Data.DataSet();
			dt				= new System.Data.DataTable();

			// The result table copies only column names and types from the source table, not keys
			// or constraints.
			for(int i = 0; i < ds.Tables[0].Columns.Count; i ++) {
				dt.Columns.Add(ds.Tables[0].Columns[i].ColumnName, ds.Tables[0].Columns[i].DataType);
			}
			t_ds.Tables.Add(dt);

			for(int i = 0; i < ds.Tables[0].Rows.Count; i ++) {
				DataRow	dr = ds.Tables[0].Rows[i];

				// Only rows with a positive code are copied, value by value by column index, into
				// the new table.
				if(Convert.ToInt16(dr["iFollowUp"]) > 0) {
					DataRow drNew = dt.NewRow();
					for(j = 0; j < ds.Tables[0].Columns.Count; j ++) {
						drNew[j] = dr[j];
					}
					dt.Rows.Add(drNew);
				}
			}

            // The returned DataSet is separate from ds; the rows of ds, including the rewritten
            // cLineDiscount values, are not returned.
            return t_ds;
		}
	}
}
