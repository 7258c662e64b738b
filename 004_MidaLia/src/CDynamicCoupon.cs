/*
 * Stores, activates and renders dynamic coupons, using the coupon fields inherited from the base
 * class: item, series, coupon and client ids, value, dates and the extras list. Ins and
 * ActivateDynamicCoupon each take one of two routes. When _Service is null, they build SQL text by
 * string substitution and run it through _mdb; otherwise they pass the same fields to the web
 * service. ActivateDynamicCoupon finds the row by iCouponInternalKey, which Ins assigns. sXML and
 * sXML000 both build a near-identical XML document for a coupon: sXML reads everything from a
 * prepared DisplayInfo object, while sXML000 queries _mdb itself for texts, logo settings, names
 * and extra descriptions.
 */
using EldeTro;
using EZdb;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace MidaLia
{
    /// <summary>
    /// Which route Ins and ActivateDynamicCoupon take depends only on which of the two public
    /// fields the caller has set; the class never assigns _mdb or _Service itself.
    /// </summary>
    public class CDynamicCoupon : GalvaRix.Coupon.BCDynamicCoupon
        
    {
        #region Members
        /// <summary>
        /// Runs the SQL route and, in sXML000, every lookup. It must be set before any SQL-route
        /// call or sXML000, since it is used without a null check.
        /// </summary>
        public CMdb _mdb;
        /// <summary>
        /// When non-null, Ins and ActivateDynamicCoupon send their data through this service
        /// instead of _mdb.
        /// </summary>
        public CWebService _Service;
        /// <summary>
        /// Scratch buffer for SQL text, overwritten by every statement the methods build; no method
        /// reads it back across calls.
        /// </summary>
        private string sSQL;
        #endregion

        #region CTOR
        public CDynamicCoupon()
            : base()
        {
            // Replaces whatever the base constructor left with an empty list, so Ins and sXML000
            // can loop over the extras without a null check.
            this.lstCouponExtras  = new List<GalvaRix.Coupon.CDynamicCouponExtra>();
        }
        #endregion

        #region Functions
        /// <summary>
        /// Stores the coupon and its extras and returns the new internal key, or 0 on failure; the
        /// same value is left in iCouponInternalKey. Any exception on either route is caught and
        /// turned into 0.
        /// </summary>
        public Int32 Ins()
        {
            Boolean bOK = true;
            // The key is reset first, so a failure anywhere returns 0, and the service route sends
            // 0 as the key it asks the service to fill in.
            iCouponInternalKey = 0;
            try
            {
                if (_Service == null)
                {
                    // The @sCouponNo and @iCouponInternalKey placeholders are left in place at
                    // this stage. Quoted placeholders such as '@dtValidEnd' become SQL string
                    // literals once they are substituted.
                    sSQL = "INSERT INTO CouponLines (iItemId, iSeriesId, iCouponId, iCouponInternalKey, sCouponNo, iStatus, iClientId, cValue, iGuestClientId, dtValidEnd, dtCreated, iCreatedBy) " +
                            "VALUES(@iItemId, @iSeriesId, @iCouponId, @iCouponInternalKey, '@sCouponNo', @iStatus, @iClientId, @cValue, @iGuestClientId, '@dtValidEnd', '@dtCreated', @iCreatedBy)";

                    // Substitution is plain text replacement, so no placeholder may be a prefix of
                    // another one still present. For example, @iCouponId is not a prefix of
                    // @iCouponInternalKey, because the two differ after '@iCouponI'.
                    sSQL = sSQL.Replace("@iItemId",             this.iCouponItemId.ToString());
                    sSQL = sSQL.Replace("@iSeriesId",           this.iSeriesId.ToString());
                    sSQL = sSQL.Replace("@iCouponId",           this.iCouponId.ToString());
                    sSQL = sSQL.Replace("@iClientId",           this.iClientId.ToString());
                    // Rows written on this route start with status 1.
                    sSQL = sSQL.Replace("@iStatus",             "1");
                    sSQL = sSQL.Replace("@iGuestClientId",      this.iGuestClientId.ToString());
                    // The invariant culture keeps the decimal point as '.', so 12.5 is written as
                    // '12.5' and not '12,5' under a comma culture. The dates likewise use fixed
                    // formats rather than the current culture.
                    sSQL = sSQL.Replace("@cValue",              this.cValue.ToString(CultureInfo.InvariantCulture));
                    sSQL = sSQL.Replace("@dtValidEnd",          this.dtValidEnd.ToString("yyyy-MM-dd"));
                    sSQL = sSQL.Replace("@dtCreated",           this.dtCreated.ToString("yyyy-MM-dd HH:mm:ss"));
                    sSQL = sSQL.Replace("@iCreatedBy",          this.iCreatedBy.ToString());

                    // Keeps the half-filled INSERT while sSQL is reused for the key lookup.
                    String sInsertSQL = sSQL;

                    // The next key is one more than the highest key already stored for this coupon
                    // item; for example, a maximum of 7 gives 8.
                    sSQL = "select max(iCouponInternalKey) from CouponLines where iItemId = @iItemId";
                    sSQL = sSQL.Replace("@iItemId", this.iCouponItemId.ToString());
                    // If the item has no rows, the query yields null or DBNull. Convert.ToInt32
                    // returns 0 for null and throws for DBNull, which the catch turns into 0, so
                    // the first key for an item is 1.
                    try { iCouponInternalKey = Convert.ToInt32(_mdb.ExecuteScaler(sSQL)); }
                    catch { iCouponInternalKey = 0; }

                    iCouponInternalKey++;

                    sSQL = sInsertSQL;
                    // Single quotes in the coupon number are doubled so the value stays inside its
                    // quoted literal; for example, AB'1 becomes AB''1.
                    sSQL = sSQL.Replace("@sCouponNo", this.sCouponNo.ToString().Replace("'", "''"));
                    sSQL = sSQL.Replace("@iCouponInternalKey", this.iCouponInternalKey.ToString());

                    // On failure the key goes back to 0 and no extras are written.
                    bOK = _mdb.ExecuteSQL(sSQL);
                    if (!bOK) iCouponInternalKey = 0;


                    if (bOK)
                    {
                        GalvaRix.Coupon.CDynamicCouponExtra CouponExtra;
                        // Each extra becomes one CouponLinesLines row, keyed by item, internal key
                        // and its list position as iIndex (0, 1, 2, ...). bOK takes each insert's
                        // result in turn, and the key already set is returned whatever those
                        // results are.
                        for (Int32 iExtras = 0; iExtras < lstCouponExtras.Count; iExtras++)
                        {

                            CouponExtra = lstCouponExtras[iExtras];

                            sSQL = "INSERT INTO CouponLinesLines (iItemId, iCouponInternalKey, iIndex, iExtraItemId, iExtraId, iQty, dtUpdate, bIsPackageHeader, bPackageWithLina, bIsPackageLine) " +
                                    "VALUES(@iItemId, @iCouponInternalKey, @iIndex, @iExtraItemId, @iExtraId, @iQty, '@dtUpdate', @bIsPackageHeader, @bPackageWithLina, @bIsPackageLine)";

                            sSQL = sSQL.Replace("@iItemId",           this.iCouponItemId.ToString());
                            sSQL = sSQL.Replace("@iCouponInternalKey", this.iCouponInternalKey.ToString());
                            sSQL = sSQL.Replace("@iIndex", iExtras.ToString());
                            sSQL = sSQL.Replace("@iExtraItemId", CouponExtra.iExtraItemId.ToString());
                            sSQL = sSQL.Replace("@iExtraId", CouponExtra.iExtraId.ToString());
                            sSQL = sSQL.Replace("@iQty", CouponExtra.iQty.ToString());
                            // Each extra row is stamped with the current local time to the minute,
                            // not with dtCreated.
                            sSQL = sSQL.Replace("@dtUpdate", DateTime.Now.ToString("yyyy-MM-dd HH:mm"));
                            // Booleans are written as 1 or 0.
                            sSQL = sSQL.Replace("@bIsPackageHeader", CouponExtra.bIsPackageHeader ? "1" : "0");
                            sSQL = sSQL.Replace("@bPackageWithLina", CouponExtra.bPackageWithLina ? "1" : "0");
                            sSQL = sSQL.Replace("@bIsPackageLine", CouponExtra.bIsPackageLine ? "1" : "0");

                            bOK = _mdb.ExecuteSQL(sSQL);
                        }
                    }
                }
                else
                {
                    // The service receives the key that was reset to 0 at the start, and its
                    // return value becomes the key. Any result of 0 or below counts as failure and
                    // skips the extras.
                    this.iCouponInternalKey = _Service.InsUpdCouponLines(this.iItemId, Convert.ToInt16(this.iSeriesId), this.iCouponId, this.iCouponInternalKey, this.sCouponNo, Convert.ToInt16(0), this.cValue, this.iGuestClientId, this.dtValidEnd, this.dtCreated, this.iCreatedBy);
                    bOK = this.iCouponInternalKey > 0;
                    if (bOK)
                    {
                        GalvaRix.Coupon.CDynamicCouponExtra CouponExtra;
                        for (Int32 iExtras = 0; iExtras < lstCouponExtras.Count; iExtras++)
                        {
                            CouponExtra = lstCouponExtras[iExtras];
                            // The &= keeps bOK false once any extra returns 0 or less, while later
                            // extras are still sent. iIndex and iQty are narrowed with
                            // Convert.ToInt16, which throws for values outside the Int16 range;
                            // that ends in the catch below with key 0.
                            bOK &= _Service.InsUpdCouponLinesLines(this.iCouponItemId, this.iCouponInternalKey, Convert.ToInt16(iExtras), CouponExtra.iExtraItemId, CouponExtra.iExtraId, Convert.ToInt16(CouponExtra.iQty), CouponExtra.bIsPackageHeader, CouponExtra.bPackageWithLina, CouponExtra.bIsPackageLine) > 0;
                        }
                        // Every extra's result is checked here. When any failed, the caller
                        // gets 0 even though the header row was already sent.
                        if (!bOK)
                        {
                            this.iCouponInternalKey = 0;
                        }
                    }
                  
                }
            }
            catch (Exception)
            {
                // Any exception, whether from _mdb, the service or a conversion, yields 0. This
                // catch only clears the key and issues no further statements.
                iCouponInternalKey = 0;
            }

            return iCouponInternalKey;
        }

        /// <summary>
        /// Marks a stored coupon active and ties it to iClientId, using the iCouponInternalKey from
        /// Ins or loaded beforehand. It returns 1 on SQL success, the service's own result on the
        /// service route, and 0 on any exception. iInvoiceInternalKey is only passed on the service
        /// route.
        /// </summary>
        public Int32 ActivateDynamicCoupon(int iInvoiceInternalKey)
        {
            Int32 iResult = 0;

            try
            {
                if (_Service == null)
                {
                    // Sets status 1 together with the client. The row is found by item and
                    // internal key, so a key still at 0 matches only a row stored under key 0.
                    sSQL = "UPDATE CouponLines set iStatus = 1, iClientId = @iClientId WHERE iItemId = @iItemId and iCouponInternalKey = @iCouponInternalKey";

                    sSQL = sSQL.Replace("@iItemId", iCouponItemId.ToString());
                    sSQL = sSQL.Replace("@iCouponInternalKey", iCouponInternalKey.ToString());
                    sSQL = sSQL.Replace("@iClientId", iClientId.ToString());

                    // iResult stays 0 unless ExecuteSQL reports success.
                    if (_mdb.ExecuteSQL(sSQL))
                    {
                        iResult = 1;
                    }
                }
                else
                {
                    // The service result is returned as is, without mapping it to 0 or 1.
                    iResult = _Service.ActivateDynamicCoupon(this.iItemId, this.iCouponInternalKey, this.iClientId, iInvoiceInternalKey);
                }
            }
            catch (Exception)
            {
                iResult = 0;
            }

            return iResult;
        }

        /// <summary>
        /// Builds the coupon XML from the DisplayInfo that the base class prepares for DBInterface.
        /// It returns the XML as a string, with the item's form header markup spliced in right
        /// after the opening root tag.
        /// </summary>
        public string sXML(BCDBInterface DBInterface)
        {
            GalvaRix.Coupon.CDynamicCoupon_DisplayInfo DisplayInfo = this.DisplayInfo(DBInterface);

            XmlDocument xmlDoc = new System.Xml.XmlDocument();
            XmlDeclaration xmldecl = null;
            xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement element1, element, element3;
            XmlText text1;
            XmlElement root = xmlDoc.CreateElement("root");
            // The declaration goes before the root, so OuterXml starts with it and the spliced
            // header lands after it.
            xmlDoc.InsertBefore(xmldecl, xmlDoc.DocumentElement);
            xmlDoc.AppendChild(root);

            Int16 iLang = 0;
            // When a guest client is present, its language sets iLang and it is the one printed as
            // the guest name; otherwise the owning client is used.
            EldeTro.Cache.bxClientLight Client = (DisplayInfo.GuestClient != null) ? DisplayInfo.GuestClient : DisplayInfo.Client;
            iLang = (Int16)Client.eLang;

            String xmlRes = "";
            try
            {
                // The header markup is optional: any failure leaves xmlRes empty and the document
                // is still built.
                xmlRes = DisplayInfo.ItemResFormHeader.sXml();
            }
            catch { }

            // Each text line becomes its own wrapper element with one child, so two opening lines
            // give two OpeningLine elements.
            foreach (String s in DisplayInfo.OpeningLine)
            {
                element1 = xmlDoc.CreateElement("OpeningLine");
                root.AppendChild(element1);
                element = xmlDoc.CreateElement("sOpeningLine");
                text1 = xmlDoc.CreateTextNode(s);
                element.AppendChild(text1);
                element1.AppendChild(element);
            }

            foreach (String s in DisplayInfo.BottomLine)
            {
                element1 = xmlDoc.CreateElement("BottomLine");
                root.AppendChild(element1);
                element = xmlDoc.CreateElement("sBottomLine");
                text1 = xmlDoc.CreateTextNode(s);
                element.AppendChild(text1);
                element1.AppendChild(element);
            }

            foreach (String s in DisplayInfo.BottomLine_2)
            {
                // BottomLine2 wrappers reuse the child name sBottomLine.
                element1 = xmlDoc.CreateElement("BottomLine2");
                root.AppendChild(element1);
                element = xmlDoc.CreateElement("sBottomLine");
                text1 = xmlDoc.CreateTextNode(s);
                element.AppendChild(text1);
                element1.AppendChild(element);
            }
            // Term lines arrive already prepared in DisplayInfo, one wrapper per entry.
            foreach (String s in DisplayInfo.TermLines)
            {
                element1 = xmlDoc.CreateElement("TermLines");
                root.AppendChild(element1);
                element = xmlDoc.CreateElement("sTermLines");
                text1 = xmlDoc.CreateTextNode(s);
                element.AppendChild(text1);
                element1.AppendChild(element);
            }


            Boolean bItemLogo = false;
            Boolean bLogoCenter = false;
            Boolean bHotelHeader_HideItemName = false;
            Boolean bLogoRightTextLeft = false;
            String sLogoPath = "";
            // A null path is treated like an empty one, and any non-empty path marks the item as
            // having a logo.
            sLogoPath = DisplayInfo.Params.sLogoPath;
            if (sLogoPath == null) sLogoPath = "";
            if (sLogoPath.Length > 0) bItemLogo = true;

            // bLogoCenter is never set true, so it is always written as 0.
            bLogoCenter = false;
            bHotelHeader_HideItemName = false;
            bLogoRightTextLeft = false;

            // Only locations "5" and "9" set flags. Any other value, including null, leaves both
            // false, while the raw value is still written to sLogoLocation.
            switch (DisplayInfo.Params.sLogoLocation)
            {
                case "5": bHotelHeader_HideItemName = true; break;
                case "9": bLogoRightTextLeft = true; break;
            }

            // The scalar settings follow the repeated lines as direct children of root, each
            // written as text, with flags as 1 or 0.
            element = xmlDoc.CreateElement("iLang");
            text1 = xmlDoc.CreateTextNode(iLang.ToString());
            element.AppendChild(text1);
            root.AppendChild(element);

            element = xmlDoc.CreateElement("bItemLogo");
            text1 = xmlDoc.CreateTextNode(bItemLogo ? "1" : "0");
            element.AppendChild(text1);
            root.AppendChild(element);

            element = xmlDoc.CreateElement("bLogoRightTextLeft");
            text1 = xmlDoc.CreateTextNode(bLogoRightTextLeft ? "1" : "0");
            element.AppendChild(text1);
            root.AppendChild(element);

            element = xmlDoc.CreateElement("bHotelHeader_HideItemName");
            text1 = xmlDoc.CreateTextNode(bHotelHeader_HideItemName ? "1" : "0");
            element.AppendChild(text1);
            root.AppendChild(element);

            element = xmlDoc.CreateElement("sLogoPath");
            text1 = xmlDoc.CreateTextNode(sLogoPath);
            element.AppendChild(text1);
            root.AppendChild(element);

            element = xmlDoc.CreateElement("bLogoCenter");
            text1 = xmlDoc.CreateTextNode(bLogoCenter ? "1" : "0");
            element.AppendChild(text1);
            root.AppendChild(element);

            element = xmlDoc.CreateElement("sLogoLocation");
            text1 = xmlDoc.CreateTextNode(DisplayInfo.Params.sLogoLocation);
            element.AppendChild(text1);
            root.AppendChild(element);

            // Unlike in sXML000, the width is written whether or not there is a logo.
            element = xmlDoc.CreateElement("iLogoWidth");
            text1 = xmlDoc.CreateTextNode(DisplayInfo.iLogoWidth.ToString());
            element.AppendChild(text1);
            root.AppendChild(element);

            element = xmlDoc.CreateElement("sRptName");
            text1 = xmlDoc.CreateTextNode("Coupon");
            element.AppendChild(text1);
            root.AppendChild(element);

            element = xmlDoc.CreateElement("sCoupnDesc");
            text1 = xmlDoc.CreateTextNode(DisplayInfo.sCoupnDesc);
            element.AppendChild(text1);
            root.AppendChild(element);

            foreach (String s in DisplayInfo.CouponRemark)
            {
                element1 = xmlDoc.CreateElement("CouponRemark");
                root.AppendChild(element1);
                element = xmlDoc.CreateElement("sCouponRemark");
                text1 = xmlDoc.CreateTextNode(s);
                element.AppendChild(text1);
                element1.AppendChild(element);
            }

            // bCouponRemark is always present here, and is 1 when at least one remark line exists.
            element = xmlDoc.CreateElement("bCouponRemark");
            text1 = xmlDoc.CreateTextNode(DisplayInfo.CouponRemark.Count > 0 ? "1" : "0");
            element.AppendChild(text1);
            root.AppendChild(element);

            // CouponNo groups the coupon type id and the coupon number under one element.
            element3 = xmlDoc.CreateElement("CouponNo");
            root.AppendChild(element3);

            element = xmlDoc.CreateElement("iCouponId");
            text1 = xmlDoc.CreateTextNode(this.iCouponId.ToString());
            element.AppendChild(text1);
            element3.AppendChild(element);

            element = xmlDoc.CreateElement("sCouponNo");
            text1 = xmlDoc.CreateTextNode(this.sCouponNo);
            element.AppendChild(text1);
            element3.AppendChild(element);


            element = xmlDoc.CreateElement("bActive");
            text1 = xmlDoc.CreateTextNode(this.bStatus ? "1" : "0");
            element.AppendChild(text1);
            root.AppendChild(element);

            // Short date and time strings follow the current culture, so their format differs from
            // the fixed formats used in the SQL.
            element = xmlDoc.CreateElement("dtValidEnd");
            text1 = xmlDoc.CreateTextNode(this.dtValidEnd.ToShortDateString());
            element.AppendChild(text1);
            root.AppendChild(element);

            element = xmlDoc.CreateElement("iGuestClientId");
            text1 = xmlDoc.CreateTextNode(this.iGuestClientId.ToString());
            element.AppendChild(text1);
            root.AppendChild(element);


            // Name elements are added only when the matching id is above 0.
            if (iGuestClientId > 0)
            {
                element = xmlDoc.CreateElement("sGuestClientName");
                // Uses Client, which is the guest whenever DisplayInfo has one.
                text1 = xmlDoc.CreateTextNode(Client.sFullName);
                element.AppendChild(text1);
                root.AppendChild(element);
            }

          
            element = xmlDoc.CreateElement("iClientId");
            text1 = xmlDoc.CreateTextNode(this.iClientId.ToString());
            element.AppendChild(text1);
            root.AppendChild(element);
           

            if (iClientId > 0)
            {
                element = xmlDoc.CreateElement("sClientName");
                // Takes the name from DisplayInfo.Client directly, not from the guest-preferring
                // choice above.
                text1 = xmlDoc.CreateTextNode(DisplayInfo.Client.sFullName);
                element.AppendChild(text1);
                root.AppendChild(element);
            }

            element = xmlDoc.CreateElement("sdtCreated");
            text1 = xmlDoc.CreateTextNode(this.dtCreated.ToShortDateString() + " " + this.dtCreated.ToShortTimeString());
            element.AppendChild(text1);
            root.AppendChild(element);

            element = xmlDoc.CreateElement("sdtNow");
            text1 = xmlDoc.CreateTextNode(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString());
            element.AppendChild(text1);
            root.AppendChild(element);

            element = xmlDoc.CreateElement("iClerkId");
            text1 = xmlDoc.CreateTextNode(this.iCreatedBy.ToString());
            element.AppendChild(text1);
            root.AppendChild(element);

            // sClerkName needs both a positive creator id and a non-null name.
            if (iCreatedBy > 0)
            {
              
                if (DisplayInfo.sClerkName != null)
                {
                    element = xmlDoc.CreateElement("sClerkName");
                    text1 = xmlDoc.CreateTextNode(DisplayInfo.sClerkName);
                    element.AppendChild(text1);
                    root.AppendChild(element);
                }
            }

            // Extras come from DisplayInfo with their names already resolved, not from
            // lstCouponExtras.
            foreach(GalvaRix.Coupon.CDynamicCouponExtra_Plus Extra in DisplayInfo.Extras)
            {
                element1 = xmlDoc.CreateElement("Extra");
                root.AppendChild(element1);
                element = xmlDoc.CreateElement("sExtra");
                text1 = xmlDoc.CreateTextNode(Extra.sExtraName);
                element.AppendChild(text1);
                element1.AppendChild(element);

                element = xmlDoc.CreateElement("iQty");
                text1 = xmlDoc.CreateTextNode(Extra.iQty.ToString());
                element.AppendChild(text1);
                element1.AppendChild(element);


                element = xmlDoc.CreateElement("bIsPackageHeader");
                text1 = xmlDoc.CreateTextNode(Extra.bIsPackageHeader ? "1" : "0");
                element.AppendChild(text1);
                element1.AppendChild(element);

                element = xmlDoc.CreateElement("bPackageWithLina");
                text1 = xmlDoc.CreateTextNode(Extra.bPackageWithLina ? "1" : "0");
                element.AppendChild(text1);
                element1.AppendChild(element);

                element = xmlDoc.CreateElement("bIsPackageLine");
                text1 = xmlDoc.CreateTextNode(Extra.bIsPackageLine ? "1" : "0");
                element.AppendChild(text1);
                element1.AppendChild(element);

            }

            // Splices the header in as raw markup. OuterXml always contains '<root>' here because
            // root has children, and text nodes escape '<', so only the real opening tag matches.
            // With an empty xmlRes the output is unchanged.
            return xmlDoc.OuterXml.Replace("<root>", "<root>" + xmlRes);
        }

        /// <summary>
        /// Builds the same kind of coupon XML as sXML, but looks every value up through _mdb: the
        /// item, the client, texts, logo settings, coupon type, remark, clerk and extra
        /// descriptions. Some elements appear under different conditions: iLogoWidth only with a
        /// logo, and CouponRemark and bCouponRemark only with a remark.
        /// </summary>
        public String sXML000()
        {
            // Wraps _mdb for the lookups below, so _mdb must already be set.
            EldeTro.BCDBInterface DBInterface = new EZdb.CDBInterface(_mdb);
            XmlDocument xmlDoc = new System.Xml.XmlDocument();
            XmlDeclaration xmldecl = null;
            xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement element1, element, element3;
            XmlText text1;
            XmlElement root = xmlDoc.CreateElement("root");
            xmlDoc.InsertBefore(xmldecl, xmlDoc.DocumentElement);
            xmlDoc.AppendChild(root);


            Int16 iLang = 0;
            EldeTro.Cache.bxItemx Item = DBInterface.Item(this.iCouponItemId);
            // The client is looked up under the item's parent and prefers the guest id when it is
            // above 0; its language decides which parameter texts are read.
            EldeTro.Cache.bxClientLight Client = DBInterface.ClientLight(Item.iParentItemId, iGuestClientId > 0 ? iGuestClientId : iClientId);
            iLang = (Int16)Client.eLang;
            
            
            String xmlRes = "";
            // The device id stays 0 for both the form header and the confirmation parameters.
            Int16 iDvcId = 0;
            try
            {
                GalvaRix.CItemResFormHeader ItemResFormHeader = new GalvaRix.CItemResFormHeader(DBInterface);
                ItemResFormHeader.LoadFromDB(this.iCouponItemId, iLang, iDvcId);
                xmlRes = ItemResFormHeader.sXml();
                
            }
            catch { }

            // Line texts split on both newlines and '~', because newlines are first turned into
            // '~'. For example, 'A\nB~C' gives A, B and C; a missing parameter gives one empty
            // line; and a CR before an LF stays at the end of its line.
            String BottomLines = DBInterface.GetParamLong(this.iCouponItemId, iLang, "DynamicCoupons_OpeningLine");
            if (BottomLines == null) BottomLines = "";
            BottomLines = BottomLines.Replace("\n", "~");
            String[] SplittedBottomLines = BottomLines.Split(Convert.ToChar("~"));

            for (Int32 iBottomLine = 0; iBottomLine < SplittedBottomLines.Length; iBottomLine++)
            {
                element1 = xmlDoc.CreateElement("OpeningLine");
                root.AppendChild(element1);
                element = xmlDoc.CreateElement("sOpeningLine");
                text1 = xmlDoc.CreateTextNode(SplittedBottomLines[iBottomLine]);
                element.AppendChild(text1);
                element1.AppendChild(element);
            }


            // BottomLines and SplittedBottomLines are reused for every text read in this method.
            BottomLines = DBInterface.GetParamLong(this.iCouponItemId, iLang, "DynamicCoupons_BottomLine");
            if (BottomLines == null) BottomLines = "";
            BottomLines = BottomLines.Replace("\n", "~");
            SplittedBottomLines = BottomLines.Split(Convert.ToChar("~"));

            for (Int32 iBottomLine = 0; iBottomLine < SplittedBottomLines.Length; iBottomLine++)
            {
                element1 = xmlDoc.CreateElement("BottomLine");
                root.AppendChild(element1);
                element = xmlDoc.CreateElement("sBottomLine");
                text1 = xmlDoc.CreateTextNode(SplittedBottomLines[iBottomLine]);
                element.AppendChild(text1);
                element1.AppendChild(element);
            }



            BottomLines = DBInterface.GetParamLong(this.iCouponItemId, iLang, "DynamicCoupons_BottomLine2");
            if (BottomLines == null) BottomLines = "";
            BottomLines = BottomLines.Replace("\n", "~");
            SplittedBottomLines = BottomLines.Split(Convert.ToChar("~"));

            for (Int32 iBottomLine = 0; iBottomLine < SplittedBottomLines.Length; iBottomLine++)
            {
                element1 = xmlDoc.CreateElement("BottomLine2");
                root.AppendChild(element1);
                element = xmlDoc.CreateElement("sBottomLine");
                text1 = xmlDoc.CreateTextNode(SplittedBottomLines[iBottomLine]);
                element.AppendChild(text1);
                element1.AppendChild(element);
            }

            // Which term keys are read depends on the language: 0 reads _0 to _9, 1 reads _10 to
            // _14, and any other language writes no term lines.
            if (iLang == 0)
            {
                for (Int32 iTerm = 0; iTerm < 10; iTerm++)
                {
                    BottomLines = DBInterface.GetParamLong(this.iCouponItemId, iLang, "DynamicCoupons_sTermLines_" + iTerm.ToString());
                    // For language 0, missing or empty terms are skipped. Each '<br/>' or '<br />'
                    // becomes a newline, and one pass collapses pairs of newlines, so
                    // 'a<br/><br/>b' becomes 'a\nb' while three in a row leave two.
                    if (BottomLines != null && BottomLines.Length > 0)
                    {
                        BottomLines = BottomLines.Replace("<br/>", "\n");
                        BottomLines = BottomLines.Replace("<br />", "\n");
                        BottomLines = BottomLines.Replace("\n\n", "\n");
                        element1 = xmlDoc.CreateElement("TermLines");
                        root.AppendChild(element1);
                        element = xmlDoc.CreateElement("sTermLines");
                        text1 = xmlDoc.CreateTextNode(BottomLines);
                        element.AppendChild(text1);
                        element1.AppendChild(element);
                    }
                }
            }
            else if (iLang == 1)
            {
                // For language 1, a TermLines element is added for each of the five keys even when
                // the parameter is missing or empty, and no <br/> conversion is done.
                for (Int32 iTerm = 10; iTerm < 15; iTerm++)
                {
                    element1 = xmlDoc.CreateElement("TermLines");
                    root.AppendChild(element1);
                    BottomLines = DBInterface.GetParamLong(this.iCouponItemId, iLang, "DynamicCoupons_sTermLines_" + iTerm.ToString());
                    element = xmlDoc.CreateElement("sTermLines");
                    text1 = xmlDoc.CreateTextNode(BottomLines);
                    element.AppendChild(text1);
                    element1.AppendChild(element);
                }
            }


            bool bItemLogo = false;
            bool bLogoCenter = false;
            bool bHotelHeader_HideItemName = false;
            bool bLogoRightTextLeft = false;
            String sLogoPath = "";

            // A new CDBInterface over the same _mdb fills the logo parameters for Item.
            GalvaRix.ResConfirmationParams Params = new GalvaRix.ResConfirmationParams();
            Params.Fill(new EZdb.CDBInterface(_mdb), Item.iItemId, iDvcId);

            sLogoPath = Params.sLogoPath;
            if (sLogoPath == null) sLogoPath = "";
            if (sLogoPath.Length > 0) bItemLogo = true;


            bLogoCenter = false;
            bHotelHeader_HideItemName = false;
            bLogoRightTextLeft = false;

            switch (Params.sLogoLocation)
            {
                case "5": bHotelHeader_HideItemName = true; break;
                case "9": bLogoRightTextLeft = true; break;
            }

            element = xmlDoc.CreateElement("iLang");
            text1 = xmlDoc.CreateTextNode(iLang.ToString());
            element.AppendChild(text1);
            root.AppendChild(element);

            element = xmlDoc.CreateElement("bItemLogo");
            text1 = xmlDoc.CreateTextNode(bItemLogo ? "1" : "0");
            element.AppendChild(text1);
            root.AppendChild(element);

            element = xmlDoc.CreateElement("bLogoRightTextLeft");
            text1 = xmlDoc.CreateTextNode(bLogoRightTextLeft ? "1" : "0");
            element.AppendChild(text1);
            root.AppendChild(element);

            element = xmlDoc.CreateElement("bHotelHeader_HideItemName");
            text1 = xmlDoc.CreateTextNode(bHotelHeader_HideItemName ? "1" : "0");
            element.AppendChild(text1);
            root.AppendChild(element);

            element = xmlDoc.CreateElement("sLogoPath");
            text1 = xmlDoc.CreateTextNode(sLogoPath);
            element.AppendChild(text1);
            root.AppendChild(element);

            element = xmlDoc.CreateElement("bLogoCenter");
            text1 = xmlDoc.CreateTextNode(bLogoCenter ? "1" : "0");
            element.AppendChild(text1);
            root.AppendChild(element);

            element = xmlDoc.CreateElement("sLogoLocation");
            text1 = xmlDoc.CreateTextNode(Params.sLogoLocation);
            element.AppendChild(text1);
            root.AppendChild(element);

            // The width is written only with a logo. It defaults to 100 when the parameter is
            // missing, unreadable or 0.
            if (bItemLogo)
            {
                Int32 iLogoWidth = 100;
                try { iLogoWidth = Convert.ToInt32(_mdb.GetParam(Item.iItemId, "iLogoWidth")); }
                catch { }
                if (iLogoWidth == 0) iLogoWidth = 100;

                element = xmlDoc.CreateElement("iLogoWidth");
                text1 = xmlDoc.CreateTextNode(iLogoWidth.ToString());
                element.AppendChild(text1);
                root.AppendChild(element);
            }

            element = xmlDoc.CreateElement("sRptName");
            text1 = xmlDoc.CreateTextNode("Coupon");
            element.AppendChild(text1);
            root.AppendChild(element);

            // The coupon type description is keyed by coupon item and coupon id.
            String sCoupnDesc = DBInterface.CouponType(this.iCouponItemId, this.iCouponId).sDesc;
            element = xmlDoc.CreateElement("sCoupnDesc");
            text1 = xmlDoc.CreateTextNode(sCoupnDesc);
            element.AppendChild(text1);
            root.AppendChild(element);

            // Loads the remark stored for this coupon type as a dynamic-line text. When it is
            // empty, neither CouponRemark nor bCouponRemark is written.
            GalvaRix.CtblRemarkLine DynamicLine = new GalvaRix.CtblRemarkLine(DBInterface);
            DynamicLine.iItemId = this.iCouponItemId;
            DynamicLine.etblTextRefType = EldeTro.etblTextRefType_t.eDynamicLine;
            DynamicLine.iRefId = this.iCouponId;
            DynamicLine.LoadFromDB();
            if (!String.IsNullOrEmpty(DynamicLine.sRemark))
            {
                BottomLines = DynamicLine.sRemark;
                if (BottomLines == null) BottomLines = "";
                BottomLines = BottomLines.Replace("\n", "~");
                SplittedBottomLines = BottomLines.Split(Convert.ToChar("~"));
                for (int iCouponRemark = 0; iCouponRemark < SplittedBottomLines.Length; iCouponRemark++)
                {
                    element1 = xmlDoc.CreateElement("CouponRemark");
                    root.AppendChild(element1);
                    element = xmlDoc.CreateElement("sCouponRemark");
                    text1 = xmlDoc.CreateTextNode(SplittedBottomLines[iCouponRemark]);
                    element.AppendChild(text1);
                    element1.AppendChild(element);
                }

                element = xmlDoc.CreateElement("bCouponRemark");
                text1 = xmlDoc.CreateTextNode("1");
                element.AppendChild(text1);
                root.AppendChild(element);
            }

            element3 = xmlDoc.CreateElement("CouponNo");
            root.AppendChild(element3);

            element = xmlDoc.CreateElement("iCouponId");
            text1 = xmlDoc.CreateTextNode(this.iCouponId.ToString());
            element.AppendChild(text1);
            element3.AppendChild(element);

            element = xmlDoc.CreateElement("sCouponNo");
            text1 = xmlDoc.CreateTextNode(this.sCouponNo);
            element.AppendChild(text1);
            element3.AppendChild(element);


            element = xmlDoc.CreateElement("bActive");
            text1 = xmlDoc.CreateTextNode(this.bStatus ? "1" : "0");
            element.AppendChild(text1);
            root.AppendChild(element);

            element = xmlDoc.CreateElement("dtValidEnd");
            text1 = xmlDoc.CreateTextNode(this.dtValidEnd.ToShortDateString());
            element.AppendChild(text1);
            root.AppendChild(element);

            element = xmlDoc.CreateElement("iGuestClientId");
            text1 = xmlDoc.CreateTextNode(this.iGuestClientId.ToString());
            element.AppendChild(text1);
            root.AppendChild(element);


            if (iGuestClientId > 0)
            {
                element = xmlDoc.CreateElement("sGuestClientName");
                text1 = xmlDoc.CreateTextNode(Client.sFullName);
                element.AppendChild(text1);
                root.AppendChild(element);
            }


            element = xmlDoc.CreateElement("iClientId");
            text1 = xmlDoc.CreateTextNode(this.iClientId.ToString());
            element.AppendChild(text1);
            root.AppendChild(element);
           

            // The client name is looked up again by iClientId, separately from the
            // guest-preferring Client above.
            if (iClientId > 0)
            {
                EldeTro.Cache.bxClientLight DynamicCouponLicensee = DBInterface.ClientLight(Item.iParentItemId, iClientId);
                element = xmlDoc.CreateElement("sClientName");
                text1 = xmlDoc.CreateTextNode(DynamicCouponLicensee.sFullName);
                element.AppendChild(text1);
                root.AppendChild(element);
            }

            element = xmlDoc.CreateElement("sdtCreated");
            text1 = xmlDoc.CreateTextNode(this.dtCreated.ToShortDateString() + " " + this.dtCreated.ToShortTimeString());
            element.AppendChild(text1);
            root.AppendChild(element);

            element = xmlDoc.CreateElement("sdtNow");
            text1 = xmlDoc.CreateTextNode(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString());
            element.AppendChild(text1);
            root.AppendChild(element);

            element = xmlDoc.CreateElement("iClerkId");
            text1 = xmlDoc.CreateTextNode(this.iCreatedBy.ToString());
            element.AppendChild(text1);
            root.AppendChild(element);

            if (iCreatedBy > 0)
            {
                // The clerk is looked up under Item.iRealParentItemId, a different parent id from
                // the one used for clients.
                String sClerkName = DBInterface.Users(Item.iRealParentItemId, iCreatedBy).sFullName;
                if (sClerkName != null)
                {
                    element = xmlDoc.CreateElement("sClerkName");
                    text1 = xmlDoc.CreateTextNode(sClerkName);
                    element.AppendChild(text1);
                    root.AppendChild(element);
                }
            }

            // Extras come from lstCouponExtras, with each description looked up per extra. When no
            // price list entry exists, the name becomes 'unknown' and the quantity 0, so a stored
            // quantity of 3 prints as 0.
            for (Int32 iExtras = 0; iExtras < lstCouponExtras.Count; iExtras++)
            {
                element1 = xmlDoc.CreateElement("Extra");
                root.AppendChild(element1);
                GalvaRix.Coupon.CDynamicCouponExtra CouponExtra = lstCouponExtras[iExtras];
                EldeTro.Cache.bxItemExtrasPriceList ItemExtrasPriceList = DBInterface.ItemExtrasPriceList(CouponExtra.iExtraItemId, (int)CouponExtra.iExtraId);
                String sExtraName = ItemExtrasPriceList == null ? "unknown" : ItemExtrasPriceList.sDesc;
                Int32 iQty = ItemExtrasPriceList == null ? 0 : CouponExtra.iQty;

                element = xmlDoc.CreateElement("sExtra");
                text1 = xmlDoc.CreateTextNode(sExtraName);
                element.AppendChild(text1);
                element1.AppendChild(element);

                element = xmlDoc.CreateElement("iQty");
                text1 = xmlDoc.CreateTextNode(iQty.ToString());
                element.AppendChild(text1);
                element1.AppendChild(element);


                element = xmlDoc.CreateElement("bIsPackageHeader");
                text1 = xmlDoc.CreateTextNode(CouponExtra.bIsPackageHeader ? "1" : "0");
                element.AppendChild(text1);
                element1.AppendChild(element);

                element = xmlDoc.CreateElement("bPackageWithLina");
                text1 = xmlDoc.CreateTextNode(CouponExtra.bPackageWithLina ? "1" : "0");
                element.AppendChild(text1);
                element1.AppendChild(element);

                element = xmlDoc.CreateElement("bIsPackageLine");
                text1 = xmlDoc.CreateTextNode(CouponExtra.bIsPackageLine ? "1" : "0");
                element.AppendChild(text1);
                element1.AppendChild(element);

            }

            // Splices in the form header the same way as sXML does.
            return xmlDoc.OuterXml.Replace("<root>", "<root>" + xmlRes);
            
        }

        #endregion
    }
}
