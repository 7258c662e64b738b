/*
 * Builds the XML for a property-owner report grouped by owner and by room. Rows of the first table
 * pass through the numeric filter rules and are then sorted by owner name, item and room. A first
 * pass sums each row into a per-room ST_PTotals keyed by item, owner and room, and it collects
 * owner and room names on the way. A second pass walks those totals and writes one PropOwner
 * element per owner. Each PropOwner holds a Table element per room and the owner's total. Header,
 * filter and currency elements follow the same pattern as the flat report.
 */
using System;
using System.Collections.Generic;

using System.Xml;
using System.Data;
using GalvaRix;
using EZInvoice;

namespace MidaLia.MyClasses
{
	public class CXmlRptPropOwner3_GroupByRoom : CalvoNix.BCXmlRptFactory
	{
		/// <summary>
		/// The four filter arrays are read in step by the same index, so each is expected to be at
		/// least as long as abUseFilter.
		/// </summary>
		public override string sXml(EZMisc.CInfoToken _Token, string sRptName_UseForSourceName,
			string a_sRptName, DataSet ds, DataSet dsData_Prev,
			ref DataView dvData, ref string sFilter, ref string sSort,
			Array abUseFilter, Array asFilterName, Array asFilterValue, Array abZeroExists
           , bool bDetailedRpt)
		{
			XmlDocument objDoc = new XmlDocument();
			XmlDeclaration objDec = objDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement objSubEl, objEl, objEl_PropOwner = null;
            XmlText objText;
            string sVal;

            decimal cTotal = 0, cTotal_ProperyOwner = 0, cTotal_ProperyOwner_2 = 0;

            int iFilter, iFilterValue;

			DataView dv = ds.Tables[0].DefaultView;

			sFilter = "";

			// Only used filters with a positive whole-number value add a condition, and conditions
			// are joined with " and ". SimpleFilter is skipped, and abZeroExists lowers the value
			// by one, so 5 gives name=4. A room value such as 3^12 does not parse and adds
			// nothing.
			for (iFilter = 0; iFilter < abUseFilter.Length; iFilter++)
			{
				if ((bool)abUseFilter.GetValue(iFilter))
				{
					sVal = asFilterValue.GetValue(iFilter).ToString();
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

			// dv is the table's own default view and dvData refers to it. The sort set further
			// down therefore replaces iLineType on the view the caller gets back too.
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
			// iFilter3 and so on; an empty value becomes "0".
			for (iFilter = 0; iFilter < asFilterName.Length; iFilter++)
			{
				objSubEl = objDoc.CreateElement("iFilter" + (iFilter > 0 ? (iFilter + 1).ToString() : ""));
				objText = objDoc.CreateTextNode(asFilterValue.GetValue(iFilter).ToString() == "" ? "0" : asFilterValue.GetValue(iFilter).ToString());
				objSubEl.AppendChild(objText);
				objRoot.AppendChild(objSubEl);
			}

			decimal cPropertyOwner, cLocalAmount;

			cLocalAmount = cPropertyOwner = 0;

            short iCurrency, iCurrency_IncomeOnly;
			iCurrency = 999;
			iCurrency_IncomeOnly = -1;
            // Sorting by owner name, item and room brings one owner's rows together, so the
            // per-room keys are added to the dictionary owner by owner, in that order.
            dv.Sort = "sPropOwnerName, iItemId, iRoomId";

            // Three lookups are built in one pass: totals per room key, the first non-empty name
            // per owner id, and a room name per room key.
            Dictionary<ST_RoomKey, ST_PTotals> dicPropOwnerByRoomId = new Dictionary<ST_RoomKey, ST_PTotals>();
            // Room is reused for every row. Being a struct, it is copied when stored as a key, so
            // setting its fields for the next row does not change keys already stored.
            ST_RoomKey Room = new ST_RoomKey();
            ST_PTotals PTotals;
            Dictionary<int, string> dicPropOwner = new Dictionary<int,string>();
            Dictionary<ST_RoomKey, string> dicPropRooms = new Dictionary<ST_RoomKey, string>();
            for (int rc = 0; rc < dv.Count; rc++)
			{
				drv = dv[rc];
                
                Room.iItemId = Convert.ToInt16(drv["iItemId"]);
                Room.iPropOwnerId = Convert.ToInt32(drv["iPropOwnerId"]);
                Room.iRoomId = Convert.ToInt16(drv["iRoomId"]);
                // A room key seen for the first time starts with all five totals at 0 and is
                // stored right away.
                if (dicPropOwnerByRoomId.ContainsKey(Room))
                {
                    PTotals = dicPropOwnerByRoomId[Room];
                }
                else
                {
                    PTotals = new ST_PTotals();
                    PTotals.cRent = PTotals.cExtras = PTotals.cExpense = PTotals.cMngFee = PTotals.cPropertyOwner =  0;

                    dicPropOwnerByRoomId.Add(Room, PTotals);
                }

				// An amount that does not convert, DBNull among them, counts as 0 for this row.
				try
				{
					cLocalAmount = Convert.ToDecimal(drv["cLocalAmount"]);
                }
				catch
				{
					cLocalAmount = 0;
				}

				try
				{
					cPropertyOwner = Convert.ToDecimal(drv["cPropertyOwner_0"]);
				}
				catch
				{
					cPropertyOwner = 0;
				}

                // iLineType picks the category: Lina adds to rent, Extra to extras, MngFee to the
                // management fee and Expense to expenses. Any other type adds to no category, but
                // its owner share below is still counted.
                GalvaRix.Reports.eRptPropOwnerLineType_t iRptPropOwnerLineType = (GalvaRix.Reports.eRptPropOwnerLineType_t)Convert.ToInt32(drv["iLineType"]);
                switch (iRptPropOwnerLineType)
                {
                    case GalvaRix.Reports.eRptPropOwnerLineType_t.Lina:
                        PTotals.cRent += cLocalAmount;
                        break;
                    case GalvaRix.Reports.eRptPropOwnerLineType_t.Extra:
                        PTotals.cExtras += cLocalAmount;
                        break;
                    case GalvaRix.Reports.eRptPropOwnerLineType_t.MngFee:
                        PTotals.cMngFee += cLocalAmount;
                        break;
                    case GalvaRix.Reports.eRptPropOwnerLineType_t.Expense:
                        PTotals.cExpense += cLocalAmount;
                        break;
                }

                PTotals.cPropertyOwner += cPropertyOwner;

                // ST_PTotals is a struct, so PTotals is a copy of the stored entry. Without this
                // write-back the stored totals would stay at 0.
                dicPropOwnerByRoomId[Room] = PTotals;

                string sPropOwnerName = drv["sPropOwnerName"].ToString();
                string sRoomName = drv["sRoomName"].ToString();
                // Only the first non-empty owner name per owner id is kept; later rows of that
                // owner are ignored.
                if (sPropOwnerName.Length > 0 && !dicPropOwner.ContainsKey(Room.iPropOwnerId))
                    dicPropOwner.Add(Room.iPropOwnerId, sPropOwnerName);


                // Room names are taken only from Lina lines, using the first non-empty one per
                // room key.
                if (iRptPropOwnerLineType == GalvaRix.Reports.eRptPropOwnerLineType_t.Lina && sRoomName.Length > 0 && !dicPropRooms.ContainsKey(Room))
                    dicPropRooms.Add(Room, sRoomName);
			}

            // Starting at -1 lets the first entry open an owner element. cPropertyOwnerTotal
            // collects the owner shares of the current owner's rooms.
            int iPrevPropOwnerId = -1;
            decimal cPropertyOwnerTotal = 0;
            // Entries are written in the order the dictionary yields them. A new PropOwner element
            // opens whenever the owner id differs from the previous entry's owner id.
            foreach (KeyValuePair<ST_RoomKey, ST_PTotals> KVP in dicPropOwnerByRoomId)
            {
                Room = KVP.Key;
                PTotals = KVP.Value;

                // On a change of owner, the previous owner element, if any, is closed with its
                // total as raw and N0 text. A new PropOwner element is then opened with its id and
                // name, and the running total is reset.
                if (iPrevPropOwnerId != Room.iPropOwnerId)
                {
                    if (objEl_PropOwner != null)
                    {
                        objSubEl = objDoc.CreateElement("cTotal_ProperyOwner");
                        objText = objDoc.CreateTextNode(cPropertyOwnerTotal.ToString());
                        objSubEl.AppendChild(objText);
                        objEl_PropOwner.AppendChild(objSubEl);
                        objSubEl = objDoc.CreateElement("fcTotal_ProperyOwner");
                        objText = objDoc.CreateTextNode(cPropertyOwnerTotal.ToString("N0"));
                        objSubEl.AppendChild(objText);
                        objEl_PropOwner.AppendChild(objSubEl);
                    }

                    objEl_PropOwner = objDoc.CreateElement("PropOwner");
                    objRoot.AppendChild(objEl_PropOwner);

                    
                    objSubEl = objDoc.CreateElement("iPropOwnerId");
                    objText = objDoc.CreateTextNode(Room.iPropOwnerId.ToString());
                    objSubEl.AppendChild(objText);
                    objEl_PropOwner.AppendChild(objSubEl);

                    string sPropOwnerName = "";
                    // An owner id of 0 or less gives an empty name. An id for which no name was
                    // collected also gives an empty name, because the missing key is caught.
                    try { sPropOwnerName = Room.iPropOwnerId > 0 ? dicPropOwner[Room.iPropOwnerId] : ""; }
                    catch { }
                    objSubEl = objDoc.CreateElement("sPropOwnerName");
                    objText = objDoc.CreateTextNode(sPropOwnerName);
                    objSubEl.AppendChild(objText);
                    objEl_PropOwner.AppendChild(objSubEl);

                    iPrevPropOwnerId = Room.iPropOwnerId;
                    cPropertyOwnerTotal = 0;
                }

                objEl = objDoc.CreateElement("Table");
                objEl_PropOwner.AppendChild(objEl);


                objSubEl = objDoc.CreateElement("iItemId");
                objText = objDoc.CreateTextNode(Room.iItemId.ToString());
                objSubEl.AppendChild(objText);
                objEl.AppendChild(objSubEl);

                objSubEl = objDoc.CreateElement("iRoomId");
                objText = objDoc.CreateTextNode(Room.iRoomId.ToString());
                objSubEl.AppendChild(objText);
                objEl.AppendChild(objSubEl);

                string sRoomName = "";
                // A room with no named Lina line throws on this lookup and gets an empty name.
                try { sRoomName = dicPropRooms[Room]; }
                catch { }
                objSubEl = objDoc.CreateElement("sRoomName");
                objText = objDoc.CreateTextNode(sRoomName);
                objSubEl.AppendChild(objText);
                objEl.AppendChild(objSubEl);

                // Each category is written twice: the raw decimal, and f plus the name with N0
                // text. So 1234.56 gives 1234.56 and, under en-US, 1,235.
                objSubEl = objDoc.CreateElement("cRent");
                objText = objDoc.CreateTextNode(PTotals.cRent.ToString());
                objSubEl.AppendChild(objText);
                objEl.AppendChild(objSubEl);
                objSubEl = objDoc.CreateElement("fcRent");
                objText = objDoc.CreateTextNode(PTotals.cRent.ToString("N0"));
                objSubEl.AppendChild(objText);
                objEl.AppendChild(objSubEl);

                objSubEl = objDoc.CreateElement("cMngFee");
                objText = objDoc.CreateTextNode(PTotals.cMngFee.ToString());
                objSubEl.AppendChild(objText);
                objEl.AppendChild(objSubEl);
                objSubEl = objDoc.CreateElement("fcMngFee");
                objText = objDoc.CreateTextNode(PTotals.cMngFee.ToString("N0"));
                objSubEl.AppendChild(objText);
                objEl.AppendChild(objSubEl);

                objSubEl = objDoc.CreateElement("cExtras");
                objText = objDoc.CreateTextNode(PTotals.cExtras.ToString());
                objSubEl.AppendChild(objText);
                objEl.AppendChild(objSubEl);
                objSubEl = objDoc.CreateElement("fcExtras");
                objText = objDoc.CreateTextNode(PTotals.cExtras.ToString("N0"));
                objSubEl.AppendChild(objText);
                objEl.AppendChild(objSubEl);

                objSubEl = objDoc.CreateElement("cExpense");
                objText = objDoc.CreateTextNode(PTotals.cExpense.ToString());
                objSubEl.AppendChild(objText);
                objEl.AppendChild(objSubEl);
                objSubEl = objDoc.CreateElement("fcExpense");
                objText = objDoc.CreateTextNode(PTotals.cExpense.ToString("N0"));
                objSubEl.AppendChild(objText);
                objEl.AppendChild(objSubEl);

                objSubEl = objDoc.CreateElement("cPropertyOwner");
                objText = objDoc.CreateTextNode(PTotals.cPropertyOwner.ToString());
                objSubEl.AppendChild(objText);
                objEl.AppendChild(objSubEl);
                objSubEl = objDoc.CreateElement("fcPropertyOwner");
                objText = objDoc.CreateTextNode(PTotals.cPropertyOwner.ToString("N0"));
                objSubEl.AppendChild(objText);
                objEl.AppendChild(objSubEl);

                
                // Only the owner share feeds the owner's total; the rent, fee, extra and expense
                // columns do not.
                cPropertyOwnerTotal += PTotals.cPropertyOwner;
            }

            // The last owner is closed here because no later change of owner does it. With no
            // rows, no owner element exists and this step is skipped.
            if (objEl_PropOwner != null)
            {
                objSubEl = objDoc.CreateElement("cTotal_ProperyOwner");
                objText = objDoc.CreateTextNode(cPropertyOwnerTotal.ToString());
                objSubEl.AppendChild(objText);
                objEl_PropOwner.AppendChild(objSubEl);
                objSubEl = objDoc.CreateElement("fcTotal_ProperyOwner");
                objText = objDoc.CreateTextNode(cPropertyOwnerTotal.ToString("N0"));
                objSubEl.AppendChild(objText);
                objEl_PropOwner.AppendChild(objSubEl);
            }

			// Root totals here are N0 text under names without the f prefix.
			objSubEl = objDoc.CreateElement("cTotal_0");
			objText = objDoc.CreateTextNode(cTotal.ToString("N0"));
			objSubEl.AppendChild(objText);
			objRoot.AppendChild(objSubEl);

			objSubEl = objDoc.CreateElement("cTotal_ProperyOwner_0");
			objText = objDoc.CreateTextNode(cTotal_ProperyOwner.ToString("N0"));
			objSubEl.AppendChild(objText);
			objRoot.AppendChild(objSubEl);
            
			objSubEl = objDoc.CreateElement("cTotal_ProperyOwner_1");
			objText = objDoc.CreateTextNode(iCurrency == 999 ? "---" : cTotal_ProperyOwner_2.ToString("N0"));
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

			return(objDoc.OuterXml);
		}
	}

    /// <summary>
    /// Key of the per-room totals: the same room id under two items or two owners is kept apart.
    /// </summary>
    public struct ST_RoomKey
    {
        /// <summary>
        /// Default struct equality compares all three fields. As a dictionary key, the same room id
        /// under another item or owner is therefore a separate entry.
        /// </summary>
        public short iItemId;
        public int iPropOwnerId;
        public short iRoomId;
    }

    /// <summary>
    /// One room's totals per category column and the owner's share.
    /// </summary>
    public struct ST_PTotals
    {
        /// <summary>
        /// cRent, cExtras, cExpense and cMngFee take cLocalAmount according to line type, while
        /// cPropertyOwner takes cPropertyOwner_0 from every line of the room.
        /// </summary>
        public decimal cRent;
        public decimal cExtras;
        public decimal cExpense;
        public decimal cMngFee;
        public decimal cPropertyOwner;
    }
}
