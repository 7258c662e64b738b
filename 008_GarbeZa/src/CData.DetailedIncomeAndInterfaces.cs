/*
 * Builds a temporary detailed-income table for reports, and implements the booking-screen,
 * history, order-total, replication and alarm-notification callbacks on CData using its Token, Db
 * and Service properties. Fill_tmpIncomeDetailed splits one stored SQL script into sections,
 * clears tmpIncomeDetailed, inserts room-line income, adds room extras onto those rows, then
 * appends reservation-level and no-lina extras as rows of their own. Token, Db and Service must be
 * set before the instance callbacks run, because every one of them reads Token and most reach Db
 * or Service. CPastExchangeRates caches one rate per currency per calendar day and falls back
 * through invoices and today's rate when a lookup comes back as 10.00.
 */
using EZdb;
using EZMisc;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using GarbeZa.MyClasses;
using System.Net;
using System.IO;
using CalvoNix;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using EldeTro;
using GalvaRix.RoomsBoard;
using System.Web.UI;
using System.Web.Script.Serialization;

namespace GarbeZa
{
    public partial class CData : IDynamicCheckInOutDayUse, IRoomingListLine, IBezeqAlarmSystem
    {
        private struct ST_OrderPayments {
            public short iItemId;
            public short iOwnerId;
            public int iClientId;
            public String sClientName;
            public short iCurrency;
            public decimal cExchangeRate;
            public System.DateTime dtStart;
            public System.DateTime dtEnd;
            public bool bOwnerId;
            public decimal cOrder;
            public decimal cInvoice;
            public decimal cReciept;
            public decimal cAdds;
        }

        /// <summary>
        /// Shared by every instance callback below; most of them also read Db, and Service is used
        /// only by the online branch of UpdateOrderTotal.
        /// </summary>
        public CInfoToken Token { get; set; }
        public CMdb Db { get; set; }
        public CWebService Service { get; set; }

        /// <summary>
        /// Fills tmpIncomeDetailed for one item and date range, and hands the three extras datasets
        /// back through the ref parameters. eByWhat picks the script sections: Income uses sections
        /// 0–3, Occupancy uses 11–14, and any other value rewrites sections 11–14 to filter on
        /// creation dates instead of start dates. Returns false when a statement fails or an
        /// exception is caught. A ref dataset that was already assigned before a failure keeps its
        /// value.
        /// </summary>
        public static bool Fill_tmpIncomeDetailed(CInfoToken _Token, bool bHeadOffice, CMdb mdb, short iItemId, DateTime dtStart, DateTime dtEnd, RptIncomeDetailed_ByWhat_e eByWhat, bool bWithGroupByDepts, ref DataSet RetVal_dsRoomExtras, ref DataSet RetVal_dsResExtras, ref DataSet RetVal_dsNoLinaExtras)
        {
            var _Db = mdb;

            bool bRetVal = false;
            DataSet dsRoomExtras;
            DataSet dsResExtras;
            DataSet dsNoLinaExtras;
            String str;
            String strSubSql;

            String[] arr;
            short _iItemId = 0;
            short _iResLineId = 0;
            int _iOrderId = 0;
            int _iReservationLineId = 0;
            try
            {
                // The named script is one text with @-placeholders, which are swapped for literals
                // before the text is split on '~' into its sections.
                str = _Db.SQLQuery("Income_Detailed");
                str = str.Replace("@bHeadOffice", bHeadOffice ? "1" : "0");
                str = str.Replace("@iItemId", "" + iItemId);
                str = str.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
                // The query gets the last included day, so the range end is exclusive. An end of
                // day 11 makes the SQL filter stop at day 10.
                str = str.Replace("@dtEnd", dtEnd.AddDays(-1).ToString("yyyy-MM-dd"));
                str = str.Replace("@iCountryCurrency", "" + _Token.iCountryCurrency);
                // Commas become points so the rate reads as a number in SQL under a comma-decimal
                // culture. Elements 1 and 2 of the token's rate array feed two separate
                // placeholders.
                str = str.Replace("@cExchangeRate_1", "" + _Token.aExchangeRates.GetValue(1).ToString().Replace(",", "."));
                str = str.Replace("@cExchangeRate_2", "" + _Token.aExchangeRates.GetValue(2).ToString().Replace(",", "."));

                decimal _cVat = 0.0M;
                // When the VAT parameter is missing or not numeric, the VAT stays 0 and the report
                // is still built.
                try
                {
                    _cVat = Convert.ToDecimal(_Db.GetParam(_Token.iInvoiceItemId, "cVat"));
                }
                catch { }
                str = str.Replace("@cVat", "" + _cVat.ToString().Replace(",", "."));

                // Every placeholder is already filled here, so each section is a finished
                // statement.
                arr = str.Split(Convert.ToChar("~"));
                str = "delete from tmpIncomeDetailed";
                // The table is emptied on every call, so each run starts from an empty table.
                bRetVal = _Db.ExecuteSQL(str);

                // Each branch picks an insert-select body (strSubSql) and a room-extras query. The
                // extras are read before the insert runs.
                if (eByWhat == RptIncomeDetailed_ByWhat_e.Income)
                {
                    strSubSql = arr[0];
                    dsRoomExtras = _Db.ds(arr[1]);
                }
                else if (eByWhat == RptIncomeDetailed_ByWhat_e.Occupancy)
                {
                    strSubSql = arr[11];
                    dsRoomExtras = _Db.ds(arr[12]);
                }
                else
                {
                    strSubSql = arr[11].Replace("R.dtStart between", "O.dtCreated between");
                    string sSql = arr[12];
                    sSql = sSql.Replace("R.dtStart", "O.dtCreated");
                    sSql = sSql.Replace("/*By_dtCreated", "");
                    sSql = sSql.Replace("By_dtCreated*/", "");
                    dsRoomExtras = _Db.ds(sSql);
                }
                RetVal_dsRoomExtras = dsRoomExtras;

                // The chosen section supplies the SELECT that feeds this column list, so one
                // statement inserts all room-line rows.
                strSubSql = "INSERT INTO tmpIncomeDetailed (iItemId, iSubItemId, iOrderId, iResLineId, iReservationLineId, iNightsInRange, iTotalNights, cLina_NoCoupons, cLina_NoCoupons_NoVat, cLina_NoCoupons_ForiegnCurrency, cLina_NoCoupons_ForiegnCurrency_NoVat, iCurrency, cLina_CouponsOnly, cLina_CouponsOnly_NoVat, cExtras_NoCoupons, cExtras_NoCoupons_NoVat, cExtras_CouponsOnly, cExtras_CouponsOnly_NoVat, cAgentPercent, cLina_Turists, cExtras_Turists, cExtras_PropertyOwner, cExtras_PropertyOwner_NoVat)" + strSubSql;

                bRetVal = _Db.ExecuteSQL(strSubSql);
                // bRetVal is part of the loop condition, so the first failed statement stops the
                // remaining rows.
                for (int iRow = 0; (bRetVal && iRow < dsRoomExtras.Tables[0].Rows.Count); iRow++)
                {
                    _iItemId = Convert.ToInt16(dsRoomExtras.Tables[0].Rows[iRow]["iItemId"]);
                    _iOrderId = Convert.ToInt32(dsRoomExtras.Tables[0].Rows[iRow]["iOrderId"]);
                    _iResLineId = Convert.ToInt16(dsRoomExtras.Tables[0].Rows[iRow]["iResLineId"]);
                    _iReservationLineId = Convert.ToInt32(dsRoomExtras.Tables[0].Rows[iRow]["iReservationLineId"]);

                    // Each extras column is added to the value already in the row, not written
                    // over it. The key is item, order, res-line and reservation-line.
                    str = "update tmpIncomeDetailed set cExtras_NoCoupons = cExtras_NoCoupons + "
                          + Convert.ToDecimal(dsRoomExtras.Tables[0].Rows[iRow]["cExtras_NoCoupons"]).ToString().Replace(",", ".") + ",";
                    str = str + "cExtras_NoCoupons_NoVat = cExtras_NoCoupons_NoVat + " + Convert.ToDecimal(dsRoomExtras.Tables[0].Rows[iRow]["cExtras_NoCoupons_NoVat"]).ToString().Replace(",", ".") + ",";
                    str = str + "cExtras_CouponsOnly = cExtras_CouponsOnly + " + Convert.ToDecimal(dsRoomExtras.Tables[0].Rows[iRow]["cExtras_CouponsOnly"]).ToString().Replace(",", ".") + ",";
                    str = str + "cExtras_CouponsOnly_NoVat = cExtras_CouponsOnly_NoVat + " + Convert.ToDecimal(dsRoomExtras.Tables[0].Rows[iRow]["cExtras_CouponsOnly_NoVat"]).ToString().Replace(",", ".") + ",";
                    str = str + "cExtras_Turists = cExtras_Turists + " + Convert.ToDecimal(dsRoomExtras.Tables[0].Rows[iRow]["cExtras_Turists"]).ToString().Replace(",", ".") + ",";
                    str = str + "cExtras_PropertyOwner = cExtras_PropertyOwner + " + Convert.ToDecimal(dsRoomExtras.Tables[0].Rows[iRow]["cExtras_PropertyOwner"]).ToString().Replace(",", ".") + ",";
                    str = str + "cExtras_PropertyOwner_NoVat = cExtras_PropertyOwner_NoVat + " + Convert.ToDecimal(dsRoomExtras.Tables[0].Rows[iRow]["cExtras_PropertyOwner_NoVat"]).ToString().Replace(",", ".");
                    str = str + " where iItemId = " + _iItemId;
                    str = str + " and iOrderId = " + _iOrderId;
                    str = str + " and iResLineId = " + _iResLineId;
                    str = str + " and iReservationLineId = " + _iReservationLineId;

                    bRetVal = _Db.ExecuteSQL(str);
                    // In creation-date mode an order can have extras with no room-line row in the
                    // table. If the count for the item, order and res-line is 0, a row is inserted
                    // to carry those extras.
                    if (eByWhat == RptIncomeDetailed_ByWhat_e.Created)
                    {
                        string sSql = "select count(iItemId) from tmpIncomeDetailed ";
                        sSql = sSql + " where iItemId = " + _iItemId;
                        sSql = sSql + " and iOrderId = " + _iOrderId;
                        sSql = sSql + " and iResLineId = " + _iResLineId;
                        if (_Db.ExecuteIntScalar(sSql) == 0)
                        {
                            // The row gets iResLineId 99, iSubItemId 0, one night in range of one,
                            // and zero lina amounts. Only the extras and agent percent come from
                            // the dataset row.
                            str = "INSERT INTO tmpIncomeDetailed (iItemId, iSubItemId, iOrderId, iResLineId, iNightsInRange, iTotalNights, cLina_NoCoupons, cLina_NoCoupons_NoVat, cLina_CouponsOnly, cLina_CouponsOnly_NoVat, cExtras_NoCoupons, cExtras_NoCoupons_NoVat, cExtras_CouponsOnly, cExtras_CouponsOnly_NoVat, cAgentPercent, cLina_Turists, cExtras_Turists, iReservationLineId, cExtras_PropertyOwner, cExtras_PropertyOwner_NoVat)";
                            str += " VALUES (@iItemId, @iSubItemId, @iOrderId, @iResLineId, @iNightsInRange, @iTotalNights, @cLina_NoCoupons, @cLina_NoCoupons_NoVat, @cLina_CouponsOnly, @cLina_CouponsOnly_NoVat, @cExtras_NoCoupons, @cExtras_NoCoupons_NoVat, @cExtras_CouponsOnly, @cExtras_CouponsOnly_NoVat, @cAgentPercent, @cLina_Turists, @cExtras_Turists, @iReservationLineId, @cExtras_PropertyOwner, @cExtras_PropertyOwner_NoVat)";
                            sSql = str;
                            sSql = sSql.Replace("@iItemId", dsRoomExtras.Tables[0].Rows[iRow]["iItemId"].ToString());
                            sSql = sSql.Replace("@iOrderId", dsRoomExtras.Tables[0].Rows[iRow]["iOrderId"].ToString());
                            sSql = sSql.Replace("@iSubItemId", "0");
                            sSql = sSql.Replace("@iResLineId", "99");
                            sSql = sSql.Replace("@iReservationLineId", "0");
                            sSql = sSql.Replace("@iNightsInRange", "1");
                            sSql = sSql.Replace("@iTotalNights", "1");
                            // The longer placeholder is replaced before its prefix. Replacing
                            // "@cLina_NoCoupons" first would turn "@cLina_NoCoupons_NoVat" into
                            // "0_NoVat" and break the statement. The same order holds for every
                            // _NoVat pair below.
                            sSql = sSql.Replace("@cLina_NoCoupons_NoVat", "0");
                            sSql = sSql.Replace("@cLina_NoCoupons", "0");
                            sSql = sSql.Replace("@cLina_CouponsOnly_NoVat", "0");
                            sSql = sSql.Replace("@cLina_CouponsOnly", "0");
                            sSql = sSql.Replace("@cLina_Turists", "0");
                            sSql = sSql.Replace("@cExtras_NoCoupons_NoVat", dsRoomExtras.Tables[0].Rows[iRow]["cExtras_NoCoupons_NoVat"].ToString().Replace(",", "."));
                            sSql = sSql.Replace("@cExtras_NoCoupons", dsRoomExtras.Tables[0].Rows[iRow]["cExtras_NoCoupons"].ToString().Replace(",", "."));
                            sSql = sSql.Replace("@cExtras_CouponsOnly_NoVat", dsRoomExtras.Tables[0].Rows[iRow]["cExtras_CouponsOnly_NoVat"].ToString().Replace(",", "."));
                            sSql = sSql.Replace("@cExtras_CouponsOnly", dsRoomExtras.Tables[0].Rows[iRow]["cExtras_CouponsOnly"].ToString().Replace(",", "."));
                            sSql = sSql.Replace("@cExtras_Turists", dsRoomExtras.Tables[0].Rows[iRow]["cExtras_Turists"].ToString().Replace(",", "."));
                            sSql = sSql.Replace("@cExtras_PropertyOwner_NoVat", dsRoomExtras.Tables[0].Rows[iRow]["cExtras_PropertyOwner_NoVat"].ToString().Replace(",", "."));
                            sSql = sSql.Replace("@cExtras_PropertyOwner", dsRoomExtras.Tables[0].Rows[iRow]["cExtras_PropertyOwner"].ToString().Replace(",", "."));
                            sSql = sSql.Replace("@cAgentPercent", dsRoomExtras.Tables[0].Rows[iRow]["cAgentPercent"].ToString().Replace(",", "."));
                            bRetVal = _Db.ExecuteSQL(sSql);
                        }
                    }
                }

                // This single template serves both loops below. iReservationLineId is the literal
                // 0, and each row replaces the placeholders in a fresh copy (sSql), so the
                // template itself keeps its placeholders.
                str = "INSERT INTO tmpIncomeDetailed (iItemId, iSubItemId, iOrderId, iResLineId, iNightsInRange, iTotalNights, iCurrency, cLina_NoCoupons, cLina_NoCoupons_NoVat, cLina_CouponsOnly, cLina_CouponsOnly_NoVat, cExtras_NoCoupons, cExtras_NoCoupons_NoVat, cExtras_CouponsOnly, cExtras_CouponsOnly_NoVat, cAgentPercent, cLina_Turists, cExtras_Turists, iReservationLineId, cExtras_PropertyOwner, cExtras_PropertyOwner_NoVat, cLina_NoCoupons_ForiegnCurrency, cLina_NoCoupons_ForiegnCurrency_NoVat)";
                str += " VALUES (@iItemId, @iSubItemId, @iOrderId, @iResLineId, @iNightsInRange, @iTotalNights, @iCurrency, @cLina_NoCoupons, @cLina_NoCoupons_NoVat, @cLina_CouponsOnly, @cLina_CouponsOnly_NoVat, @cExtras_NoCoupons, @cExtras_NoCoupons_NoVat, @cExtras_CouponsOnly, @cExtras_CouponsOnly_NoVat, @cAgentPercent, @cLina_Turists, @cExtras_Turists, 0, @cExtras_PropertyOwner, @cExtras_PropertyOwner_NoVat, @cLina_NoCoupons_ForiegnCurrency, @cLina_NoCoupons_ForiegnCurrency_NoVat)";

                if (eByWhat == RptIncomeDetailed_ByWhat_e.Income)
                {
                    dsResExtras = _Db.ds(arr[2]);
                }
                else if (eByWhat == RptIncomeDetailed_ByWhat_e.Occupancy)
                {
                    dsResExtras = _Db.ds(arr[13]);
                }
                else
                {
                    // Here the rewrite is R.dtStart to R.dtCreated, while the room section above
                    // used O.dtCreated and the no-lina section below uses O.dtCreated in place of
                    // O.dtStart.
                    string sSql = arr[13];
                    sSql = sSql.Replace("R.dtStart", "R.dtCreated");
                    sSql = sSql.Replace("/*By_dtCreated", "");
                    sSql = sSql.Replace("By_dtCreated*/", "");
                    dsResExtras = _Db.ds(sSql);
                }
                // Reservation-level extras become rows with iSubItemId 0, currency 0 and all lina
                // amounts 0. Nights and res-line come from the query.
                for (int iRow = 0; (bRetVal && iRow < dsResExtras.Tables[0].Rows.Count); iRow++)
                {
                    var sSql = str;
                    sSql = sSql.Replace("@iItemId", dsResExtras.Tables[0].Rows[iRow]["iItemId"].ToString());
                    sSql = sSql.Replace("@iOrderId", dsResExtras.Tables[0].Rows[iRow]["iOrderId"].ToString());
                    sSql = sSql.Replace("@iSubItemId", "0");
                    sSql = sSql.Replace("@iResLineId", dsResExtras.Tables[0].Rows[iRow]["iResLineId"].ToString());
                    sSql = sSql.Replace("@iNightsInRange", dsResExtras.Tables[0].Rows[iRow]["iNightsInRange"].ToString());
                    sSql = sSql.Replace("@iTotalNights", dsResExtras.Tables[0].Rows[iRow]["iTotalNights"].ToString());
                    sSql = sSql.Replace("@iCurrency", "0");
                    sSql = sSql.Replace("@cLina_NoCoupons_ForiegnCurrency_NoVat", "0");
                    sSql = sSql.Replace("@cLina_NoCoupons_ForiegnCurrency", "0");
                    sSql = sSql.Replace("@cLina_NoCoupons_NoVat", "0");
                    sSql = sSql.Replace("@cLina_NoCoupons", "0");
                    sSql = sSql.Replace("@cLina_CouponsOnly_NoVat", "0");
                    sSql = sSql.Replace("@cLina_CouponsOnly", "0");
                    sSql = sSql.Replace("@cLina_Turists", "0");
                    sSql = sSql.Replace("@cExtras_NoCoupons_NoVat", dsResExtras.Tables[0].Rows[iRow]["cExtras_NoCoupons_NoVat"].ToString().Replace(",", "."));
                    sSql = sSql.Replace("@cExtras_NoCoupons", dsResExtras.Tables[0].Rows[iRow]["cExtras_NoCoupons"].ToString().Replace(",", "."));
                    sSql = sSql.Replace("@cExtras_CouponsOnly_NoVat", dsResExtras.Tables[0].Rows[iRow]["cExtras_CouponsOnly_NoVat"].ToString().Replace(",", "."));
                    sSql = sSql.Replace("@cExtras_CouponsOnly", dsResExtras.Tables[0].Rows[iRow]["cExtras_CouponsOnly"].ToString().Replace(",", "."));
                    sSql = sSql.Replace("@cExtras_Turists", dsResExtras.Tables[0].Rows[iRow]["cExtras_Turists"].ToString().Replace(",", "."));
                    sSql = sSql.Replace("@cExtras_PropertyOwner_NoVat", dsResExtras.Tables[0].Rows[iRow]["cExtras_PropertyOwner_NoVat"].ToString().Replace(",", "."));
                    sSql = sSql.Replace("@cExtras_PropertyOwner", dsResExtras.Tables[0].Rows[iRow]["cExtras_PropertyOwner"].ToString().Replace(",", "."));
                    sSql = sSql.Replace("@cAgentPercent", dsResExtras.Tables[0].Rows[iRow]["cAgentPercent"].ToString().Replace(",", "."));
                    bRetVal = _Db.ExecuteSQL(sSql);
                }
                RetVal_dsResExtras = dsResExtras;

                if (eByWhat == RptIncomeDetailed_ByWhat_e.Income)
                {
                    dsNoLinaExtras = _Db.ds(arr[3]);
                }
                else if (eByWhat == RptIncomeDetailed_ByWhat_e.Occupancy)
                {
                    dsNoLinaExtras = _Db.ds(arr[14]);
                }
                else
                {
                    string sSql = arr[14];
                    sSql = sSql.Replace("O.dtStart", "O.dtCreated");
                    sSql = sSql.Replace("/*By_dtCreated", "");
                    sSql = sSql.Replace("By_dtCreated*/", "");
                    dsNoLinaExtras = _Db.ds(sSql);
                }
                // No-lina extras are marked with iSubItemId -1, and their property-owner columns
                // are forced to 0 instead of read from the row.
                for (int iRow = 0; (bRetVal && iRow < dsNoLinaExtras.Tables[0].Rows.Count); iRow++)
                {
                    var sSql = str;
                    sSql = sSql.Replace("@iItemId", dsNoLinaExtras.Tables[0].Rows[iRow]["iItemId"].ToString());
                    sSql = sSql.Replace("@iOrderId", dsNoLinaExtras.Tables[0].Rows[iRow]["iOrderId"].ToString());
                    sSql = sSql.Replace("@iSubItemId", "-1");
                    sSql = sSql.Replace("@iResLineId", dsNoLinaExtras.Tables[0].Rows[iRow]["iResLineId"].ToString());
                    sSql = sSql.Replace("@iNightsInRange", dsNoLinaExtras.Tables[0].Rows[iRow]["iNightsInRange"].ToString());
                    sSql = sSql.Replace("@iTotalNights", dsNoLinaExtras.Tables[0].Rows[iRow]["iTotalNights"].ToString());
                    sSql = sSql.Replace("@iCurrency", "0");
                    sSql = sSql.Replace("@cLina_NoCoupons_ForiegnCurrency_NoVat", "0");
                    sSql = sSql.Replace("@cLina_NoCoupons_ForiegnCurrency", "0");
                    sSql = sSql.Replace("@cLina_NoCoupons_NoVat", "0");
                    sSql = sSql.Replace("@cLina_NoCoupons", "0");
                    sSql = sSql.Replace("@cLina_CouponsOnly_NoVat", "0");
                    sSql = sSql.Replace("@cLina_CouponsOnly", "0");
                    sSql = sSql.Replace("@cLina_Turists", "0");
                    sSql = sSql.Replace("@cExtras_NoCoupons_NoVat", dsNoLinaExtras.Tables[0].Rows[iRow]["cExtras_NoCoupons_NoVat"].ToString().Replace(",", "."));
                    sSql = sSql.Replace("@cExtras_NoCoupons", dsNoLinaExtras.Tables[0].Rows[iRow]["cExtras_NoCoupons"].ToString().Replace(",", "."));
                    sSql = sSql.Replace("@cExtras_CouponsOnly_NoVat", dsNoLinaExtras.Tables[0].Rows[iRow]["cExtras_CouponsOnly_NoVat"].ToString().Replace(",", "."));
                    sSql = sSql.Replace("@cExtras_CouponsOnly", dsNoLinaExtras.Tables[0].Rows[iRow]["cExtras_CouponsOnly"].ToString().Replace(",", "."));
                    sSql = sSql.Replace("@cExtras_Turists", dsNoLinaExtras.Tables[0].Rows[iRow]["cExtras_Turists"].ToString().Replace(",", "."));
                    sSql = sSql.Replace("@cAgentPercent", dsNoLinaExtras.Tables[0].Rows[iRow]["cAgentPercent"].ToString().Replace(",", "."));
                    sSql = sSql.Replace("@cExtras_PropertyOwner_NoVat", "0");
                    sSql = sSql.Replace("@cExtras_PropertyOwner", "0");
                    bRetVal = _Db.ExecuteSQL(sSql);
                }
                RetVal_dsNoLinaExtras = dsNoLinaExtras;
            }
            catch (Exception e)
            {
                // Any exception, including a missing script section index or a bad conversion, is
                // logged and makes the method return false.
                CLogger.LogErr("xmlIncome_Detailed", e);
                bRetVal = false;
            }

            return bRetVal;
        }

        public static bool VOCO_Send(short iItemId, int iOrderId, int iClientId, short iRoomId, int iNewRoomStatus)
        {
            return false;
        }

        /// <summary>
        /// Serializes obj with JavaScriptSerializer. On failure it returns false and puts the
        /// exception text in jstring, which the caller then logs in place of JSON.
        /// </summary>
        public static bool GetJsonString(object obj, out string jstring)
        {
            jstring = string.Empty;
            try
            {
                JavaScriptSerializer js = new JavaScriptSerializer();
                jstring = js.Serialize(obj);
            }
            catch (Exception ex)
            {
                jstring = ex.ToString();
                return false;
            }

            return true;
        }


        /// <summary>
        /// These pass-through properties read Token on each access, so they follow any change to
        /// the token's values.
        /// </summary>
        public int LicenseType { get { return Token.iLicenseType; } }
        public int CurrentUserId { get { return Token.iCurrUserId; } }
        public short ItemId { get { return Token.iItemId; } }


        public CItem Item(short ItemId)
        {
            return Token.GetItem(ItemId);
        }

        /// <summary>
        /// Opens the day-use checkout dialog modally and returns whether it was accepted, along
        /// with the dialog's price and times. A user with Cs permission counts as accepted even
        /// when the dialog is cancelled. Price and times are returned as the dialog left them
        /// whatever the result.
        /// </summary>
        public Tuple<bool, decimal, System.DateTime, System.DateTime> ShowDayUseCheckOutDialog(short ItemId, int SubItemId, System.DateTime CheckIn, System.DateTime CheckOut, decimal FullPrice)
        {
            var Dialog = new GarbeZa.Forms.DayUseCheckOutDialog(Token, Db);
            Dialog.iItemId = ItemId;
            Dialog.iSubItemId = SubItemId;
            Dialog.dtCheckIn = CheckIn;
            Dialog.dtCheckOut = CheckOut;
            Dialog.cNewPrice = FullPrice;
            Dialog.ShowDialog();
            return new Tuple<bool, decimal, System.DateTime, System.DateTime>(Dialog.DialogResult == DialogResult.OK || Token.eUserPermission == eUserPermission_t.Cs, Dialog.cNewPrice, Dialog.dtCheckIn, Dialog.dtCheckOut);
        }

        public void ShowFatalError()
        {
            // Message texts 40 and 41 are loaded in the token's language and shown on two lines.
            CMsg.Show(Token, Db.Msg(40, Token.eLang) + "\n" + Db.Msg(41, Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public bool ResLinesHistory_InsertBaseLine(short iItemId, int iLineId)
        {
            return History.ResLinesHistory_InsertBaseLine(Token, Db, iItemId, iLineId);
        }

        public bool ResLinesHistory_Log(short iItemId, int iLineId, int iColsChanged, string sHistoryValue)
        {
            // The current user id is narrowed to Int16, so an id above 32767 makes Convert.ToInt16
            // throw OverflowException. The entry is stamped with the local time.
            return History.ResLinesHistory_Log(Token, Db, iItemId, iLineId, iColsChanged, sHistoryValue, Convert.ToInt16(Token.iCurrUserId), DateTime.Now);
        }

        /// <summary>
        /// Offline, the total is computed locally from active reservation lines and adds, always
        /// for the Reservation line type. Online, the service recalculates for eLineType and
        /// replication starts in the background. Returns whether the update or recalculation
        /// succeeded.
        /// </summary>
        public bool UpdateOrderTotal(short ItemId, int OrderId, eOrderLineType_t eLineType)
        {
            if (Token.eAppMode == AppMode.OffLine)
            {
                var sSql = $"select sum(cPrice) from Reservations where iItemId = {ItemId} and iOrderId = {OrderId} and iLineType = {(int)eOrderLineType_t.Reservation} and iLineStatus = {(int)eDbRowStatus_t.Active}";
                decimal cTotalRes = 0.0M;
                // Any failure reading or converting the sum, such as an order with no active
                // lines, counts as 0.
                try
                {
                    cTotalRes = Convert.ToDecimal(Db.ExecuteScaler(sSql));
                }
                catch
                {
                    cTotalRes = 0.0M;
                }

                sSql = $"select sum(cAdds) from Adds where iItemId = {ItemId} and iOrderId = {OrderId} and iLineType = {(int)eOrderLineType_t.Reservation} and iLineStatus = {(int)eDbRowStatus_t.Active}";
                decimal cTotalAdds = 0.0M;
                try
                {
                    cTotalAdds = Convert.ToDecimal(Db.ExecuteScaler(sSql));
                }
                catch
                {
                    cTotalAdds = 0.0M;
                }

                // This read has no catch, so a missing or non-numeric VAT parameter makes the
                // method throw.
                decimal cVat = Convert.ToDecimal(Db.GetParam(Token.iInvoiceItemId, "cVat"));

                decimal cTotal = cTotalRes + cTotalAdds;
                // VAT is charged on the combined total. Prices of 800 plus adds of 200 at cVat 17
                // give cTotal 1000 and cVatTotal 170.
                decimal cVatTotal = cTotal * cVat / Convert.ToDecimal(100.0);

                // The decimals are written with the invariant culture, so the SQL text carries a
                // point under a comma-decimal culture too.
                sSql = $"update orders set cPrice = {cTotal.ToString(System.Globalization.CultureInfo.InvariantCulture)}, cVat={cVatTotal.ToString(System.Globalization.CultureInfo.InvariantCulture)}, dtRepl = '{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}' where iItemId = {ItemId} and iOrderId = {OrderId} and iLineType = {(int)eOrderLineType_t.Reservation}";
                return Db.ExecuteSQL(sSql);
            }
            else
            {
                // A recalculation result above 0 counts as success. Replication is started
                // whatever that result was.
                bool bRetVal = Service.ReCalcOrderPrice(ItemId, OrderId,(short) eLineType) > 0;
                CDoRepl.ReplOnDiferentThread(Token);
                return bRetVal;
            }
        }

        public void Checkout(short ItemId, int OrderId, short LineType, int ResLineId, bool Coupon, bool CouponRecieved)
        {
            // The checkout is handed to listeners of the "btCheckOut" event as one
            // semicolon-joined string: item;order;line type;res line;coupon flag;coupon-received
            // flag. For example 3;1200;1;5;1;0.
            Token.GeneralEvent.RaiseEvent("btCheckOut", ItemId.ToString() + ";" + OrderId.ToString() + ";" + LineType.ToString() + ";" + ResLineId.ToString() + ";" + (Coupon ? "1" : "0") + ";" + (CouponRecieved ? "1" : "0"));
        }

        public void ReplOnDiferentThread()
        {
            // Replication runs only in online mode; offline this does nothing.
            if (Token.eAppMode == AppMode.OnLine)
            {
                CDoRepl.ReplOnDiferentThread(Token);
            }
        }

        /// <summary>
        /// JavaScriptSerializer uses the property names as the JSON keys, so renaming a property
        /// changes the posted body.
        /// </summary>
        class Payload
        {
            public String appId { get; set; }
            public String HotelAndRoomId { get; set; }
            public String status { get; set; }
            public String datetime { get; set; }
        }

        /// <summary>
        /// Posts a room status event as JSON to the URL in the "Bezeq.Url" app setting, or to the
        /// built-in default when that setting is absent. Returns true only when serialization
        /// succeeds and the response status is OK. Serialization and status failures are logged,
        /// not thrown.
        /// </summary>
        public bool UpdateBezeqAlarmSystem(short ItemId, string RoomName, string Status)
        {

            Payload p = new Payload();
            p.appId = "<APP_ID>";
            // The id is the item and the room name joined by a comma. Item 3 and room "101" give
            // "3,101".
            p.HotelAndRoomId = string.Format("{0},{1}", ItemId, RoomName);
            p.status = Status;
            // The "u" format gives the sortable pattern yyyy-MM-dd HH:mm:ssZ. It is applied to
            // DateTime.Now as is, without converting to UTC.
            p.datetime = DateTime.Now.ToString("u");
            string jstring = null;

            bool retval = GetJsonString(p, out jstring);

            String errMsg = String.Empty;
            if (!retval)
            {
                errMsg = string.Format("call to bezeq failed with json error: {0}. ", jstring);
                CLogger.LogErr("GarbeZa.UpdBezeq Failed, " + errMsg);
            }
            else
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(System.Configuration.ConfigurationManager.AppSettings["Bezeq.Url"] ?? "https://203.0.113.10:8081/events");
                request.Method = "POST";

                request.Headers.Add("Authorization", "<AUTHORIZATION_KEY>");

                // JSON goes as UTF-8, so non-ASCII room names keep their letters; ContentLength
                // must equal this byte count.
                byte[] bytes = new UTF8Encoding().GetBytes(jstring);

                request.ContentLength = bytes.Length;
                request.ContentType = "application/json";
                using (Stream input = request.GetRequestStream())
                {
                    input.Write(bytes, 0, bytes.Length);
                    input.Close();
                }

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    // The body is read only for a non-OK status, and it is appended to the logged
                    // error.
                    StreamReader reader = new StreamReader(response.GetResponseStream());

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        retval = true;
                    }
                    else
                    {
                        retval = false;
                        errMsg = string.Format("call to bezeq failed with error: {0}. ", response.StatusCode);
                        errMsg += reader.ReadToEnd();
                        CLogger.LogErr("GarbeZa.UpdBezeq.2 Failed, " + errMsg);
                    }
                }
            }

            return retval;
        }

        public void ShowBezeqError()
        {
            // The text is fixed English and not loaded through Db.Msg as ShowFatalError does.
            CMsg.Show(Token, "Update Bezeq Failed!", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public string AccessCodingSystem()
        {
            return CLock.AccessCodingSystem(Db);
        }

        public void ReplOneTbl_OnDiferentThread()
        {
            // Replicates only the tblJoins table, passing the time two minutes before now.
            CDoRepl.ReplOneTbl_OnDiferentThread(Token, "tblJoins", DateTime.Now.AddMinutes(-2));
        }
    }

    /// <summary>
    /// Gives exchange rates for past dates and caches them per currency per day for the life of the
    /// instance. A cached value, including a fallback value, is never fetched again.
    /// </summary>
    public class CPastExchangeRates
    {
        private CMdb _mdb;
        private CInfoToken _Token;
        /// <summary>
        /// Outer key is the currency and inner key is the midnight of the date, so lookups at
        /// different times of one day share one entry.
        /// </summary>
        private Dictionary<Int16, Dictionary<DateTime, decimal>> _Data = new Dictionary<Int16, Dictionary<DateTime, decimal>>();
        /// <summary>
        /// 999 marks the pennies parameter as not yet loaded. The first call replaces it with the
        /// parameter or 0, and the load is not repeated.
        /// </summary>
        private decimal _cPennysAddToRate = 999.0M;

        public CPastExchangeRates(CInfoToken a_Token, CMdb a_mdb)
        {
            this._Token = a_Token;
            this._mdb = a_mdb;
        }

        /// <summary>
        /// Chooses the rate in up to three steps: the service rate for the date, then the highest
        /// invoice-line rate for that currency on that day, then today's service rate. A step is
        /// tried only when the one before it gave 10.00, the same value passed to GetExchangeRates
        /// as its third argument.
        /// </summary>
        public decimal GetExchangeRate(DateTime dtDate, Int16 iCurrency)
        {
            if (_cPennysAddToRate == 999.0M)
            {
                _cPennysAddToRate = 0.0M;
                try
                {
                    // If the parameter is missing or not numeric, the added pennies stay 0.
                    _cPennysAddToRate = Convert.ToDecimal(_mdb.GetParam(_Token.iInvoiceItemId, "cPennysAddToRate"));
                }
                catch { }
            }

            dtDate = dtDate.Date;
            if (!_Data.ContainsKey(iCurrency))
            {
                _Data.Add(iCurrency, new Dictionary<DateTime, decimal>());
            }
            if (!_Data[iCurrency].ContainsKey(dtDate))
            {
                CWebService Service = new CWebService(_Token);
                DataSet ds = Service.GetExchangeRates(_Token.iCountryCurrency, dtDate, 10);
                decimal dbExchangeRate = 1M;
                try
                {
                    // The currency code is used as the column index in the first result row. If
                    // the row or column is missing, the rate stays 1.
                    dbExchangeRate = Convert.ToDecimal(ds.Tables[0].Rows[0][iCurrency]);
                }
                catch
                {
                    ;
                }

                if (dbExchangeRate == 10.00M)
                {
                    // fall back to the highest rate used in invoices created on that day
                    string sSql = $"select max(IL.cExchangeRate) from InvoiceHeader as IH inner join InvoiceLines as IL on IH.iItemId = IL.iItemId and IH.iInvoiceInternalKey = IL.iInvoiceInternalKey where IH.iItemId = {_Token.iInvoiceItemId} and IH.dtCreated > '{dtDate.ToString("yyyy-MM-dd")}' and IH.dtCreated < '{dtDate.AddDays(1).ToString("yyyy-MM-dd")}' and IL.iCurrency = {iCurrency}";
                    try
                    {
                        // The invoice window runs strictly after the day's midnight and strictly
                        // before the next midnight. A null max or an empty result leaves the rate
                        // at 10.00.
                        dbExchangeRate = Convert.ToDecimal(_mdb.ds(sSql).Tables[0].Rows[0][0]);
                    }
                    catch
                    {
                        ;
                    }


                    if (dbExchangeRate == 10.00M)
                    {
                        ds = Service.GetExchangeRates(_Token.iCountryCurrency, DateTime.Today, 10);
                        dbExchangeRate = 1M;
                        try
                        {
                            dbExchangeRate = Convert.ToDecimal(ds.Tables[0].Rows[0][iCurrency]);
                        }
                        catch
                        {
                            ;
                        }

                        // Pennies are added to today's rate only when a real value came back. A
                        // lookup that left 1 is cached as 1.
                        if (dbExchangeRate != 1M)
                        {
                            dbExchangeRate += _cPennysAddToRate / 100;
                        }
                    }

                }
                else
                {
                    // cPennysAddToRate is in hundredths. A rate of 3.50 with a parameter of 2
                    // gives 3.52.
                    dbExchangeRate += _cPennysAddToRate / 100;
                }
                // The invoice-derived rate is stored without the pennies added; only the two
                // service paths add them.
                _Data[iCurrency].Add(dtDate, dbExchangeRate);
            }

            return _Data[iCurrency][dtDate];
        }
    }

}
