/*
 * Builds the tooltip shown for one activity cell on the activities board, as three sections: order
 * and client details, service and remarks, and money figures. Get first loads the add line, order
 * header, activity type and activity record through BCDBInterface, then fills each section in a
 * fixed order. Optional lines are added only when their source value is present. Every header is a
 * translation key resolved in the requested language.
 */
using EldeTro;
using EldeTro.Cache;
using RalteRia.Data.Request;
using RalteRia.Data.Response;
using RalteRia.Data.Types;
using System;
using System.Collections.Generic;

namespace GalvaRix.ActivitiesBoard
{
    public class ActivityCellToolTip
    {
        private BCDBInterface _DBInterface;

        public ActivityCellToolTip(BCDBInterface DBInterface)
        {
            _DBInterface = DBInterface;
        }

        /// <summary>
        /// The four lookups below run on every call. The add line (iItemId, iAddsLineId) is the
        /// anchor, because the order header is found through its order id and line type.
        /// </summary>
        public CellToolTip Get(short iItemId, int iAddsLineId, Int16 iIndex, Int16 iActivityId, eLang_t eLang, eActvBooard_ViewType_t eActvBooard_ViewType)
        {
            bxAdds Add = _DBInterface.Adds(iItemId, iAddsLineId);
            // Order depends on Add.iOrderId and Add.iLineType, so it must be read after Adds.
            bxOrders Order = _DBInterface.ResHeader(iItemId, Add.iOrderId, Add.iLineType);
            bxActivitiesTypes ActivityType = _DBInterface.ActivitiesType(iItemId, iActivityId);
            bxActivities Activity = _DBInterface.Activities(iItemId, iAddsLineId, iIndex);

            // The client comes from the reservation line when the add line points at one and that
            // line has a non-zero client; otherwise the order's client is used. Example:
            // iReservationLineId 7 with client 0 falls back to Order.iClientId.
            int iClientId = 0;
            if (Add.iReservationLineId > 0)
                iClientId = _DBInterface.ResLine(iItemId, Add.iReservationLineId).iClientId;

            if (iClientId == 0)
                iClientId = Order.iClientId;

            CellToolTip ret = new CellToolTip();
            ret.Sections = new List<CellToolTip_Section>();

            //סוכן, עסקה, ולקוח
            CWhoAmI Who = _DBInterface.WhoAmI(iItemId);
            // Client records live under the clients item taken from WhoAmI, not under iItemId.
            bxClientLight Client = _DBInterface.ClientLight(Who.iClientsItemId, iClientId);

            // The section is added to ret before it has lines; lines added later still show
            // because the list is held by reference.
            CellToolTip_Section acSection = new CellToolTip_Section();
            acSection.Lines = new List<CellToolTip_Line>();
            ret.Sections.Add(acSection);

            // One variable is reused for every line; each new line is added to the section first
            // and filled in afterwards.
            CellToolTip_Line acAgLine;

            //מספר הזמנה
            acAgLine = new CellToolTip_Line();
            acSection.Lines.Add(acAgLine);
            acAgLine.Header = _DBInterface.Translate("ReservationNo", eLang);
            acAgLine.Value = Order.iOrderId.ToString();
            //לקוח
            acAgLine = new CellToolTip_Line();
            acSection.Lines.Add(acAgLine);
            acAgLine.Header = _DBInterface.Translate("Client", eLang);
            acAgLine.Value = Client.sFullName;

            //טלפון
            if (!string.IsNullOrEmpty(Client.sTel1))
            {
                acAgLine = new CellToolTip_Line();
                acSection.Lines.Add(acAgLine);
                acAgLine.Header = _DBInterface.Translate("tel", eLang);
                acAgLine.Value = Client.sTel1;
            }

            //סוכן
            if (Order.iAgentId > 0)
            {
                // Agents are looked up under the parent item, and the name shown is that of the
                // agent's own client record.
                bxAgents Agent = _DBInterface.Agent(Who.iParentItemId, Order.iAgentId);
                bxClientLight Client2 = _DBInterface.ClientLight(Who.iClientsItemId, Agent.iClientId);

                acAgLine = new CellToolTip_Line();
                acSection.Lines.Add(acAgLine);
                acAgLine.Header = _DBInterface.Translate("Agent", eLang);
                acAgLine.Value = Client2.sFullName;
            }


            //שירות והערות
            acSection = new CellToolTip_Section();
            acSection.Lines = new List<CellToolTip_Line>();
            ret.Sections.Add(acSection);
            // The service description comes from the item's extras price list entry for the add
            // line's extra id.
            bxItemExtrasPriceList AddExtra = _DBInterface.ItemExtrasPriceList(iItemId, Add.iExtraId);

            //שירות
            acAgLine = new CellToolTip_Line();
            acSection.Lines.Add(acAgLine);
            acAgLine.Header = _DBInterface.Translate("Service", eLang);
            acAgLine.Value = AddExtra.sDesc;

            if (!string.IsNullOrEmpty(Add.sRemark))
            {
                //הערה שורה בהזמנה
                acAgLine = new CellToolTip_Line();
                acSection.Lines.Add(acAgLine);
                acAgLine.Header = _DBInterface.Translate("Remark", eLang);
                acAgLine.Value = Add.sRemark;
            }

            if (!string.IsNullOrEmpty(Order.sRemark))
            {
                //בקשות מיוחדות
                acAgLine = new CellToolTip_Line();
                acSection.Lines.Add(acAgLine);
                acAgLine.Header = _DBInterface.Translate("SpecialRequests", eLang);
                acAgLine.Value = Order.sRemark;
            }

            if (!string.IsNullOrEmpty(Order.sPrivateRemark))
            {
                //הערה פרטית
                acAgLine = new CellToolTip_Line();
                acSection.Lines.Add(acAgLine);
                acAgLine.Header = _DBInterface.Translate("Remark", eLang);
                acAgLine.Value = Order.sPrivateRemark;
            }

            // The activity name is shown only in the ByAttendant view.
            if ((eActvBooard_ViewType == eActvBooard_ViewType_t.ByAttendant) && !string.IsNullOrEmpty(ActivityType.sDesc))
            {
                //פעילות
                acAgLine = new CellToolTip_Line();
                acSection.Lines.Add(acAgLine);
                acAgLine.Header = _DBInterface.Translate("Activity", eLang);
                acAgLine.Value = ActivityType.sDesc;
            }

            // A treatment line needs both a positive treat id and a non-empty description.
            if (Activity.iTreatId > 0)
            {
                //סוג טיפול
                bxActvTreatTypes fTreat = _DBInterface.ActvTreatTypes(iItemId, Activity.iTreatId);
                if (!string.IsNullOrEmpty(fTreat.sDesc))
                {
                    acAgLine = new CellToolTip_Line();
                    acSection.Lines.Add(acAgLine);
                    acAgLine.Header = _DBInterface.Translate("TreatType", eLang);
                    acAgLine.Value = fTreat.sDesc;
                }
            }

            if (Activity.iWorkerId > 0)
            {
                //טבח\מדריך
                bxServiceWorkers Workers = _DBInterface.ServiceWorkers(iItemId, Activity.iWorkerId);
                if (!string.IsNullOrEmpty(Workers.sName))
                {
                    acAgLine = new CellToolTip_Line();
                    acSection.Lines.Add(acAgLine);
                    // Worker type 1 gets the "attendant" header; any other type is labelled
                    // "Guide".
                    acAgLine.Header = _DBInterface.Translate(Workers.iWorkerType == 1 ? "attendant" : "Guide", eLang);
                    acAgLine.Value = Workers.sName;
                }
            }

            //חישובים כספיים
            acSection = new CellToolTip_Section();
            acSection.Lines = new List<CellToolTip_Line>();
            ret.Sections.Add(acSection);

            // Coupon lines show only a "Coupon" header with an empty value, and no price figures.
            if (Add.bCoupon)
            {
                acAgLine = new CellToolTip_Line();
                acSection.Lines.Add(acAgLine);
                  acAgLine.Header = _DBInterface.Translate("Coupon", eLang);
                  acAgLine.Value = "";
            }
            else
            {
                decimal dPrice = 0, dPaid = 0, dBalance = 0;
                if (Order.bPaid)
                {
                    // A paid order shows price equal to paid, and the balance stays 0.
                    dPrice = dPaid = Order.cPrice;
                } //if
                else
                {
                    dPrice = Order.cPrice;
                    // For an unpaid order, the paid amount is cInv from the first row of the
                    // orders-debits report for this order. If the report throws or returns no
                    // rows, paid stays 0 and the balance equals the price. Example: price 500 and
                    // cInv 200 give a balance of 300.
                    try
                    {
                        GalvaRix.Reports.RptOrdersDebits rpt = new GalvaRix.Reports.RptOrdersDebits(_DBInterface);
                        List<CRptOrdersDebits> li = rpt.Get(GalvaRix.Reports.eRptOrdersDebits_Source_t.Board, Who.iInvoiceItemId, Who.iItemId, Add.iOrderId);
                        if (li.Count > 0)
                            dPaid = li[0].cInv;
                    } //try
                    catch 
                    {
                        // pass
                    } //catch
                    dBalance = dPrice - dPaid;
                }//else

                acAgLine = new CellToolTip_Line();
                acSection.Lines.Add(acAgLine);
                acAgLine.Header = _DBInterface.Translate("Price", eLang);
                // "N2" gives two decimals with group separators in the current culture, e.g.
                // 1234.5 becomes "1,234.50".
                acAgLine.Value = dPrice.ToString("N2");

                acAgLine = new CellToolTip_Line();
                acSection.Lines.Add(acAgLine);
                acAgLine.Header = _DBInterface.Translate("Paid", eLang);
                acAgLine.Value = dPaid.ToString("N2");		

                acAgLine = new CellToolTip_Line();
                acSection.Lines.Add(acAgLine);
                acAgLine.Header = _DBInterface.Translate("Balance", eLang);
                acAgLine.Value = dBalance.ToString("N2");		
            }

            return ret;
        }
    }
}
