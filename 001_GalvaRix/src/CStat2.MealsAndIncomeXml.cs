/*
 * Splits the meals included in a room's board basis out of a room statistics line, and builds the
 * header XML of the detailed income report. SaparateRoomAndMeals looks up up to three meal extras
 * by id and appends one new line per meal to the shared lstStatLines list. It subtracts each
 * meal's amount from the room line passed in, so the room line keeps only the remainder.
 * xmlIncome_Detailed stores the entity type on the instance. It then returns an XML string that
 * holds only header fields taken from its arguments and from the instance fields _aExchangeRates
 * and _eLang.
 */
using System;
using System.Data;
using RalteRia.Data;
using EldeTro;

namespace GalvaRix
{
    public partial class CStat2
    {
        /// <summary>
        /// Which meals are split out depends on Line.iBoardBase: bed and breakfast gives one line
        /// (B), half board gives two (B and RO), and full board gives three (B, H and RO). Each new
        /// line's amount is moved out of Line's coupon or no-coupon total, so the meal lines and
        /// the remaining room line add up to the original amount. Nothing is added or changed when
        /// the first meal id is zero or the board basis is any other value.
        /// </summary>
        private void SaparateRoomAndMeals(CItem a_Item, ref CStatLine Line, short iDefaultInPriceMeal_1, short iDefaultInPriceMeal_2,
            short iDefaultInPriceMeal_3, CExtrasList _lstExtras, eExtraPriceListIncVat_e eExtrasPriceListIncVat,
            bool _bRptsWithNoVat, decimal cVat, CStat2_AddsLine_AsIs L)
        {
            // A zero first meal id means no meal extras are set, so the room line is left whole.
            if (iDefaultInPriceMeal_1 == 0)
            {
                return;
            }

            // Missing ids fall back down the chain: ids (5, 0, 0) become (5, 5, 5), and (5, 7, 0)
            // become (5, 7, 7). Every lookup below therefore uses a non-zero id.
            if (iDefaultInPriceMeal_2 == 0)
            {
                iDefaultInPriceMeal_2 = iDefaultInPriceMeal_1;
            }

            if (iDefaultInPriceMeal_3 == 0)
            {
                iDefaultInPriceMeal_3 = iDefaultInPriceMeal_2;
            }

            CStatLine oNewLine = null;
            CExtra B = _lstExtras.GetExtraBy_iExtraId(iDefaultInPriceMeal_1);
            CExtra H = _lstExtras.GetExtraBy_iExtraId(iDefaultInPriceMeal_2);
            CExtra RO = _lstExtras.GetExtraBy_iExtraId(iDefaultInPriceMeal_3);
            //note that if current brdinprice is FB - then we add half board & third meal - thats just a simple way how to do so, but will cover 99 percent of cases
            switch (Line.iBoardBase)
            {
                // All three board bases share the first-meal line below; the two later blocks add
                // lines only for full and half board.
                case (short)eBoardBase_t.b_and_b: // 3
                case (short)eBoardBase_t.HalfBoard: // 11
                case (short)eBoardBase_t.FullBoard: // 15

                    // Each meal line copies the room line's identifying and date fields so it
                    // groups with the same order, client, room and period in the report.
                    oNewLine = new CStatLine();
                    oNewLine.iStatus = Line.iStatus;
                    oNewLine.iItemId = Line.iItemId;
                    oNewLine.iAddsLineId = 0;
                    oNewLine.iOrderId = Line.iOrderId;
                    oNewLine.cExchangeRate = Decimal.One;
                    oNewLine.iClientId = Line.iClientId;
                    oNewLine.iAgentId = Line.iAgentId;
                    oNewLine.iAdvertiserId = Line.iAdvertiserId;
                    oNewLine.iSaleId = Line.iSaleId;
                    oNewLine.iSelfCustFld_0 = Line.iSelfCustFld_0;
                    oNewLine.iSelfCustFld_1 = Line.iSelfCustFld_1;
                    oNewLine.iSelfCustFld_2 = Line.iSelfCustFld_2;
                    oNewLine.iPayClientId = Line.iPayClientId;
                    // Extra prices are not converted, so the line takes the item's country
                    // currency with an exchange rate of one.
                    oNewLine.iCurrency = a_Item.iCountryCurrency;
                    oNewLine.iCompanyId = Line.iCompanyId;
                    oNewLine.iSalesSegment = Line.iSalesSegment;
                    oNewLine.iPriceLevel = Line.iPriceLevel;
                    oNewLine.iReservationLineId = Line.iReservationLineId;
                    oNewLine.iSubItemId = Line.iSubItemId;
                    oNewLine.iRoomId = Line.iRoomId;
                    oNewLine.iBoardBase = Line.iBoardBase;
                    oNewLine.dtStart = Line.dtStart;
                    oNewLine.dtEnd = Line.dtEnd;
                    oNewLine.bCoupon = Line.bCoupon;
                    // Meal lines are marked as reservation extras and carry the extra's id and
                    // description instead of the room's.
                    oNewLine.iLineSource = (short)eCStat3_LineSource_t.ResExtra;
                    oNewLine.iExtraId = B.iExtraId;
                    oNewLine.iDeptId = B.iDeptId;
                    oNewLine.sDeptDesc = B.sDesc;
                    oNewLine.iNightsInRange = Line.iNightsInRange;
                    // Quantity counts per person per night: 3 nights with 2 adults and 1 child
                    // gives 9, which is stored both as iQty and as iQtyBeds.
                    oNewLine.iQty = oNewLine.iQtyBeds = oNewLine.iNightsInRange * Convert.ToInt32(L.iQty_Adult + L.iQty_Child);


                    decimal B_BasePrice = new decimal();
                    B_BasePrice = B.cBasePrice;
                    // The extra price is brought onto the report's VAT basis. With cVat 17, a
                    // price of 100 from a list without VAT becomes 117 when reports include VAT. A
                    // price of 117 from a list with VAT becomes 100 when reports exclude VAT. When
                    // the list and the reports already agree, the price is left as it is.
                    if (eExtrasPriceListIncVat == eExtraPriceListIncVat_e.NotIncVat)
                    {
                        if (_bRptsWithNoVat == false)
                        {
                            B_BasePrice *= (Decimal.One + (cVat / new Decimal(100)));
                        }
                    }
                    else
                    {
                        if (_bRptsWithNoVat)
                        {
                            B_BasePrice /= (Decimal.One + (cVat / new Decimal(100)));
                        }
                    }

                    // The amount goes to the same bucket as the room line (coupon or no coupon)
                    // and is subtracted there. With 9 units at 117, Line.cLina_NoCoupons drops by
                    // 1053 and the new line carries 1053.
                    if (Line.bCoupon)
                    {
                        oNewLine.cExtras_CouponsOnly = Convert.ToDecimal(oNewLine.iQty) * B_BasePrice;
                        Line.cLina_CouponsOnly -= oNewLine.cExtras_CouponsOnly;
                    }
                    else
                    {
                        oNewLine.cExtras_NoCoupons = Convert.ToDecimal(oNewLine.iQty) * B_BasePrice;
                        Line.cLina_NoCoupons -= oNewLine.cExtras_NoCoupons;
                    }

                    // Lines are appended to the instance list lstStatLines, which is the only
                    // output of this method apart from the changes to Line.
                    lstStatLines.Add(oNewLine);

                    // The second meal is split out only for full board.
                    if (Line.iBoardBase == (short)eBoardBase_t.FullBoard)
                    {
                        oNewLine = new CStatLine();
                        oNewLine.iStatus = Line.iStatus;
                        oNewLine.iItemId = Line.iItemId;
                        oNewLine.iAddsLineId = 0;
                        oNewLine.iOrderId = Line.iOrderId;
                        oNewLine.cExchangeRate = Decimal.One;
                        oNewLine.iClientId = Line.iClientId;
                        oNewLine.iAgentId = Line.iAgentId;
                        oNewLine.iAdvertiserId = Line.iAdvertiserId;
                        oNewLine.iSaleId = Line.iSaleId;
                        oNewLine.iSelfCustFld_0 = Line.iSelfCustFld_0;
                        oNewLine.iSelfCustFld_1 = Line.iSelfCustFld_1;
                        oNewLine.iSelfCustFld_2 = Line.iSelfCustFld_2;
                        oNewLine.iPayClientId = Line.iPayClientId;
                        oNewLine.iCurrency = a_Item.iCountryCurrency;
                        oNewLine.iCompanyId = Line.iCompanyId;
                        oNewLine.iSalesSegment = Line.iSalesSegment;
                        oNewLine.iPriceLevel = Line.iPriceLevel;
                        oNewLine.iReservationLineId = Line.iReservationLineId;
                        oNewLine.iSubItemId = Line.iSubItemId;
                        oNewLine.iRoomId = Line.iRoomId;
                        oNewLine.iBoardBase = Line.iBoardBase;
                        oNewLine.dtStart = Line.dtStart;
                        oNewLine.dtEnd = Line.dtEnd;
                        oNewLine.bCoupon = Line.bCoupon;
                        oNewLine.iLineSource = (short)eCStat3_LineSource_t.ResExtra;
                        oNewLine.iExtraId = H.iExtraId;
                        // The department comes from the first meal extra, not from H, so all meal
                        // lines share one department.
                        oNewLine.iDeptId = B.iDeptId;
                        oNewLine.sDeptDesc = H.sDesc;
                        oNewLine.iNightsInRange = Line.iNightsInRange;
                        oNewLine.iQty = oNewLine.iQtyBeds = oNewLine.iNightsInRange * Convert.ToInt32(L.iQty_Adult + L.iQty_Child);


                        decimal H_BasePrice = new decimal();
                        H_BasePrice = H.cBasePrice;
                        if (eExtrasPriceListIncVat == eExtraPriceListIncVat_e.NotIncVat)
                        {
                            if (_bRptsWithNoVat == false)
                            {
                                H_BasePrice *= (Decimal.One + (cVat / new Decimal(100)));
                            }
                        }
                        else
                        {
                            if (_bRptsWithNoVat)
                            {
                                H_BasePrice /= (Decimal.One + (cVat / new Decimal(100)));
                            }
                        }

                        if (Line.bCoupon)
                        {
                            oNewLine.cExtras_CouponsOnly = Convert.ToDecimal(oNewLine.iQty) * H_BasePrice;
                            Line.cLina_CouponsOnly -= oNewLine.cExtras_CouponsOnly;
                        }
                        else
                        {
                            oNewLine.cExtras_NoCoupons = Convert.ToDecimal(oNewLine.iQty) * H_BasePrice;
                            Line.cLina_NoCoupons -= oNewLine.cExtras_NoCoupons;
                        }

                        lstStatLines.Add(oNewLine);
                    }

                    // The third meal applies to both half and full board, so half board gets B and
                    // RO and full board gets all three.
                    if (Line.iBoardBase == (short)eBoardBase_t.HalfBoard || Line.iBoardBase == (short)eBoardBase_t.FullBoard)
                    {
                        oNewLine = new CStatLine();
                        oNewLine.iStatus = Line.iStatus;
                        oNewLine.iItemId = Line.iItemId;
                        oNewLine.iAddsLineId = 0;
                        oNewLine.iOrderId = Line.iOrderId;
                        oNewLine.cExchangeRate = Decimal.One;
                        oNewLine.iClientId = Line.iClientId;
                        oNewLine.iAgentId = Line.iAgentId;
                        oNewLine.iAdvertiserId = Line.iAdvertiserId;
                        oNewLine.iSaleId = Line.iSaleId;
                        oNewLine.iSelfCustFld_0 = Line.iSelfCustFld_0;
                        oNewLine.iSelfCustFld_1 = Line.iSelfCustFld_1;
                        oNewLine.iSelfCustFld_2 = Line.iSelfCustFld_2;
                        oNewLine.iPayClientId = Line.iPayClientId;
                        oNewLine.iCurrency = a_Item.iCountryCurrency;
                        oNewLine.iCompanyId = Line.iCompanyId;
                        oNewLine.iSalesSegment = Line.iSalesSegment;
                        oNewLine.iPriceLevel = Line.iPriceLevel;
                        oNewLine.iReservationLineId = Line.iReservationLineId;
                        oNewLine.iSubItemId = Line.iSubItemId;
                        oNewLine.iRoomId = Line.iRoomId;
                        oNewLine.iBoardBase = Line.iBoardBase;
                        oNewLine.dtStart = Line.dtStart;
                        oNewLine.dtEnd = Line.dtEnd;
                        oNewLine.bCoupon = Line.bCoupon;
                        oNewLine.iLineSource = (short)eCStat3_LineSource_t.ResExtra;
                        oNewLine.iExtraId = RO.iExtraId;
                        // As with the second meal, the department is B's while the extra id and
                        // description are RO's.
                        oNewLine.iDeptId = B.iDeptId;
                        oNewLine.sDeptDesc = RO.sDesc;
                        oNewLine.iNightsInRange = Line.iNightsInRange;
                        oNewLine.iQty = oNewLine.iQtyBeds = oNewLine.iNightsInRange * Convert.ToInt32(L.iQty_Adult + L.iQty_Child);


                        decimal RO_BasePrice = new decimal();
                        RO_BasePrice = RO.cBasePrice;
                        if (eExtrasPriceListIncVat == eExtraPriceListIncVat_e.NotIncVat)
                        {
                            if (_bRptsWithNoVat == false)
                            {
                                RO_BasePrice *= (Decimal.One + (cVat / new Decimal(100)));
                            }
                        }
                        else
                        {
                            if (_bRptsWithNoVat)
                            {
                                RO_BasePrice /= (Decimal.One + (cVat / new Decimal(100)));
                            }
                        }

                        if (Line.bCoupon)
                        {
                            oNewLine.cExtras_CouponsOnly = Convert.ToDecimal(oNewLine.iQty) * RO_BasePrice;
                            Line.cLina_CouponsOnly -= oNewLine.cExtras_CouponsOnly;
                        }
                        else
                        {
                            oNewLine.cExtras_NoCoupons = Convert.ToDecimal(oNewLine.iQty) * RO_BasePrice;
                            Line.cLina_NoCoupons -= oNewLine.cExtras_NoCoupons;
                        }

                        lstStatLines.Add(oNewLine);
                    }

                    break;

                // Any other board basis, such as room only, keeps its whole amount on the room
                // line.
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns only a header: a NewDataSet element holding the report name, an optional
        /// head-office flag, two exchange rates and the language. No data rows are added. Of the
        /// arguments, only bHeadOffice, sRptName and eByWhat affect the result.
        /// </summary>
        public string xmlIncome_Detailed(CItem a_Item, bool bHeadOffice, short iItemId, string sRptName, DateTime dtStart, DateTime dtEnd, cStat2_EntityType_e eByWhat)
        {
            // The entity type is kept on the instance, so it is set even though the XML built here
            // does not contain it.
            eEntityType = eByWhat;
            DataSet Ds = new DataSet();

            // The report body starts from the XML of an empty DataSet, which is the self-closing
            // <NewDataSet />, so it is first opened out. The header fields below are spliced into
            // it as text.
            string sXml = Ds.GetXml().Replace("<NewDataSet />", "<NewDataSet></NewDataSet>");

            // Each insertion goes straight after the opening tag, so later fields come first: the
            // final order is _eLang, cExchangeRate_2, cExchangeRate_1, bHeadOffice, sRptName. The
            // report name is inserted as raw text.
            sXml = sXml.Replace("<NewDataSet>", "<NewDataSet><sRptName>" + sRptName + "</sRptName>");

            // The head-office element is written only when true; otherwise it is absent rather
            // than set to 0.
            if (bHeadOffice)
            {
                sXml = sXml.Replace("<NewDataSet>", "<NewDataSet><bHeadOffice>1</bHeadOffice>");
            }

            // Reads entries 1 and 2 of _aExchangeRates, so the array must hold at least three
            // entries; entry 0 is not used. The values are written with ToString.
            sXml = sXml.Replace("<NewDataSet>", "<NewDataSet><cExchangeRate_1>" + _aExchangeRates[1].ToString() + "</cExchangeRate_1>");
            sXml = sXml.Replace("<NewDataSet>", "<NewDataSet><cExchangeRate_2>" + _aExchangeRates[2].ToString() + "</cExchangeRate_2>");
            // The language is written by its ToString value.
            sXml = sXml.Replace("<NewDataSet>", "<NewDataSet><_eLang>" + this._eLang.ToString() + "</_eLang>");
            return sXml;
        }
    }
}
