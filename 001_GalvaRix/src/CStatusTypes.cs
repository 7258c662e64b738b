/*
 * Builds lists of id and label pairs for one category of status values, in the requested language.
 * Get casts the short category code to eStatusTypes_t and fills an int-to-string dictionary for
 * that category. The entries come from fixed enum members translated through
 * BCDBInterface.Translate, from rows fetched for the given item through the same interface, or
 * from both. It then copies every entry into a MyKeyValue whose key is the id as a decimal string.
 * The instance holds only the interface given to its constructor, and each call builds its list
 * anew.
 */
using EldeTro;
using EldeTro.Cache;
using RalteRia.Data.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace GalvaRix
{
    // How To Add A New StatusType:
    // 1. Add New eStatusTypes_t Value Item
    // 2. Add New case To GetStatusTypes

    /// <summary>
    /// Not Cached
    /// </summary>
    public class CStatusTypes
    {
        /// <summary>
        /// Every translation and every per-item lookup in Get goes through this interface.
        /// </summary>
        private BCDBInterface _DBInterface;

        public CStatusTypes(BCDBInterface DBInterface)
        {
            _DBInterface = DBInterface;
        }

        /// <param name="eLang">eLang_t</param>
        /// <param name="iItemId">This param is used for some of the eStatusTypes_t values. If function does not depend on iItemId then it can get 0 (if iItemId depended on eStatusTypes_t then exception)'</param>
        public List<MyKeyValue> Get(short iItemId, short iStatusTypes, eLang_t eLang)
        {
            // The cast accepts any short, even one with no eStatusTypes_t member. Such a value
            // matches no case below, so the dictionary stays empty and Get returns an empty list.
            eStatusTypes_t eStatusType = (eStatusTypes_t)iStatusTypes;

            List<MyKeyValue> storageList = new List<MyKeyValue>();
            // Dictionary.Add throws ArgumentException on a repeated key. Cases that add database
            // rows after fixed entries therefore need those row ids to differ from the fixed keys.
            Dictionary<int, string> dicStatus = new Dictionary<int, string>();

            switch (eStatusType)
            {

                // Each invoice type's label is looked up using the enum member's own name as the
                // translation key, so an unmatched name yields whatever Translate returns for it.
                case eStatusTypes_t.INVOICE_TYPE:
                    dicStatus.Add((int)eInvoiceType_t.IT_INVOICE, this._DBInterface.Translate(eInvoiceType_t.IT_INVOICE.ToString(), eLang));
                    dicStatus.Add((int)eInvoiceType_t.IT_TAX, this._DBInterface.Translate(eInvoiceType_t.IT_TAX.ToString(), eLang));
                    dicStatus.Add((int)eInvoiceType_t.IT_REJECT, this._DBInterface.Translate(eInvoiceType_t.IT_REJECT.ToString(), eLang));
                    dicStatus.Add((int)eInvoiceType_t.IT_RECEIPT, this._DBInterface.Translate(eInvoiceType_t.IT_RECEIPT.ToString(), eLang));
                    dicStatus.Add((int)eInvoiceType_t.IT_DEPOSIT, this._DBInterface.Translate(eInvoiceType_t.IT_DEPOSIT.ToString(), eLang));
                    dicStatus.Add((int)eInvoiceType_t.IT_TAX_REQUEST, this._DBInterface.Translate(eInvoiceType_t.IT_TAX_REQUEST.ToString(), eLang));
                    dicStatus.Add((int)eInvoiceType_t.IT_TAX_DEPOSIT, this._DBInterface.Translate(eInvoiceType_t.IT_TAX_DEPOSIT.ToString(), eLang));
                    dicStatus.Add((int)eInvoiceType_t.IT_REFUND_DEPOSIT, this._DBInterface.Translate(eInvoiceType_t.IT_REFUND_DEPOSIT.ToString(), eLang));

                    dicStatus.Add((int)eInvoiceType_t.ProForma, this._DBInterface.Translate(eInvoiceType_t.ProForma.ToString(), eLang));
                    dicStatus.Add((int)eInvoiceType_t.Recharge, this._DBInterface.Translate(eInvoiceType_t.Recharge.ToString(), eLang));


                    dicStatus.Add((int)eInvoiceType_t.CREDIT_CARD_TOKEN, this._DBInterface.Translate(eInvoiceType_t.CREDIT_CARD_TOKEN.ToString(), eLang));

                    break;

                // These keys are plain numbers rather than enum values, so callers must read 0, 1
                // and 2 in this same order.
                case eStatusTypes_t.INVOICE_STATUS:
                    dicStatus.Add(0, this._DBInterface.Translate("Open", eLang));
                    dicStatus.Add(1, this._DBInterface.Translate("Close", eLang));
                    dicStatus.Add(2, this._DBInterface.Translate("Canceled", eLang));
                    break;

                case eStatusTypes_t.ACTIVITY_TYPE_TYPE:
                    dicStatus.Add((int)eActivityType_t.LocationOnly, string.Format("{0} {1}", this._DBInterface.Translate("Timing", eLang), this._DBInterface.Translate("Only", eLang)));
                    // For eLang_t.Heb the {2} slot is empty, so the translated "and" joins
                    // directly onto the next word. For any other language it becomes a single
                    // space, giving "and" + " " + the next translated word.
                    dicStatus.Add((int)eActivityType_t.TreatType, string.Format("{0} {1}{2}{3}", this._DBInterface.Translate("Timing", eLang), this._DBInterface.Translate("and", eLang), eLang == eLang_t.Heb ? String.Empty : " ", this._DBInterface.Translate("ActvTreatTypes", eLang)));
                    // This label chains two "and" joins, each following the same Hebrew rule:
                    // Timing, "and" + treat types, then "and" + attendant.
                    dicStatus.Add((int)eActivityType_t.Attendant, string.Format("{0} {1}{2}{3} {4}{5}{6}", this._DBInterface.Translate("Timing", eLang), this._DBInterface.Translate("and", eLang), eLang == eLang_t.Heb ? String.Empty : " ", this._DBInterface.Translate("ActvTreatTypes", eLang), this._DBInterface.Translate("and", eLang), eLang == eLang_t.Heb ? String.Empty : " ", this._DBInterface.Translate("attendant", eLang)));
                    dicStatus.Add((int)eActivityType_t.Resource, string.Format("{0} {1}", this._DBInterface.Translate("Timing", eLang), this._DBInterface.Translate("Resource", eLang)));
                    // Key 17 is a literal, not an eActivityType_t member. Its label puts plain
                    // spaces on both sides of "and" in every language, unlike the two entries
                    // above.
                    dicStatus.Add(17, string.Format("{0} {1} {2}", this._DBInterface.Translate("Timing", eLang), this._DBInterface.Translate("and", eLang), this._DBInterface.Translate("Guide", eLang)));
                    break;

                case eStatusTypes_t.WORKERTYPE:

                    // Keys 1 to 4 and 9 are literals; no enum ties them to other code here.
                    dicStatus.Add(1, this._DBInterface.Translate("attendant", eLang));
                    dicStatus.Add(2, this._DBInterface.Translate("Cleaner", eLang));
                    dicStatus.Add(3, this._DBInterface.Translate("Waiter", eLang));
                    dicStatus.Add(4, this._DBInterface.Translate("Guide", eLang));
                    dicStatus.Add(9, this._DBInterface.Translate("resource", eLang));
                    break;

                case eStatusTypes_t.RES_TYPE:
                    dicStatus.Add(0, this._DBInterface.Translate("Reservation", eLang));
                    dicStatus.Add(1, this._DBInterface.Translate("Quotation", eLang));
                    dicStatus.Add(2, this._DBInterface.Translate("WaitingList", eLang));
                    break;

                case eStatusTypes_t.ROOM_STATUS:
                    // Only the Reserved entry is prefixed with the translated "Status" and " - ".
                    // The other three built-in statuses show their translation alone.
                    dicStatus.Add((int)eRoomStatus_t.Reserved, this._DBInterface.Translate("Status", eLang) + " - " + this._DBInterface.Translate("reserved", eLang));
                    dicStatus.Add((int)eRoomStatus_t.Approved, this._DBInterface.Translate("confirmed", eLang));
                    dicStatus.Add((int)eRoomStatus_t.Checkedin, this._DBInterface.Translate("CheckedIn", eLang));
                    dicStatus.Add((int)eRoomStatus_t.Checkedout, this._DBInterface.Translate("CheckedOut", eLang));
                    // After the four built-in statuses, this appends the item's own statuses from
                    // the first table of dsRoomStatus(iItemId). Each row gives its iStatusId as
                    // the key and its sDesc untranslated.
                    foreach (DataRow drRow in this._DBInterface.dsRoomStatus(iItemId).Tables[0].Rows)
                    {
                        dicStatus.Add(Convert.ToInt32(drRow["iStatusId"]), drRow["sDesc"].ToString());
                    }
                    break;

                case eStatusTypes_t.BOARD_BASE:
                    dicStatus.Add((int)eBoardBase_t.NotSet_ByPriceLevel, this._DBInterface.Translate("None", eLang));
                    dicStatus.Add((int)eBoardBase_t.RoomOnly, this._DBInterface.Translate("RO", eLang));
                    dicStatus.Add((int)eBoardBase_t.b_and_b, this._DBInterface.Translate("BB", eLang));
                    dicStatus.Add((int)eBoardBase_t.HalfBoard, this._DBInterface.Translate("HB", eLang));
                    dicStatus.Add((int)eBoardBase_t.FullBoard, this._DBInterface.Translate("FB", eLang));
                    // A new CSpecialBoards is built for iItemId on each call. Its boards follow
                    // the five standard bases, keyed by iBoardId, with sBoardDesc used as stored.
                    foreach (CSpecialBoard objBoard in new CSpecialBoards(iItemId, this._DBInterface)._dicSpecialBoard.Values)
                    {
                        dicStatus.Add(objBoard.iBoardId, objBoard.sBoardDesc);
                    }
                    break;

                case eStatusTypes_t.SALES_SEGMENT:
                    // Sales segments come only from the item's "SalesSegment" status rows. Their
                    // descriptions are used untranslated, and no fixed entries are added.
                    foreach (bxtblStatus status in this._DBInterface.tblStatus(iItemId, "SalesSegment"))
                    {
                        dicStatus.Add(status.iStatusId, status.sDesc);
                    }
                    break;

                case eStatusTypes_t.PERMISSIONS:
                    dicStatus.Add((int)EldeTro.eUserPermission_t.Clerk, this._DBInterface.Translate("Clerk", eLang));
                    dicStatus.Add((int)EldeTro.eUserPermission_t.SeniorClerk, this._DBInterface.Translate("SeniorClerk", eLang));
                    dicStatus.Add((int)EldeTro.eUserPermission_t.Manager, this._DBInterface.Translate("Manager", eLang));
                    dicStatus.Add((int)EldeTro.eUserPermission_t.SeniorManager, this._DBInterface.Translate("SeniorManager", eLang));
                    dicStatus.Add((int)EldeTro.eUserPermission_t.Admin, this._DBInterface.Translate("Admin", eLang));
                    break;

                case eStatusTypes_t.COUNTRIES:
                    // This lookup passes the constant 1 rather than iItemId, so the country list
                    // is the same for every item.
                    DataView dvCountries = this._DBInterface.dsCountries(1).Tables[0].DefaultView;
                    // Sorting the DataView by sDesc makes the loop below add countries in
                    // description order rather than table order.
                    dvCountries.Sort = "sDesc";
                    foreach (DataRowView drvRow in dvCountries)
                    {
                        dicStatus.Add(Convert.ToInt32(drvRow["iCountryId"]), drvRow["sDesc"].ToString());
                    }
                    break;

                case eStatusTypes_t.ITEM_CURRENCIES:

                    // The four standard currencies take their symbols from .NET culture data, one
                    // culture per currency, not from the database.
                    var ci = new CultureInfo("he-IL");
                    dicStatus.Add((int)RalteRia.Data.Types.eCurrency_t.ILS, ci.NumberFormat.CurrencySymbol);
                    ci = new CultureInfo("en-US");
                    dicStatus.Add((int)RalteRia.Data.Types.eCurrency_t.USD, ci.NumberFormat.CurrencySymbol);
                    ci = new CultureInfo("fr-FR");
                    dicStatus.Add((int)RalteRia.Data.Types.eCurrency_t.EUR, ci.NumberFormat.CurrencySymbol);
                    ci = new CultureInfo("en-GB");
                    dicStatus.Add((int)RalteRia.Data.Types.eCurrency_t.GBP, ci.NumberFormat.CurrencySymbol);

                    // Item-defined currencies follow the four standard ones. Each label joins
                    // short description and symbol, so a row with sShortDesc "CHF" and
                    // sCurrencySymbol "Fr." shows as "CHF - Fr.".
                    foreach (DataRowView drvRow in this._DBInterface.dsCurrency(iItemId).Tables[0].DefaultView)
                    {
                        dicStatus.Add(Convert.ToInt32(drvRow["iCurrencyId"]), drvRow["sShortDesc"].ToString() + " - " + drvRow["sCurrencySymbol"].ToString());
                    }
                    break;

                case eStatusTypes_t.PRICE_LEVELS:
                    // Price levels are added in sDesc order, keyed by iPriceLevel.
                    foreach (bxPriceLevels PriceLevel in this._DBInterface.PriceLevels(iItemId).OrderBy(t => t.sDesc).ToList())
                        dicStatus.Add(PriceLevel.iPriceLevel, PriceLevel.sDesc);
                    break;

                case eStatusTypes_t.CASH_REG:
                    // Cash registers are the item's "CashRegName" status rows, added in sDesc
                    // order and keyed by iStatusId.
                    foreach (bxtblStatus CashReg in this._DBInterface.tblStatus(iItemId, "CashRegName").OrderBy(t => t.sDesc).ToList())
                        dicStatus.Add(CashReg.iStatusId, CashReg.sDesc);
                    break;

                case eStatusTypes_t.Business_Type:
                    // Several translation keys differ from the enum names, such as
                    // "Authorized_Biz_Short" and "exempt dealer_short", so the labels come from
                    // those keys and not from the member names.
                    dicStatus.Add((int)Invoices.eBussinessType_t.Authorized_Biz, _DBInterface.Translate("Authorized_Biz_Short", eLang));
                    dicStatus.Add((int)Invoices.eBussinessType_t.PrivateCompany, _DBInterface.Translate("PrivateCompany_Short", eLang));
                    dicStatus.Add((int)Invoices.eBussinessType_t.LTD, _DBInterface.Translate("LTD", eLang));
                    dicStatus.Add((int)Invoices.eBussinessType_t.Association, _DBInterface.Translate("Association", eLang));
                    dicStatus.Add((int)Invoices.eBussinessType_t.Non_Profit_Organisation, _DBInterface.Translate("Non_Profit_Org", eLang));
                    dicStatus.Add((int)Invoices.eBussinessType_t.exempt_dealer, _DBInterface.Translate("exempt dealer_short", eLang));

                    break;
            }


            // Each int key becomes its decimal string, so key 17 is returned as Key "17" with its
            // label as Value.
            foreach (KeyValuePair<int, string> kvpRow in dicStatus)
            {
                MyKeyValue objRecord = new MyKeyValue();
                objRecord.Key = kvpRow.Key.ToString();
                objRecord.Value = kvpRow.Value;
                storageList.Add(objRecord);
            }
            return storageList;
        }


    }
}
