/*
 * Saves the reservation line held in SI for the form's item and order, taking a local database
 * path or a web service path depending on the token's application mode. Offline, a stored SQL
 * template is filled with ids, the current user and timestamps, split into statements and handed
 * to CMakeRes. Online, the web service saves the line first, then night prices and the meal plan
 * are written, and the line extension and coupons are sent only after a successful save. Nothing
 * is written when SI.iChangeLevel is zero or below, and the method then returns true.
 */
using System;
using System.Windows.Forms;

using EldeTro;
using EZdb;
using EZMisc;
using CalvoNix;

namespace GarbeZa.Forms
{
    public partial class Extras_FastInsert : Form
    {
        public bool UpdResLine()
        {
            // Starts as true, so a call with no pending change reports success.
            var bRetVal = true;

            if (_Token.eAppMode == AppMode.OffLine)
            {
                if (SI.iChangeLevel > 0)
                {
                    int iLicenseType = 0;
                    iLicenseType = _Token.iLicenseType;
                    int iTestMode = Convert.ToInt32(EldeTro.eLicenseType_t.TEST);

                    var sQS = _mdb.SQLQuery("UpdReservation");
                    // Remarks are removed first, so only the remaining text goes through the
                    // placeholder replacement and the split below.
                    sQS = _mdb.RemoveRemarks(sQS);
                    sQS = sQS.Replace("@iLineType", ((int)_eOrderLineType).ToString());
                    sQS = sQS.Replace("@iItemId", _iItemId.ToString());
                    sQS = sQS.Replace("@iOrderId", _iOrderId.ToString());
                    // Each timestamp is formatted as year-month-day with 24-hour time to the
                    // second; the three come from separate calls and can differ if a second passes
                    // between them.
                    sQS = sQS.Replace("@dtRepl", dt.Now().ToString("yyyy-MM-dd HH:mm:ss"));
                    sQS = sQS.Replace("@dtCreated", dt.Now().ToString("yyyy-MM-dd HH:mm:ss"));
                    sQS = sQS.Replace("@dtUpdate", dt.Now().ToString("yyyy-MM-dd HH:mm:ss"));
                    sQS = sQS.Replace("@iCreatedBy", _Token.iCurrUserId.ToString());
                    sQS = sQS.Replace("@iUpdateBy", _Token.iCurrUserId.ToString());
                    // The template can hold several statements separated by '~', and each piece
                    // becomes one array element for CMakeRes.
                    var arr = sQS.Split(new char[] { Convert.ToChar("~") });

                    // The test flag is true when the token's license type shares any bit with the
                    // TEST license value.
                    bRetVal = CMakeRes.InsUpdResLine(_Token, _mdb, SI, _iItemId, _iOrderId, arr, (_Token.iLicenseType & iTestMode) > 0);
                }
            }

            else
            {
                if (SI.iChangeLevel > 0)
                {
                    short iTest = 1;

                    bool bIsOnTest = (_Token.iLicenseType & Convert.ToInt32(eLicenseType_t.TEST)) > 0;
                    if (SI.iChangeLevel > 0)
                    {
                        if (_Service == null)
                        {
                            // The service is created on first use and reused by the later calls in
                            // this branch.
                            _Service = new CWebService(_Token);
                        }

                        // The service returns a number, and only a result above zero counts as
                        // success.
                        bRetVal = _Service.UpdResLine(_Token.iCurrUserId, _iItemId, SI.iChangeLevel, bIsOnTest, _iOrderId,
                                                _eOrderLineType, iTest, SI.iSubItemId, SI.iLineId, SI.dtStart, SI.dtEnd,
                                               SI.iAdults, SI.iChilds, SI.iInfants, SI.cPrice, SI.cMidaliaCommission, SI.bCoupon
                                               , SI.iResLineId, SI.iClientId, SI.cUnitPrice, SI.cDiscount, SI.sRemark, 
                                                SI.iRoomId, SI.iRoomStatus, SI.sCheckInTime, SI.sCheckOutTime,
                                                _Params.bMnthlyPay_CoordinatePayments, SI.sOperationRemark) > 0;

                        if (SI.iChangeLevel > 0)
                        {
                            if (SI.ResNightPriceList != null)
                            {
                                SI.ResNightPriceList.UpdateDB(_iItemId, SI.iLineId, _iOrderId, SI.iResLineId);
                            }

                            if (SI.MealsPlan != null)
                            {
                                // The meal plan receives the database interface and the item and
                                // line keys before InsUpd saves it.
                                SI.MealsPlan.DBInterface = _DBInterface;
                                SI.MealsPlan.iItemId = _iItemId;
                                SI.MealsPlan.iReservationsLineId = SI.iLineId;
                                SI.MealsPlan.InsUpd();
                            }
                        }
                    }

                    if (bRetVal)
                    {
                        string sLineExt = "";
                        _Service.UpdReservationLinesExt(_iItemId, SI.iLineId, _iOrderId, (short)_eOrderLineType, SI.iResLineId, SI.iPackageId, SI.bBlock, (short)SI.eBoardBase, sLineExt);
                    }

                    if (bRetVal)
                    {
                        for (int i = 0; i < 1; i++)
                        {
                            if (SI.iChangeLevel > 0)
                            {
                                for (var iCpn = 0; iCpn < SI.lstCoupons.Count; iCpn++)
                                {
                                    var CPN = (CCoupon)(SI.lstCoupons[iCpn]);
                                    // Each coupon is sent with its own line id, coupon item id,
                                    // coupon id, number and value as text; the flag before the
                                    // value is true only for the first coupon.
                                    _Service.InsUpd_ResLinesLines(_iItemId, SI.iLineId, _iOrderId, SI.iResLineId, 1, CPN.iLineId, CPN.iCouponItemId, (int)CPN.iCouponId, CPN.sCouponNo,
                                        (iCpn == 0), CPN.cValue.ToString());
                                }
                            }
                        }
                    }
                }
            }

            return bRetVal;
        }

    }
}
