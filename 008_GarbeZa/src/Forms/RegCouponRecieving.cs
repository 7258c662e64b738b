/*
 * Registers received coupons from rows of an HTML form shown in the embedded browser. LoadGui
 * hands the Coupons list to the base class. btUpdate walks the page's rows by index, builds a
 * coupon line for each checked row not yet received, and picks a redemption path from the company
 * code that CouponToCompany returns: an external benefit service for codes 10, 11 and 12, or an
 * in-house database lookup and web-service insert otherwise. The single flag bUpdate gates each
 * next row, records the outcome of redemption, and decides whether the dialog closes with OK.
 */
namespace GarbeZa.Forms
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;

    using GalvaRix.Coupon;

    using EldeTro;

    using EZdb;

    using EZMisc;

    using CalvoNix;

    using TorteLin.External.Services.Dts;

    using Item = TorteLin.External.Services.Dts.Item;
    using Result = TorteLin.External.Services.Dts.Result;

    /// <summary>Registeration coupon recieving</summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
    public class RegCouponRecieving : CouponRecieving
    {
        /// <summary>Initializes a new instance of the <see cref="RegCouponRecieving"/> class.</summary>
        public RegCouponRecieving(CInfoToken a_Token, CMdb a_mdb, short a_iItemId)
            : base(a_Token, a_mdb, a_iItemId, 0, 0)
        {
        }

        /// <summary>Loads GUI</summary>
        protected override void LoadGui()
        {
            // btUpdate indexes this same Coupons list with the row number it reads from element
            // ids, so the list positions must line up with the page rows.
            this.LoadCoupons(this.Coupons);
        }

        /// <summary>Updates the button event.</summary>
        protected override void btUpdate()
        {
            // Starts true so that the first eligible row is processed. After that it holds the
            // outcome of the last redemption, and a false value makes every later row skip its
            // redemption.
            bool bUpdate = true;
            var lblRemark = this.Browser.Document.GetElementById("lblRemark");
            // Clears the message from an earlier click before any new failure text is written.
            lblRemark.InnerHtml = string.Empty;

            // One line object is reused for every row and cleared before each use.
            var line = new CCouponRecievingLine();

            // check if there are lines
            var elem = this.Browser.Document.GetElementById(string.Format("tbsLineType;{0}", 0));
            // Collects the coupon values returned by successful Multipass redemptions and passes
            // them to each later Multipass call during this click.
            var comapnies = new List<string>();
            // Despite its name, this is the row index used in every element id, such as bActive;2.
            var qty = 0;
            // With rows 0 to n-1 present, the lookup at index n returns null, qty becomes n+1 and
            // the loop ends.
            while (elem != null)
            {
                elem = this.Browser.Document.GetElementById(string.Format("tbsLineType;{0}", qty));
                if (elem != null)
                {
                    elem = this.Browser.Document.GetElementById(string.Format("bActive;{0}", qty));
                    // Compares the attribute against the string that true.ToString() produces, so
                    // only checked rows are handled.
                    if (elem.GetAttribute("checked") == true.ToString())
                    {
                        // Rows whose checkbox carries a received marker of True are skipped, so a
                        // coupon is not redeemed twice.
                        if (elem.GetAttribute("bCouponRecieved") != true.ToString())
                        {
                            line.Clear();
                            line.iItemId = this._iItemId;
                            // Fetches the line-type element again, because elem was pointed at the
                            // checkbox above.
                            elem = this.Browser.Document.GetElementById(string.Format("tbsLineType;{0}", qty));
                            line.iLineId = Convert.ToInt32(elem.GetAttribute("iLineId"));
                            line.iLineCounter = Convert.ToInt16(elem.GetAttribute("iLineCounter"));
                            elem = this.Browser.Document.GetElementById(string.Format("ddliCouponId;{0}", qty));

                            short iCouponId = 0;
                            var couponItem = (short)0;
                            // The dropdown value packs two ids joined by a tilde. For example,
                            // "5~12" gives coupon item 5 and coupon 12.
                            var sCouponIds = elem.GetAttribute("value").Split(Convert.ToChar("~"));
                            try
                            {
                                couponItem = Convert.ToInt16(sCouponIds[0]);
                                iCouponId = Convert.ToInt16(sCouponIds[1]);
                            }
                            catch
                            {
                                // Any parse failure resets both ids to 0, including a value with
                                // no tilde, which fails on the missing second part. This happens
                                // even when the first part parsed.
                                couponItem = 0;
                                iCouponId = 0;
                            }

                            line.iCouponItemId = couponItem;
                            line.iCouponId = iCouponId;
                            elem = this.Browser.Document.GetElementById(string.Format("tbsCouponNo;{0}", qty));
                            line.sCouponNo = elem.GetAttribute("value");
                            // The param attribute is forwarded unchanged to the UseBenefits calls
                            // below.
                            line.CouponParam = elem.GetAttribute("param");

                            if (bUpdate)
                            {
                                line.iUpdateBy = this._Token.iCurrUserId;
                                // Set false before redemption, so only an explicit success below
                                // turns it back on.
                                bUpdate = false;

                                var com = 0;
                                try
                                {
                                    com = this.CouponToCompany(line.iCouponId);
                                }
                                catch
                                {
                                    // When the company lookup throws, com stays 0, so the line
                                    // goes to the in-house branch below with the flag still
                                    // false.
                                    bUpdate = false;
                                }

                                // The company code picks the redemption path, and any other code,
                                // including 0, uses the in-house voucher table.
                                switch (com)
                                {
                                    case 10:
                                        if (!string.IsNullOrEmpty(this.DtsTermId))
                                        {
                                            try
                                            {
                                                // The reference is a prefix of 1 or 2, followed by
                                                // the line counter and then the line id. For
                                                // example, Res0_Extra1 = 0, counter 3 and id 45 give
                                                // "1345".
                                                var result = new SelectDtsCoupon().UseBenefits(this.DtsTermId, string.Format("{0}{1}{2}", line.Res0_Extra1 == 0 ? "1" : "2", line.iLineCounter, line.iLineId), line.CouponParam, null);
                                                // A result code of "0" is the only success value.
                                                bUpdate = result.ResultCode == "0";
                                                if (!bUpdate)
                                                {
                                                    CLogger.LogErr(string.Format("CouponRecieving.bt_Click UseBenefits failed : {0}, {1}, {2}", result.ResultFriendlyMessage, result.ResultCode, result.ResultMessage));
                                                    lblRemark.InnerHtml = $"{"מימוש שובר נכשל"}: {result.ResultFriendlyMessage} ({result.ResultCode})";
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                CLogger.LogErr(string.Format("CouponRecieving.bt_Click UseBenefits failed unexpected: {0}", ex.Message));
                                                // When the call throws, the flag stays false, so
                                                // this row is not marked and later rows are skipped.
                                                lblRemark.InnerHtml = $"{"מימוש שובר נכשל"}";
                                            }
                                        }
                                        else
                                        {
                                            // With no terminal id configured, the service is not
                                            // called and the row is still treated as redeemed.
                                            bUpdate = true;
                                        }

                                        break;
                                    case 11:
                                        if (!string.IsNullOrEmpty(this.IcmegaTermId))
                                        {
                                            try
                                            {
                                                var result = new SelectIcmegaCoupon().UseBenefits(this.IcmegaTermId, string.Format("{0}{1}{2}", line.Res0_Extra1 == 0 ? "1" : "2", line.iLineCounter, line.iLineId), line.CouponParam, null);
                                                bUpdate = result.ResultCode == "0";
                                                if (!bUpdate)
                                                {
                                                    CLogger.LogErr(string.Format("CouponRecieving.bt_Click UseBenefits failed : {0}, {1}, {2}", result.ResultFriendlyMessage, result.ResultCode, result.ResultMessage));
                                                    lblRemark.InnerHtml = $"{"מימוש שובר נכשל"}: {result.ResultFriendlyMessage} ({result.ResultCode})";
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                CLogger.LogErr(string.Format("CouponRecieving.bt_Click UseBenefits failed unexpected: {0}", ex.Message));
                                                lblRemark.InnerHtml = $"{"מימוש שובר נכשל"}";
                                            }
                                        }
                                        else
                                        {
                                            // As in the code-10 branch, a missing terminal id
                                            // counts as success without contacting the service.
                                            bUpdate = true;
                                        }

                                        break;
                                    case 12:
                                        if (!string.IsNullOrEmpty(this.MultipassOrgId)
                                            && !string.IsNullOrEmpty(this.MultipassUser)
                                            && !string.IsNullOrEmpty(this.MultipassPass)
                                            && !string.IsNullOrEmpty(this.MultipassPosId))
                                        {
                                            try
                                            {
                                                // Unlike the branches for codes 10 and 11, this call
                                                // passes the coupon number and the values already
                                                // redeemed in this click.
                                                var result = new SelectMultiPassCoupon(this._mdb, this._Token, string.Empty).UseBenefits(this.IcmegaTermId, line.sCouponNo, line.CouponParam, comapnies);
                                                bUpdate = result.ResultCode == "0";
                                                if (bUpdate)
                                                {
                                                    comapnies.Add(result.Coupon);
                                                }
                                                else
                                                {
                                                    CLogger.LogErr(string.Format("CouponRecieving.bt_Click UseBenefits failed : {0}, {1}, {2}", result.ResultFriendlyMessage, result.ResultCode, result.ResultMessage));
                                                    lblRemark.InnerHtml = $"{"מימוש שובר נכשל"}: {result.ResultFriendlyMessage} ({result.ResultCode})";
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                CLogger.LogErr(string.Format("CouponRecieving.bt_Click UseBenefits failed unexpected: {0}", ex.Message));
                                                lblRemark.InnerHtml = $"{"מימוש שובר נכשל"}";
                                            }
                                        }

                                        // When any of the four Multipass settings is empty,
                                        // nothing sets the flag, so it stays false and the row is
                                        // not marked.
                                        break;
                                    default:
                                        // An in-house voucher is looked up by its number. It is
                                        // written only if ValidMidaLiaCoupon accepts its internal
                                        // key.
                                        var ds = ((BCDBInterface)this._Data).dsCouponLines(this._Token.iItemId, line.sCouponNo);
                                        // Takes the first row of the first table, so the lookup
                                        // must return at least one row for this coupon number.
                                        var coupon = int.Parse(ds.Tables[0].Rows[0]["iCouponInternalKey"].ToString());
                                        if (this.ValidMidaLiaCoupon(this._Token.iItemId, coupon))
                                        {
                                            var ws = new CWebService(this._Token);
                                            // A positive return value from InsUpdCouponLines
                                            // counts as a successful write.
                                            bUpdate = ws.InsUpdCouponLines(line.iItemId, -1, -1, coupon, string.Empty, 99, 0, 0, Convert.ToDateTime("2001-01-01"), Convert.ToDateTime("2001-01-01"), 0, true) > 0;
                                            // Replication starts on another thread after each
                                            // write attempt, whatever the result was.
                                            CDoRepl.ReplOnDiferentThread(this._Token);
                                        }

                                        break;
                                }

                                // On success, the row's three inputs are disabled so the same
                                // coupon cannot be edited or submitted again.
                                if (bUpdate)
                                {
                                    elem = this.Browser.Document.GetElementById(string.Format("bActive;{0}", qty));
                                    elem.SetAttribute("disabled", "disabled");
                                    elem = this.Browser.Document.GetElementById(string.Format("ddliCouponId;{0}", qty));
                                    elem.SetAttribute("disabled", "disabled");
                                    elem = this.Browser.Document.GetElementById(string.Format("tbsCouponNo;{0}", qty));
                                    elem.SetAttribute("disabled", "disabled");

                                    // Keeps the in-memory Coupons entry in step with the page, so
                                    // the row is known as received.
                                    this.Coupons[qty].bCouponRecieved = true;
                                    this.Coupons[qty].iCouponId = line.iCouponId;
                                    this.Coupons[qty].sCouponNo = line.sCouponNo;
                                }
                            }
                        }
                    }
                }

                // The index advances even for rows that were skipped or had no line-type element.
                // The null check in the loop condition is what ends it.
                qty++;
            }

            // Reflects only the last row processed. If no row was eligible, it is still the
            // initial true, and the dialog closes with OK.
            if (bUpdate)
            {
                this.DialogResult = DialogResult.OK;
            }
        }
    }
}
