/*
 * Builds revenue report lines from invoice lines read through the database interface, either for a
 * date range or for a range of invoice internal keys. Both public Lines overloads call the private
 * __Lines, which makes two passes over one DataView. The first pass takes regular invoice lines;
 * the second, only when asked for, takes the ref types 10 to 13 that the first pass filtered out.
 * A row becomes several lines when its extra is split across profit centers, and each line is
 * appended to the shared _Lines list. Lines_GBDept and the dsLines overloads first run Lines, then
 * read that whole list to sum it by department or copy it into a DataTable.
 */
using System;
using System.Collections.Generic;
using EldeTro;
using System.Data;
using RalteRia.Data.Types;

namespace GalvaRix
{
   /// <summary>
   /// An instance keeps every line it has built, and nothing in the class clears _Lines. Each
   /// further call on the same instance adds its lines after those of earlier calls, and the
   /// grouped and DataSet views then cover all of them.
   /// </summary>
   public class RptRevenueByInv
   {
      /// <summary>
      /// Every database read in the class goes through this interface: invoice lines, parameters,
      /// order sub-info, adds records, reservation lines and reservation headers.
      /// </summary>
      private BCDBInterface _DBInterface = null;
      private eLang_t _eLang;
      /// <summary>
      /// Per-item lookup built on the same interface and language. It is indexed by a res item id
      /// to reach that item's extras and sub-items, and by the invoice item id in Lines_GBDept to
      /// reach the parent item id.
      /// </summary>
      private CItems _Items;
      /// <summary>
      /// __Lines returns this very list rather than a copy, so a caller holding the result also
      /// sees the lines that later calls add.
      /// </summary>
      private List<RptRevenueByInvLine> _Lines = new List<RptRevenueByInvLine>();

      /// <summary>
      /// Stores the interface and language and builds _Items from them; no invoice data is read
      /// here.
      /// </summary>
      public RptRevenueByInv(BCDBInterface a_DBInterface, eLang_t a_eLang)
      {
         _DBInterface = a_DBInterface;
         _eLang = a_eLang;
         _Items = new CItems(_DBInterface, _eLang);
      }

      /// <summary>
      /// Date-range entry point. Selector 1 makes __Lines query invoice lines by value date between
      /// dtStart and dtEnd; the key range is passed as zeros, which this path does not read.
      /// </summary>
      public List<RptRevenueByInvLine> Lines(short iInvoiceItemId, DateTime dtStart, DateTime dtEnd, eIncludeCouponsAndMimushim_t eIncludeCouponsAndMimushim
                                             , Boolean bIncSalesSegment
                                             , short iCashRegNo
                                             , short a_iResItemId, short a_iExtraId)
      {
         const Int32 iBy_1Dates_2InInternalKey = 1;
         const Int32 iMinInvoiceInternalKey = 0;
         const Int32 iMaxInvoiceInternalKey = 0;
         return __Lines(iInvoiceItemId
                        , iBy_1Dates_2InInternalKey
                        , dtStart
                        , dtEnd
                        , iMinInvoiceInternalKey
                        , iMaxInvoiceInternalKey
                        , eIncludeCouponsAndMimushim
                        , bIncSalesSegment
                        , iCashRegNo
                        , a_iResItemId
                        , a_iExtraId
                        );
      }

      /// <summary>
      /// Key-range entry point. Selector 2 makes __Lines query invoice lines with internal keys
      /// from iMinInvoiceInternalKey to iMaxInvoiceInternalKey; the dates are fixed values that the
      /// key path does not read.
      /// </summary>
      public List<RptRevenueByInvLine> Lines(short iInvoiceItemId, Int32 iMinInvoiceInternalKey, Int32 iMaxInvoiceInternalKey, eIncludeCouponsAndMimushim_t eIncludeCouponsAndMimushim
                                             , Boolean bIncSalesSegment
                                             , short iCashRegNo
                                             , short a_iResItemId, short a_iExtraId)
      {
         const Int32 iBy_1Dates_2InInternalKey = 2;
         DateTime dtStart = Convert.ToDateTime("2001-01-01");
         DateTime dtEnd = Convert.ToDateTime("2001-01-01");
         return __Lines(iInvoiceItemId
                        , iBy_1Dates_2InInternalKey
                        , dtStart
                        , dtEnd
                        , iMinInvoiceInternalKey
                        , iMaxInvoiceInternalKey
                        , eIncludeCouponsAndMimushim
                        , bIncSalesSegment
                        , iCashRegNo
                        , a_iResItemId
                        , a_iExtraId
                        );
      }

      /// <summary>
      /// Reads the invoice lines once and turns each kept row into one or more RptRevenueByInvLine
      /// objects appended to _Lines. Amounts are converted to local money by the exchange rate,
      /// made negative for credit invoices, and split by profit-center percent when the row's extra
      /// has more than one center. The second pass runs only when eIncludeCouponsAndMimushim is not
      /// No.
      /// </summary>
      private List<RptRevenueByInvLine> __Lines(short iInvoiceItemId
                                              , Int32 iBy_1Dates_2InInternalKey
                                              , DateTime dtStart, DateTime dtEnd
                                              , Int32 iMinInvoiceInternalKey, Int32 iMaxInvoiceInternalKey
                                              , eIncludeCouponsAndMimushim_t eIncludeCouponsAndMimushim
                                              , Boolean bIncSalesSegment
                                              , short iCashRegNo
                                              , short a_iResItemId, short a_iExtraId
                                              )
      {
         // Held at true, so every profit-center split below is live; with false, each row would
         // give a single line at 100 percent.
         Boolean bFindProfitCenter = true;


         CExtra oExtra;
         short iResItemId;
         Int32 iOrderId;
         Int32 iItemInternalKey = 0;
         Int16 iSalesSegment = 0;

         short iHPIndex = 0;
         // Both parameters fall back silently because the catch swallows any lookup or conversion
         // error. iHPIndex stays 0 and mnVAT stays 17 when the parameter is missing or not
         // numeric.
         try { iHPIndex = Convert.ToInt16(_DBInterface.GetParam(iInvoiceItemId, "iHPIndex")); }
         catch { }

         Int16 iRefType, iTrueRefType;
         eRefType_t oRefType;
         // mnVAT is read only by the second pass, for coupon and purchase rows and for mimush
         // coupon amounts; the first pass uses each row's own cVat.
         decimal mnVAT = (decimal)17, mnCentersPercent;
         try { mnVAT = Convert.ToDecimal(_DBInterface.GetParam(iInvoiceItemId, "cVat")); }
         catch { }
         DataView oDVLines;
         // The selector picks the query. Both queries get the res item and extra filters alike,
         // and only the first table of the returned DataSet is used.
         if (iBy_1Dates_2InInternalKey == 1)
         {
            oDVLines = _DBInterface.dsInvoiceHeaderLines_BydtValue(iInvoiceItemId, dtStart, dtEnd, a_iResItemId, a_iExtraId).Tables[0].DefaultView;
         }
         else
         {
            oDVLines = _DBInterface.dsInvoiceHeaderLines(iInvoiceItemId, iMinInvoiceInternalKey, iMaxInvoiceInternalKey, a_iResItemId, a_iExtraId).Tables[0].DefaultView;
         }

         //אנחנו לא מפצלים לעמוד פרופיט סנטר פיצולים שרירותיים, שאינם נבחנים בשורת חשבונית לכן הנ"ל
         oDVLines.RowFilter = String.Format("iInvoiceType < 6");
         // Together the filter clauses keep invoice types below 6 at the parameter's iHPIndex,
         // leave ref types 10 to 13 for the second pass, and drop rows whose iRefId2 is -999.
         oDVLines.RowFilter += String.Format(" and iHPIndex = {0}", iHPIndex);
         oDVLines.RowFilter += " AND iRefType <> 10 AND iRefType <> 11 AND iRefType <> 12 AND iRefType <> 13";
         oDVLines.RowFilter += " AND iRefId2 <> -999";

         eInvoiceType_t oInvoiceType;
         Int32 iBaseDocType, iBaseDocInternalKey;
         String s;
         DataSet dsSubInfo;
         Int32 i, J;
         RptRevenueByInvLine line;
         Decimal cNet, cVatSum, cPrice1, cPrice2;
         DataSet ds1;

         //** מפתחות של פריטים שאין מידע אודותיהם בנתונים (לדוגמה ניכוי חיוב או זיכוי)
         Dictionary<string, short> htItemInternalKeys = new Dictionary<String, Int16>();
         // Caches sales segments per res item and order, and both passes share it. Only found
         // segments are stored, so an order with no SALES_SEGMENT row is queried again for each of
         // its lines.
         Dictionary<string, short> htOrderSalesSegment = new Dictionary<string, short>();


         foreach (DataRowView drv in oDVLines)
         {
            iResItemId = Convert.ToInt16(drv["iResItemId"]);
            iOrderId = Convert.ToInt32(drv["iOrderId"]);
            // iItemInternalKey is reloaded from each row here, so a synthetic key or an extra id
            // found for the previous row does not carry over.
            iItemInternalKey = Convert.ToInt32(drv["iItemInternalKey"]);


            // The sales segment is looked up per order and cached in htOrderSalesSegment under
            // "resItem~order". If no row is found or the order id is 0, iSalesSegment is 0.
            if (bIncSalesSegment == true)
            {
               try
               {
                  // A row without an order id takes its order from the base document when the base
                  // document type is 100. Any other base type leaves the order at 0, and the
                  // segment then stays 0.
                  if (iOrderId == 0)
                  {
                     iBaseDocType = Convert.ToInt32(drv["iBaseDocType"]);
                     iBaseDocInternalKey = Convert.ToInt32(drv["iBaseDocId"]);
                     if (iBaseDocType == 100)
                     {
                        iOrderId = iBaseDocInternalKey;
                     }
                  }

                  iSalesSegment = 0;
                  if (iOrderId > 0)
                  {
                     s = String.Format("{0}~{1}", iResItemId, iOrderId);
                     if (htOrderSalesSegment.ContainsKey(s))
                     {
                        iSalesSegment = Convert.ToInt16(htOrderSalesSegment[s]);
                     }
                     else
                     {
                        // The query asks for SALES_SEGMENT on the reservation line type and takes
                        // the first column of the first row.
                        dsSubInfo = _DBInterface.dsOrder_SubInfo("SALES_SEGMENT", iResItemId, iOrderId, (short)eOrderLineType_t.Reservation);
                        if (dsSubInfo.Tables.Count > 0)
                        {
                           if (dsSubInfo.Tables[0].Rows.Count > 0)
                           {
                              iSalesSegment = Convert.ToInt16(dsSubInfo.Tables[0].Rows[0][0]);
                              htOrderSalesSegment.Add(s, iSalesSegment);
                           }
                        }
                     }
                  }
               }
               catch
               {
                  // Any exception in the lookup, such as a non-numeric column, sets the segment to
                  // 0 instead of stopping the report.
                  iSalesSegment = 0;
               }
            }


            // iTrueRefType keeps the row's own type for the line's iRealRefType. iRefType is
            // folded into the type that drives the branching below: AdditionalService becomes
            // AddsLine, and BreakFast_TMP becomes Accountenvelope.
            iTrueRefType = iRefType = Convert.ToInt16(drv["iRefType"]);
            oRefType = (eRefType_t)iRefType;
            oInvoiceType = (eInvoiceType_t)Convert.ToInt16(drv["iInvoiceType"]);
            if (iRefType == (Int16)eRefType_t.AdditionalService)
               iRefType = (Int16)eRefType_t.AddsLine;
            else if (iRefType == (Int16)eRefType_t.BreakFast_TMP)
            {
               iRefType = (Int16)eRefType_t.Accountenvelope;
            }
            else if (iRefType == (Int16)eRefType_t.PreSaleCoupon || iRefType == (Int16)eRefType_t.PrePaidExecuted)
            {
               // Coupon variants are folded in both variables, so iRealRefType also reads Coupon
               // for them.
               iRefType = (Int16)eRefType_t.Coupon;
               iTrueRefType = (Int16)eRefType_t.Coupon;
            }

            // i is the number of report lines this row produces. It is 1 unless the row is an adds
            // line whose extra has profit centers; then it is the number of centers.
            i = 1;
            if (iRefType == (Int16)eRefType_t.AddsLine)
            {
               // An adds line without an item key takes its extra id from the adds record named by
               // iRefId. A missing or non-positive iRefId leaves the key at 0.
               if (iItemInternalKey == 0)
               {
                  J = 0;
                  try
                  {
                     J = Convert.ToInt32(drv["iRefId"]);
                  }
                  catch
                  {
                  }
                  if (J > 0)
                  {
                     iItemInternalKey = Convert.ToInt32(_DBInterface.dsAdds(iResItemId, J).Tables[0].Rows[0]["iExtraId"]);
                  }
               }

               // With no key, oExtra is null, and the row is then reported through the description
               // branch below.
               if (iItemInternalKey > 0)
                  oExtra = _Items[iResItemId].Extras.GetExtraBy_iExtraId(iItemInternalKey);
               else oExtra = null;

               if (oExtra != null && bFindProfitCenter)
               {
                  if (oExtra.bProfitCenters == true)
                  {
                     try
                     {
                        // A null center list throws here, the catch takes it, and i stays at 1.
                        i = oExtra.lstProfitCenters.Count;
                     }
                     catch
                     {
                     }
                  }
               }
            }
            else if (iRefType == (Int16)eRefType_t.Accountenvelope)
               oExtra = null;
            else
               oExtra = null;

            // J indexes the profit center for the current line. With a single line J is 0, and no
            // center entry is read.
            for (J = 0; J < i; J++)
            {
               line = new RptRevenueByInvLine();
               line.iRefType = iRefType;
               line.iRealRefType = iTrueRefType;
               // Accountenvelope rows are filed under the Room department with parent department
               // 97. The sub-department is the row's item key or, when that is 0, the sub item of
               // the reservation line named by iRefId.
               if (iRefType == (Int16)eRefType_t.Accountenvelope)
               {
                  //**********************************************
                  //** REFRESH ALWAYS THE CODE BELOW
                  //**********************************************
                  line.sDept = "Room";
                  line.iDeptId = (short)BTOrderDept.eDept.Room;
                  line.iParentDeptId = 97;
                  //**********************************************
                  //**********************************************

                  try
                  {
                     //לא ברור מאיפה הוצאו תתי מחלקות. לקחתי מהעמודה של איזה לקוח שרץ לי טסט, אבל אולי השאיבה שלהם שייכת למקום אחר
                     line.iSubDeptId = (short)iItemInternalKey;
                     if (line.iSubDeptId == 0)
                     {
                        Int32 iResLineRefId = 0;
                        try
                        {
                           iResLineRefId = Convert.ToInt32(drv["iRefId"]);
                        }
                        catch
                        {
                        }
                        if (iResLineRefId > 0)
                        {
                           ds1 = _DBInterface.dsResLine(iResItemId, iResLineRefId);
                           line.iSubDeptId = (short)Convert.ToInt32(ds1.Tables[0].Rows[0]["iSubItemId"]);
                        }
                     }

                     // The sub-item list is loaded on first use for each res item, and the name is
                     // then looked up by sub-department id. Any failure leaves sItemId unset,
                     // while the department fields set earlier stay.
                     if (_Items[iResItemId].SubItems._lst == null)
                     {
                        _Items[iResItemId].SubItems.LoadFromDB(_DBInterface, iResItemId);
                     }

                     //כאן נכנס קצת בלגן, כי זה לא עובד אם לא טענו את רשימת תששת המחלקות ללקוח
                     line.sItemId = _Items[iResItemId].SubItems._lst[line.iSubDeptId].sName;
                  }
                  catch
                  {
                  }
               }
               else if (oExtra != null)
               {
                  // Extra rows take their description and sub-department from the extra. The
                  // parent department is that sub-department when positive, otherwise Room for an
                  // extra of type All, otherwise the extra type's own numeric value.
                  line.sItemId = oExtra.sDesc;
                  line.iSubDeptId = oExtra.iSubDeptId;
                  line.iParentDeptId = (oExtra.iSubDeptId > 0 ? oExtra.iSubDeptId : oExtra.eExtraType == eExtraType_t.All ? (short)BTOrderDept.eDept.Room : (short)oExtra.eExtraType);

                  // Spa and Restaurant map to their own departments, and the four meal-like types
                  // share Meals. Any other type reuses its numeric value as the department id,
                  // with an empty name.
                  switch (oExtra.eExtraType)
                  {
                     case eExtraType_t.Spa:
                        line.sDept = "Spa";
                        line.iDeptId = (short)BTOrderDept.eDept.CenterSpa;
                        break;
                     case eExtraType_t.Restaurant:
                        line.sDept = "Restaurant";
                        line.iDeptId = (short)BTOrderDept.eDept.Restaurant;
                        break;
                     case eExtraType_t.UnForced:
                     case eExtraType_t.IncludedInLinePrice:
                     case eExtraType_t.Breakfast:
                     case eExtraType_t.BFRe:
                        line.sDept = "Meals";
                        line.iDeptId = (short)BTOrderDept.eDept.Meals;
                        break;
                     default:
                        line.sDept = "";
                        line.iDeptId = (short)oExtra.eExtraType;
                        break;
                  }
                  // On a split row, each line takes its center's department as both parent and
                  // sub-department, replacing the values taken from the extra.
                  if (i > 1)
                  {
                     line.iParentDeptId = line.iSubDeptId = oExtra.lstProfitCenters[J].iDeptId;
                  }
               }
               else
               {
                  // Rows without an extra are filed under ItemsFolio and identified by their
                  // description, with N/A for an empty one.
                  line.sItemId = drv["sLineDesc"].ToString();
                  if (String.IsNullOrEmpty(line.sItemId))
                  {
                     line.sItemId = "N/A";
                  }

                  try
                  {
                     // Each new description gets a synthetic key one above the largest key handed
                     // out so far, counting from 32000. The first description seen gets 32001, the
                     // next new one 32002, and a repeat gets its earlier key back. The dictionary
                     // is local to the call, so numbering restarts on every call.
                     if (!htItemInternalKeys.ContainsKey(line.sItemId))
                     {
                        Int32 iMax = 32000;
                        foreach (short x in htItemInternalKeys.Values)
                        {
                           Int32 j = (Int32)x;
                           if (j > iMax)
                           {
                              iMax = j;
                           }
                        }

                        htItemInternalKeys.Add(line.sItemId, (short)(iMax + 1));
                     }

                     // The synthetic key is also written back to iItemInternalKey, which the assignment
                     // after this block copies onto the line.
                     iItemInternalKey = line.iItemInternalKey = htItemInternalKeys[line.sItemId];
                  }
                  catch
                  {
                  }
                  line.iSubDeptId = (short)BTOrderDept.eDept.ItemsFolio;
                  line.iParentDeptId = (short)BTOrderDept.eDept.ItemsFolio;
               }

               // In the description branch this repeats the synthetic key; for other rows it is
               // the extra id or the row's own key.
               line.iItemInternalKey = iItemInternalKey;
               line.iInvoiceType = (short)oInvoiceType;
               line.iInvoiceId = Convert.ToInt32(drv["iInvoiceId"]);
               // A missing or unreadable creation date becomes the fixed date 2001-01-01.
               try { line.dtCreated = Convert.ToDateTime(drv["dtCreated"]); }
               catch { line.dtCreated = Convert.ToDateTime("2001-01-01"); }
               line.iItemId = iInvoiceItemId;
               line.iInvoiceInternalKey = Convert.ToInt32(drv["iInvoiceInternalKey"]);
               line.iSalesSegment = iSalesSegment;
               // A failed conversion skips the rest of the block, leaving that field and any after
               // it at their defaults.
               try
               {
                  line.iPriceLevel = Convert.ToInt16(drv["iPriceLevel"]);
                  line.iCashRegistrNo = Convert.ToInt16(drv["iCashRegistrNo"]);
               }
               catch
               {
               }


               cPrice1 = 0;
               // cVat and cDiscount are read as percentages. cDiscount is overwritten below with
               // an amount, once cPrice2 has been computed from the percentage.
               line.cVat = Convert.ToDecimal(drv["cVat"]);
               cPrice1 = Convert.ToDecimal(drv["IL_cAmount"]);
               line.cDiscount = Convert.ToDecimal(drv["cDiscount"]);
               line.iCurrency = Convert.ToInt16(drv["iCurrency"]);
               line.bPriceWithNoVat = Convert.ToInt16(drv["bPriceWithNoVat"]) == 1;
               line.cExchangeRate = Convert.ToDecimal(drv["cExchangeRate"]);

               cPrice2 = 0;
               // On DISCOUNT invoices cPrice2, and with it every amount derived from it, stays 0.
               // Other types take the discount percent off the amount, so 200 at 10 percent gives
               // 180.
               if (oInvoiceType != eInvoiceType_t.DISCOUNT)
               {
                  cPrice2 = cPrice1 - ((cPrice1) * (line.cDiscount / Convert.ToDecimal(100)));
               }
               // cNet applies the exchange rate when iCurrency is non-zero and negates credit
               // invoices: 180 at rate 3.5 gives 630, or -630 on an InvoiceCredit.
               cNet = (cPrice2) * (line.iCurrency != 0 ? line.cExchangeRate : (Decimal)1) * (oInvoiceType == eInvoiceType_t.InvoiceCredit ? (Decimal)(-1) : (Decimal)1);


               cVatSum = 0;
               // A zero VAT rate on a non-zero amount makes the whole net amount cSumPatur. Zero
               // amounts and taxed rows leave it at 0.
               if (line.cVat == (Decimal)0 && cPrice1 != (Decimal)0)
               {
                  cVatSum = cNet;
               }

               // The share defaults to 100 percent. The current center's percent replaces it only
               // when the extra has more than one center, so a single-center extra is not scaled.
               mnCentersPercent = new decimal(100);
               if (bFindProfitCenter && oExtra != null && oExtra.bProfitCenters == true && oExtra.lstProfitCenters != null && oExtra.lstProfitCenters.Count > 1)
               {
                  mnCentersPercent = oExtra.lstProfitCenters[J].cPercent;
               }
               cVatSum = cVatSum * (mnCentersPercent / Convert.ToDecimal(100));

               line.cSumPatur = cVatSum;

               cVatSum = 0;
               // VAT is added on top of a net price or taken out of a gross one. With
               // bPriceWithNoVat, cNet 100 at 17 percent gives 17; without it, cNet 117 gives 117
               // - 117/1.17 = 17.
               if (line.cVat > (Decimal)0)
               {
                  cVatSum = cNet;
                  if (line.bPriceWithNoVat == true)
                     cVatSum = cVatSum * (line.cVat / Convert.ToDecimal(100));
                  else
                     cVatSum = cVatSum - (cVatSum / ((Decimal)1 + line.cVat / Convert.ToDecimal(100)));
               }
               cVatSum = cVatSum * (mnCentersPercent / Convert.ToDecimal(100));
               line.cSumVat = cVatSum;



               cVatSum = 0;
               // cSumHayav is the gross amount, scaled by the share, less the VAT just computed,
               // so both 100 net and 117 gross at 17 percent give 100. It stays 0 on the rows that
               // the cSumPatur case took.
               if (!(line.cVat == (Decimal)0 && cPrice1 != (Decimal)0))
               {
                  cVatSum = cNet;
                  if (line.bPriceWithNoVat == true)
                     cVatSum = cVatSum * ((Decimal)1 + line.cVat / Convert.ToDecimal(100));
                  cVatSum = cVatSum * (mnCentersPercent / Convert.ToDecimal(100));
                  cVatSum = cVatSum - line.cSumVat;
               }
               line.cSumHayav = cVatSum;


               //****        
               cVatSum = 0;
               // With any discount, the stored discount becomes cPrice2, the amount after discount
               // in the row's currency, scaled by the share. Without a discount it is 0.
               if (line.cDiscount > (Decimal)0)
               {
                  cVatSum = cPrice2;
               }
               cVatSum = cVatSum * (mnCentersPercent / Convert.ToDecimal(100));
               line.cDiscount = cVatSum;

               // Quantity is negated for credits and split by the same share, so it can be
               // fractional: 3 units over two centers at 50 percent give 1.5 each.
               cVatSum = Convert.ToDecimal(drv["iQty"]) * (oInvoiceType == eInvoiceType_t.InvoiceCredit ? (Decimal)(-1) : (Decimal)1);
               cVatSum = cVatSum * (mnCentersPercent / Convert.ToDecimal(100));
               line.iQty = Convert.ToDouble(cVatSum);


               line.iResItemId = iResItemId;
               // A line counts as cash register when bit 4 of iAttribution is set, or when the row
               // has neither an order id nor a base document type. This reads the row's own
               // iOrderId, not the one taken from the base document.
               if ((Convert.ToInt32(drv["iAttribution"]) & 4) > 0)
                  line.bCashReg = true;
               else
               {
                  if (Convert.ToInt32(drv["iOrderId"]) == 0 && Convert.ToInt32(drv["iBaseDocType"]) == 0)
                     line.bCashReg = true;
               }

               _Lines.Add(line);
            }
         }

         //****
         //**** קולות
         //****
         if (eIncludeCouponsAndMimushim_t.No != eIncludeCouponsAndMimushim)
         {
            // The second pass reuses the same view with a new filter. It admits invoice type 25
            // beside types below 6 and keeps only ref types 10 to 13, the rows the first pass left
            // out.
            oDVLines.RowFilter = String.Format("(iInvoiceType < 6 OR iInvoiceType = 25)");
            oDVLines.RowFilter += String.Format(" and iHPIndex = {0}", iHPIndex);
            oDVLines.RowFilter += " AND (iRefType = 10 OR iRefType = 11 OR iRefType = 12 OR iRefType = 13)";
            oDVLines.RowFilter += " AND iRefId2 <> -999";
            foreach (DataRowView drv in oDVLines)
            {

               iResItemId = Convert.ToInt16(drv["iResItemId"]);
               iTrueRefType = iRefType = Convert.ToInt16(drv["iRefType"]);
               oRefType = (eRefType_t)iRefType;
               // Only oRefType folds the coupon variants into Coupon, for the selection test
               // below; iRefType and iRealRefType keep the row's own type.
               if (oRefType == eRefType_t.PreSaleCoupon || oRefType == eRefType_t.PrePaidExecuted)
               {
                  oRefType = eRefType_t.Coupon;
               }


               // Both takes every row, Coupons takes Coupon and its variants, and Mimushim takes
               // only MimushExtraLine rows.
               if (eIncludeCouponsAndMimushim_t.Both == eIncludeCouponsAndMimushim ||
                   oRefType == eRefType_t.Coupon && eIncludeCouponsAndMimushim == eIncludeCouponsAndMimushim_t.Coupons ||
                   (oRefType == eRefType_t.MimushExtraLine && eIncludeCouponsAndMimushim == eIncludeCouponsAndMimushim_t.Mimushim))
               {
                  iOrderId = Convert.ToInt32(drv["iOrderId"]);


                  // Same order and segment lookup as in the first pass. The cache is shared, so
                  // orders already seen there are not queried again.
                  if (bIncSalesSegment == true)
                  {
                     try
                     {
                        if (iOrderId == 0)
                        {
                           iBaseDocType = Convert.ToInt32(drv["iBaseDocType"]);
                           iBaseDocInternalKey = Convert.ToInt32(drv["iBaseDocId"]);
                           if (iBaseDocType == 100)
                           {
                              iOrderId = iBaseDocInternalKey;
                           }
                        }

                        iSalesSegment = 0;
                        if (iOrderId > 0)
                        {
                           s = String.Format("{0}~{1}", iResItemId, iOrderId);
                           if (htOrderSalesSegment.ContainsKey(s))
                           {
                              iSalesSegment = Convert.ToInt16(htOrderSalesSegment[s]);
                           }
                           else
                           {
                              dsSubInfo = _DBInterface.dsOrder_SubInfo("SALES_SEGMENT", iResItemId, iOrderId, (short)eOrderLineType_t.Reservation);
                              if (dsSubInfo.Tables.Count > 0)
                              {
                                 if (dsSubInfo.Tables[0].Rows.Count > 0)
                                 {
                                    iSalesSegment = Convert.ToInt16(dsSubInfo.Tables[0].Rows[0][0]);
                                    htOrderSalesSegment.Add(s, iSalesSegment);
                                 }
                              }
                           }
                        }
                     }
                     catch
                     {
                        iSalesSegment = 0;
                     }
                  }

                  oInvoiceType = (eInvoiceType_t)Convert.ToInt16(drv["iInvoiceType"]);
                  i = 1;
                  // Adds, mimush and the two coupon variant types look up their extra by the row's
                  // item key and can split across profit centers as in the first pass.
                  if (iRefType == (Int16)eRefType_t.AddsLine || iRefType == (Int16)eRefType_t.MimushExtraLine ||
                      iRefType == (Int16)eRefType_t.PreSaleCoupon || iRefType == (Int16)eRefType_t.PrePaidExecuted)
                  {
                     // An unknown item key leaves oExtra null, and the row gets a single line.
                     oExtra = _Items[iResItemId].Extras.GetExtraBy_iExtraId(Convert.ToInt32(drv["iItemInternalKey"]));
                     if (oExtra != null && bFindProfitCenter)
                     {
                        if (oExtra.bProfitCenters == true)
                        {
                           try
                           {
                              i = oExtra.lstProfitCenters.Count;
                           }
                           catch
                           {
                           }
                        }
                     }
                  }
                  else if (iRefType == (Int16)eRefType_t.Accountenvelope)
                     oExtra = null;
                  else
                     oExtra = null;

                  for (J = 0; J < i; J++)
                  {
                     line = new RptRevenueByInvLine();
                     line.iRefType = iRefType;
                     line.iRealRefType = iTrueRefType;
                     // Unlike the first pass, the Room line here has department id 0 and takes its
                     // sub-department straight from the row's item key, with no reservation line
                     // lookup.
                     if (iRefType == (Int16)eRefType_t.Accountenvelope)
                     {
                        line.sDept = "Room";
                        line.iDeptId = 0;
                        line.iParentDeptId = 97;

                        try
                        {
                           line.iSubDeptId = (short)Convert.ToInt32(drv["iItemInternalKey"]);
                           if (_Items[iResItemId].SubItems._lst == null)
                           {
                              _Items[iResItemId].SubItems.LoadFromDB(_DBInterface, iResItemId);
                           }

                           line.sItemId = _Items[iResItemId].SubItems._lst[line.iSubDeptId].sName;
                        }
                        catch
                        {
                        }
                     }
                     else if (oExtra != null)
                     {
                        line.sItemId = oExtra.sDesc;
                        line.iSubDeptId = oExtra.iSubDeptId;
                        line.iParentDeptId = (oExtra.iSubDeptId > 0 ? oExtra.iSubDeptId : oExtra.eExtraType == eExtraType_t.All ? (short)BTOrderDept.eDept.Room : (short)oExtra.eExtraType);

                        switch (oExtra.eExtraType)
                        {
                           case eExtraType_t.Spa:
                              line.sDept = "Spa";
                              line.iDeptId = (short)BTOrderDept.eDept.CenterSpa;
                              break;
                           case eExtraType_t.Restaurant:
                              line.sDept = "Restaurant";
                              line.iDeptId = (short)BTOrderDept.eDept.Restaurant;
                              break;
                           case eExtraType_t.UnForced:
                           case eExtraType_t.IncludedInLinePrice:
                           case eExtraType_t.Breakfast:
                           case eExtraType_t.BFRe:
                              line.sDept = "Meals";
                              line.iDeptId = (short)BTOrderDept.eDept.Meals;
                              break;
                           default:
                              line.sDept = "";
                              line.iDeptId = (short)oExtra.eExtraType;
                              break;
                        }
                        if (i > 1)
                        {
                           line.iParentDeptId = line.iSubDeptId = oExtra.lstProfitCenters[J].iDeptId;
                        }
                     }
                     else
                     {
                        // Rows without an extra get parent department Room and no department,
                        // sub-department or description.
                        line.iParentDeptId = (short)BTOrderDept.eDept.Room;
                     }

                     // The item key is always the row's own; this pass makes no synthetic keys.
                     line.iItemInternalKey = Convert.ToInt32(drv["iItemInternalKey"]);
                     line.iInvoiceType = (short)oInvoiceType;
                     line.iInvoiceId = Convert.ToInt32(drv["iInvoiceId"]);
                     line.iItemId = iInvoiceItemId;
                     line.iInvoiceInternalKey = Convert.ToInt32(drv["iInvoiceInternalKey"]);
                     line.iSalesSegment = iSalesSegment;

                     cPrice1 = 0;
                     line.cVat = Convert.ToDecimal(drv["cVat"]);
                     cPrice1 = Convert.ToDecimal(drv["IL_cAmount"]);
                     line.cDiscount = Convert.ToDecimal(drv["cDiscount"]);
                     line.iCurrency = Convert.ToInt16(drv["iCurrency"]);
                     line.bPriceWithNoVat = Convert.ToInt16(drv["bPriceWithNoVat"]) == 1;
                     line.cExchangeRate = Convert.ToDecimal(drv["cExchangeRate"]);
                     line.cUnitPrice = Convert.ToDecimal(drv["cUnitPrice"]);

                     cPrice2 = 0;
                     if (oInvoiceType != eInvoiceType_t.DISCOUNT)
                     {
                        cPrice2 = cPrice1 - ((cPrice1) * (line.cDiscount / Convert.ToDecimal(100)));
                     }
                     cNet = (cPrice2) * (line.iCurrency != 0 ? line.cExchangeRate : (Decimal)1) * (oInvoiceType == eInvoiceType_t.InvoiceCredit ? (Decimal)(-1) : (Decimal)1);

                     // cSumPatur is always 0 in this pass.
                     line.cSumPatur = 0;
                     mnCentersPercent = new decimal(100);
                     if (bFindProfitCenter && oExtra != null && oExtra.bProfitCenters == true && oExtra.lstProfitCenters != null && oExtra.lstProfitCenters.Count > 1)
                     {
                        mnCentersPercent = oExtra.lstProfitCenters[J].cPercent;
                     }

                     cVatSum = 0;
                     // Only coupon types and PURCHASE invoices get VAT and net amounts. Both treat
                     // iQty times cUnitPrice as gross at mnVAT, not the row's cVat: 2 units at
                     // 58.5 with mnVAT 17 give gross 117, VAT 17 and net 100. Credits negate them,
                     // the share scales them, and every other row keeps 0.
                     if (iRefType == (Int16)eRefType_t.Coupon || iRefType == (Int16)eRefType_t.PreSaleCoupon ||
                         iRefType == (Int16)eRefType_t.PrePaidExecuted ||
                         oInvoiceType == eInvoiceType_t.PURCHASE)
                     {
                        decimal cPriceWithVat1 = Convert.ToDecimal(drv["iQty"]) * Convert.ToDecimal(drv["cUnitPrice"]);
                        cVatSum = cPriceWithVat1 - (cPriceWithVat1 / ((Decimal)1 + mnVAT / Convert.ToDecimal(100)));
                        cVatSum = cVatSum * (line.iInvoiceType == (short)eInvoiceType_t.InvoiceCredit ? (Decimal)(-1) : (Decimal)1);

                        cVatSum = cVatSum * (mnCentersPercent / Convert.ToDecimal(100));

                     }
                     line.cSumVat = cVatSum;

                     cVatSum = 0;
                     if (iRefType == (Int16)eRefType_t.Coupon || iRefType == (Int16)eRefType_t.PreSaleCoupon ||
                         iRefType == (Int16)eRefType_t.PrePaidExecuted ||
                         oInvoiceType == eInvoiceType_t.PURCHASE)
                     {
                        cVatSum = Convert.ToDecimal(drv["iQty"]) * Convert.ToDecimal(drv["cUnitPrice"]) / ((Decimal)1 + mnVAT / Convert.ToDecimal(100));
                        cVatSum = cVatSum * (line.iInvoiceType == (short)eInvoiceType_t.InvoiceCredit ? (Decimal)(-1) : (Decimal)1);
                        cVatSum = cVatSum * (mnCentersPercent / Convert.ToDecimal(100));
                     }
                     line.cSumHayav = cVatSum;

                     cVatSum = 0;
                     // Discount applies only to invoice types whose numeric value is up to
                     // InvoiceCredit. It is the row's amount less its line discount, times the
                     // discount percent, signed and scaled like the other amounts.
                     if (line.cDiscount > (Decimal)0 && line.iInvoiceType <= (Int32)eInvoiceType_t.InvoiceCredit)
                     {
                        cVatSum = (Convert.ToDecimal(drv["IL_cAmount"]) - Convert.ToDecimal(drv["IL_cDiscount"])) * (line.cDiscount / Convert.ToDecimal(100));
                        cVatSum = cVatSum * (line.iInvoiceType == (short)eInvoiceType_t.InvoiceCredit ? (Decimal)(-1) : (Decimal)1);
                        cVatSum = cVatSum * (mnCentersPercent / Convert.ToDecimal(100));
                     }
                     line.cDiscount = cVatSum;

                     cVatSum = Convert.ToDecimal(drv["iQty"]) * (oInvoiceType == eInvoiceType_t.InvoiceCredit ? (Decimal)(-1) : (Decimal)1);
                     // Mimush lines keep their full signed quantity; other lines split it by the
                     // share.
                     if (iRefType != (Int16)eRefType_t.MimushExtraLine)
                     {
                        cVatSum = cVatSum * (mnCentersPercent / Convert.ToDecimal(100));
                     }

                     line.iQty = Convert.ToDouble(cVatSum);

                     line.iResItemId = iResItemId;

                     //**קולות
                     if (iRefType == (Int16)eRefType_t.MimushExtraLine && line.cSumHayav == (Decimal)0)
                     {
                        // A mimush line whose cSumHayav is still 0 is priced from cUnitPrice times
                        // its signed quantity. When the row has no order, the order comes from the
                        // adds record, and a failed lookup leaves it at 0.
                        iOrderId = Convert.ToInt32(drv["iOrderId"]);
                        Int32 iRefId = Convert.ToInt32(drv["iRefId"]);
                        decimal cCoupon = Convert.ToDecimal(drv["cUnitPrice"]);

                        if (iOrderId == 0)
                        {
                           DataSet dsCoupon = _DBInterface.dsAdds(iResItemId, iRefId);
                           try
                           {
                              iOrderId = Convert.ToInt32(dsCoupon.Tables[0].Rows[0]["iOrderId"]);
                           }
                           catch
                           {
                           }
                        }
                        Int32 iVat = 0;
                        // An order priced without VAT makes the coupon price net, so VAT goes on top.
                        iVat = Convert.ToInt32(_DBInterface.ResHeader(iResItemId, iOrderId, (short)0).bPriceWithNoVat);

                        // Net order: 100 times 2 gives cSumHayav 200 and cSumVat 34 at 17 percent.
                        // Gross order: cSumHayav is 200/1.17, about 170.94, and cSumVat is the
                        // remaining 29.06. These amounts use the unsplit quantity and are not
                        // multiplied by the share.
                        if (iVat != 0)
                        {
                           line.cSumHayav = cCoupon * Convert.ToDecimal(line.iQty);
                           line.cSumVat = cCoupon * Convert.ToDecimal(line.iQty) * mnVAT / new Decimal(100);
                        }
                        else
                        {
                           line.cSumHayav = cCoupon * Convert.ToDecimal(line.iQty) / ((Decimal)1 + mnVAT / new Decimal(100));
                           line.cSumVat = cCoupon * Convert.ToDecimal(line.iQty) - (cCoupon * Convert.ToDecimal(line.iQty) / ((Decimal)1 + mnVAT / new Decimal(100)));
                        }
                     }

                     // Same cash register rule as in the first pass, again reading the row's own
                     // iOrderId.
                     if ((Convert.ToInt32(drv["iAttribution"]) & 4) > 0)
                        line.bCashReg = true;
                     else
                     {
                        if (Convert.ToInt32(drv["iOrderId"]) == 0 && Convert.ToInt32(drv["iBaseDocType"]) == 0)
                           line.bCashReg = true;
                     }

                     _Lines.Add(line);
                  }
               }
            }
         }

         // Returns the shared list itself, with lines from earlier calls on this instance ahead of
         // the new ones.
         return _Lines;
      }


      /// <summary>
      /// Runs the date-range Lines, then sums cSumHayav, cSumPatur and cSumVat of every line in
      /// _Lines into one total per parent item, department and ref type. The other fields of each
      /// total stay at their defaults.
      /// </summary>
      public Dictionary<String, RptRevenueByInvLine> Lines_GBDept(short iInvoiceItemId, DateTime dtStart, DateTime dtEnd
                                                                         , eIncludeCouponsAndMimushim_t eIncludeCouponsAndMimushim
                                                                         , Boolean bIncSalesSegment
                                                                         , short iCashRegNo
                                                                         , short a_iResItemId, short a_iExtraId)
      {
         Lines(iInvoiceItemId, dtStart, dtEnd, eIncludeCouponsAndMimushim, bIncSalesSegment, iCashRegNo, a_iResItemId, a_iExtraId);




         Dictionary<String, RptRevenueByInvLine> dict = new Dictionary<string, RptRevenueByInvLine>();

         String key;
         RptRevenueByInvLine line;
         foreach (RptRevenueByInvLine line_1 in _Lines)
         {
            // The key joins parent item id, department id and ref type with ~, so lines of
            // different invoice items that share a parent merge into one total.
            key = String.Format("{0}~{1}~{2}", _Items[line_1.iItemId].Item.iParentItemId, line_1.iDeptId, line_1.iRefType);
            if (dict.ContainsKey(key) == false)
            {
               line = new RptRevenueByInvLine();
               line.iItemId = _Items[line_1.iItemId].Item.iParentItemId;
               line.iDeptId = line_1.iDeptId;
               line.iRefType = line_1.iRefType;
               dict.Add(key, line);
            }
            // The first line seen for a key creates an empty total, and every line, the first
            // included, then adds its three sums to it.
            line = dict[key];
            line.cSumHayav += line_1.cSumHayav;
            line.cSumPatur += line_1.cSumPatur;
            line.cSumVat += line_1.cSumVat;
         }


         return dict;
      }

      /// <summary>
      /// Date-range table form: builds _Lines through Lines and copies it into a one-table DataSet.
      /// The coupon option goes ahead of the key range here, matching the parameter order of
      /// _dsLines.
      /// </summary>
      public DataSet dsLines(short iInvoiceItemId, DateTime dtStart, DateTime dtEnd, eIncludeCouponsAndMimushim_t eIncludeCouponsAndMimushim
                                             , Boolean bIncSalesSegment
                                             , short iCashRegNo
                                             , short a_iResItemId, short a_iExtraId)
      {
         const Int32 iBy_1Dates_2InInternalKey = 1;
         const Int32 iMinInvoiceInternalKey = 0;
         const Int32 iMaxInvoiceInternalKey = 0;
         return _dsLines(iInvoiceItemId
                        , iBy_1Dates_2InInternalKey
                        , dtStart
                        , dtEnd
                        , eIncludeCouponsAndMimushim
                        , iMinInvoiceInternalKey
                        , iMaxInvoiceInternalKey
                        , bIncSalesSegment
                        , iCashRegNo
                        , a_iResItemId
                        , a_iExtraId
                        );
      }

      /// <summary>
      /// Key-range table form, routed the same way with selector 2.
      /// </summary>
      public DataSet dsLines(short iInvoiceItemId, Int32 iMinInvoiceInternalKey, Int32 iMaxInvoiceInternalKey, eIncludeCouponsAndMimushim_t eIncludeCouponsAndMimushim
                                             , Boolean bIncSalesSegment
                                             , short iCashRegNo
                                             , short a_iResItemId, short a_iExtraId)
      {
         const Int32 iBy_1Dates_2InInternalKey = 2;
         DateTime dtStart = Convert.ToDateTime("2001-01-01");
         DateTime dtEnd = Convert.ToDateTime("2001-01-01");
         return _dsLines(iInvoiceItemId
                        , iBy_1Dates_2InInternalKey
                        , dtStart
                        , dtEnd
                        , eIncludeCouponsAndMimushim
                        , iMinInvoiceInternalKey
                        , iMaxInvoiceInternalKey
                        , bIncSalesSegment
                        , iCashRegNo
                        , a_iResItemId
                        , a_iExtraId
                        );
      }

      /// <summary>
      /// Runs the matching Lines overload, then adds one DataRow per line in _Lines to a new table,
      /// so lines from earlier calls appear in the table as well.
      /// </summary>
      private DataSet _dsLines(short iInvoiceItemId
                              , Int32 iBy_1Dates_2InInternalKey
                              , DateTime dtStart, DateTime dtEnd
                              , eIncludeCouponsAndMimushim_t eIncludeCouponsAndMimushim
                              , Int32 iMinInvoiceInternalKey, Int32 iMaxInvoiceInternalKey
                              , Boolean bIncSalesSegment
                              , short iCashRegNo
                              , short a_iResItemId, short a_iExtraId)
      {
         if (iBy_1Dates_2InInternalKey == 1)
         {
            Lines(iInvoiceItemId, dtStart, dtEnd, eIncludeCouponsAndMimushim, bIncSalesSegment, iCashRegNo, a_iResItemId, a_iExtraId);
         }
         else
         {
            Lines(iInvoiceItemId, iMinInvoiceInternalKey, iMaxInvoiceInternalKey, eIncludeCouponsAndMimushim, bIncSalesSegment, iCashRegNo, a_iResItemId, a_iExtraId);
         }

         DataSet ds = new DataSet();

         DataTable dt = new DataTable();
         ds.Tables.Add(dt);

         // These column names and types are what report consumers read. Each column is filled from
         // the line field of the same name, except dtValue.
         dt.Columns.Add("iItemId", typeof(Int16));
         dt.Columns.Add("iInvoiceInternalKey", typeof(Int32));
         dt.Columns.Add("iInvoiceType", typeof(Int16));
         dt.Columns.Add("iInvoiceId", typeof(Int32));

         dt.Columns.Add("bPriceWithNoVat", typeof(Boolean));
         dt.Columns.Add("iItemInternalKey", typeof(Int32));
         dt.Columns.Add("iRefType", typeof(Int16));

         dt.Columns.Add("iRealRefType", typeof(Int16));

         dt.Columns.Add("cVat", typeof(decimal));
         dt.Columns.Add("iCurrency", typeof(Int16));
         dt.Columns.Add("cExchangeRate", typeof(decimal));

         dt.Columns.Add("iDeptId", typeof(Int16));
         dt.Columns.Add("sDept", typeof(String));
         dt.Columns.Add("iSubDeptId", typeof(Int16));
         dt.Columns.Add("sSubDept", typeof(String));

         dt.Columns.Add("sItemId", typeof(String));

         dt.Columns.Add("cSumPatur", typeof(decimal));
         dt.Columns.Add("cSumHayav", typeof(decimal));
         dt.Columns.Add("cSumVat", typeof(decimal));
         dt.Columns.Add("cDiscount", typeof(decimal));

         dt.Columns.Add("iSalesSegment", typeof(Int16));
         dt.Columns.Add("sSalesSegment", typeof(String));

         dt.Columns.Add("iQty", typeof(Double));
         dt.Columns.Add("iParentDeptId", typeof(Int16));
         dt.Columns.Add("iResItemId", typeof(Int16));
         dt.Columns.Add("bCashReg", typeof(Boolean));

         dt.Columns.Add("dtValue", typeof(DateTime));


         dt.Columns.Add("iPriceLevel", typeof(Int16));
         dt.Columns.Add("iCashRegistrNo", typeof(Int16));

         DataRow dr;
         foreach (RptRevenueByInvLine line in _Lines)
         {
            dr = dt.NewRow();

            dr["bCashReg"] = line.bCashReg;
            dr["bPriceWithNoVat"] = line.bPriceWithNoVat;
            dr["cDiscount"] = line.cDiscount;
            dr["cExchangeRate"] = line.cExchangeRate;
            dr["cSumHayav"] = line.cSumHayav;
            dr["cSumPatur"] = line.cSumPatur;
            dr["cSumVat"] = line.cSumVat;
            dr["cVat"] = line.cVat;
            dr["iCurrency"] = line.iCurrency;
            dr["iDeptId"] = line.iDeptId;
            dr["iInvoiceId"] = line.iInvoiceId;
            dr["iInvoiceInternalKey"] = line.iInvoiceInternalKey;
            dr["iInvoiceType"] = line.iInvoiceType;
            dr["iItemId"] = line.iItemId;
            dr["iItemInternalKey"] = line.iItemInternalKey;
            dr["iParentDeptId"] = line.iParentDeptId;
            dr["iQty"] = line.iQty;
            dr["iRealRefType"] = line.iRealRefType;
            dr["iRefType"] = line.iRefType;
            dr["iResItemId"] = line.iResItemId;
            dr["iSalesSegment"] = line.iSalesSegment;
            dr["iSubDeptId"] = line.iSubDeptId;
            dr["sDept"] = line.sDept;
            dr["sItemId"] = line.sItemId;
            dr["sSalesSegment"] = line.sSalesSegment;
            dr["sSubDept"] = line.sSubDept;
            // dtValue carries the line's creation date.
            dr["dtValue"] = line.dtCreated;
            dr["iPriceLevel"] = line.iPriceLevel;
            dr["iCashRegistrNo"] = line.iCashRegistrNo;

            dt.Rows.Add(dr);
         }

         return ds;
      }
   }
}
