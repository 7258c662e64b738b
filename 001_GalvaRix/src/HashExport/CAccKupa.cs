/*
 * Resolves a "KupaAcc" parameter value for an item, tender, currency and card type, reading
 * through _DBInterface.GetParam and caching every answer, empty ones included, for the life of the
 * instance. The parameter name holds the tender, the card type unless it is No_0, and the
 * currency. On a miss the currency steps down toward ILS, and FixedRateAddon_6 is retried as
 * FixedRate_2. With a positive branch that differs from the item, the first pass queries the
 * branch and then the item for each name, and a second pass queries the item alone only if the
 * first found nothing.
 */
using System.Collections.Generic;
using EldeTro;

namespace GalvaRix.HashExport
{
    public class CAccKupa
    {
        private BCDBInterface _DBInterface;
        private Dictionary<string, string> _lstAccKupa = new Dictionary<string, string>();

        public CAccKupa(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }


        /// <summary>
        /// Returns the first non-empty value found, or an empty string; iItemId, iCCType and the
        /// currency are changed only locally as the search moves on.
        /// </summary>
        public string GetAccKupa(short iItemId, short iBranchId, short iTenderId, short iCurrency, short iCCType)
        {
            string sAccKupa = "";
            string sKey = "";

            // A Reservation_3 tender with card type No_0 is looked up as Yes_1, and one with
            // UICredit as Onlineplus_5, so reservation tenders never take the card-less parameter
            // form.
            if (iTenderId == (short)eTenderInvoiceType_t.Reservation_3 && iCCType == (short)eRoomLogTenderCreditCard_t.No_0)
                iCCType = (short)eRoomLogTenderCreditCard_t.Yes_1;
            else if (iTenderId == (short)eTenderInvoiceType_t.Reservation_3 && iCCType == (short)eRoomLogTenderCreditCard_t.UICredit)
                iCCType = (short)eRoomLogTenderCreditCard_t.Onlineplus_5;

            // Currencies above GBP share one OTHER key. For example, currency 7 becomes 4, and
            // the search then steps down through 3, 2, 1 and 0.
            short iOrgCurrency = (short)((iCurrency > (short)RalteRia.Data.Types.eCurrency_t.GBP) ? (short)RalteRia.Data.Types.eCurrency_t.OTHER : iCurrency);

            string sParam = "";

            // One pass normally; two when a positive branch differs from the item, the first on
            // the branch and the second on the item itself.
            int iLoopCount = 1;
            short iOriItemId = iItemId;
            if ( iItemId != iBranchId && iBranchId > 0 )
                iLoopCount = 2;

            // The loop stops once a pass finds a value. iOrgCurrency and iCCType are not reset
            // between passes, so a second pass starts from the currency and card type the first
            // pass ended on, which is ILS after an unsuccessful step-down.
            for (int iLoop = 0; iLoop < iLoopCount && sAccKupa.Length == 0; iLoop++)
            {
                if (iLoopCount == 1)
                    iItemId = iOriItemId;
                else
                    iItemId = iLoop == 0 ? iBranchId : iOriItemId;
                // Example: item 12 with branch 5 gives "5/12" on the first pass and "12" on the
                // second; a single pass where item and branch are equal gives "12/12", and the
                // GetParam fallback below then repeats the same item.
                string sKeyItem = iItemId == iBranchId ? iItemId.ToString() + "/" + iOriItemId.ToString() : iItemId.ToString();

                // Card-less tenders use "KupaAcc_<tender>_<currency>"; for example, tender 1 in
                // currency 2 reads KupaAcc_1_2.
                if (iCCType == (short)eRoomLogTenderCreditCard_t.No_0)
                {
                    sParam = "KupaAcc_" + iTenderId.ToString() + "_" + iOrgCurrency.ToString();
                    sKey = sKeyItem + "~" + sParam;
                    if (!_lstAccKupa.ContainsKey(sKey))
                    {
                        sAccKupa = _DBInterface.GetParam(iItemId, sParam);
                        if (sAccKupa == null)
                            sAccKupa = "";
                        // On the branch pass, a miss on the branch falls back to the original item
                        // for the same key, and the combined result is cached under a key naming
                        // both the branch and the item.
                        if (sAccKupa.Length == 0 && iItemId == iBranchId)
                        {
                            sAccKupa = _DBInterface.GetParam(iOriItemId, sParam);
                            if (sAccKupa == null)
                                sAccKupa = "";
                        }
                        _lstAccKupa.Add(sKey, sAccKupa);
                    }
                    sAccKupa = _lstAccKupa[sKey];

                    // Steps the currency down one at a time until a value is found or ILS has been
                    // tried, each step going through the cache with the same branch-then-item
                    // fallback.
                    while (sAccKupa.Length == 0 && iOrgCurrency > (short)RalteRia.Data.Types.eCurrency_t.ILS)
                    {
                        sParam = "KupaAcc_" + iTenderId.ToString() + "_" + (--iOrgCurrency).ToString();
                        sKey = sKeyItem + "~" + sParam;
                        if (!_lstAccKupa.ContainsKey(sKey))
                        {
                            sAccKupa = _DBInterface.GetParam(iItemId, sParam);
                            if (sAccKupa == null)
                                sAccKupa = "";
                            if (sAccKupa.Length == 0 && iItemId == iBranchId)
                            {
                                sAccKupa = _DBInterface.GetParam(iOriItemId, sParam);
                                if (sAccKupa == null)
                                    sAccKupa = "";
                            }
                            _lstAccKupa.Add(sKey, sAccKupa);
                        }
                        sAccKupa = _lstAccKupa[sKey];
                    }
                }
                else
                {
                    // Card tenders add the card type; for example, tender 1, card type 5 and
                    // currency 2 give KupaAcc_1_5_2.
                    sParam = "KupaAcc_" + iTenderId.ToString() + "_" + iCCType.ToString() + "_" + iOrgCurrency.ToString();
                    sKey = sKeyItem + "~" + sParam;
                    if (!_lstAccKupa.ContainsKey(sKey))
                    {
                        sAccKupa = _DBInterface.GetParam(iItemId, sParam);
                        if (sAccKupa == null)
                            sAccKupa = "";
                        if (sAccKupa.Length == 0 && iItemId == iBranchId)
                        {
                            sAccKupa = _DBInterface.GetParam(iOriItemId, sParam);
                            if (sAccKupa == null)
                                sAccKupa = "";
                        }
                        _lstAccKupa.Add(sKey, sAccKupa);
                    }
                    sAccKupa = _lstAccKupa[sKey];

                    // For FixedRateAddon_6 in a currency above ILS, a miss is retried once as
                    // FixedRate_2 at the current currency; iCCType stays FixedRate_2, so the
                    // step-down below then searches FixedRate_2 names.
                    if (sAccKupa == "" && iCCType == (short)eRoomLogTenderCreditCard_t.FixedRateAddon_6 && iCurrency > (short)RalteRia.Data.Types.eCurrency_t.ILS && sAccKupa == "" && iCCType == (short)eRoomLogTenderCreditCard_t.FixedRateAddon_6)
                    {
                        //FIXED RETE ADD ON
                        iCCType = (short)eRoomLogTenderCreditCard_t.FixedRate_2;
                        sParam = "KupaAcc_" + iTenderId.ToString() + "_" + iCCType.ToString() + "_" + iOrgCurrency.ToString();
                        sKey = sKeyItem + "~" + sParam;
                        if (!_lstAccKupa.ContainsKey(sKey))
                        {
                            sAccKupa = _DBInterface.GetParam(iItemId, sParam);
                            if (sAccKupa == null)
                                sAccKupa = "";
                            if (sAccKupa.Length == 0 && iItemId == iBranchId)
                            {
                                sAccKupa = _DBInterface.GetParam(iOriItemId, sParam);
                                if (sAccKupa == null)
                                    sAccKupa = "";
                            }
                            _lstAccKupa.Add(sKey, sAccKupa);
                        }
                        sAccKupa = _lstAccKupa[sKey];
                    }

                    // Same step-down as in the card-less case, keeping the card type in each name.
                    while (sAccKupa.Length == 0 && iOrgCurrency > (short)RalteRia.Data.Types.eCurrency_t.ILS)
                    {
                        sParam = "KupaAcc_" + iTenderId.ToString() + "_" + iCCType.ToString() + "_" + (--iOrgCurrency).ToString();
                        sKey = sKeyItem + "~" + sParam;
                        if (!_lstAccKupa.ContainsKey(sKey))
                        {
                            sAccKupa = _DBInterface.GetParam(iItemId, sParam);
                            if (sAccKupa == null)
                                sAccKupa = "";
                            if (sAccKupa.Length == 0 && iItemId == iBranchId)
                            {
                                sAccKupa = _DBInterface.GetParam(iOriItemId, sParam);
                                if (sAccKupa == null)
                                    sAccKupa = "";
                            }
                            if (sAccKupa == null)
                                sAccKupa = "";
                            _lstAccKupa.Add(sKey, sAccKupa);
                        }
                        sAccKupa = _lstAccKupa[sKey];
                    }
                }

                // Looks up the last parameter name tried under the current pass's item key; that
                // name was cached above, so the stored result comes back without a new query.
                if (sAccKupa.Length == 0)
                {
                    sKey = sKeyItem + "~" + sParam;
                    if (!_lstAccKupa.ContainsKey(sKey))
                    {
                        sAccKupa = _DBInterface.GetParam(iItemId, sParam);
                        if (sAccKupa == null)
                            sAccKupa = "";
                        if (sAccKupa.Length == 0 && iItemId == iBranchId)
                        {
                            sAccKupa = _DBInterface.GetParam(iOriItemId, sParam);
                            if (sAccKupa == null)
                                sAccKupa = "";
                        }
                        _lstAccKupa.Add(sKey, sAccKupa);
                    }
                    sAccKupa = _lstAccKupa[sKey];
                }

                // A FixedRateAddon_6 that is still empty, for example in ILS where the earlier
                // retry is skipped, is retried as FixedRate_2 at the currency the search ended on.
                if (sAccKupa == "" && iCCType == (short)eRoomLogTenderCreditCard_t.FixedRateAddon_6)
                {
                    //FIXED RETE ADD ON
                    iCCType = (short)eRoomLogTenderCreditCard_t.FixedRate_2;
                    sParam = "KupaAcc_" + iTenderId.ToString() + "_" + iCCType.ToString() + "_" + iOrgCurrency.ToString();
                    sKey = sKeyItem + "~" + sParam;
                    if (!_lstAccKupa.ContainsKey(sKey))
                    {
                        sAccKupa = _DBInterface.GetParam(iItemId, sParam);
                        if (sAccKupa == null)
                            sAccKupa = "";
                        if (sAccKupa.Length == 0 && iItemId == iBranchId)
                        {
                            sAccKupa = _DBInterface.GetParam(iOriItemId, sParam);
                            if (sAccKupa == null)
                                sAccKupa = "";
                        }
                        _lstAccKupa.Add(sKey, sAccKupa);
                    }
                    sAccKupa = _lstAccKupa[sKey];
                }
             }

            return sAccKupa;
        }
    }

}
