/*
 * Builds the reservation's payment schedule as Payment elements under an XML order node, folds
 * extras marked to be charged on rooms into the room prices, and picks the credit-card text stored
 * against the order. The payment builder splits a stay total either into fixed monthly fees or
 * into per-night shares grouped by calendar month. The extras step changes the shared lstSubItems,
 * lstSubItems_GroupBy and lstAdds lists in place: it moves price and discount from each qualifying
 * extra onto rooms and then zeroes the extra. GetCCard uses GetJoinType to decide from eLineType
 * which join rows to read, and writes the chosen card string to sCCard.
 */
using System;
using System.Linq;
using EldeTro;
using System.Data;
using System.Xml;
using RalteRia.Data;

namespace GalvaRix
{
    public abstract partial class BCReservation
    {
        /// <summary>
        /// Appends Payment elements under OrderNode, each with an sdtStart date (ToShortDateString,
        /// so culture-formatted) and a cAmount (N2, so two decimals with group separators). A
        /// positive cMonthlyFee gives monthly fees plus a remainder; otherwise the total is spread
        /// per night. Any exception, such as dividing by zero nights in the per-night branch, is
        /// caught and leaves whatever elements were already appended.
        /// </summary>
        private void xmlPaymentList_NoRLL(DateTime dtStart, short iNights, Decimal cMonthlyFee, Decimal cTotal,
            ref XmlDocument xmlDoc, ref XmlElement OrderNode)
        {
            try
            {
                XmlElement Node, ParentNode;
                XmlText xmlText;

                int iMonth = 0, iDays = 0;

                DateTime dtPayment = dtStart;
                // cPaymentAmount is the per-night rate, e.g. a total of 4500 over 45 nights gives
                // 100. cLastPayment adds up what the per-night loop has already scheduled.
                Decimal cPaymentAmount = new Decimal(), cLastPayment = new Decimal();
                if (cMonthlyFee == 0)
                    cPaymentAmount = cTotal / iNights;

                if (cMonthlyFee > 0)//////// full month
                {
                    // SetiMonthiDays fills iMonth and iDays from the start date and night count.
                    // One payment is written per full month, each dated a month after the one
                    // before.
                    CMisc.SetiMonthiDays(dtStart,iNights, ref iMonth, ref iDays );
                    for (int i = 0; i < iMonth; i++)
                    {
                        ParentNode = xmlDoc.CreateElement("Payment");
                        OrderNode.AppendChild(ParentNode);

                        Node = xmlDoc.CreateElement("sdtStart");
                        xmlText = xmlDoc.CreateTextNode(dtPayment.ToShortDateString());
                        Node.AppendChild(xmlText);
                        ParentNode.AppendChild(Node);

                        Node = xmlDoc.CreateElement("cAmount");
                        xmlText = xmlDoc.CreateTextNode(cMonthlyFee.ToString("N2"));
                        Node.AppendChild(xmlText);
                        ParentNode.AppendChild(Node);

                        dtPayment = dtPayment.AddMonths(1);
                    }

                    // Leftover days get one final payment for whatever the full months did not
                    // cover. For example, a total of 2500 with a fee of 1000 over 2 months leaves
                    // 500, dated a month after the last full-month payment.
                    if (iDays > 0)
                    {
                        ParentNode = xmlDoc.CreateElement("Payment");
                        OrderNode.AppendChild(ParentNode);

                        Node = xmlDoc.CreateElement("sdtStart");
                        xmlText = xmlDoc.CreateTextNode(dtPayment.ToShortDateString());
                        Node.AppendChild(xmlText);
                        ParentNode.AppendChild(Node);

                        Node = xmlDoc.CreateElement("cAmount");
                        xmlText = xmlDoc.CreateTextNode((cTotal - (cMonthlyFee * iMonth)).ToString("N2"));
                        Node.AppendChild(xmlText);
                        ParentNode.AppendChild(Node);
                    }
                }
                else
                {
                    // Writes one payment per monthly period while the next period start falls
                    // before the last night (start plus nights minus one). Example: start 1 Jan,
                    // 45 nights, total 4500. The last night is 14 Feb. Because 1 Feb is earlier, 1
                    // Jan pays 31 × 100 = 3100. Then 1 Mar is not earlier, so the loop stops.
                    while (dtPayment.AddMonths(1) < dtStart.AddDays(iNights - 1))
                    {

                        DateTime dtPayment2 = dtPayment.AddMonths(1);
                        TimeSpan ts = dtPayment2 - dtPayment;
                        // The period length is the real number of days to the same date next
                        // month, so it runs from 28 to 31 depending on the month.
                        iDays = ts.Days;

                        ParentNode = xmlDoc.CreateElement("Payment");
                        OrderNode.AppendChild(ParentNode);

                        Node = xmlDoc.CreateElement("sdtStart");
                        xmlText = xmlDoc.CreateTextNode(dtPayment.ToShortDateString());
                        Node.AppendChild(xmlText);
                        ParentNode.AppendChild(Node);

                        Node = xmlDoc.CreateElement("cAmount");
                        xmlText = xmlDoc.CreateTextNode((iDays * cPaymentAmount).ToString("N2"));
                        Node.AppendChild(xmlText);
                        ParentNode.AppendChild(Node);

                        cLastPayment += iDays * cPaymentAmount;

                        dtPayment = dtPayment.AddMonths(1);
                    }

                    // The rest of the total goes into a last payment dated at the start of the
                    // unfinished period; in the example above, 1 Feb pays 4500 − 3100 = 1400. No
                    // element is written when nothing is left.
                    if (cTotal - cLastPayment > 0)
                    {
                        ParentNode = xmlDoc.CreateElement("Payment");
                        OrderNode.AppendChild(ParentNode);

                        Node = xmlDoc.CreateElement("sdtStart");
                        xmlText = xmlDoc.CreateTextNode(dtPayment.ToShortDateString());
                        Node.AppendChild(xmlText);
                        ParentNode.AppendChild(Node);

                        Node = xmlDoc.CreateElement("cAmount");
                        xmlText = xmlDoc.CreateTextNode((cTotal - cLastPayment).ToString("N2"));
                        Node.AppendChild(xmlText);
                        ParentNode.AppendChild(Node);
                    }
                }//////////
            }
            catch (Exception ex)
            {

            }

        }


        /// <summary>
        /// Moves the price of each extra whose CExtra has bOverLoadOnRoom set, skipping package
        /// lines, onto room lines, and zeroes the moved extras so each amount is counted once.
        /// Extras attached to a room go to that room. Order-level extras in lstAdds are spread over
        /// the rooms, and only when at least one room exists. Returns false if anything throws; the
        /// lists may by then be partly changed.
        /// </summary>
        private bool OverLoad_Extras_On_Rooms()
        {
            bool bRes = true;
            try
            {
                for (int i = 0; lstSubItems != null && i < lstSubItems.Count; i++)
                {
                    for (int ii = 0; ii < lstSubItems[i].lstAdds.Count; ii++)
                    {
                        CAdd ItemAdd = lstSubItems[i].lstAdds[ii];
                        // A CExtra is loaded for each add to read its bOverLoadOnRoom and
                        // eDebitType settings.
                        CExtra Extra = new CExtra(_DBInterface);
                        Extra.Fill(iItemId, ItemAdd.iExtraId);
                        if (Extra.bOverLoadOnRoom && !ItemAdd.bIsPackageLine)
                        {
                            Decimal cPriceToOverLoad = lstSubItems[i].lstAdds[ii].cPrice;
                            // The room's cPrice grows by the extra's net price, its unit price by
                            // the price before discount (price plus discount), and the discount
                            // moves across with them. This keeps the room's price/discount split
                            // consistent.
                            Decimal cUnitPriceToOverLoad = lstSubItems[i].lstAdds[ii].cPrice + lstSubItems[i].lstAdds[ii].cDiscount;
                            lstSubItems[i].cPrice += cPriceToOverLoad;
                            lstSubItems[i].cUnitPrice += cUnitPriceToOverLoad;
                            lstSubItems[i].cDiscount += lstSubItems[i].lstAdds[ii].cDiscount;
                            lstSubItems[i].lstAdds[ii].cPrice = 0;
                            lstSubItems[i].lstAdds[ii].cUnitPrice = 0;
                            lstSubItems[i].lstAdds[ii].cDiscount = 0;
                            
                        }
                    }
                }

                if(lstSubItems != null && lstSubItems.Count > 0)
                    for (int i = 0; lstAdds != null && i < lstAdds.Count; i++)
                    {
                        CAdd ItemAdd = lstAdds[i];
                        CExtra Extra = new CExtra(_DBInterface);
                        Extra.Fill(iItemId, ItemAdd.iExtraId);
                        if (Extra.bOverLoadOnRoom && !ItemAdd.bIsPackageLine)
                        {
                            // A coupon extra moves no amount, because the loops below do not run,
                            // but it is still zeroed at the end.
                            Decimal cLeftPriceToOverLoad = ItemAdd.bCoupon?0: ItemAdd.cPrice;
                            int iCount = 0;
                            CSubItem Si;
                            Decimal cPiceToOverLoad;
                            // Walks the rooms round-robin, giving one room a share per pass until
                            // the extra's price is used up. Per-person debit types charge adults ×
                            // adult unit price plus children × child unit price; other types
                            // charge the extra's unit price. A share that is larger than what is
                            // left, or is zero or negative, is replaced by the remainder, which
                            // ends the loop. Example: price 300, unit price 100, two rooms gives
                            // room 1 100, room 2 100, then room 1 100.
                            while (cLeftPriceToOverLoad > 0)
                            {
                                // iCount wraps to 0 after the last room, so rooms are revisited
                                // while money remains.
                                Si = this.lstSubItems[iCount++];
                                if (iCount >= lstSubItems.Count)
                                    iCount = 0;
                                cPiceToOverLoad = 0;
                                switch (Extra.eDebitType)
                                {
                                    case eDebitType_t.PersonAdultsPerDay:
                                    case eDebitType_t.PersonAdultsPerStay:
                                        cPiceToOverLoad = Si.iAdults * ItemAdd.cUnitPrice_Adult + Si.iChilds * ItemAdd.cUnitPrice_Child;
                                        break;

                                    default:
                                        cPiceToOverLoad = ItemAdd.cUnitPrice;
                                        break;
                                }
                                if (cPiceToOverLoad > cLeftPriceToOverLoad || cPiceToOverLoad <= 0)
                                    cPiceToOverLoad = cLeftPriceToOverLoad;
                                // The extra's whole discount is added once, on the first pass, not
                                // split between rooms.
                                if (cLeftPriceToOverLoad == ItemAdd.cPrice)
                                    Si.cDiscount += ItemAdd.cDiscount;
                                Si.cPrice += cPiceToOverLoad;
                                Si.cUnitPrice += cPiceToOverLoad;
                                cLeftPriceToOverLoad -= cPiceToOverLoad;
                            }


                            // The same distribution is repeated over lstSubItems_GroupBy, starting
                            // again from the full price, so the grouped room list also receives
                            // the extra.
                            cLeftPriceToOverLoad = ItemAdd.bCoupon ? 0 : ItemAdd.cPrice;
                            iCount = 0;
                            
                            while (cLeftPriceToOverLoad > 0)
                            {
                                Si = this.lstSubItems_GroupBy[iCount++];
                                if (iCount >= lstSubItems_GroupBy.Count)
                                    iCount = 0;
                                cPiceToOverLoad = 0;
                                switch (Extra.eDebitType)
                                {
                                    case eDebitType_t.PersonAdultsPerDay:
                                    case eDebitType_t.PersonAdultsPerStay:
                                        cPiceToOverLoad = Si.iAdults * ItemAdd.cUnitPrice_Adult + Si.iChilds * ItemAdd.cUnitPrice_Child;
                                        break;

                                    default:
                                        cPiceToOverLoad = ItemAdd.cUnitPrice;
                                        break;
                                }
                                if (cPiceToOverLoad > cLeftPriceToOverLoad || cPiceToOverLoad <= 0)
                                    cPiceToOverLoad = cLeftPriceToOverLoad;
                                if (cLeftPriceToOverLoad == ItemAdd.cPrice)
                                    Si.cDiscount += ItemAdd.cDiscount;
                                Si.cPrice += cPiceToOverLoad;
                                Si.cUnitPrice += cPiceToOverLoad;
                                cLeftPriceToOverLoad -= cPiceToOverLoad;
                            }
                            // Zeroing every price field of the add after both passes keeps the
                            // moved amount from being charged twice.
                            ItemAdd.cUnitPrice_Child = ItemAdd.cUnitPrice_Adult = ItemAdd.cUnitPrice = ItemAdd.cPrice = ItemAdd.cDiscount = 0;

                        }
                    }
            }
            catch (Exception ex)
            {
                bRes = false;
            }
            return bRes;
        }
       
       /// <summary>
       /// Maps the line type to the join type under which its card rows are stored. Any other line
       /// type throws, and GetCCard turns that into a false result.
       /// </summary>
       private EldeTro.eJoinType_t GetJoinType()
        {
            switch (eLineType)
            {
                case eOrderLineType_t.Reservation:
                    return eJoinType_t.ResCreditCardNo;
                case eOrderLineType_t.CoupnOrder:
                    return eJoinType_t.CouponCCard;
                case eOrderLineType_t.CoupnOrderForGiveaway:
                    return eJoinType_t.CouponForGiveawayCCard;
                default:
                    throw new Exception();
            }
         }

        /// <summary>
        /// Reads the card rows joined to this item and order and sets sCCard. Only rows with a
        /// non-empty sText and bActive true count. If sCCard is empty, the first such row fills it.
        /// After that, a row replaces it only when its parsed CCard is bChecked with a non-empty
        /// sAouthorizationNo, so the last checked and authorized card wins over earlier plain ones.
        /// Returns false on any exception.
        /// </summary>
        private bool GetCCard()
        {
            bool bRes = true;
            
            try
            {
                DataView dvCcard = _DBInterface.dvTblJoin_ByLeftId(iItemId, GetJoinType(), iOrderId);
                if (dvCcard.Count > 0)
                {
                    
                    foreach (DataRowView dvRow in dvCcard)
                    {
                        string s = "";
                        // A failure reading sText leaves s empty, so that row is skipped instead
                        // of ending the whole scan.
                        try
                        {
                            s = dvRow["sText"].ToString();
                        }
                        catch { }
                        if(!string.IsNullOrEmpty(s) &&
                                Convert.ToBoolean(dvRow["bActive"]))
                        {
                            if (string.IsNullOrEmpty(sCCard))
                            {
                                sCCard = dvRow["sText"].ToString();
                            }
                            else
                            {
                                CCard Card = new CCard();
                                Card.FromString(dvRow["sText"].ToString());
                                if (Card.bChecked && !string.IsNullOrEmpty(Card.sAouthorizationNo))
                                {
                                    sCCard = dvRow["sText"].ToString();
                                }
                            }
                        }
                    }
                }
            }
            catch(Exception Ex)
            {
                bRes = false;
            }
            return bRes;
        }





    }
}
