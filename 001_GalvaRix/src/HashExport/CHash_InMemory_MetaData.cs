/*
 * Enriches the rows of a DataSet in place, using lookups in the database. FillUpPackageLines
 * splits each package add-on row into one row per component line and divides the row's amount in
 * proportion to the components' prices. FillUp_DepositDetails copies tender-line and
 * invoice-header fields onto each row that names a tender line. Both methods return false if any
 * exception occurs, and both keep whatever changes were made to rows before that point.
 */
using System;using System.Collections.Generic;using System.Linq;using System.Text;using System.Threading.Tasks;using System.Data;

namespace GalvaRix.HashExport
{
    public class CHash_InMemory_MetaData
    {
        Dictionary<string, string> _lstClient_FullName;
        Dictionary<string, string> _lstClients_HashNo;
        EldeTro.BCDBInterface _DBInterface;
        EldeTro.CItem _InvoiceItem;
        /// <summary>
        /// Indexed by a row's iResItemId to reach that item's extras, which tell whether an add-on
        /// is a package and give each component's description.
        /// </summary>
        CItems _Items;
        public CHash_InMemory_MetaData(EldeTro.BCDBInterface a_DBInterface, EldeTro.CItem a_InvoiceItem, CItems a_Items)
        {
            _DBInterface = a_DBInterface;
            _InvoiceItem = a_InvoiceItem;
            _Items = a_Items;
            _lstClient_FullName = new Dictionary<string, string>();
            _lstClients_HashNo = new Dictionary<string, string>();

        }
        /// <summary>
        /// Only rows with iRefType 2, whose extra is a package and whose iOrderId is non-zero, are
        /// split; all other rows pass through untouched.
        /// </summary>
        public bool FillUpPackageLines(ref DataSet ds)
        {
            bool bOk = true;
            try
            {
                // New rows are collected here and added after the loop, because adding rows to
                // Rows while it is being enumerated would throw.
                List<DataRow> lstNewAddLines = new List<DataRow>();
                foreach (System.Data.DataRow dr in ds.Tables[0].Rows)
                {
                    if (System.Convert.ToInt16(dr["iRefType"]) == 2)
                    {// Add
                        short iExtraId = Convert.ToInt16(dr["iItemInternalKey"]);
                        CExtrasList lstExtras = _Items[Convert.ToInt16(dr["iResItemId"])].Extras;
                        CExtra Extra = lstExtras.GetExtraBy_iExtraId(iExtraId);
                        if (Extra.bIsPackage == true && System.Convert.ToInt32(dr["iOrderId"]) != 0)
                        {
                            short iResItemId = Convert.ToInt16(dr["iResItemId"]);
                            int iOrderId = Convert.ToInt32(dr["iOrderId"]);
                            short iWeekNumber = 0;
                            System.Data.DataSet dsAdds = _DBInterface.dsAdds(iResItemId, iOrderId, iWeekNumber);

                            System.Data.DataView dv = dsAdds.Tables[0].DefaultView;
                            // The component lines of this package row are the active adds
                            // (iLineStatus 1) whose iPackageParentLineId equals the row's iRefId.
                            dv.RowFilter = string.Format("iLineStatus = 1 and iPackageParentLineId = {0}", Convert.ToInt32(dr["iRefId"]));
                            if (dv.Count != 0)
                            {
                                decimal dSum = 0;
                                // If any component has a cAdds of zero, the package row is left as
                                // it is and no split happens.
                                bool bSumZero = false;
                                foreach (System.Data.DataRowView drv in dv)
                                {
                                    if (bSumZero == false) { bSumZero = (System.Convert.ToDecimal(drv["cAdds"]) == 0); }
                                    dSum += System.Convert.ToDecimal(drv["cAdds"]);
                                }
                                if (bSumZero == false)
                                {
                                    decimal dAmount = Convert.ToDecimal(dr["cLineAmount"]);
                                    decimal dSumAmounts=0;
                                    // Shares follow cAdds: the first component reuses the original
                                    // row, middle ones get copies of it, and the last copy takes
                                    // the remainder, so the parts add up exactly to the original
                                    // amount. For example, 100 over cAdds 1, 1, 1 gives 33.33,
                                    // 33.33 and 33.34. With one component only the first branch
                                    // runs, and the row keeps the whole amount rounded to two
                                    // places. If positive and negative cAdds cancel to a sum of
                                    // zero, the earlier shares are 0 and the last takes
                                    // everything.
                                    for (int i = 0; i < dv.Count; i++)
                                    {
                                        if (i == 0)
                                        {
                                            //The first will save in the original slot
                                            decimal dAddedAmount = dAmount * ( (dSum==0)?0:Convert.ToDecimal(dv[i]["cAdds"]) / dSum);
                                            dAddedAmount = Math.Round(dAddedAmount, 2);
                                            dSumAmounts += dAddedAmount;
                                            dr["cLineAmount"] = dAddedAmount;
                                            // The row is pointed at the component's extra id,
                                            // description and quantity; other columns, such as
                                            // iRefId and iOrderId, keep the package's values.
                                            dr["iItemInternalKey"] = dv[i]["iExtraId"];
                                            Extra = lstExtras.GetExtraBy_iExtraId(Convert.ToInt16(dv[i]["iExtraId"]));
                                            dr["sLineDesc"] = Extra.sDesc;
                                            dr["iQty"] = dv[i]["iQty"];
                                        }
                                        else if (i == dv.Count - 1)
                                        {
                                            //Last will go in the remaining
                                            decimal dAddedAmount = dAmount - dSumAmounts;
                                            System.Data.DataRow drAdd = ds.Tables[0].NewRow();
                                            // Copying ItemArray first carries every package column
                                            // over before the component-specific columns are
                                            // overwritten.
                                            drAdd.ItemArray = dr.ItemArray;
                                            drAdd["cLineAmount"] = dAddedAmount;

                                            drAdd["iItemInternalKey"] = dv[i]["iExtraId"];
                                            Extra = lstExtras.GetExtraBy_iExtraId(Convert.ToInt16(dv[i]["iExtraId"]));
                                            drAdd["sLineDesc"] = Extra.sDesc;
                                            drAdd["iQty"] = dv[i]["iQty"];
                                            lstNewAddLines.Add(drAdd);
                                        }
                                        else
                                        {
                                            //Others in to a new line
                                            decimal dAddedAmount = dAmount * ((dSum == 0) ? 0 : Convert.ToDecimal(dv[i]["cAdds"]) / dSum);
                                            dAddedAmount = Math.Round(dAddedAmount, 2);
                                            dSumAmounts += dAddedAmount;
                                            System.Data.DataRow drAdd = ds.Tables[0].NewRow();
                                            drAdd.ItemArray = dr.ItemArray;
                                            drAdd["cLineAmount"] = dAddedAmount;

                                            drAdd["iItemInternalKey"] = dv[i]["iExtraId"];
                                            Extra = lstExtras.GetExtraBy_iExtraId(Convert.ToInt16(dv[i]["iExtraId"]));
                                            drAdd["sLineDesc"] = Extra.sDesc;
                                            drAdd["iQty"] = dv[i]["iQty"];
                                            lstNewAddLines.Add(drAdd);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // The new rows are added only after every row has been processed, so an exception
                // earlier means none of them is added, while rows already changed stay changed.
                foreach (DataRow drAdd in lstNewAddLines)
                {
                    ds.Tables[0].Rows.Add(drAdd);
                }
            }
            catch (Exception)
            {
                bOk = false;
            }
            return bOk;
        }

        /// <summary>
        /// For each row, looks up the invoice tender line by iItemId and iInvoiceTenderLineId, then
        /// the invoice header by the tender's iInvoiceInternalKey, and writes the collected fields
        /// back into the row. Rows are visited by index, and each row must already have all the
        /// columns written at the end.
        /// </summary>
        public bool FillUp_DepositDetails(ref DataSet ds)
        {
            bool bRetVal = true; int i = 0;
            try
            {
                for (i=0; i < ds.Tables[0].Rows.Count; i++)
                {
                    System.Data.DataRow drTransaction = ds.Tables[0].Rows[i];
                    // These values are written back whenever a lookup finds no row or a column
                    // fails to convert: an exchange rate of 1, an amount of 1, today as the order
                    // date, and zero or false for everything else.
                    short iItemId1 = 0;
                    int iInvoiceInternalKey = 0;
                    short iInvoiceType1= 0;
                    short iCurrency = 0;
                    decimal cExchangeRate = 1;
                    decimal cLineAmount = 1;
                    int iOrderId = 0;
                    bool bClientNoVat = false;
                    int iClientId = 0;
                    System.DateTime dtOrderCreated = DateTime.Today;
                    short iResItemId1 = 0;
                    short iTenderId = 0;
                    iItemId1 = System.Convert.ToInt16(drTransaction["iItemId"]);
                    int iInvoiceTenderLineId = Convert.ToInt32(drTransaction["iInvoiceTenderLineId"]);

                    System.Data.DataSet dsD = _DBInterface.dsInvoiceHeaderTender(iItemId1, iInvoiceTenderLineId);
                    if (dsD.Tables.Count > 0 && dsD.Tables[0].Rows.Count > 0)
                    {
                        System.Data.DataRow dr = dsD.Tables[0].Rows[0];
                        // Each column is converted in its own try, so one bad or DBNull value
                        // leaves only that field at its default.
                        try
                        {
                            iTenderId = System.Convert.ToInt16(dr["iTenderId"]);
                        }
                        catch { }
                        try
                        {
                            iInvoiceInternalKey = System.Convert.ToInt32(dr["iInvoiceInternalKey"]);
                        } catch { }
                        try
                        {
                            iCurrency = System.Convert.ToInt16(dr["iCurrency"]);
                        } catch { }
                        try
                        {
                            cExchangeRate = System.Convert.ToDecimal(dr["cExchangeRate"]);
                        } catch { }
                        try
                        {
                            cLineAmount = System.Convert.ToDecimal(dr["cLineAmount"]);
                        } catch { }
                    }

                    // When no tender line was found, the header lookup still runs, using key 0.
                    dsD = _DBInterface.dsInvoiceHeader(iItemId1, iInvoiceInternalKey, iInvoiceInternalKey, 0);
                    if (dsD.Tables.Count > 0 && dsD.Tables[0].Rows.Count > 0)
                    {
                        System.Data.DataRow dr = dsD.Tables[0].Rows[0];
                        try
                        {
                            iResItemId1 = System.Convert.ToInt16(dr["iResItemId"]);
                        }
                        catch { }
                        try
                        {
                            iInvoiceType1 = System.Convert.ToInt16(dr["iInvoiceType"]);
                        }
                        catch { }
                        try
                        {
                            iOrderId = System.Convert.ToInt32(dr["iOrderId"]);
                        }
                        catch { }
                        try
                        {
                            dtOrderCreated = System.Convert.ToDateTime(dr["dtCreated"]);
                        } catch { }
                        try
                        {
                            bClientNoVat = System.Convert.ToBoolean(dr["bClientNoVat"]);
                        } catch { }
                        try
                        {
                            iClientId = System.Convert.ToInt32(dr["iClientId"]);
                        } catch { }
                    }

                    // All eleven columns are overwritten on every pass, so a row whose tender line
                    // is missing ends up with cLineAmount 1 and cExchangeRate 1 instead of its own
                    // values.
                    drTransaction["iInvoiceInternalKey"] = iInvoiceInternalKey;
                    drTransaction["iTenderId"] = iTenderId;
                    drTransaction["iCurrency"] = iCurrency;
                    drTransaction["cExchangeRate"] = cExchangeRate;
                    drTransaction["cLineAmount"] = cLineAmount;
                    drTransaction["iResItemId"] = iResItemId1;
                    drTransaction["iInvoiceType"] = iInvoiceType1;
                    drTransaction["iOrderId"] = iOrderId;
                    drTransaction["dtOrderCreated"] = dtOrderCreated;
                    drTransaction["bClientNoVat"] = bClientNoVat;
                    drTransaction["iClientId"] = iClientId;
                }
            } catch (Exception)
            {
                // Rows before the failing one keep their updates; the failing row may be partly
                // written, and later rows are left unchanged.
                bRetVal = false;
            }

            return bRetVal;
        }
    }



}
