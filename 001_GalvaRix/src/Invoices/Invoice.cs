/*
 * Builds a flat XML description of one stored invoice and returns it as a string. xmlInvoice
 * clears the cached item, country currency and three data tables. It then reads the header, line
 * and tender tables through lazy getters, which take them from dsPreLoad when that set is given
 * and from _DBInterface otherwise. It writes business and client details, dates, totals, a logo
 * reference and exchange rates, then the invoice lines (after DepositReduction merges deposit
 * rows) and the tender lines, mostly under one Invoice element with many header facts directly
 * under root. Any exception stops the build, logs the partial document and yields an empty string,
 * and because the fields it changes belong to the instance, overlapping calls on one object would
 * share them.
 */
using System;
using System.Collections.Generic;
using System.Data;

using System.Net;
using System.Net.Sockets;
using System.Xml;
using System.IO;

using System.Data.SqlClient;
using EldeTro;
using EldeTro.Cache;

namespace GalvaRix.Invoices
{
    /// <summary>
    /// Each instance holds one item id, invoice key and language plus the caches below. xmlInvoice
    /// and Get overwrite the key fields on every call, so a build depends on the last call's
    /// arguments and on dsPreLoad, which only its setter changes.
    /// </summary>
    public class Invoice : BBCInvoice
    {
        /// <summary>
        /// Base address for the web logo lookup, read once from the Images.Url app setting, with a
        /// fixed default when the key is missing. The item id and "/Logo.png" or "/Logo.jpg" are
        /// appended with no separator of their own, so the base has to end with a slash.
        /// </summary>
        private static readonly string sImagesUrl = System.Configuration.ConfigurationManager.AppSettings["Images.Url"] ?? "https://images.example/Images/";
        /// <summary>
        /// Source of items, parameters, translations, currency symbols and, when nothing is
        /// preloaded, the three invoice tables.
        /// </summary>
        BCDBInterface _DBInterface;
        /// <summary>
        /// Output language. The constructor sets it, and xmlInvoice replaces it with the client's
        /// language before any text is chosen; the new value stays in place for later calls too.
        /// </summary>
        short _iLang;
        /// <summary>
        /// Item whose invoice is built; set by Get and xmlInvoice and used for most parameter
        /// lookups, for the cached item and for the database table queries.
        /// </summary>
        short _iItemId;

        /// <summary>
        /// Cached item for _iItemId; null means the next read of _I fetches it.
        /// </summary>
        bxItemx __I = null;

        /// <summary>
        /// Cached tables; null means the matching getter loads them again from dsPreLoad or from
        /// the database on its next read.
        /// </summary>
        DataTable __tblHeader = null;
        DataTable __tblLines = null;
        DataTable __tblTender = null;


        /// <summary>
        /// Only stores the data interface and the starting language; nothing is read from the
        /// database until xmlInvoice or one of the getters runs.
        /// </summary>
        public Invoice(BCDBInterface DBInterface, short iLang)
        {
            _DBInterface = DBInterface;
            _iLang = iLang;
        }

        /// <summary>
        /// -1 marks the value as not yet read and 0 marks a read that failed.
        /// </summary>
        short __iCountryCurrency = -1;

        /// <summary>
        /// The country currency is read once from the invoice item's parameters and then kept. A
        /// failed read stores 0, so it is not retried until xmlInvoice sets the item again.
        /// </summary>
        short _iCountryCurrency
        {
            get
            {
                if (__iCountryCurrency == -1)
                {
                    try
                    {
                        // Reading _I.iInvoiceItemId fetches the item for the current _iItemId
                        // first if it is not cached yet. A value that Convert.ToInt16 rejects
                        // throws and lands in the catch below.
                        __iCountryCurrency = Convert.ToInt16(_DBInterface.GetParam(_I.iInvoiceItemId, "iCountryCurrency"));
                    }
                    catch
                    {
                        __iCountryCurrency = 0;
                    }
                }
                return __iCountryCurrency;
            }
        }

        DataSet __dsPreLoad;
        /// <summary>
        /// Optional preloaded set used in place of the three database queries. Setting it only
        /// affects tables not yet cached. xmlInvoice and Get clear the table caches but not this
        /// set, so every later build reads the same preloaded tables, whatever item id and key it
        /// is given.
        /// </summary>
        public DataSet dsPreLoad
        {
            get { return __dsPreLoad; }
            set { __dsPreLoad = value; }
        }

        /// <summary>
        /// The item is fetched on first use and kept until xmlInvoice clears it, so a later call
        /// with another item id fetches that item.
        /// </summary>
        bxItemx _I
        {
            get
            {
                if (__I == null)
                {
                    // A null result is not kept, so each later read of _I calls Item again for the
                    // same id.
                    __I = _DBInterface.Item(_iItemId);
                }
                return __I;
            }
        }

        /// <summary>
        /// Loads the header at most once per build: the preloaded table first, the database second.
        /// </summary>
        DataTable tblHeader
        {
            get
            {
                if (__tblHeader == null)
                {
                    if (__dsPreLoad != null)
                    {
                        try
                        {
                            // The header, lines and tender getters take Tables[0], Tables[1] and
                            // Tables[2] of the preloaded set.
                            __tblHeader = __dsPreLoad.Tables[0];
                        }
                        catch
                        {
                        }
                    }
                    // Still null both when nothing is preloaded and when the preloaded set has too
                    // few tables, because DataTableCollection's indexer throws
                    // IndexOutOfRangeException and the empty catch swallows it.
                    if (__tblHeader == null)
                    {
                        // The query is keyed by the current item id and invoice key, so Get or
                        // xmlInvoice has to set both before the first read.
                        __tblHeader = _DBInterface.dsInvoiceHeader(_iItemId, _iInvoiceInternalKey).Tables[0];
                    }
                }

                return __tblHeader;
            }
        }
        /// <summary>
        /// Same two-source loading as tblHeader. The setter lets xmlInvoice swap in the table
        /// returned by DepositReduction for the rest of the build.
        /// </summary>
        DataTable tblLines
        {
            get
            {
                if (__tblLines == null)
                {
                    if (__dsPreLoad != null)
                    {
                        try
                        {
                            __tblLines = __dsPreLoad.Tables[1];
                        }
                        catch
                        {
                        }
                    }
                    if (__tblLines == null)
                    {
                        // Database fallback for the lines, keyed like the header query.
                        __tblLines = _DBInterface.dsInvoiceLines(_iItemId, _iInvoiceInternalKey).Tables[0];
                    }
                }
                return __tblLines;
            }
            set
            {
                __tblLines = value;
            }
        }
        /// <summary>
        /// Same two-source loading again, for the tender rows.
        /// </summary>
        DataTable tblTender
        {
            get
            {
                if (__tblTender == null)
                {
                    if (__dsPreLoad != null)
                    {
                        try
                        {
                            __tblTender = __dsPreLoad.Tables[2];
                        }
                        catch
                        {
                        }
                    }
                    if (__tblTender == null)
                    {
                        // Database fallback for the tender rows, keyed like the header query.
                        __tblTender = _DBInterface.dsInvoiceTender(_iItemId, _iInvoiceInternalKey).Tables[0];
                    }
                }
                return __tblTender;
            }
        }

        /// <summary>
        /// Points the instance at another invoice and drops the cached tables, but unlike
        /// xmlInvoice it keeps the cached item and country currency. It returns a new CInvoice
        /// built with no arguments, so nothing read here goes into it.
        /// </summary>
        public CInvoice Get(short iItemId, int iInvoiceInternalKey)
        {
            _iItemId = iItemId;

            _iInvoiceInternalKey = iInvoiceInternalKey;

            __tblHeader = null;
            __tblLines = null;
            __tblTender = null;

            return new CInvoice();
        }
        /// <summary>
        /// Builds the XML for one invoice and returns its OuterXml, or an empty string when any
        /// step throws. Root gets an Invoice element plus direct children for font size, dates,
        /// clerk, business and contact data, logo and language; amounts, lines, tenders and
        /// exchange rates go under Invoice. Most optional columns fall back to 0 or an empty
        /// string, but a missing header row, a null in a column read without a guard, or a failed
        /// lookup ends the whole build.
        /// </summary>
        public string xmlInvoice(short iItemId, int iInvoiceInternalKey)
        {
            _iItemId = iItemId;

            _iInvoiceInternalKey = iInvoiceInternalKey;

            // All five caches are cleared so the item, country currency and tables belong to the
            // new arguments; dsPreLoad is left as it is.
            __tblHeader = null;
            __I = null;
            __iCountryCurrency = -1;
            __tblLines = null;
            __tblTender = null;


            decimal cAmount;
            decimal cTender;

            decimal cVatPrice = 0;
            decimal cPriceWithoutVat = 0;
            decimal cPriceBeforeVat;

            // Stays Reciept only when tblHeader is null; otherwise it is read from the first
            // header row. It decides whether the lines section is written and which bottom line is
            // used.
            eInvoiceType_t eInvoiceType = eInvoiceType_t.Reciept;

            string sData;

            decimal cVat;
            decimal cExchangeRate;
            int iQty;

            XmlDocument xmlDoc = new XmlDocument();
            XmlDeclaration xmldecl;
            // The declaration is inserted before the document element and the root appended after
            // it, so OuterXml starts with the utf-8 declaration.
            xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement RootNode = xmlDoc.CreateElement("root");
            xmlDoc.InsertBefore(xmldecl, xmlDoc.DocumentElement);
            xmlDoc.AppendChild(RootNode);

            XmlElement PrimeryNode;
            XmlElement SecondaryNode;
            XmlElement SubSecondaryNode;
            XmlElement SubSecondaryNode1;

            XmlElement _Node;
            XmlText text1;

            string sGeneralTel;
            string sFaxTel;
            string sSecondReservationTel;

            // Parsed from the header's sInvFixedDetails text when that is present. Inside the
            // header loop it is replaced by client data whenever it is still null or has no full
            // name.
            CInvFixedDetails sInvFixedDetails = null;
            try
            {
                #region "Invoice Header"
                // Invoice holds the per-invoice values and the line and tender sections; many
                // other values are appended straight to root.
                PrimeryNode = xmlDoc.CreateElement("Invoice");
                RootNode.AppendChild(PrimeryNode);

                sGeneralTel = "";
                sSecondReservationTel = "";
                sFaxTel = "";

                
                // Every Rows[0] below takes at least one header row for granted; with none, the
                // first access throws and the outer catch returns an empty string.
                if (tblHeader != null)
                {
                    // The client is looked up under the item's iParentItemId, and its language
                    // replaces _iLang for all text chosen from here on, including the clerk
                    // fallback, bottom line, constant remark and currency symbols.
                    bxClientLight clientLight = _DBInterface.ClientLight(_I.iParentItemId, Convert.ToInt32(tblHeader.Rows[0]["iClientId"]));
                    _iLang = (short)clientLight.eLang;

                    // An empty sInvFixedDetails leaves the object null, so the business header is
                    // not overridden, the clerk comes from iUpdateBy and the client data comes
                    // from clientLight.
                    if (tblHeader.Rows[0]["sInvFixedDetails"].ToString().Length > 0)
                    {
                        sInvFixedDetails = new CInvFixedDetails();
                        sInvFixedDetails.FromString(tblHeader.Rows[0]["sInvFixedDetails"].ToString());
                    }

                    //tel list

                    try
                    {
                        // Telephone and fax come from the invoice item; if reading them throws,
                        // all three stay as the empty strings set above.
                        sGeneralTel = _I.sTel1;

                        sFaxTel = _I.sFax;
                        sSecondReservationTel   = _I.sTel2;
                    }
                    catch
                    {
                    }
                    // The font size defaults to 100 when the parameter is null or empty; any other
                    // text is written unchanged.
                    string sInvoiceFontSize = _DBInterface.GetParam(_iItemId, "InvoiceFontSize");
                    if (string.IsNullOrEmpty(sInvoiceFontSize)) sInvoiceFontSize = "100";
                    _Node = xmlDoc.CreateElement("InvoiceFontSize");
                    text1 = xmlDoc.CreateTextNode(sInvoiceFontSize);
                    _Node.AppendChild(text1);
                    RootNode.AppendChild(_Node);


                    // In custom formats "/" stands for the current culture's date separator, so
                    // the separator can vary with the server culture; "HH" is the 24-hour clock.
                    DateTime dtCreated = Convert.ToDateTime(tblHeader.Rows[0]["dtCreated"]);
                    _Node = xmlDoc.CreateElement("sdtInvoice");
                    text1 = xmlDoc.CreateTextNode(dtCreated.ToString("dd/MM/yyyy"));
                    _Node.AppendChild(text1);
                    RootNode.AppendChild(_Node);

                    _Node = xmlDoc.CreateElement("sdtInvoice_2");
                    text1 = xmlDoc.CreateTextNode(dtCreated.ToString("dd/MM/yyyy HH:mm"));
                    _Node.AppendChild(text1);
                    RootNode.AppendChild(_Node);

                    DateTime dtValue = Convert.ToDateTime(tblHeader.Rows[0]["dtValue"]);
                    _Node = xmlDoc.CreateElement("dtValue");
                    text1 = xmlDoc.CreateTextNode(dtValue.ToShortDateString());
                    _Node.AppendChild(text1);
                    PrimeryNode.AppendChild(_Node);

                    _Node = xmlDoc.CreateElement("bShowdtValue");
                    // Compares short date strings only, so a value date later on the same day as
                    // creation gives 0: created at 10:00 and valued at 18:00 on the same date
                    // gives 0, a value date on the next day gives 1.
                    text1 = xmlDoc.CreateTextNode(dtValue.ToShortDateString() == dtCreated.ToShortDateString()?"0":"1");
                    _Node.AppendChild(text1);
                    PrimeryNode.AppendChild(_Node);

                    DateTime dtPayment = Convert.ToDateTime(tblHeader.Rows[0]["dtPayment"]);
                    _Node = xmlDoc.CreateElement("dtPayment");
                    text1 = xmlDoc.CreateTextNode(dtPayment.ToShortDateString());
                    _Node.AppendChild(text1);
                    PrimeryNode.AppendChild(_Node);

                    _Node = xmlDoc.CreateElement("bShowdtPayment");
                    // Shows the payment date only when it is more than one minute after creation:
                    // created 12:00:00 with payment 12:00:30 gives 0, payment 12:05 gives 1, and a
                    // payment before creation gives 0.
                    text1 = xmlDoc.CreateTextNode(dtPayment> dtCreated.AddMinutes(1) ? "1" : "0");
                    _Node.AppendChild(text1);
                    PrimeryNode.AppendChild(_Node);

                    // The cash register number is written as the column's text, empty when null.
                    _Node = xmlDoc.CreateElement("iCashRegistrNo");
                    text1 = xmlDoc.CreateTextNode(tblHeader.Rows[0]["iCashRegistrNo"].ToString());
                    _Node.AppendChild(text1);
                    RootNode.AppendChild(_Node);



                    // iUpdateBy falls back to 0 when null or not numeric, because Convert.ToInt32
                    // throws on DBNull and the catch keeps the initial value.
                    int iClerkId = 0;
                    try
                    {
                        iClerkId = Convert.ToInt32(tblHeader.Rows[0]["iUpdateBy"]);
                    }
                    catch
                    {
                    }

                    // Written before the waiter override below, so this element carries the
                    // iUpdateBy value even when the fixed details supply a waiter.
                    _Node = xmlDoc.CreateElement("iClerkId");
                    text1 = xmlDoc.CreateTextNode(iClerkId.ToString());
                    _Node.AppendChild(text1);
                    RootNode.AppendChild(_Node);


                    string sClerkName = "";


                    // With diners on the fixed details, the waiter's id and name are used.
                    // Otherwise a positive clerk id is turned into a user name under
                    // iRealParentItemId, a failed lookup leaving the name empty, and a clerk id of
                    // 0 gives the translated "admin" text.
                    if (sInvFixedDetails != null && sInvFixedDetails.iDiners > 0)
                    {
                        iClerkId = sInvFixedDetails.iWaiterId;
                        sClerkName = sInvFixedDetails.sWaiterName;
                    }
                    else
                    {
                        if (iClerkId > 0)
                        {
                            try
                            {
                                if (string.IsNullOrEmpty(sClerkName))
                                {
                                    sClerkName = _DBInterface.Users(_I.iRealParentItemId, iClerkId).sUserName;
                                }
                            }
                            catch
                            { }
                        }
                        else
                        {
                            sClerkName = _DBInterface.Translate("admin", _iLang);
                        }
                    }


                    _Node = xmlDoc.CreateElement("sClerkName");
                    text1 = xmlDoc.CreateTextNode(sClerkName);
                    _Node.AppendChild(text1);
                    RootNode.AppendChild(_Node);

                    _Node = xmlDoc.CreateElement("iDiners");
                    // 0 when there are no fixed details, otherwise the stored diner count as text.
                    text1 = xmlDoc.CreateTextNode(sInvFixedDetails == null ? "0": sInvFixedDetails.iDiners.ToString());
                    _Node.AppendChild(text1);
                    RootNode.AppendChild(_Node);


                    // Empty without fixed details; with them, the stored waiter name, written
                    // whether or not diners are set.
                    _Node = xmlDoc.CreateElement("sWaiterName");
                    text1 = xmlDoc.CreateTextNode(sInvFixedDetails == null ? "" : sInvFixedDetails.sWaiterName);
                    _Node.AppendChild(text1);
                    RootNode.AppendChild(_Node);

                    // Fill loads the business header for the item. Fixed details replace the name
                    // and HP number when their HP number differs, and the address or phone only
                    // when the stored value is non-empty.
                    BCInvoiceBusinessHeader InvoiceBusinessHeader = new BCInvoiceBusinessHeader(_DBInterface);
                    InvoiceBusinessHeader.Fill(_iItemId);

                    if (sInvFixedDetails !=null && InvoiceBusinessHeader.sHPNumber != sInvFixedDetails.sHPNumber)
                    {
                        InvoiceBusinessHeader.sBusinessName = sInvFixedDetails.sInvoiceBusinessName;
                        InvoiceBusinessHeader.sHPNumber = sInvFixedDetails.sHPNumber;

                        if (sInvFixedDetails.sAddress != null && sInvFixedDetails.sAddress.Length > 0)
                        {
                            InvoiceBusinessHeader.sAddress = sInvFixedDetails.sAddress;
                        }

                        if (sInvFixedDetails.sTel1 != null && sInvFixedDetails.sTel1.Length > 0)
                        {
                            InvoiceBusinessHeader.sTel1 = sInvFixedDetails.sTel1;
                        }
                    }


                    // Appends the business name with its flag, address, HP number, phones with
                    // their lengths, fax and business type to root. Several of these names are
                    // appended again further down, so root ends up with two elements of those
                    // names, this group first.
                    InvoiceBusinessHeader_AddToXML(InvoiceBusinessHeader, ref xmlDoc, RootNode);


                    // Only the exact text "True", as produced by true.ToString(), counts; "true"
                    // or "1" give 0.
                    string sbAssociation = _DBInterface.GetParam(_iItemId, "bAssociation");
                    bool bAssociation = sbAssociation == true.ToString();

                    _Node = xmlDoc.CreateElement("bAssociation");
                    text1 = xmlDoc.CreateTextNode(bAssociation ? "1" : "0");
                    _Node.AppendChild(text1);
                    RootNode.AppendChild(_Node);




                    #region Invoices
                    // A null or non-numeric type falls back to Invoice. The same read is repeated
                    // after the loop and gives the same result.
                    try
                    {
                        eInvoiceType = (eInvoiceType_t)Convert.ToInt32(tblHeader.Rows[0]["iInvoiceType"]);
                    }
                    catch
                    {
                        eInvoiceType = eInvoiceType_t.Invoice;
                    }


                    // Each header row appends its own full set of elements to the same Invoice
                    // node, so several rows give repeated element names in row order. Values
                    // computed in the loop and used after it, such as cVatPrice and
                    // cPriceWithoutVat, are those of the last row.
                    for (int Index = 0; Index < tblHeader.Rows.Count; Index++)
                    {
                        sData = Convert.ToInt32(tblHeader.Rows[Index]["iInvoiceId"]).ToString();
                        _Node = xmlDoc.CreateElement("iInvoiceId");
                        text1 = xmlDoc.CreateTextNode(sData);
                        _Node.AppendChild(text1);
                        PrimeryNode.AppendChild(_Node);

                      

                        sData = "";
                        try
                        {
                            // A null sIsraelInvoiceId becomes an empty string. bIsraelInvoiceId is
                            // that string's length as text, not a 0/1 flag: a six-character id
                            // gives 6.
                            sData = tblHeader.Rows[Index].IsNull("sIsraelInvoiceId") ? "" : tblHeader.Rows[Index]["sIsraelInvoiceId"].ToString();
                        }
                        catch
                        {
                        }
                        if (sData == null) sData = "";

                        _Node = xmlDoc.CreateElement("sIsraelInvoiceId");
                        text1 = xmlDoc.CreateTextNode(sData);
                        _Node.AppendChild(text1);
                        PrimeryNode.AppendChild(_Node);

                        _Node = xmlDoc.CreateElement("bIsraelInvoiceId");
                        text1 = xmlDoc.CreateTextNode(sData.Length.ToString());
                        _Node.AppendChild(text1);
                        PrimeryNode.AppendChild(_Node);


                        // The type is read per row without a fallback, unlike the eInvoiceType
                        // read above.
                        sData = Convert.ToInt32(tblHeader.Rows[Index]["iInvoiceType"]).ToString();
                        _Node = xmlDoc.CreateElement("iInvoiceType");
                        text1 = xmlDoc.CreateTextNode(sData);
                        _Node.AppendChild(text1);
                        PrimeryNode.AppendChild(_Node);

                        // cAmount keeps the raw header amount for the VAT fallback below. The
                        // f-prefixed elements here and below are the same number formatted with
                        // N2, which rounds to two decimals and adds culture group separators:
                        // 1234.5 gives 1,234.50 under en-US.
                        cAmount = Convert.ToDecimal(tblHeader.Rows[Index]["cAmount"]);

                        sData = Convert.ToDecimal(tblHeader.Rows[Index]["cAmount"]).ToString();
                        _Node = xmlDoc.CreateElement("cAmount");
                        text1 = xmlDoc.CreateTextNode(sData);
                        _Node.AppendChild(text1);
                        PrimeryNode.AppendChild(_Node);
                        _Node = xmlDoc.CreateElement("fcAmount");
                        text1 = xmlDoc.CreateTextNode(Convert.ToDecimal(sData).ToString("N2"));
                        _Node.AppendChild(text1);
                        PrimeryNode.AppendChild(_Node);

                        // cVatPrice and fcVatPrice are written here and again after iOrderId with
                        // the same value, so each row carries two of each.
                        cVat = Convert.ToDecimal(tblHeader.Rows[Index]["cVat"]);
                        sData = Convert.ToDecimal(tblHeader.Rows[Index]["cVat"]).ToString();
                        _Node = xmlDoc.CreateElement("cVatPrice");
                        text1 = xmlDoc.CreateTextNode(sData);
                        _Node.AppendChild(text1);
                        PrimeryNode.AppendChild(_Node);
                        _Node = xmlDoc.CreateElement("fcVatPrice");
                        text1 = xmlDoc.CreateTextNode(Convert.ToDecimal(sData).ToString("N2"));
                        _Node.AppendChild(text1);
                        PrimeryNode.AppendChild(_Node);


                        decimal cDiscount = 0;
                        try
                        {
                            // A null or non-numeric discount counts as 0.
                            cDiscount = Convert.ToDecimal(tblHeader.Rows[Index]["cDiscount"]);
                        }
                        catch
                        {
                        }
                        try
                        {
                            sData = cDiscount.ToString();
                        }
                        catch
                        {
                            sData = "0";
                        }
                        _Node = xmlDoc.CreateElement("cDiscount");
                        text1 = xmlDoc.CreateTextNode(sData);
                        _Node.AppendChild(text1);
                        PrimeryNode.AppendChild(_Node);
                        _Node = xmlDoc.CreateElement("fcDiscount");
                        text1 = xmlDoc.CreateTextNode(Convert.ToDecimal(sData).ToString("N2"));
                        _Node.AppendChild(text1);
                        PrimeryNode.AppendChild(_Node);


                    
                        //Calculate cVat from tblLines
                        {
                            // All three values come only from the line table and the header
                            // discount, and are recomputed the same way for every header row.
                            decimal cVatPersentage = 0;
                            decimal cPriceBeforeDiscount = 0;
                            decimal cDiscountPersentage = 0;

                            if (tblLines.Rows.Count > 0)
                            {
                                foreach (DataRow dr in tblLines.Rows)
                                {
                                    // The highest line VAT is used as the invoice's rate, a null
                                    // counting as 0. Each line amount is turned into local money
                                    // by multiplying with the line rate when its currency is above
                                    // 0, and the header cDiscount is applied as a percentage of
                                    // each converted amount. Example: a line of 100 in currency 0
                                    // and one of 50 in currency 2 at rate 3.5 give 275 before
                                    // discount, and a header discount of 10 gives 10 + 17.5 =
                                    // 27.5.
                                    if (Convert.ToDecimal(dr.IsNull("cVat") ? 0 : dr["cVat"]) > cVatPersentage)
                                    {
                                        cVatPersentage = Convert.ToDecimal(dr["cVat"]);
                                    }

                                    cPriceBeforeDiscount += Convert.ToDecimal(dr["cAmount"]) * (Convert.ToInt16(dr["iCurrency"]) > 0 ? Convert.ToDecimal(dr["cExchangeRate"]) : 1);
                                    cDiscountPersentage += cDiscount / 100 * (Convert.ToDecimal(dr["cAmount"]) * (Convert.ToInt16(dr["iCurrency"]) > 0 ? Convert.ToDecimal(dr["cExchangeRate"]) : 1))  ;
                                }
                            }
                            else
                            {
                                // Without lines the rate is derived from the header totals: amount
                                // 117 and VAT 17 give 100 * 17 / 100 = 17. Equal amount and VAT
                                // give 0 instead of dividing by zero.
                                cVatPersentage = cAmount - cVat == 0 ? 0 : (100 * cVat) / (cAmount - cVat);
                            }

                            _Node = xmlDoc.CreateElement("cVat");
                            text1 = xmlDoc.CreateTextNode(cVatPersentage.ToString());
                            _Node.AppendChild(text1);
                            PrimeryNode.AppendChild(_Node);
                            _Node = xmlDoc.CreateElement("fcVat");
                            text1 = xmlDoc.CreateTextNode(cVatPersentage.ToString("N2"));
                            _Node.AppendChild(text1);
                            PrimeryNode.AppendChild(_Node);

                            _Node = xmlDoc.CreateElement("cPriceBeforeDiscount");
                            text1 = xmlDoc.CreateTextNode(cPriceBeforeDiscount.ToString());
                            _Node.AppendChild(text1);
                            PrimeryNode.AppendChild(_Node);
                            _Node = xmlDoc.CreateElement("fcPriceBeforeDiscount");
                            text1 = xmlDoc.CreateTextNode(cPriceBeforeDiscount.ToString("N2"));
                            _Node.AppendChild(text1);
                            PrimeryNode.AppendChild(_Node);

                            _Node = xmlDoc.CreateElement("cTotalDiscount");
                            text1 = xmlDoc.CreateTextNode(cDiscountPersentage.ToString());
                            _Node.AppendChild(text1);
                            PrimeryNode.AppendChild(_Node);
                            _Node = xmlDoc.CreateElement("fcTotalDiscount");
                            text1 = xmlDoc.CreateTextNode(cDiscountPersentage.ToString("N2"));
                            _Node.AppendChild(text1);
                            PrimeryNode.AppendChild(_Node);
                        }

                        try
                        {
                            // A missing or non-numeric advance is written as 0.
                            sData = Convert.ToDecimal(tblHeader.Rows[Index]["cAdvance"]).ToString();
                        }
                        catch
                        {
                            sData = "0";
                        }
                        _Node = xmlDoc.CreateElement("cAdvance");
                        text1 = xmlDoc.CreateTextNode(sData);
                        _Node.AppendChild(text1);
                        PrimeryNode.AppendChild(_Node);
                        _Node = xmlDoc.CreateElement("fcAdvance");
                        text1 = xmlDoc.CreateTextNode(Convert.ToDecimal(sData).ToString("N2"));
                        _Node.AppendChild(text1);
                        PrimeryNode.AppendChild(_Node);

                        //Payment
                        decimal cTotal =
                            Convert.ToBoolean(tblHeader.Rows[Index]["bPriceWithNoVat"]) ?
                            cAmount - cVat :
                            cAmount;
                        // The total leaves out the VAT when bPriceWithNoVat is set: amount 117
                        // with VAT 17 gives 100. A null bPriceWithNoVat makes Convert.ToBoolean
                        // throw and ends the build.
                        _Node = xmlDoc.CreateElement("cTotal");
                        text1 = xmlDoc.CreateTextNode(cTotal.ToString());
                        _Node.AppendChild(text1);
                        PrimeryNode.AppendChild(_Node);
                        _Node = xmlDoc.CreateElement("fcTotal");
                        text1 = xmlDoc.CreateTextNode(cTotal.ToString("N2"));
                        _Node.AppendChild(text1);
                        PrimeryNode.AppendChild(_Node);

                        // Convert.ToString turns a null remark into an empty string, so iRemarkLen
                        // is 0 then.
                        string sComment = Convert.ToString(tblHeader.Rows[Index]["sRemark"]).ToString();
                        _Node = xmlDoc.CreateElement("sRemark");
                        text1 = xmlDoc.CreateTextNode(sComment);
                        _Node.AppendChild(text1);
                        PrimeryNode.AppendChild(_Node);

                        _Node = xmlDoc.CreateElement("iRemarkLen");
                        text1 = xmlDoc.CreateTextNode(sComment.Length.ToString());
                        _Node.AppendChild(text1);
                        PrimeryNode.AppendChild(_Node);

                        sData = Convert.ToBoolean(tblHeader.Rows[Index]["bPrint"]) ? "1" : "0";




                        _Node = xmlDoc.CreateElement("bPrint");
                        text1 = xmlDoc.CreateTextNode(sData);
                        _Node.AppendChild(text1);
                        PrimeryNode.AppendChild(_Node);

                        //iCurrency
                        short iCurrency = 0;
                        try
                        {
                            // The row currency and, below, the row rate default to 0 when missing
                            // or not numeric; both are written as they are.
                            iCurrency = Convert.ToInt16(tblHeader.Rows[Index]["iCurrency"]);
                        }
                        catch
                        {
                        }
                        
                        _Node = xmlDoc.CreateElement("iCurrency");
                        text1 = xmlDoc.CreateTextNode(iCurrency.ToString());
                        _Node.AppendChild(text1);
                        PrimeryNode.AppendChild(_Node);

                        //cExchangeRate
                        cExchangeRate = 0;
                        try
                        {
                            cExchangeRate = Convert.ToDecimal(tblHeader.Rows[Index]["cExchangeRate"]);
                        }
                        catch
                        {
                        }

                        _Node = xmlDoc.CreateElement("cExchangeRate");
                        text1 = xmlDoc.CreateTextNode(cExchangeRate.ToString());
                        _Node.AppendChild(text1);
                        PrimeryNode.AppendChild(_Node);
                        _Node = xmlDoc.CreateElement("fcExchangeRate");
                        text1 = xmlDoc.CreateTextNode(cExchangeRate.ToString("N2"));
                        _Node.AppendChild(text1);
                        PrimeryNode.AppendChild(_Node);

                        // A null iTenderCurrency turns into an empty string, which falls back to
                        // the row's iCurrency and then to "0".
                        sData = tblHeader.Rows[Index]["iTenderCurrency"].ToString();
                        if(string.IsNullOrEmpty(sData))
                        {
                            sData = tblHeader.Rows[Index]["iCurrency"].ToString();
                        }

                        if (string.IsNullOrEmpty(sData))
                        {
                            sData = "0";
                        }

                        _Node = xmlDoc.CreateElement("iTenderCurrency");
                        text1 = xmlDoc.CreateTextNode(sData);
                        _Node.AppendChild(text1);
                        PrimeryNode.AppendChild(_Node);

                        decimal cCreditUsed = 0;
                        try
                        {
                            // cNikuyMasBaMakor defaults to 0 when missing or not numeric, and so
                            // does iOrderId below.
                            cCreditUsed = Convert.ToDecimal(tblHeader.Rows[Index]["cNikuyMasBaMakor"]);
                        }
                        catch
                        {
                        }

                        _Node = xmlDoc.CreateElement("cNikuyMasBaMakor");
                        text1 = xmlDoc.CreateTextNode(cCreditUsed.ToString());
                        _Node.AppendChild(text1);
                        PrimeryNode.AppendChild(_Node);
                        _Node = xmlDoc.CreateElement("fcNikuyMasBaMakor");
                        text1 = xmlDoc.CreateTextNode(cCreditUsed.ToString("N2"));
                        _Node.AppendChild(text1);
                        PrimeryNode.AppendChild(_Node);

                        //iOrderId
                        int iOrderId = 0;
                        try
                        {
                            iOrderId = Convert.ToInt32(tblHeader.Rows[Index]["iOrderId"]);
                        }
                        catch
                        {
                        }

                        _Node = xmlDoc.CreateElement("iOrderId");
                        text1 = xmlDoc.CreateTextNode(iOrderId.ToString());
                        _Node.AppendChild(text1);
                        PrimeryNode.AppendChild(_Node);

                        // cVat is read again from the same column, so it equals the value read
                        // above; cVatPrice keeps it for the foreign totals after the loop.
                        cVatPrice = cVat = Convert.ToDecimal(tblHeader.Rows[Index]["cVat"]);

                        _Node = xmlDoc.CreateElement("cVatPrice");
                        text1 = xmlDoc.CreateTextNode(cVatPrice.ToString());
                        _Node.AppendChild(text1);
                        PrimeryNode.AppendChild(_Node);

                        _Node = xmlDoc.CreateElement("fcVatPrice");
                        text1 = xmlDoc.CreateTextNode(cVatPrice.ToString("N2"));
                        _Node.AppendChild(text1);
                        PrimeryNode.AppendChild(_Node);


                        try
                        {
                            // cPriceBeforeVat and cPriceWithoutVat both hold amount minus VAT, so
                            // 117 and 17 give 100; if either column fails to convert, both are 0.
                            // The last row's cPriceWithoutVat feeds the foreign totals.
                            cPriceBeforeVat = cPriceWithoutVat = Convert.ToDecimal(tblHeader.Rows[Index]["cAmount"]) - Convert.ToDecimal(tblHeader.Rows[Index]["cVat"]);
                        }
                        catch
                        {
                            cPriceWithoutVat = cPriceBeforeVat = 0;
                        }
                        _Node = xmlDoc.CreateElement("cPriceBeforeVat");
                        text1 = xmlDoc.CreateTextNode(cPriceBeforeVat.ToString());
                        _Node.AppendChild(text1);
                        PrimeryNode.AppendChild(_Node);

                        _Node = xmlDoc.CreateElement("fcPriceBeforeVat");
                        text1 = xmlDoc.CreateTextNode(cPriceBeforeVat.ToString("N2"));
                        _Node.AppendChild(text1);
                        PrimeryNode.AppendChild(_Node);


                        // Missing stored details, or stored details without a full name, are
                        // replaced by a new object filled from clientLight and this row's
                        // iClientId. The replaced object is what the business-name branch after
                        // the loop sees.
                        if (sInvFixedDetails == null || string.IsNullOrEmpty(sInvFixedDetails.sFullName))
                        {
                            sInvFixedDetails = new CInvFixedDetails();

                            sInvFixedDetails.iClientId = Convert.ToInt32(tblHeader.Rows[Index]["iClientId"]);
                            sInvFixedDetails.sFullName = clientLight.sFullName;
                            sInvFixedDetails.sTel1 = clientLight.sTel1;
                            sInvFixedDetails.sAddress = clientLight.sAddress;
                            sInvFixedDetails.sID = clientLight.sID;
                        }

                        // The condition reads the instance member sInvFixedDetails, while the
                        // values written inside come from the local object of the same name.
                        if (this.sInvFixedDetails != null)
                        {
                            sData = sInvFixedDetails.iClientId.ToString();
                            _Node = xmlDoc.CreateElement("iClientId");
                            text1 = xmlDoc.CreateTextNode(sData);
                            _Node.AppendChild(text1);
                            PrimeryNode.AppendChild(_Node);

                            sData = sInvFixedDetails.sFullName.ToString();
                            _Node = xmlDoc.CreateElement("sClientName");
                            text1 = xmlDoc.CreateTextNode(sData);
                            _Node.AppendChild(text1);
                            PrimeryNode.AppendChild(_Node);

                            sData = sInvFixedDetails.sTel1.ToString();
                            _Node = xmlDoc.CreateElement("sClientTel1");
                            text1 = xmlDoc.CreateTextNode(sData);
                            _Node.AppendChild(text1);
                            PrimeryNode.AppendChild(_Node);

                            // Address, address2 and zip are joined with ", ", skipping empty
                            // parts: "Main 1", "Apt 2" and "12345" give "Main 1, Apt 2, 12345",
                            // and iClientAddress_Len is then 20.
                            sData = sInvFixedDetails.sAddress.ToString();
                            if (sInvFixedDetails.sAddress2.Length > 0)
                            {
                                sData += ", " + sInvFixedDetails.sAddress2;
                            }
                            if (sInvFixedDetails.sZipCode.Length > 0)
                            {
                                sData += ", " + sInvFixedDetails.sZipCode;
                            }

                            _Node = xmlDoc.CreateElement("sClientAddress");
                            text1 = xmlDoc.CreateTextNode(sData);
                            _Node.AppendChild(text1);
                            PrimeryNode.AppendChild(_Node);

                            _Node = xmlDoc.CreateElement("iClientAddress_Len");
                            text1 = xmlDoc.CreateTextNode(sData.Length.ToString());

                            _Node.AppendChild(text1);
                            PrimeryNode.AppendChild(_Node);

                            sData = sInvFixedDetails.sID.ToString();
                            _Node = xmlDoc.CreateElement("sClientID");
                            text1 = xmlDoc.CreateTextNode(sData);
                            _Node.AppendChild(text1);
                            PrimeryNode.AppendChild(_Node);

                            // 1 when the client id text is non-empty, 0 otherwise.
                            sData = sInvFixedDetails.sID.ToString().Length > 0 ? "1" : "0";
                            _Node = xmlDoc.CreateElement("iClientsIdExists");
                            text1 = xmlDoc.CreateTextNode(sData);
                            _Node.AppendChild(text1);
                            PrimeryNode.AppendChild(_Node);
                        }
                    }
                    #endregion
                    try
                    {
                        eInvoiceType = (eInvoiceType_t)Convert.ToInt32(tblHeader.Rows[0]["iInvoiceType"]);
                    }
                    catch
                    {
                        eInvoiceType = eInvoiceType_t.Invoice;
                    }

                    // iHPIndex picks a numbered set of parameters: 0 uses the plain keys, and 2
                    // turns "InvoiceBusinessName" into "InvoiceBusinessName2", and likewise for
                    // InvoiceSelfAddress.
                    short iHPIndex = 0;
                    try
                    {
                        iHPIndex = Convert.ToInt16(tblHeader.Rows[0]["iHPIndex"]);
                    }
                    catch
                    {
                    }

                    //Item Name
                    string sItemName = "";
                    string sInvoiceBusinessName;
                    // The item shown by name is iResItemId from the header, falling back to the
                    // iItemId argument when it is missing, not numeric or 0.
                    try
                    {
                        iResItemId = Convert.ToInt16(tblHeader.Rows[0]["iResItemId"]);
                    }
                    catch { iResItemId = 0; }

                    if (iResItemId == 0) iResItemId = iItemId;

                    bxItemx item = null;
                    if (iResItemId > 0)
                    {
                        item = _DBInterface.Item(iResItemId);
                    }

                    sItemName = item.sName;
                    if (string.IsNullOrEmpty(sItemName)) sItemName = "";

                    // bIsEnglishName is the negation of CStr._bHebExists on the name; the same
                    // test is reused below for the business name.
                    bool bIsEnglishName = !CStr._bHebExists(sItemName);
                    
                    _Node = xmlDoc.CreateElement("sItemName");
                    text1 = xmlDoc.CreateTextNode(sItemName == null ? "" : sItemName.Trim());
                    _Node.AppendChild(text1);
                    RootNode.AppendChild(_Node);

                    _Node = xmlDoc.CreateElement("bIsEnglishName");
                    text1 = xmlDoc.CreateTextNode(bIsEnglishName ? "1" : "0");
                    _Node.AppendChild(text1);
                    RootNode.AppendChild(_Node);


                    // With fixed details, the business name and HP number come from them. The
                    // address is read from the parameters of iHPItemId when that is positive, else
                    // from those of iItemId, under the iHPIndex-suffixed key.
                    if (sInvFixedDetails != null)
                    {
                        sData = sInvoiceBusinessName = sInvFixedDetails.sInvoiceBusinessName;
                       
                        bIsEnglishName = !CStr._bHebExists(sData);

                        _Node = xmlDoc.CreateElement("InvoiceBusinessName");
                        text1 = xmlDoc.CreateTextNode(sData == null ? "" : sData.Trim());
                        _Node.AppendChild(text1);
                        RootNode.AppendChild(_Node);

                        _Node = xmlDoc.CreateElement("bIsEnglishInvoiceBusinessName");
                        text1 = xmlDoc.CreateTextNode(bIsEnglishName ? "1" : "0");
                        _Node.AppendChild(text1);
                        RootNode.AppendChild(_Node);

                        sData = _DBInterface.GetParam(sInvFixedDetails.iHPItemId>0?sInvFixedDetails.iHPItemId: iItemId, "InvoiceSelfAddress" + (iHPIndex > 0 ? iHPIndex.ToString() : ""));
                        _Node = xmlDoc.CreateElement("InvoiceSelfAddress");
                        text1 = xmlDoc.CreateTextNode(sData == null ? "" : sData.Trim());
                        _Node.AppendChild(text1);
                        RootNode.AppendChild(_Node);


                        sData = sInvFixedDetails.sHPNumber;
                        _Node = xmlDoc.CreateElement("HPNumber");
                        text1 = xmlDoc.CreateTextNode(sData == null ? "" : sData.Trim());
                        _Node.AppendChild(text1);
                        RootNode.AppendChild(_Node);
                    }
                    else
                    {
                        // Without fixed details, business name and address come from item
                        // parameters under the iHPIndex-suffixed keys, and HPNumber is written
                        // empty.
                        sData = sInvoiceBusinessName = _DBInterface.GetParam(iItemId, "InvoiceBusinessName" + (iHPIndex > 0 ? iHPIndex.ToString() : ""));
                        bIsEnglishName = !CStr._bHebExists(sData);

                        _Node = xmlDoc.CreateElement("InvoiceBusinessName");
                        text1 = xmlDoc.CreateTextNode(sData==null?"": sData.Trim());
                        _Node.AppendChild(text1);
                        RootNode.AppendChild(_Node);

                        _Node = xmlDoc.CreateElement("bIsEnglishInvoiceBusinessName");
                        text1 = xmlDoc.CreateTextNode(bIsEnglishName ? "1" : "0");
                        _Node.AppendChild(text1);
                        RootNode.AppendChild(_Node);

                        sData = _DBInterface.GetParam(iItemId, "InvoiceSelfAddress" + (iHPIndex > 0 ? iHPIndex.ToString() : ""));
                        if (sData == null) sData = "";
                        _Node = xmlDoc.CreateElement("InvoiceSelfAddress");
                        text1 = xmlDoc.CreateTextNode(sData == null ? "" : sData.Trim());
                        _Node.AppendChild(text1);
                        RootNode.AppendChild(_Node);


                        try
                        {
                            sData = "";
                        }
                        catch
                        {
                        }

                        _Node = xmlDoc.CreateElement("HPNumber");
                        text1 = xmlDoc.CreateTextNode(sData == null ? "" : sData.Trim());
                        _Node.AppendChild(text1);
                        RootNode.AppendChild(_Node);
                    }

                    _Node = xmlDoc.CreateElement("bShowItemName");
                    // 0 when the business name equals the item name exactly, by ordinal and
                    // untrimmed comparison. A null business name gives 1, because sItemName is
                    // non-null here.
                    text1 = xmlDoc.CreateTextNode(sInvoiceBusinessName == sItemName ? "0" : "1");
                    _Node.AppendChild(text1);
                    RootNode.AppendChild(_Node);



                    // The website is written trimmed, and empty when the parameter is null.
                    sData = _DBInterface.GetParam(iItemId, "WebSite");
                    _Node = xmlDoc.CreateElement("sWebSite");
                    text1 = xmlDoc.CreateTextNode(sData == null ? "" : sData.Trim());
                    _Node.AppendChild(text1);
                    RootNode.AppendChild(_Node);

                    // The e-mail address comes from the invoice item. bInvShow_EMailAdd is 1 only
                    // for the exact text "True", with a missing parameter treated as False.
                    sData = _I.sEmailAdd;
                    _Node = xmlDoc.CreateElement("sEmailAdd");
                    text1 = xmlDoc.CreateTextNode(sData);
                    _Node.AppendChild(text1);
                    RootNode.AppendChild(_Node);

                    sData = _DBInterface.GetParam(iItemId, "bInvShow_EMailAdd");
                    if (string.IsNullOrEmpty(sData))
                    {
                         sData = false.ToString();
                    }
                    _Node = xmlDoc.CreateElement("bInvShow_EMailAdd");
                    text1 = xmlDoc.CreateTextNode(sData == true.ToString() ? "1" : "0");
                    _Node.AppendChild(text1);
                    RootNode.AppendChild(_Node);


                    // Null or empty telephones become empty strings, so the length and text nodes
                    // below get real strings; the fax is written as read.
                    if (string.IsNullOrEmpty(sGeneralTel)) sGeneralTel = "";
                    if (string.IsNullOrEmpty(sSecondReservationTel)) sSecondReservationTel = "";

                    _Node = xmlDoc.CreateElement("sTel1");
                    text1 = xmlDoc.CreateTextNode(sGeneralTel);
                    _Node.AppendChild(text1);
                    RootNode.AppendChild(_Node);

                    // sTel2_Len is the second number's length as text, 0 when it is empty.
                    _Node = xmlDoc.CreateElement("sTel2_Len");
                    text1 = xmlDoc.CreateTextNode(sSecondReservationTel.Length.ToString());
                    _Node.AppendChild(text1);
                    RootNode.AppendChild(_Node);
                    _Node = xmlDoc.CreateElement("sTel2");
                    text1 = xmlDoc.CreateTextNode(sSecondReservationTel);
                    _Node.AppendChild(text1);
                    RootNode.AppendChild(_Node);

                    _Node = xmlDoc.CreateElement("sFax");
                    text1 = xmlDoc.CreateTextNode(sFaxTel);
                    _Node.AppendChild(text1);
                    RootNode.AppendChild(_Node);

                    _Node = xmlDoc.CreateElement("sdtNow");
                    text1 = xmlDoc.CreateTextNode(dt.Now().ToShortDateString() + " " + dt.Now().ToShortTimeString());
                    _Node.AppendChild(text1);
                    RootNode.AppendChild(_Node);


                    // bSPNumberRemark is 1 when the remark parameter is non-empty. The remark is
                    // written trimmed, and sSPNumberRemark2 has no flag of its own.
                    sData = _DBInterface.GetParam(iItemId, "sSPNumberRemark");

                    _Node = xmlDoc.CreateElement("bSPNumberRemark");
                    text1 = xmlDoc.CreateTextNode(sData == null || sData.Length == 0 ? "0" : "1");
                    _Node.AppendChild(text1);
                    RootNode.AppendChild(_Node);

                    _Node = xmlDoc.CreateElement("sSPNumberRemark");
                    text1 = xmlDoc.CreateTextNode(sData == null ? "" : sData.Trim());
                    _Node.AppendChild(text1);
                    RootNode.AppendChild(_Node);

                    sData = _DBInterface.GetParam(iItemId, "sSPNumberRemark2");
                    _Node = xmlDoc.CreateElement("sSPNumberRemark2");
                    text1 = xmlDoc.CreateTextNode(sData == null ? "" : sData.Trim());
                    _Node.AppendChild(text1);
                    RootNode.AppendChild(_Node);

                    string sBottomLine = "";

                    // Room-charge invoices take InvRoomChargeBottomLine. Others try the language
                    // key first, such as "InvBottomLine_1" for language 1, then the plain
                    // InvBottomLine. If all are empty, a fixed text is used: one for language 0
                    // and an English thank-you for any other language.
                    if (eInvoiceType == eInvoiceType_t.RoomCharge)
                    {
                        sBottomLine = _DBInterface.GetParam(iItemId, "InvRoomChargeBottomLine");
                    }
                    else
                    {
                        sBottomLine = _DBInterface.GetParam(iItemId, "InvBottomLine_" + _iLang);
                        if (sBottomLine == null) sBottomLine = "";

                        if (sBottomLine == "")
                            sBottomLine = _DBInterface.GetParam(iItemId, "InvBottomLine");
                    }

                    if (sBottomLine == null) sBottomLine = "";
                    if (sBottomLine.Length == 0)
                    {
                        if (_iLang == 0)
                        {
                            sBottomLine = "תודה ולהתראות";
                        }
                        else
                        {
                            sBottomLine = "Thank You for staying with us";
                        }
                    }

                    // Unlike the contact data, the bottom line goes under Invoice.
                    _Node = xmlDoc.CreateElement("sBottomLine");
                    text1 = xmlDoc.CreateTextNode(sBottomLine);
                    _Node.AppendChild(text1);
                    PrimeryNode.AppendChild(_Node);

                    // InvConstRemarkLen is the length of the whole remark before splitting, so 0
                    // means no remark, though one empty Line element is still written.
                    sData = _DBInterface.GetParamLong(iItemId, _iLang, "InvConstRemark");
                    if (sData == null) sData = "";

                    _Node = xmlDoc.CreateElement("InvConstRemarkLen");
                    text1 = xmlDoc.CreateTextNode(sData.Length.ToString());
                    _Node.AppendChild(text1);
                    PrimeryNode.AppendChild(_Node);

                    // Newlines become "~" and the text is split on "~", so a "~" typed in the
                    // remark also starts a new line: "A\nB~C" gives the three lines A, B and C. A
                    // "\r" before a newline stays at the end of its line.
                    sData = sData.Replace("\n", "~");
                    string[] aConstRemarkLines = sData.Split(Convert.ToChar("~"));

                    for (int aIndex = 0; aIndex < aConstRemarkLines.Length; aIndex++)
                    {
                        // Each line gets its own InvConstRemark wrapper with a single Line child,
                        // rather than one wrapper holding all lines.
                        SecondaryNode = xmlDoc.CreateElement("InvConstRemark");
                        PrimeryNode.AppendChild(SecondaryNode);
                        
                        _Node = xmlDoc.CreateElement("Line");
                        text1 = xmlDoc.CreateTextNode(aConstRemarkLines[aIndex]);
                        _Node.AppendChild(text1);
                        SecondaryNode.AppendChild(_Node);
                    }

                    bool bLogoExists = false;
                    string sLogoPath = "";

                    // The local logo path is the sLogoPath parameter of iItemId when item is null,
                    // else sInvLogoPath of the invoice item. File.Exists gives false for a missing
                    // or malformed path, and any exception leaves bLogoExists false.
                    if (item == null)
                    {
                        sLogoPath = _DBInterface.GetParamLong(iItemId, "sLogoPath");
                    }
                    else
                    {
                        sLogoPath = _DBInterface.GetParamLong(_I.iInvoiceItemId, "sInvLogoPath");
                    }

                    if (sLogoPath == null) sLogoPath = "";

                    try
                    {
                        bLogoExists = File.Exists(sLogoPath);
                    }
                    catch
                    {
                    }

                    bool bLogoCentered = false;
                    bool bLogoInCenter = false;
                    bool bLogoRightTextLeft = false;

                    try
                    {
                        // A web logo overrides the local one: a HEAD request for Logo.png under
                        // the item's folder, then Logo.jpg if that fails. HttpWebRequest throws on
                        // error status codes and on network failures, so any non-success counts as
                        // missing. Both requests run synchronously and add their round trips to
                        // every build.
                        string sLogoUrl = sImagesUrl + _iItemId.ToString() + "/Logo.png";
                         
                       
                        HttpWebResponse response = null;
                        var request = (HttpWebRequest)WebRequest.Create(sLogoUrl);
                         
                        request.Method = "HEAD";
                        bool exists = false;
                            try
                            {
                                response = (HttpWebResponse)request.GetResponse();
                                exists = true;
                            }
                            catch (Exception a)
                            {
                            }
                            finally
                            {
                                // Closing the response in finally releases the connection whether
                                // or not the request succeeded.
                                if (response != null)
                                    response.Close();

                            }
                        
                       
                        if (!exists)
                        {
                            sLogoUrl = sImagesUrl + _iItemId.ToString() + "/Logo.jpg";
                            request = (HttpWebRequest)WebRequest.Create(sLogoUrl);
                            request.Method = "HEAD";
                           
                            try
                            {
                                response = (HttpWebResponse)request.GetResponse();
                                exists = true;
                            }
                            catch (Exception a)
                            {
                            }
                            finally
                            {
                                if (response != null)
                                    response.Close();
                                
                            }
                        }
                        // A found URL replaces sLogoPath and sets bLogoExists, even when no local
                        // file exists.
                        if (exists)
                        {
                            bLogoExists = true;
                            sLogoPath = sLogoUrl;
                        }
                    }
                    catch
                    {
                    }







                    // bItemLogo and sLogoPath are written whether or not a logo was found; without
                    // one, sLogoPath holds the local path as read, possibly empty.
                    _Node = xmlDoc.CreateElement("bItemLogo");
                    text1 = xmlDoc.CreateTextNode(bLogoExists ? "1" : "0");
                    _Node.AppendChild(text1);
                    RootNode.AppendChild(_Node);

                    _Node = xmlDoc.CreateElement("sLogoPath");
                    text1 = xmlDoc.CreateTextNode(sLogoPath);
                    _Node.AppendChild(text1);
                    RootNode.AppendChild(_Node);


                    // iLang is the client language chosen above when a header was read, not the
                    // constructor value.
                    _Node = xmlDoc.CreateElement("iLang");
                    text1 = xmlDoc.CreateTextNode(_iLang.ToString());
                    _Node.AppendChild(text1);
                    RootNode.AppendChild(_Node);

                    if (bLogoExists)
                    {
                        // The width defaults to 100: a value Convert.ToInt32 rejects keeps 100,
                        // and a null or 0 parameter converts to 0 and is reset to 100.
                        int iLogoWidth = 100;
                        try
                        {
                            iLogoWidth = Convert.ToInt32(_DBInterface.GetParam(_I.iInvoiceItemId, "iInvLogoWidth"));
                        }
                        catch
                        {
                        }
                        if (iLogoWidth == 0) iLogoWidth = 100;

                        _Node = xmlDoc.CreateElement("iLogoWidth");
                        text1 = xmlDoc.CreateTextNode(iLogoWidth.ToString());
                        _Node.AppendChild(text1);
                        RootNode.AppendChild(_Node);


                        _Node = xmlDoc.CreateElement("bLogoCenter");
                        text1 = xmlDoc.CreateTextNode(bLogoCentered ? "1" : "0");
                        _Node.AppendChild(text1);
                        RootNode.AppendChild(_Node);

                        if (bLogoInCenter)
                        {
                            _Node = xmlDoc.CreateElement("sLogoPath");
                            text1 = xmlDoc.CreateTextNode(sLogoPath);
                            _Node.AppendChild(text1);
                            RootNode.AppendChild(_Node);
                        }

                        if (bLogoRightTextLeft)
                        {
                            _Node = xmlDoc.CreateElement("bLogoRightTextLeft");
                            text1 = xmlDoc.CreateTextNode("1");
                            _Node.AppendChild(text1);
                            RootNode.AppendChild(_Node);
                        }
                    }
                    // Reading _iCountryCurrency here may trigger its one-time parameter read on
                    // the invoice item.
                    _Node = xmlDoc.CreateElement("iCountryCurrency");
                    text1 = xmlDoc.CreateTextNode(_iCountryCurrency.ToString());
                    _Node.AppendChild(text1);
                    PrimeryNode.AppendChild(_Node);


                    //exchange
                    short iDocCurrency = 0;
                    // The document currency and rate come from the first header row; a missing or
                    // 0 rate becomes 1, so the divisions below never divide by zero.
                    try
                    {
                        iDocCurrency = Convert.ToInt16(tblHeader.Rows[0]["iCurrency"]);
                    }
                    catch
                    {
                    }
                    decimal cDocExchangeRate = 0;
                    try
                    {
                        cDocExchangeRate = Convert.ToDecimal(tblHeader.Rows[0]["cExchangeRate"]);
                    }
                    catch
                    {
                    }
                    if (cDocExchangeRate == 0) cDocExchangeRate = 1;



                    // Maps each currency other than the country currency to one rate, keeping the
                    // first one seen: lines before tenders, in row order. Tender rates that are
                    // null or 0 become 1, while line rates are taken as they are. Example with
                    // country currency 0: a line in currency 2 at 3.6 and a tender in currency 2
                    // at 3.7 keep 3.6.
                    Dictionary<short, decimal> ExchangeRates = new Dictionary<short, decimal>();

                    foreach (DataRow dr in tblLines.Rows)
                    {
                        if (Convert.ToInt16(dr["iCurrency"]) != _iCountryCurrency)
                        {
                            decimal _cDocExchangeRate = Convert.ToDecimal(dr["cExchangeRate"]);
                            if (!ExchangeRates.ContainsKey(Convert.ToInt16(dr["iCurrency"])))
                            {
                                ExchangeRates.Add(Convert.ToInt16(dr["iCurrency"]), _cDocExchangeRate);
                            }
                        }
                    }
                    foreach (DataRow dr in tblTender.Rows)
                    {
                        if (Convert.ToInt16(dr["iCurrency"]) != _iCountryCurrency)
                        {
                            decimal _cDocExchangeRate = dr.IsNull("cExchangeRate") ? 1 : Convert.ToDecimal(dr["cExchangeRate"]);
                            if (_cDocExchangeRate == 0) _cDocExchangeRate = 1;
                            if (!ExchangeRates.ContainsKey(Convert.ToInt16(dr["iCurrency"])))
                            {
                                ExchangeRates.Add(Convert.ToInt16(dr["iCurrency"]), _cDocExchangeRate);
                            }
                        }
                    }

                    // The foreign block is written only when at least one line or tender uses a
                    // currency other than the country currency. It adds a second iCurrency element
                    // under Invoice, next to the one from the header loop.
                    if (ExchangeRates.Count > 0)
                    {
                        _Node = xmlDoc.CreateElement("iCurrency");
                        text1 = xmlDoc.CreateTextNode(iDocCurrency.ToString());
                        _Node.AppendChild(text1);
                        PrimeryNode.AppendChild(_Node);
                        _Node = xmlDoc.CreateElement("sCurrency");
                        text1 = xmlDoc.CreateTextNode(_DBInterface.GetCurrencySymbol(iDocCurrency));
                        _Node.AppendChild(text1);
                        PrimeryNode.AppendChild(_Node);

                        // Totals are divided by the document rate: 100 before VAT and 17 VAT at
                        // rate 3.9 give 117 / 3.9 = 30, and about 4.36 of VAT.
                        _Node = xmlDoc.CreateElement("cTotalForeign");
                        text1 = xmlDoc.CreateTextNode(((cPriceWithoutVat + cVatPrice) / cDocExchangeRate).ToString());
                        _Node.AppendChild(text1);
                        PrimeryNode.AppendChild(_Node);
                        _Node = xmlDoc.CreateElement("fcTotalForeign");
                        text1 = xmlDoc.CreateTextNode(((cPriceWithoutVat + cVatPrice) / cDocExchangeRate).ToString("N2"));
                        _Node.AppendChild(text1);
                        PrimeryNode.AppendChild(_Node);

                        _Node = xmlDoc.CreateElement("cTotalVatForeign");
                        text1 = xmlDoc.CreateTextNode((cVatPrice / cDocExchangeRate).ToString());
                        _Node.AppendChild(text1);
                        PrimeryNode.AppendChild(_Node);
                        _Node = xmlDoc.CreateElement("fcTotalVatForeign");
                        text1 = xmlDoc.CreateTextNode((cVatPrice / cDocExchangeRate).ToString("N2"));
                        _Node.AppendChild(text1);
                        PrimeryNode.AppendChild(_Node);

                        _Node = xmlDoc.CreateElement("fcPriceBeforeVatForeign");
                        text1 = xmlDoc.CreateTextNode((cPriceWithoutVat / cDocExchangeRate).ToString("N2"));
                        _Node.AppendChild(text1);
                        PrimeryNode.AppendChild(_Node);

                        // The country currency symbol is written next to the foreign totals, so
                        // both currencies can be shown side by side.
                        _Node = xmlDoc.CreateElement("sCountryCurrencySymbol");
                        text1 = xmlDoc.CreateTextNode(_DBInterface.GetCurrencySymbol(_iCountryCurrency));
                        _Node.AppendChild(text1);
                        PrimeryNode.AppendChild(_Node);

                        _Node = xmlDoc.CreateElement("bExchangeRates");
                        text1 = xmlDoc.CreateTextNode("1");
                        _Node.AppendChild(text1);
                        PrimeryNode.AppendChild(_Node);


                        // Each currency gets its own ExchangeRates wrapper with one ExchangeRate
                        // child, and rates use N4, four decimals.
                        foreach (var v in ExchangeRates)
                        {
                            decimal cRate = v.Value;

                            SubSecondaryNode1 = xmlDoc.CreateElement("ExchangeRates");
                            PrimeryNode.AppendChild(SubSecondaryNode1);

                            SubSecondaryNode = xmlDoc.CreateElement("ExchangeRate");
                            SubSecondaryNode1.AppendChild(SubSecondaryNode);

                            _Node = xmlDoc.CreateElement("iCurrency");
                            text1 = xmlDoc.CreateTextNode(v.Key.ToString());
                            _Node.AppendChild(text1);
                            SubSecondaryNode.AppendChild(_Node);

                            _Node = xmlDoc.CreateElement("cExchangeRate");
                            text1 = xmlDoc.CreateTextNode(cRate.ToString("N4"));
                            _Node.AppendChild(text1);
                            SubSecondaryNode.AppendChild(_Node);
                        }
                    }
                }
                else
                {
                    // With no header table the build still goes on to the lines and tenders after
                    // logging.
                    CLogger.LogErr("CInvoice.xskInvoice dsInvoiceHeader in null " + _iInvoiceInternalKey.ToString()); 

                }
                #endregion

                #region "Invoice Lines"
                bool bDifferentVats = false;
                bool bHasDiscounts = false;

                decimal cFirstLineVat = -1;

                bool bPrintRecieptLines = true;
                // Receipts write their lines only when bPrintRecieptDetails is exactly "True";
                // otherwise the whole lines section, including iInvoiceLines and the VAT and
                // discount flags, is left out. Other types write lines whenever tblLines is
                // non-null.
                if (eInvoiceType == eInvoiceType_t.Reciept)
                {
                    string sbPrintRecieptDetails = _DBInterface.GetParam(iItemId, "bPrintRecieptDetails");
                    bPrintRecieptLines = sbPrintRecieptDetails == true.ToString();
                }

                if (bPrintRecieptLines && tblLines != null)
                {
                    // The merged table is stored back through the setter, so the count and loop
                    // below see the merged rows.
                    tblLines = DepositReduction(tblLines, (eLang_t)_iLang);

                    // iInvoiceLines counts the rows left after deposit merging, not the stored
                    // rows.
                    _Node = xmlDoc.CreateElement("iInvoiceLines");
                    text1 = xmlDoc.CreateTextNode(tblLines.Rows.Count.ToString());
                    _Node.AppendChild(text1);
                    PrimeryNode.AppendChild(_Node);

                    int xIndex = -1;
                    // xIndex follows the loop position, so tblLines.Rows[xIndex] is the same row
                    // as dr.
                    foreach (DataRow dr in tblLines.Rows)
                    {
                        xIndex++;

                        SubSecondaryNode = xmlDoc.CreateElement("InvoiceLine");
                        PrimeryNode.AppendChild(SubSecondaryNode);


                        sData = dr["sDesc"].ToString();

                        _Node = xmlDoc.CreateElement("sLinedesc");
                        text1 = xmlDoc.CreateTextNode(sData);
                        _Node.AppendChild(text1);
                        SubSecondaryNode.AppendChild(_Node);



                        // A null line currency or rate falls back to the first header row's value.
                        sData = (dr.IsNull("iCurrency") ? Convert.ToInt16(tblHeader.Rows[0]["iCurrency"]) : Convert.ToInt16(dr["iCurrency"])).ToString();
                        _Node = xmlDoc.CreateElement("iCurrency");
                        text1 = xmlDoc.CreateTextNode(sData);
                        _Node.AppendChild(text1);
                        SubSecondaryNode.AppendChild(_Node);

                        cExchangeRate = dr.IsNull("cExchangeRate") ? Convert.ToDecimal(tblHeader.Rows[0]["cExchangeRate"]) : Convert.ToDecimal(dr["cExchangeRate"]);

                        _Node = xmlDoc.CreateElement("cExchangeRate");
                        text1 = xmlDoc.CreateTextNode(cExchangeRate.ToString());
                        _Node.AppendChild(text1);
                        SubSecondaryNode.AppendChild(_Node);
                        _Node = xmlDoc.CreateElement("fcExchangeRate");
                        text1 = xmlDoc.CreateTextNode(cExchangeRate.ToString("N2"));
                        _Node.AppendChild(text1);
                        SubSecondaryNode.AppendChild(_Node);



                        // Credit invoices write the line price negated, so 50 becomes -50; unit
                        // price, VAT and discount keep their stored signs.
                        cAmount = Convert.ToDecimal(dr["cAmount"]);
                        if (eInvoiceType == eInvoiceType_t.InvoiceCredit)
                        {
                            cAmount = cAmount * -1;
                        }

                        _Node = xmlDoc.CreateElement("cLinePrice");
                        text1 = xmlDoc.CreateTextNode(cAmount.ToString());
                        _Node.AppendChild(text1);
                        SubSecondaryNode.AppendChild(_Node);
                        _Node = xmlDoc.CreateElement("fcLinePrice");
                        text1 = xmlDoc.CreateTextNode(cAmount.ToString("N2"));
                        _Node.AppendChild(text1);
                        SubSecondaryNode.AppendChild(_Node);


                        // The symbol lookup uses the row's own iCurrency. Currency 0 then gets a
                        // fixed local symbol text for language 0 and "ILS" for any other language.
                        string sCurrencySymbol = _DBInterface.GetCurrencySymbol(Convert.ToInt16(tblLines.Rows[xIndex]["iCurrency"]));
                        if (Convert.ToInt16(tblLines.Rows[xIndex]["iCurrency"]) == 0)
                        {
                            sCurrencySymbol = _iLang == 0 ? "שח" : "ILS";
                        }

                        _Node = xmlDoc.CreateElement("sCurrencySymbol");
                        text1 = xmlDoc.CreateTextNode(sCurrencySymbol);
                        _Node.AppendChild(text1);
                        SubSecondaryNode.AppendChild(_Node);

                        cVat = Convert.ToDecimal(dr["cVat"]);

                        // cFirstLineVat starts at -1 as a not-set mark; bDifferentVats turns on
                        // when any later line differs from the first, so rates 17, 17, 0 set it.
                        if (cFirstLineVat == -1)
                        {
                            cFirstLineVat = cVat;
                        }
                        else
                        {
                            if (cFirstLineVat != cVat)
                            {
                                bDifferentVats = true;
                            }
                        }

                        _Node = xmlDoc.CreateElement("cVat");
                        text1 = xmlDoc.CreateTextNode(cVat.ToString());
                        _Node.AppendChild(text1);
                        SubSecondaryNode.AppendChild(_Node);
                        _Node = xmlDoc.CreateElement("fcVat");
                        text1 = xmlDoc.CreateTextNode(cVat.ToString("N2"));
                        _Node.AppendChild(text1);
                        SubSecondaryNode.AppendChild(_Node);



                        // iQty is raised to 1 when null or 0 for the division below, but the iQty
                        // element is rebuilt from the raw column, so a stored 0 is still written
                        // as 0.
                        iQty = dr.IsNull("iQty") ? Convert.ToInt16(1) : Convert.ToInt16(dr["iQty"]);
                        if (iQty == 0) iQty = 1;

                        sData = (dr.IsNull("iQty") ? Convert.ToInt16(1) : Convert.ToInt16(dr["iQty"])).ToString();
                        _Node = xmlDoc.CreateElement("iQty");
                        text1 = xmlDoc.CreateTextNode(sData);
                        _Node.AppendChild(text1);
                        SubSecondaryNode.AppendChild(_Node);



                        // Both unit prices read the same column, so cUnitPrice and
                        // cUnitPriceBeforeDiscount are equal.
                        decimal cUnitPriceBeforeDiscount = Convert.ToDecimal(dr["cUnitPrice"]);

                        decimal cUnitPrice = Convert.ToDecimal(dr["cUnitPrice"]);

                        _Node = xmlDoc.CreateElement("cUnitPrice");
                        text1 = xmlDoc.CreateTextNode(cUnitPrice.ToString());
                        _Node.AppendChild(text1);
                        SubSecondaryNode.AppendChild(_Node);
                        _Node = xmlDoc.CreateElement("fcUnitPrice");
                        text1 = xmlDoc.CreateTextNode(cUnitPrice.ToString("N2"));
                        _Node.AppendChild(text1);
                        SubSecondaryNode.AppendChild(_Node);


                        _Node = xmlDoc.CreateElement("cUnitPriceBeforeDiscount");
                        text1 = xmlDoc.CreateTextNode(cUnitPriceBeforeDiscount.ToString());
                        _Node.AppendChild(text1);
                        SubSecondaryNode.AppendChild(_Node);
                        _Node = xmlDoc.CreateElement("fcUnitPriceBeforeDiscount");
                        text1 = xmlDoc.CreateTextNode(cUnitPriceBeforeDiscount.ToString("N2"));
                        _Node.AppendChild(text1);
                        SubSecondaryNode.AppendChild(_Node);


                        // The stored discount covers the whole line and is divided by the
                        // quantity: 30 over 3 units gives 10 per unit. Any positive per-unit
                        // discount sets bHasDiscounts.
                        decimal cLineDiscount = dr.IsNull("cDiscount") ? Convert.ToDecimal(0) : Convert.ToDecimal(dr["cDiscount"]);
                        decimal cDiscount = cLineDiscount / iQty;
                        if (cDiscount > 0) bHasDiscounts = true;

                        _Node = xmlDoc.CreateElement("cDiscount");
                        text1 = xmlDoc.CreateTextNode(cDiscount.ToString());
                        _Node.AppendChild(text1);
                        SubSecondaryNode.AppendChild(_Node);
                        _Node = xmlDoc.CreateElement("fcDiscount");
                        text1 = xmlDoc.CreateTextNode(cDiscount.ToString("N2"));
                        _Node.AppendChild(text1);
                        SubSecondaryNode.AppendChild(_Node);

                        // The percent is the per-unit discount over the unit price times 100, and
                        // 0 when either is 0. A whole result drops its decimals: 10 off 50 gives
                        // "20", while 10 off 30 gives "33.33". Both percent elements carry the
                        // same text.
                        decimal cDiscountPersent = (cUnitPriceBeforeDiscount == 0 || cLineDiscount == 0) ? 0 : cLineDiscount / iQty / cUnitPriceBeforeDiscount * 100;
                        sData = (cDiscountPersent == Math.Round(cDiscountPersent)) ? cDiscountPersent.ToString("N0") : cDiscountPersent.ToString("N2");

                        _Node = xmlDoc.CreateElement("cDiscountPercent");
                        text1 = xmlDoc.CreateTextNode(sData);
                        _Node.AppendChild(text1);
                        SubSecondaryNode.AppendChild(_Node);
                        _Node = xmlDoc.CreateElement("fcDiscountPercent");
                        text1 = xmlDoc.CreateTextNode(sData);
                        _Node.AppendChild(text1);
                        SubSecondaryNode.AppendChild(_Node);



                        // A null reference type, item key or price level is written as 0.
                        sData = (dr.IsNull("iRefType") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iRefType"])).ToString();
                        _Node = xmlDoc.CreateElement("iRefType");
                        text1 = xmlDoc.CreateTextNode(sData);
                        _Node.AppendChild(text1);
                        SubSecondaryNode.AppendChild(_Node);
                        int iItemInternalKey = dr.IsNull("iItemInternalKey") ? Convert.ToInt16(0) : Convert.ToInt32(dr["iItemInternalKey"]);

                        sData = iItemInternalKey.ToString();
                        _Node = xmlDoc.CreateElement("iItemInternalKey");
                        text1 = xmlDoc.CreateTextNode(sData);
                        _Node.AppendChild(text1);
                        SubSecondaryNode.AppendChild(_Node);

                        int iPriceLevel = dr.IsNull("iPriceLevel") ? Convert.ToInt16(0) : Convert.ToInt32(dr["iPriceLevel"]);

                        sData = iPriceLevel.ToString();
                        _Node = xmlDoc.CreateElement("iPriceLevel");
                        text1 = xmlDoc.CreateTextNode(sData);
                        _Node.AppendChild(text1);
                        SubSecondaryNode.AppendChild(_Node);
                    }


                    _Node = xmlDoc.CreateElement("bHasDifferentVats");
                    text1 = xmlDoc.CreateTextNode(bDifferentVats ? "1" : "0");
                    _Node.AppendChild(text1);
                    PrimeryNode.AppendChild(_Node);

                    _Node = xmlDoc.CreateElement("bHasDiscounts");
                    text1 = xmlDoc.CreateTextNode(bHasDiscounts ? "1" : "0");
                    _Node.AppendChild(text1);
                    PrimeryNode.AppendChild(_Node);
                }
                #endregion

                #region "Tender Lines"
                // cTender sums the tender amounts as stored, before any rate conversion, and feeds
                // fcTotalTender.
                cTender = 0;
                if (tblTender != null)
                {
                    // iTenderLinesCount counts every tender row, since none are merged or skipped.
                    _Node = xmlDoc.CreateElement("iTenderLinesCount");
                    text1 = xmlDoc.CreateTextNode(tblTender.Rows.Count.ToString());
                    _Node.AppendChild(text1);
                    PrimeryNode.AppendChild(_Node);

                    int xIndex = -1;
                    foreach (DataRow dr in tblTender.Rows)
                    {
                        xIndex++;

                        SubSecondaryNode = xmlDoc.CreateElement("TenderLine");
                        PrimeryNode.AppendChild(SubSecondaryNode);

                        int iLineTenderId = dr.IsNull("iTenderId") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iTenderId"]);

                        _Node = xmlDoc.CreateElement("iTenderId");
                        text1 = xmlDoc.CreateTextNode(iLineTenderId.ToString());
                        _Node.AppendChild(text1);
                        SubSecondaryNode.AppendChild(_Node);

                        // The amount is also stored in the instance member cAmount, and cTender
                        // adds that member, which holds the same value.
                        cAmount = this.cAmount = dr.IsNull("cAmount") ? 0 : Convert.ToDecimal(dr["cAmount"]);
                        cTender += this.cAmount;

                        _Node = xmlDoc.CreateElement("cTenderPrice");
                        text1 = xmlDoc.CreateTextNode(cAmount.ToString());
                        _Node.AppendChild(text1);
                        SubSecondaryNode.AppendChild(_Node);
                        _Node = xmlDoc.CreateElement("fcTenderPrice");
                        text1 = xmlDoc.CreateTextNode(cAmount.ToString("n2"));
                        _Node.AppendChild(text1);
                        SubSecondaryNode.AppendChild(_Node);

                        sData = dr["sDetails"].ToString();

                        _Node = xmlDoc.CreateElement("sDetails");
                        text1 = xmlDoc.CreateTextNode(sData.ToString());
                        _Node.AppendChild(text1);
                        SubSecondaryNode.AppendChild(_Node);




                        // A null tender currency or rate falls back to the first header row, as
                        // for lines; the rate is also copied into the instance member
                        // cExchangeRate.
                        iCurrency = dr.IsNull("iCurrency") ? Convert.ToInt16(tblHeader.Rows[0]["iCurrency"]) : Convert.ToInt16(dr["iCurrency"]);

                        sData = iCurrency.ToString();
                        _Node = xmlDoc.CreateElement("iCurrency");
                        text1 = xmlDoc.CreateTextNode(sData);
                        _Node.AppendChild(text1);
                        SubSecondaryNode.AppendChild(_Node);

                        cExchangeRate = this.cExchangeRate = dr.IsNull("cExchangeRate") ? Convert.ToDecimal(tblHeader.Rows[0]["cExchangeRate"]) : Convert.ToDecimal(dr["cExchangeRate"]);

                        _Node = xmlDoc.CreateElement("cExchangeRate");
                        text1 = xmlDoc.CreateTextNode(cExchangeRate.ToString());
                        _Node.AppendChild(text1);
                        SubSecondaryNode.AppendChild(_Node);
                        _Node = xmlDoc.CreateElement("fcExchangeRate");
                        text1 = xmlDoc.CreateTextNode(cExchangeRate.ToString("N4"));
                        _Node.AppendChild(text1);
                        SubSecondaryNode.AppendChild(_Node);

                        // The tender amount is converted by dividing by its rate. A rate of 0 read
                        // from the data leaves the amount as it is.
                        cAmount = cExchangeRate == 0 ? cAmount : cAmount / cExchangeRate;
                        // For example, 390 at rate 3.9 is written here as 100.
                        _Node = xmlDoc.CreateElement("cTenderForignPrice");
                        text1 = xmlDoc.CreateTextNode(cAmount.ToString());
                        _Node.AppendChild(text1);
                        SubSecondaryNode.AppendChild(_Node);
                        _Node = xmlDoc.CreateElement("fcTenderForignPrice");
                        text1 = xmlDoc.CreateTextNode(cAmount.ToString("N2"));
                        _Node.AppendChild(text1);
                        SubSecondaryNode.AppendChild(_Node);




                        string sCurrencySymbol = _DBInterface.GetCurrencySymbol(iCurrency);
                        // As for lines, currency 0 gets the fixed symbol text chosen by language.
                        if (Convert.ToInt16(tblTender.Rows[xIndex]["iCurrency"]) == 0)
                        {
                            sCurrencySymbol = _iLang == 0 ? "שח" : "ILS";
                        }

                        _Node = xmlDoc.CreateElement("sCurrencySymbol");
                        text1 = xmlDoc.CreateTextNode(sCurrencySymbol);
                        _Node.AppendChild(text1);
                        SubSecondaryNode.AppendChild(_Node);

                        // sDetails is split on ";", and each part becomes sDetail_0, sDetail_1 and
                        // so on, in order.
                        string[] sdetails = dr["sDetails"].ToString().Split(Convert.ToChar(";"));

                        string sData1 = "";
                        short iTenderId = 0;
                        try
                        {
                            iTenderId = Convert.ToInt16(dr["iTenderId"]);
                        }
                        catch
                        {
                        }
                        for (int i = 0; i < sdetails.Length; i++)
                        {
                            sData1 = sdetails[i];
                            
                            // For credit card tenders, the sixth part is cut to its last four
                            // characters while the loop is still at the first part, so sDetail_5
                            // is written shortened: "1234567890" gives "7890". With fewer than six
                            // parts, the empty catch leaves everything unchanged.
                            if (i == 0 && iTenderId == Convert.ToInt32(eTenderType_t.CreditCard))
                            {
                                try
                                {
                                    if (sdetails[5].Length > 4)
                                    {
                                        sdetails[5] = sdetails[5].Substring(sdetails[5].Length - 4);
                                    }
                                }
                                catch
                                {
                                }
                            }
                            else if (i == 0 && iTenderId == Convert.ToInt32(eTenderType_t.Vauchers))
                            {
                                sData1.Substring(0, 1);

                                // For voucher tenders, the first part loses its first two
                                // characters, so "ab123" gives "123"; a first part shorter than
                                // two characters throws and ends the build.
                                sData1 = sData1.Substring(2);
                            }


                            _Node = xmlDoc.CreateElement("sDetail_" + i.ToString());
                            text1 = xmlDoc.CreateTextNode(sData1);
                            _Node.AppendChild(text1);
                            SubSecondaryNode.AppendChild(_Node);
                        }
                        sData = "";
                    }

                    // fcTotalTender is the unconverted sum in N2, written only when the tender
                    // table is non-null.
                    _Node = xmlDoc.CreateElement("fcTotalTender");
                    text1 = xmlDoc.CreateTextNode(cTender.ToString("N2"));
                    _Node.AppendChild(text1);
                    PrimeryNode.AppendChild(_Node);
                }
                #endregion

                #region "Tender Summary"
                decimal cTenderPriceSummary = 0;

                // This sums the raw cAmount of every tender row again, with the null check used
                // above. A null amount counts as 0.
                foreach (DataRow dr in tblTender.Rows)
                {
                    cTenderPriceSummary += dr.IsNull("cAmount") ? 0 : Convert.ToDecimal(dr["cAmount"]);
                }

                // The same unconverted sum as cTender, written both raw and in N2.
                _Node = xmlDoc.CreateElement("cTenderPriceTotal");
                text1 = xmlDoc.CreateTextNode(cTenderPriceSummary.ToString());
                _Node.AppendChild(text1);
                PrimeryNode.AppendChild(_Node);
                _Node = xmlDoc.CreateElement("fcTenderPriceTotal");
                text1 = xmlDoc.CreateTextNode(cTenderPriceSummary.ToString("N2"));
                _Node.AppendChild(text1);
                PrimeryNode.AppendChild(_Node);
                #endregion
            }
            catch (Exception ex)
            {
                // The log gets the XML built so far, and the caller gets an empty string instead
                // of a partial document.
                CLogger.LogErr("xmlInvoice sbXml: " + xmlDoc.OuterXml, ex);
                return "";
            }

            return xmlDoc.OuterXml;
        }



        /// <summary>
        /// Writes the business header as ten elements under RootNode, in fixed order: name with its
        /// language flag, address, HP number, both phones with their lengths, fax and business
        /// type. Name, address and HP number are trimmed and null-safe; the phones are taken as
        /// non-null, since their lengths are read directly.
        /// </summary>
        public static void InvoiceBusinessHeader_AddToXML(BCInvoiceBusinessHeader InvoiceBusinessHeader, ref XmlDocument xmlDoc, XmlElement RootNode)
        {

            XmlElement _Node;
            XmlText text1;

            string sData = InvoiceBusinessHeader.sBusinessName;

            // The flag is the negation of CStr._bHebExists on the untrimmed name.
            bool bIsEnglishName = !CStr._bHebExists(sData);

            _Node = xmlDoc.CreateElement("InvoiceBusinessName");
            text1 = xmlDoc.CreateTextNode(sData == null ? "" : sData.Trim());
            _Node.AppendChild(text1);
            RootNode.AppendChild(_Node);

            _Node = xmlDoc.CreateElement("bIsEnglishInvoiceBusinessName");
            text1 = xmlDoc.CreateTextNode(bIsEnglishName ? "1" : "0");
            _Node.AppendChild(text1);
            RootNode.AppendChild(_Node);

            sData = InvoiceBusinessHeader.sAddress;


            _Node = xmlDoc.CreateElement("InvoiceSelfAddress");
            text1 = xmlDoc.CreateTextNode(sData == null ? "" : sData.Trim());
            _Node.AppendChild(text1);
            RootNode.AppendChild(_Node);


            sData = InvoiceBusinessHeader.sHPNumber;
            _Node = xmlDoc.CreateElement("HPNumber");
            text1 = xmlDoc.CreateTextNode(sData == null ? "" : sData.Trim());
            _Node.AppendChild(text1);
            RootNode.AppendChild(_Node);

            sData = InvoiceBusinessHeader.sTel1;

            _Node = xmlDoc.CreateElement("sTel1_Len");
            text1 = xmlDoc.CreateTextNode(sData.Length.ToString());
            _Node.AppendChild(text1);
            RootNode.AppendChild(_Node);

            _Node = xmlDoc.CreateElement("sTel1");
            text1 = xmlDoc.CreateTextNode(sData);
            _Node.AppendChild(text1);
            RootNode.AppendChild(_Node);

            sData = InvoiceBusinessHeader.sTel2;

            _Node = xmlDoc.CreateElement("sTel2_Len");
            text1 = xmlDoc.CreateTextNode(sData.Length.ToString());
            _Node.AppendChild(text1);
            RootNode.AppendChild(_Node);


            _Node = xmlDoc.CreateElement("sTel2");
            text1 = xmlDoc.CreateTextNode(sData);
            _Node.AppendChild(text1);
            RootNode.AppendChild(_Node);

            sData = InvoiceBusinessHeader.sFax;
            _Node = xmlDoc.CreateElement("sFax");
            text1 = xmlDoc.CreateTextNode(sData);
            _Node.AppendChild(text1);
            RootNode.AppendChild(_Node);


            //Bussiness type
            sData = ((int)InvoiceBusinessHeader.eBussinessType).ToString();
            // The enum is written as its integer value.
            _Node = xmlDoc.CreateElement("eBussinessType");
            text1 = xmlDoc.CreateTextNode(sData);
            _Node.AppendChild(text1);
            RootNode.AppendChild(_Node);
        }


        /// <summary>
        /// Merges every line whose sLineDesc equals the translated "deposit" text for the given
        /// language into one line and deletes the rest. tbl is changed in place, including a table
        /// taken from dsPreLoad, and returned. On any exception the copy made before any change is
        /// returned instead, though tbl may already be partly changed.
        /// </summary>
        private DataTable DepositReduction(DataTable tbl, eLang_t eClientLang)
        {
            // The copy is taken first so the catch can return the rows as they were.
            DataTable dtRet = tbl.Copy();
            try
            {

                DataRow drDeposityLine = null;
                DataRow dr;
                List<int> rowsIndexes = new List<int>();
                //find Deposit
                for (int i = tbl.Rows.Count - 1; i >= 0; i--)
                {
                    // Scanning from the end makes the last deposit row the one that keeps the
                    // total, and collects the other indexes from high to low.
                    dr = tbl.Rows[i];
                    // The translation is fetched again for each row, and only an exact match
                    // counts as a deposit.
                    if (dr["sLineDesc"].ToString() == _DBInterface.Translate("deposit", eClientLang))
                    {
                        if (drDeposityLine == null)
                        {
                            drDeposityLine = dr;
                        }
                        else
                        {
                            // Each further deposit adds its cLinePrice to the kept row, which then
                            // gets that total as unit price and quantity 1. Example: deposits of
                            // 10, 20 and 30 at rows 2, 5 and 7 leave row 7 with 60, unit price 60
                            // and quantity 1, and rows 5 and 2 listed for deletion.
                            drDeposityLine["cLinePrice"] = Convert.ToDecimal(drDeposityLine["cLinePrice"]) + Convert.ToDecimal(dr["cLinePrice"]);
                            drDeposityLine["cUnitPrice"] = drDeposityLine["cLinePrice"];
                            drDeposityLine["iQty"] = 1;


                            rowsIndexes.Add(i);
                        }
                    }
                }

                // Rows are deleted from the highest index down, so deleting one never shifts a row
                // still waiting, whether Delete removes a newly added row at once or only marks an
                // unchanged one.
                for (int i = 0; i < rowsIndexes.Count; i++)
                {
                    tbl.Rows[rowsIndexes[i]].Delete();
                }
                // AcceptChanges drops the rows marked deleted and commits the merged totals, so
                // Rows.Count in the caller reflects the merge.
                tbl.AcceptChanges();
            }
            catch
            {
                return dtRet;
            }

            return tbl;
        }




    }
}
