/*
 * Prepares the data for an invoice form from a request. GetLikeAngular validates the request and
 * restores the handshake state from Session_ish. CheckRequest then puts questions to the caller
 * (bill type, room scope, down payment and others) until every choice it needs is answered or
 * defaulted. Once no question is pending, ProcessResponse picks a loader by loading type; the
 * loaders turn a reservation, a set of orders, earlier invoices or lines sent in the request into
 * invoice lines, and _Get also works out what has been paid per line. The request, the loading
 * options and several lazily loaded, cached properties (_Res, _O, _Item, _ItemParams, _Client) are
 * shared instance state, so _Request must be set before any of them is read. ProcessResponse
 * finally fills the dropdowns, defaults and balances the form shows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EldeTro;
using EldeTro.Cache;

using RalteRia.Data.Entity;
using RalteRia.Data.Types;
using Newtonsoft.Json;
namespace GalvaRix.Invoice
{
   public partial class CFrmInvoice
    {
        /// <summary>
        /// Every query, message lookup and translation in this class goes through this one
        /// interface, which is set once by the constructor.
        /// </summary>
        BCDBInterface _DBInterface;
        /// <summary>
        /// The request being served. GetLikeAngular stores it, and the public Get overloads create
        /// or reuse it. The lazy properties (_Item, _ItemParams, _Res, _O, _iClientId and others)
        /// read its ids, so it has to be in place before any of them is touched.
        /// </summary>
        CFrmInvoiceRequest _Request;
        /// <summary>
        /// Holds the handshake state. It is rebuilt from the request's Session_ish string and
        /// written back as a string at the end of GetLikeAngular, so a choice settled in one round
        /// stays settled in the next. CheckRequest treats any field that is already set as answered
        /// and does not ask about it again.
        /// </summary>
        CHandShakeLoadingOptions _LoadingOptions;
        /// <summary>
        /// The loaders rebuild this from _Item.iClientsItemId and _Res.iClientId before they build
        /// lines. _sRemark and _Get_Merakezet read its language and full name, so a remark reflects
        /// whichever loader ran last.
        /// </summary>
        CClientLight _ResClient;
        /// <summary>
        /// The language given at construction. It is used only when a reservation is filled;
        /// messages and translations for the form use the request's own iLang.
        /// </summary>
        eLang_t _eLang;
        /// <summary>
        /// Backing fields for the lazy properties further down. __Res and __O are reloaded whenever
        /// _Request.iOrderId no longer matches their order id, and __Client whenever _iClientId
        /// changes. __Item and __ItemParams are filled once and kept for the life of the instance.
        /// </summary>
        CReservation __Res;
        bxOrders __O;
        CClientLight __Client;
        CWhoAmI __Item;
        FrmInvoiceParams __ItemParams;

        /// <summary>
        /// Only stores its arguments; no database access happens until a request is served.
        /// </summary>
        public CFrmInvoice(BCDBInterface a_DBInterface, eLang_t a_eLang)
        {
            this._DBInterface = a_DBInterface;           
            this._eLang = a_eLang;
        }

        /// <summary>
        /// The public entry point for the form. A request that fails validation returns at once
        /// with the error and without Session_ish. Otherwise the handshake runs first, and lines
        /// are loaded only when it has nothing left to ask. The caller is expected to answer any
        /// returned questions and send the request again with HandShakeAnswers and the returned
        /// Session_ish.
        /// </summary>
        public CFrmInvoiceResponse GetLikeAngular(CFrmInvoiceRequest Request)
        {
            CFrmInvoiceResponse Response = null;


            // Item1 is an error code, with 0 meaning valid, and Item2 is its text. For example, a
            // Payment request with iOrderId 0 yields (-2, "Order Key is missing").
            var IsValid = IsValidRequest(Request);
            if (IsValid.Item1 != 0)
            {
                Response = new CFrmInvoiceResponse();
                Response.iErr = IsValid.Item1;
                Response.sErr = IsValid.Item2;
                return Response;
            }

            // The request is stored before the options are built because every lazy property used
            // by CheckRequest and ProcessResponse reads _Request.
            this._Request = Request;
            this._LoadingOptions = new CHandShakeLoadingOptions(this._Request.Session_ish);

            try
            {
                // A non-empty HandShakeResponse means at least one question or message is pending.
                // In that case no lines are loaded this round, and the caller gets only the
                // questions.
                Response = CheckRequest(Request);
                if (Response.HandShakeResponse.Count <= 0)
                {
                    ProcessResponse(Request, ref Response);
                }

            }
            catch (Exception ex)
            {
                // Marks an exception that escaped both stages as -1; CheckRequest reports its own
                // failures as -3 and ProcessResponse as -2.
                Response.iErr = -1;
                Response.sErr = ex.Message;
            }
            // The session string is written back even after an error, so that whatever was settled
            // in _LoadingOptions this round travels back to the caller.
            Response.Session_ish = this._LoadingOptions.ToString();

            return Response;
        }
 
        /// <summary>
        /// Runs the handshake. Each step looks at one loading option; if it is unset, the step
        /// first looks for an answer under a fixed key in HandShakeAnswers. If an answer is found
        /// it is stored; if not, the step either derives a default or adds a question and returns
        /// at once. Usually one question goes out per round; BILL_TYPE can go out together with
        /// ORDER_OR_ROOM. Lines with iType 2 carry an empty key, so no answer is ever matched to
        /// them, and the same condition stops every later round as well.
        /// </summary>
        CFrmInvoiceResponse CheckRequest(CFrmInvoiceRequest Request)
        {
            var Response = new CFrmInvoiceResponse();
            Response.HandShakeResponse = new List<CHandShakeQuestionsLine>();

            try { 
            // These two flags are set only by the down-payment and 100-VAT checks below, and they
            // decide whether those questions are asked.
            bool bNoDownPaymentDoneYet = false;
            bool bNo100LinesYet = false;
            // Only Payment and UnpaidOrders have handshake steps. Any other loading type returns
            // an empty question list and goes straight to loading.
            switch ((eFrmInvoice_OpenParamType_t)Request.iLoadingType)
            {
                case eFrmInvoice_OpenParamType_t.Payment:

                    // Math.Pow(2, 4) is 16, so this tests that bit of the order header's iFlag.
                    // When it is set, only an iType 2 message is returned and no other check runs.
                    // _O returns null when the header cannot be loaded; the exception that follows
                    // lands in the catch at the end as iErr -3.
                    if ((this._O.iFlag & Convert.ToInt32(Math.Pow((double)2, (double)4))) > 0)
                    {
                        CHandShakeQuestionsLine k1 = new CHandShakeQuestionsLine();
                        k1.sKey = "";
                        k1.iType = 2;
                        k1.sQuestion = this._DBInterface.Msg(412, (eLang_t)(int)Request.iLang);
                        Response.HandShakeResponse.Add(k1);
                        return Response;
                    }

                    // A True here ends all Payment checks: bill type, room scope, down payment,
                    // 100-VAT and monthly option are then neither asked nor defaulted.
                    if (this._LoadingOptions.eServiceInvoiceBasedOn == eBoolean_t.True)
                        break;

                    if (this._LoadingOptions.eServiceInvoiceBasedOn == eBoolean_t.Null)
                    {

                        // The answer is parsed with Convert.ToBoolean, so only "true" or "false"
                        // in any letter case parse. Any other text throws, the exception is
                        // swallowed, and the answer counts as false. A true answer breaks out of
                        // the switch at once.
                        var k = GetAnswer(Request.HandShakeAnswers, "SERVICE_INVOICE_BASED");
                        if (!String.IsNullOrEmpty(k))
                        {
                            bool bAnswer = false;
                            try
                            {
                                bAnswer = Convert.ToBoolean(k);
                            }
                            catch
                            { }

                            this._LoadingOptions.eServiceInvoiceBasedOn = bAnswer ? eBoolean_t.True : eBoolean_t.False;
                            if (this._LoadingOptions.eServiceInvoiceBasedOn == eBoolean_t.True)
                                break;
                        }
                        else
                        {
                            // With no answer yet, the order's invoice rows are filtered to
                            // iInvoiceType 6. The question is asked only when such an invoice
                            // exists and dsInvoiceJoin with type 1 finds no row for it. Every
                            // other outcome stores False, so the check is not repeated in later
                            // rounds.
                            DataSet dsInvHdrLines = this._DBInterface.dsInvoiceHeaderLines(this._ItemParams.iInvoiceItemId, (this._ItemParams.iItemId), Request.iOrderId);


                            DataView dv = dsInvHdrLines.Tables[0].DefaultView;
                            dv.RowFilter = "iInvoiceType = " + 6.ToString();
                            if (dv.Count > 0)
                            {

                                int iServiceInvId = 0;
                                int iInvoiceId = 0;
                                try
                                {
                                    // Only the first matching row is used. If its id columns do
                                    // not convert, both ids stay 0 and the join lookup runs with
                                    // key 0.
                                    iInvoiceId = Convert.ToInt32(dv[0]["iInvoiceId"]);
                                    iServiceInvId = Convert.ToInt32(dv[0]["iInvoiceInternalKey"]);
                                }
                                catch
                                { }
                                var dsInvJoin = this._DBInterface.dsInvoiceJoin(this._ItemParams.iInvoiceItemId, iServiceInvId, 1);
                                dv = dsInvJoin.Tables[0].DefaultView;
                                if (dv.Count == 0)
                                {

                                    // The internal key is stored in the options before the
                                    // question goes out, so it comes back in Session_ish together
                                    // with the answer.
                                    this._LoadingOptions.iServiceInvoiceBasedOn = iServiceInvId;

                                    CHandShakeQuestionsLine k4 = new CHandShakeQuestionsLine();
                                    k4.sKey = "SERVICE_INVOICE_BASED";
                                    k4.iType = 0;
                                    k4.sQuestion = this._DBInterface.Msg(264, (eLang_t)(int)Request.iLang) +
                                    " " + iInvoiceId.ToString();
                                    Response.HandShakeResponse.Add(k4);

                                    return Response;
                                }
                                else
                                {
                                    this._LoadingOptions.eServiceInvoiceBasedOn = eBoolean_t.False;
                                }


                            }
                            else
                            {
                                this._LoadingOptions.eServiceInvoiceBasedOn = eBoolean_t.False;
                            }
                        }
                    }


                    // The bill type is settled once per session. Only an order with an agent
                    // (iAgentId > 0) can end up with anything other than Regular.
                    if (!this._LoadingOptions.bBillType_Set)
                    {
                        if (this._O.iAgentId > 0)
                        {
                            // The options offered for BILL_TYPE are "1" and "2". An unparseable
                            // answer becomes 0 and is still cast to eBill_Type_t and marked as
                            // set.
                            var k = GetAnswer(Request.HandShakeAnswers, "BILL_TYPE");
                            if (!String.IsNullOrEmpty(k))
                            {
                                int iAnswer = 0;
                                try
                                {
                                    iAnswer = Convert.ToInt32(k);
                                }
                                catch
                                {
                                    iAnswer = 0;
                                }
                                this._LoadingOptions.eBillType = (eBill_Type_t)iAnswer;
                                this._LoadingOptions.bBillType_Set = true;

                                // ORDER_OR_ROOM is read in the same round because it may have been
                                // asked together with BILL_TYPE. GetAnswer returns "" when the key
                                // is missing, and Convert.ToInt32("") throws, so a missing answer
                                // gives 0 and therefore False. Only "2" means this room only.
                                k = GetAnswer(Request.HandShakeAnswers, "ORDER_OR_ROOM");
                                try
                                {
                                    iAnswer = Convert.ToInt32(k);
                                }
                                catch
                                {
                                    iAnswer = 0;
                                }
                                this._LoadingOptions.eThisRoomOnly = iAnswer == 2 ? eBoolean_t.True : eBoolean_t.False;
                            }
                            
                            // With no answer, the agent is loaded. An Offsiter agent gets the
                            // BILL_TYPE question; any other agent type silently gets Regular.
                            if (!this._LoadingOptions.bBillType_Set)
                            {
                                var currentAgent = this._DBInterface.Agent(this._Item.iParentItemId, this._O.iAgentId);
                                if (currentAgent.iAgentType == (int)eAgentType_t.Offsiter)
                                {
                                    CHandShakeQuestionsLine k3 = new CHandShakeQuestionsLine();
                                    k3.sKey = "BILL_TYPE";
                                    k3.iType = 1;
                                    k3.sQuestion = "";
                                    k3.Options = new List<MyKeyValue>();

                                    MyKeyValue k4 = new MyKeyValue();
                                    k3.Options.Add(k4);
                                    k4.Key = "1";
                                    k4.Value = this._DBInterface.Translate("AgentBill", (eLang_t)(int)Request.iLang);

                                    k4 = new MyKeyValue();
                                    k3.Options.Add(k4);
                                    k4.Key = "2";
                                    k4.Value = this._DBInterface.Translate("GuestBill", (eLang_t)(int)Request.iLang);


                                    Response.HandShakeResponse.Add(k3);

                                    // ORDER_OR_ROOM is added only when one reservation line was
                                    // named and the order has more than one room. _O sets iRooms
                                    // from the count of lines with iLineStatus 1.
                                    if (Request.iReservationsLineId > 0 && this._O.iRooms > 1)
                                    {
                                        k3 = new CHandShakeQuestionsLine();
                                        k3.sKey = "ORDER_OR_ROOM";
                                        k3.iType = 1;
                                        k3.sQuestion = "";
                                        k3.Options = new List<MyKeyValue>();

                                        k4 = new MyKeyValue();
                                        k3.Options.Add(k4);
                                        k4.Key = "1";
                                        k4.Value = this._DBInterface.Msg(141, (eLang_t)(int)Request.iLang);

                                        k4 = new MyKeyValue();
                                        k3.Options.Add(k4);
                                        k4.Key = "2";
                                        k4.Value = this._DBInterface.Msg(142, (eLang_t)(int)Request.iLang);

                                        Response.HandShakeResponse.Add(k3);
                                    }


                                    return Response;
                                }
                                else
                                {
                                    this._LoadingOptions.eBillType = eBill_Type_t.Regular;
                                    this._LoadingOptions.bBillType_Set = true;
                                }
                            }

                        }
                        else
                        {
                            this._LoadingOptions.eBillType = eBill_Type_t.Regular;
                            this._LoadingOptions.bBillType_Set = true;
                        }
                    }

                    // The room scope may already have been set by the BILL_TYPE answer above; in
                    // that case this whole block is skipped.
                    if (this._LoadingOptions.eThisRoomOnly == eBoolean_t.Null)
                    {
                        var k = GetAnswer(Request.HandShakeAnswers, "ORDER_OR_ROOM");
                        if (!String.IsNullOrEmpty(k))
                        {
                            int iAnswer = 0;
                            try
                            {
                                iAnswer = Convert.ToInt32(k);
                            }
                            catch
                            {
                                iAnswer = 0;
                            }
                            this._LoadingOptions.eThisRoomOnly = iAnswer == 2 ? eBoolean_t.True : eBoolean_t.False;
                        }
                        else
                        {
                            // A one-room order opened from a line, with a bill type other than
                            // Guest, is treated as the whole order. The if/else that follows
                            // reaches the same False for that case through its else branch.
                            if (this._O.iRooms == 1 && (Request.iReservationsLineId > 0) && this._LoadingOptions.eBillType != eBill_Type_t.Guest)
                            {
                                this._LoadingOptions.eThisRoomOnly = eBoolean_t.False;
                            }


                            if (this._O.iRooms > 1 && this._LoadingOptions.eBillType == eBill_Type_t.Regular)
                            {
                                if (this._O.iPayClientId > 0)
                                {
                                    this._LoadingOptions.eThisRoomOnly = eBoolean_t.False;
                                    if (Request.lstReservationLines != null)
                                    {
                                        Request.lstReservationLines.Clear();
                                    }
                                }
                                else
                                {
                                    if (Request.iReservationsLineId > 0 && this._O.iRooms > 1)
                                    {
                                        CHandShakeQuestionsLine k3 = new CHandShakeQuestionsLine();
                                        k3.sKey = "ORDER_OR_ROOM";
                                        k3.iType = 1;
                                        k3.sQuestion = "";
                                        k3.Options = new List<MyKeyValue>();

                                        MyKeyValue k4 = new MyKeyValue();
                                        k3.Options.Add(k4);
                                        k4.Key = "1";
                                        k4.Value = this._DBInterface.Msg(141, (eLang_t)(int)Request.iLang);

                                        k4 = new MyKeyValue();
                                        k3.Options.Add(k4);
                                        k4.Key = "2";
                                        k4.Value = this._DBInterface.Msg(142, (eLang_t)(int)Request.iLang);

                                        Response.HandShakeResponse.Add(k3);
                                        return Response;
                                    }
                                    else
                                    {
                                        this._LoadingOptions.eThisRoomOnly = eBoolean_t.False;
                                    }
                                }
                            }
                            else
                            {
                                // Reached for orders with at most one room and for Guest or
                                // AgentBill bills; none of these is asked, and all are billed for
                                // the whole order.
                                this._LoadingOptions.eThisRoomOnly = eBoolean_t.False;
                            }


                        }
                    }


                    // The property-management question is asked only when both item parameters are
                    // on and the action is not yet ActRegular. Option keys 1 to 3 are cast
                    // straight to the enum, and an unparseable answer becomes 0.
                    if (this._LoadingOptions.ePropMng_Inv_action != ePropMng_Inv_action_t.ActRegular &&
                        this._ItemParams.bPropertyManagement && this._ItemParams.bPrprtyMng_InvOnOperationAgentExtras)
                    {
                        var k = GetAnswer(Request.HandShakeAnswers, "INV_ON_OPERATION_AGENT_EXTRAS");
                        if (!String.IsNullOrEmpty(k))
                        {
                            int iAnswer = 0;
                            try
                            {
                                iAnswer = Convert.ToInt32(k);
                            }
                            catch
                            {
                                iAnswer = 0;
                            }
                            this._LoadingOptions.ePropMng_Inv_action = (ePropMng_Inv_action_t)iAnswer;
                        }
                        else
                        {
                            CHandShakeQuestionsLine k3 = new CHandShakeQuestionsLine();
                            k3.sKey = "INV_ON_OPERATION_AGENT_EXTRAS";
                            k3.iType = 1;
                            k3.sQuestion = "";
                            k3.Options = new List<MyKeyValue>();

                            MyKeyValue k4 = new MyKeyValue();
                            k3.Options.Add(k4);
                            k4.Key = "1";
                            k4.Value = this._DBInterface.Msg(2008, (eLang_t)(int)Request.iLang);

                            k4 = new MyKeyValue();
                            k3.Options.Add(k4);
                            k4.Key = "2";
                            k4.Value = this._DBInterface.Msg(2009, (eLang_t)(int)Request.iLang);

                            k4 = new MyKeyValue();
                            k3.Options.Add(k4);
                            k4.Key = "3";
                            k4.Value = this._DBInterface.Translate("default", (eLang_t)(int)Request.iLang);

                            Response.HandShakeResponse.Add(k3);
                            return Response;
                        }
                    }
                    // Under property management, any action other than ActRegular ends the Payment
                    // checks, so the down-payment, 100-VAT and monthly questions are not reached.
                    if (this._ItemParams.bPropertyManagement && this._LoadingOptions.ePropMng_Inv_action != ePropMng_Inv_action_t.ActRegular)
                    {

                        break;
                    }

                    // An unparseable DOWN_PAYMENT answer leaves bValue null. Convert.ToBoolean of
                    // a null object returns false, so such an answer counts as No.
                    if (this._LoadingOptions.eDownPaymentOnly == eBoolean_t.Null)
                    {

                        var k = GetAnswer(Request.HandShakeAnswers, "DOWN_PAYMENT");
                        if (!String.IsNullOrEmpty(k))
                        {
                            bool? bValue = null;
                            try
                            {
                                bValue = Convert.ToBoolean(k);
                            }
                            catch
                            { }
                            this._LoadingOptions.eDownPaymentOnly = Convert.ToBoolean(bValue) ? eBoolean_t.True : eBoolean_t.False;
                        }
                        else
                        {

                            // For a non-Guest bill with bDownPaymentOnOrder on, the question is
                            // asked only if the order has no invoice rows at all. Otherwise it is
                            // asked only when the active lines and extras carry no commission, the
                            // header has a positive commission, the order starts after today, and
                            // there are still no invoice rows. Any exception in that path leaves
                            // the flag false, so no question is asked.
                            if (this._LoadingOptions.eBillType != eBill_Type_t.Guest && this._ItemParams.bDownPaymentOnOrder)
                            {
                                DataSet dsDown = this._DBInterface.dsInvoiceHeaderLines(this._ItemParams.iInvoiceItemId, Request.iResItemId, Request.iOrderId);
                                bNoDownPaymentDoneYet = dsDown.Tables[0].Rows.Count == 0;
                            }
                            else
                            {
                                try
                                {
                                    var k4 = this._DBInterface.ResHeader(Request.iResItemId, Request.iOrderId, (short)eOrderLineType_t.Reservation);
                                    var lst = from r in this._DBInterface.ResLines(Request.iResItemId, Request.iOrderId, (short)eOrderLineType_t.Reservation) where r.iLineStatus == 1 select r;
                                    var lstExtras = from r in this._DBInterface.Adds(Request.iResItemId, Request.iOrderId, (short)eOrderLineType_t.Reservation) where r.iLineStatus == 1 select r;

                                    decimal cCommFields = 0;
                                    foreach (var rLine in lst)
                                    {
                                        cCommFields += rLine.cMidaliaCommission;
                                    }
                                    foreach (var xtrLine in lstExtras)
                                    {
                                        cCommFields += xtrLine.cMidaliaCommission;
                                    }

                                    // cCommFields holds the summed line and extra commissions, and
                                    // it is read only for equality with zero.
                                    if (cCommFields == 0 && cCommFields == 0 && k4.cCommission > 0 && k4.dtStart > DateTime.Today)
                                    {
                                        DataSet dsDown = this._DBInterface.dsInvoiceHeaderLines(this._ItemParams.iInvoiceItemId, Request.iResItemId, Request.iOrderId);
                                        bNoDownPaymentDoneYet = dsDown.Tables[0].Rows.Count == 0;
                                    }

                                }
                                catch { }

                            }

                            // When no question is asked, False is stored, and that value is what
                            // opens the 100-VAT step below.
                            if (bNoDownPaymentDoneYet)
                            {
                                CHandShakeQuestionsLine k3 = new CHandShakeQuestionsLine();
                                k3.sKey = "DOWN_PAYMENT";
                                k3.iType = 0;
                                k3.sQuestion = this._DBInterface.Msg(283, (eLang_t)(int)Request.iLang);

                                Response.HandShakeResponse.Add(k3);
                                return Response;
                            }
                            else
                            {
                                this._LoadingOptions.eDownPaymentOnly = eBoolean_t.False;
                            }
                        }
                    }


                    // The 100-VAT step runs only when the down-payment option is explicitly False.
                    // An invalid answer counts as false here in the same way as DOWN_PAYMENT.
                    if (this._LoadingOptions.eDownPaymentOnly == eBoolean_t.False)
                    {

                        var k = GetAnswer(Request.HandShakeAnswers, "Pay100Vat");
                        if (!String.IsNullOrEmpty(k))
                        {
                            bool? bValue = null;
                            try
                            {
                                bValue = Convert.ToBoolean(k);
                            }
                            catch
                            { }
                            this._LoadingOptions.ePay100VatOnly = Convert.ToBoolean(bValue) ? eBoolean_t.True : eBoolean_t.False;
                        }
                        else
                        {
                            // The question is asked only when the paying side is a no-VAT client
                            // while the reservation client is not (_bPayingNoVatAgent_NeedAddVat),
                            // and the income rows (iInvoiceType < 4) with cVat 100 sum to 0. For
                            // example, rows of 50 and -50 sum to 0, so the question is asked
                            // again.
                            if (this._bPayingNoVatAgent_NeedAddVat)
                            {
                                decimal cSum100Vat = 0;
                                DataSet dsCntOfInvLines = this._DBInterface.dsInvoiceHeaderLines(this._ItemParams.iInvoiceItemId, Request.iResItemId, Request.iOrderId);
                                DataView dvInvLines = dsCntOfInvLines.Tables[0].DefaultView;
                                dvInvLines.RowFilter = "iInvoiceType < 4 and cVat = 100";
                                foreach (DataRowView dr in dvInvLines)
                                {
                                    cSum100Vat += Convert.ToDecimal(dr["IL_cAmount"]);
                                }
                                if (cSum100Vat == 0)
                                {
                                    bNo100LinesYet = true;
                                }

                            }

                            if (bNo100LinesYet)
                            {
                                CHandShakeQuestionsLine k3 = new CHandShakeQuestionsLine();
                                k3.sKey = "Pay100Vat";
                                k3.iType = 0;
                                k3.sQuestion = this._DBInterface.Msg(1983, (eLang_t)(int)Request.iLang);

                                Response.HandShakeResponse.Add(k3);
                                return Response;
                            }
                            else
                            {
                                this._LoadingOptions.ePay100VatOnly = eBoolean_t.False;
                            }
                        }

                    }

                    // The monthly option is asked only for monthly reservations. Every other
                    // reservation gets All without a question.
                    if (this._LoadingOptions.eMonthlyPayOption == eMonthlyPayOption_t.NotSet &&
                        Response.HandShakeResponse.Count == 0)
                    {

                        if (this._Res.bMonthly)
                        {
                            var k = GetAnswer(Request.HandShakeAnswers, "eMonthlyPayOption");
                            if (!String.IsNullOrEmpty(k))
                            {
                                int iAnswer;
                                try
                                {
                                    iAnswer = Convert.ToInt32(k);
                                }
                                catch
                                {
                                    iAnswer = 0;
                                }
                                // The answer, from keys "1" to "3", is cast to the enum with no
                                // range check, and an unparseable answer becomes 0.
                                this._LoadingOptions.eMonthlyPayOption = (eMonthlyPayOption_t)iAnswer;
                            }
                            else
                            {
                                CHandShakeQuestionsLine k3 = new CHandShakeQuestionsLine();
                                k3.sKey = "eMonthlyPayOption";
                                k3.iType = 1;
                                k3.sQuestion = "";
                                k3.Options = new List<MyKeyValue>();

                                MyKeyValue k4 = new MyKeyValue();
                                k3.Options.Add(k4);
                                k4.Key = "1";
                                k4.Value = this._DBInterface.Translate("all", (eLang_t)(int)Request.iLang);

                                k4 = new MyKeyValue();
                                k3.Options.Add(k4);
                                k4.Key = "2";
                                k4.Value = this._DBInterface.Translate("MonthlyPayment", (eLang_t)(int)Request.iLang) + " - " +
                                    this._DBInterface.Translate("thisMonth", (eLang_t)(int)Request.iLang);

                                k4 = new MyKeyValue();
                                k3.Options.Add(k4);
                                k4.Key = "3";
                                k4.Value = this._DBInterface.Translate("MonthlyPayment", (eLang_t)(int)Request.iLang) + "-" +
                                    this._DBInterface.Translate("thisMonth", (eLang_t)(int)Request.iLang) + " " +
                                     this._DBInterface.Translate("and", (eLang_t)(int)Request.iLang) + " " +
                                      this._DBInterface.Translate("Next", (eLang_t)(int)Request.iLang) + " " +
                                       this._DBInterface.Translate("month", (eLang_t)(int)Request.iLang);

                                Response.HandShakeResponse.Add(k3);
                                return Response;
                            }
                        }
                        else
                        {
                            this._LoadingOptions.eMonthlyPayOption = eMonthlyPayOption_t.All;
                        }
                    }
                    break;
                // A stored answer ends the UnpaidOrders checks for this round, because the break
                // leaves the switch. An answer that is not a boolean counts as True.
                case eFrmInvoice_OpenParamType_t.UnpaidOrders:

                    if (this._LoadingOptions.eTakeFutureReses == eBoolean_t.Null)
                    {

                        var k = GetAnswer(Request.HandShakeAnswers, "TakeFutureReses");
                        if (!String.IsNullOrEmpty(k))
                        {
                            try
                            {
                                this._LoadingOptions.eTakeFutureReses = Convert.ToBoolean(k) ? eBoolean_t.True : eBoolean_t.False;
                                break;
                            }
                            catch
                            {
                                this._LoadingOptions.eTakeFutureReses = eBoolean_t.True;
                                break;
                            }
                        }
                        // Future orders are always included in this pass, so the currency and VAT
                        // checks see every unpaid order. Only the out values are used here; the
                        // returned list is discarded.
                        bool bAllSameCurrency = false;
                        bool bAllSame_PriceWithNoVat = false;
                        bool bTakeFutureReses_2 = true;
                        DateTime dtMaxOrder;
                        GetUnpaidOrders(this._Request.iResItemId, this._iClientId, bTakeFutureReses_2, out bAllSameCurrency, out bAllSame_PriceWithNoVat, out dtMaxOrder);
                        // Orders in mixed currencies, or mixed between prices with and without
                        // VAT, cannot go on one invoice. Each case returns an iType 2 message and
                        // asks nothing further.
                        if (!bAllSameCurrency)
                        {
                            CHandShakeQuestionsLine k3 = new CHandShakeQuestionsLine();
                            k3.sKey = "";
                            k3.iType = 2;
                            k3.sQuestion = this._DBInterface.Msg(107, (eLang_t)(int)Request.iLang);

                            Response.HandShakeResponse.Add(k3);
                            return Response;
                        }

                        if (!bAllSame_PriceWithNoVat)
                        {
                            CHandShakeQuestionsLine k3 = new CHandShakeQuestionsLine();
                            k3.sKey = "";
                            k3.iType = 2;
                            k3.sQuestion = this._DBInterface.Msg(2011, (eLang_t)(int)Request.iLang);

                            Response.HandShakeResponse.Add(k3);
                            return Response;
                        }

                        // The question is asked when the latest unpaid order starts more than four
                        // days after today. An order starting exactly four days ahead does not
                        // trigger it.
                        if (dtMaxOrder > DateTime.Today.AddDays(4))
                        {
                            CHandShakeQuestionsLine k3 = new CHandShakeQuestionsLine();
                            k3.sKey = "TakeFutureReses";
                            k3.iType = 0;
                            k3.sQuestion = this._DBInterface.Msg(1146, (eLang_t)(int)Request.iLang);
                            Response.HandShakeResponse.Add(k3);
                            return Response;
                        }
                    }
                    break;
            }
            }
            catch(Exception ex)
            {
                // Any exception in the handshake gives a fresh response carrying iErr -3 and the
                // message. Questions collected earlier in this call are dropped.
                return new CFrmInvoiceResponse()
                {
                    iErr=-3,
                    sErr=ex.Message
                };
            }

            return Response;
        }


        /// <summary>
        /// Runs only when the handshake has nothing pending. It dispatches on the loading type;
        /// each branch sets the request's invoice type and, where it matters, the secondary loading
        /// type that later properties read. It then fills the form fields common to all types. An
        /// exception stops the filling, sets iErr -2 and returns false.
        /// </summary>
        bool ProcessResponse(CFrmInvoiceRequest Request, ref CFrmInvoiceResponse Response)
        {
            bool bRet = true;
            try
            {

                // The client id is set first from _iClientId; the list loaders overwrite it with
                // the request's client.
                Response.iClientId = _iClientId;
                switch ((eFrmInvoice_OpenParamType_t)Request.iLoadingType)
                {
                    case eFrmInvoice_OpenParamType_t.Payment:

                        // Precedence among the Payment branches is: down payment, 100-VAT, the
                        // property-management actions RecieptOnAll and InvOnOperationAgentExtras
                        // (which load no lines at all), one room, an explicit room list, and
                        // finally the whole reservation.
                        if (this._LoadingOptions.eDownPaymentOnly == eBoolean_t.True)
                        {
                            this._Request.iInvoiceType = (short)this._ItemParams.eDefaultInvoiceType;
                            this._Get_DownPymentOnly(ref Response);
                        }
                        else if (this._LoadingOptions.ePay100VatOnly == eBoolean_t.True)
                        {
                            this._Request.iInvoiceType = (short)this._ItemParams.eDefaultInvoiceType;
                            this._Get_Inv100Vat(ref Response);

                        }
                        else if (this._LoadingOptions.ePropMng_Inv_action == ePropMng_Inv_action_t.RecieptOnAll ||
                           this._LoadingOptions.ePropMng_Inv_action == ePropMng_Inv_action_t.InvOnOperationAgentExtras)
                        {
                        }
                        else if (this._LoadingOptions.eThisRoomOnly == eBoolean_t.True)
                        {
                            // The named line is appended to lstReservationLines, which makes _Get
                            // restrict both its lines and the room balance to that line. ROOM also
                            // makes HandleBalance show the room balance and _iReservationsLineId
                            // echo the line id.
                            this._LoadingOptions.SecondaryLoadingType = eFrmInvoice_SecondaryLoadingType_t.ROOM;
                            this._Request.iInvoiceType = (short)this._ItemParams.eDefaultInvoiceType;
                            if (Request.lstReservationLines == null)
                            {
                                Request.lstReservationLines = new List<int>();
                            }
                            this._Request.lstReservationLines.Add(Request.iReservationsLineId);
                            this._Get(ref Response);
                        }
                        else if (Request.lstReservationLines != null && Request.lstReservationLines.Count > 0)
                        {

                            // The caller's own list of reservation lines is used as is.
                            this._LoadingOptions.SecondaryLoadingType = eFrmInvoice_SecondaryLoadingType_t.ROOMS;
                            this._Request.iInvoiceType = (short)this._ItemParams.eDefaultInvoiceType;
                            this._Get(ref Response);

                        }
                        else
                        {

                            // The whole reservation is billed. The secondary type only records
                            // whether it is monthly; _Get checks _Res.bMonthly itself.
                            this._LoadingOptions.SecondaryLoadingType = this._Res.bMonthly ? eFrmInvoice_SecondaryLoadingType_t.RES_MONTHLY :
                                eFrmInvoice_SecondaryLoadingType_t.RES;
                            this._Request.iInvoiceType = (short)this._ItemParams.eDefaultInvoiceType;
                            this._Get(ref Response);
                        }

                        // Earlier receipts are appended for every Payment branch, including down
                        // payment and 100-VAT.
                        this._Load_Prev_Reciepts(ref Response);
                        break;
                    case eFrmInvoice_OpenParamType_t.UnpaidOrders:

                        // Unpaid orders of the client are loaded one by one through _Get and
                        // merged by _Get_Merakezet.
                        this._LoadingOptions.SecondaryLoadingType = eFrmInvoice_SecondaryLoadingType_t.MERAKEZET;
                        this._Request.iInvoiceType = (short)this._ItemParams.eDefaultInvoiceType;
                        Response = this._Get_Merakezet(ref Response,
                            (eFrmInvoice_OpenParamType_t)Request.iLoadingType);
                        break;

                    // Agent unpaid orders take their order list from the request's lstOrderd and
                    // force AgentBill, so _Get adds room lines only and spreads no openings.
                    case eFrmInvoice_OpenParamType_t.AgentUnpaidOrders:
                        this._LoadingOptions.SecondaryLoadingType = eFrmInvoice_SecondaryLoadingType_t.NotSet;
                        this._Request.iInvoiceType = 0;
                        this._LoadingOptions.eBillType = eBill_Type_t.AgentBill;
                        this._LoadingOptions.bBillType_Set = true;
                        Response = this._Get_Merakezet(ref Response,
                            (eFrmInvoice_OpenParamType_t)Request.iLoadingType);
                        break;

                    // The list-based loaders build lines from data in the request rather than from
                    // a reservation, and each uses invoice type 0.
                    case eFrmInvoice_OpenParamType_t.CouponList:
                        this._Request.iInvoiceType = 0;
                        Response = this._Get_CouponList(ref Response);
                        break;

                    case eFrmInvoice_OpenParamType_t.MonthlyPropertyOwnerList:
                        this._Request.iInvoiceType = 0;
                        Response = this._Get_MonthlyPropertyOwnerList(ref Response);
                        break;

                    case eFrmInvoice_OpenParamType_t.DeliveryList:
                        this._Request.iInvoiceType = 0;
                        Response = this._Get_DeliveryList(ref Response);
                        break;

                    case eFrmInvoice_OpenParamType_t.PreSaleCoupons:
                        this._Request.iInvoiceType = 0;
                        Response = this._Get_PreSaleCoupons(ref Response);
                        break;

                    // The service-invoice copy is the only list loader with a fixed invoice type,
                    // InvoiceReciept.
                    case eFrmInvoice_OpenParamType_t.ServiceInvoiceBasedOn:
                        this._Request.iInvoiceType = (short)eInvoiceType_t.InvoiceReciept;
                        Response = this._Get_ServiceInvoiceBasedOn(ref Response);
                        break;

                }

                // These fields are filled after the loader has run, because several of them read
                // what the loader set. _iReservationsLineId depends on the secondary type, and the
                // DeliveryList VAT default is the value _Get_DeliveryList wrote.
                Response.Gui.sDisplayMessage = DisplayMessage(Request);
                Response.Gui.ddlInvoiceType = this._ddlInvoiceType;
                // When exactly one invoice type is offered, its key becomes the default. For
                // example, a list holding only key "3" gives default 3; otherwise the default
                // comes from the loading type.
                Response.Gui.iDefault_ddlInvoiceType = this._ddlInvoiceType.Count == 1 ? Convert.ToInt32(this._ddlInvoiceType.First().Key) : (int)this._eDefault_ddlInvoiceType;
                Response.Gui.ddlVatIncluded = this._ddlVatIncluded;
                Response.Gui.iDefault_ddlVatIncluded = this._iDefault_ddlVatIncluded(Response);
                Response.Gui.bddlVatIncluded_Enable = this._bddlVatIncluded_Enable;
                // The attribution from the loading type overrides the loader's only when it maps
                // to something other than NotSet.
                Response.iAttribution = this._eAttribution == eAttribution_t.NotSet ? Response.iAttribution : (short)this._eAttribution;
                Response.Gui.bAllowAddLines = this._bAllowAddLines;
                Response.Gui.bDisplayBalance = this._bDisplayBalance;
                Response.Gui.ddlBarcodes = this._ddlBarcodes(Response);
                Response.Gui.ddlCachRegNo = this._ddlCachRegNo;
                Response.Gui.iDefault_ddlCachRegNo = this._ItemParams.iCashRegistrNo;
                Response.Gui.bddlCachRegNo_Enable = this._ItemParams.bInvAllowChngCashRegNo;
                Response.iHPIndex = this._ItemParams.iHPIndex;
                Response.Gui.sBussinessName = this._sBussinessName;
                Response.Gui.sHPNumber = this._sHPNumber;
                Response.Gui.ExchangeRates = this._ExchangeRates;
                Response.Gui.CurrencySigns = this._CurrencySigns;
                Response.Gui.CurrencyNames = this._CurrencyNames;
                Response.Gui.ddlLinesCurrency = this._ddlLinesCurrency;
                Response.Gui.iLineDiscountType = (short)this._ItemParams.eLineDiscountType;
                Response.Gui.cVat = this._ItemParams.cVat;
                Response.Gui.cNikuyMasBaMakor = this._ItemParams.cNikuyMasBaMakor;
                Response.iOrderId = this._iOrderId;
                Response.iResertavionsLineId = this._iReservationsLineId;

                // Balances are computed last, from the totals the loader accumulated.
                HandleBalance(ref Response);
            }
            catch (Exception ex)
            {
                bRet = false;
                Response.iErr = -2;
                Response.sErr = ex.Message;
            }
            return bRet;
        }

        /// <summary>
        /// Loads a whole reservation outside the handshake. It reuses an existing request and
        /// options object, so fields not set here (the line list, the client id) keep earlier
        /// values, and _Item stays on the item of the first request seen. Any eGetType other than
        /// RES returns null.
        /// </summary>
        public CFrmInvoiceResponse Get(eFrmInvoice_SecondaryLoadingType_t eGetType,
           eInvoiceType_t eInvoiceType, eBill_Type_t eBillType, short iItemId, int iOrderId)
        {

            if (eGetType == eFrmInvoice_SecondaryLoadingType_t.RES)
            {
                if (this._Request == null)
                    this._Request = new CFrmInvoiceRequest();
                if (this._LoadingOptions == null)
                    this._LoadingOptions = new CHandShakeLoadingOptions();

                this._LoadingOptions.SecondaryLoadingType = eGetType;
                this._LoadingOptions.eBillType = eBillType;
                this._Request.iInvoiceType = (short)eInvoiceType;
                this._Request.iResItemId = iItemId;
                this._Request.iOrderId = iOrderId;

                CFrmInvoiceResponse Response = new CFrmInvoiceResponse();
                Response = this._Get(ref Response);

                return Response;
            }
            return null;
        }

        /// <summary>
        /// Loads one room. The line id is appended rather than replacing the list, so on a reused
        /// instance the list also keeps ids from earlier calls. Any eGetType other than ROOM
        /// returns null.
        /// </summary>
        public CFrmInvoiceResponse Get(eFrmInvoice_SecondaryLoadingType_t eGetType,
          eInvoiceType_t eInvoiceType, eBill_Type_t eBillType, short iItemId, int iOrderId, int iReservationLineId)
        {

            if (eGetType == eFrmInvoice_SecondaryLoadingType_t.ROOM)
            {
                if (this._Request == null)
                    this._Request = new CFrmInvoiceRequest();
                if (this._LoadingOptions == null)
                    this._LoadingOptions = new CHandShakeLoadingOptions();
                this._LoadingOptions.SecondaryLoadingType = eGetType;
                this._LoadingOptions.eBillType = eBillType;
                this._Request.iInvoiceType = (short)eInvoiceType;
                this._Request.iResItemId = iItemId;
                this._Request.iOrderId = iOrderId;
                this._Request.lstReservationLines.Add(iReservationLineId);

                CFrmInvoiceResponse Response = new CFrmInvoiceResponse();
                Response = this._Get(ref Response);

                return Response;
            }
            return null;
        }

        /// <summary>
        /// Loads several rooms. The caller's list object itself becomes the request's list, so _Get
        /// and _Res read it directly. Any eGetType other than ROOMS returns null.
        /// </summary>
        public CFrmInvoiceResponse Get(eFrmInvoice_SecondaryLoadingType_t eGetType,
          eInvoiceType_t eInvoiceType, eBill_Type_t eBillType, short iItemId, int iOrderId, List<int> lstReservationLines)
        {

            if (eGetType == eFrmInvoice_SecondaryLoadingType_t.ROOMS)
            {
                if (this._Request == null)
                    this._Request = new CFrmInvoiceRequest();
                if (this._LoadingOptions == null)
                    this._LoadingOptions = new CHandShakeLoadingOptions();
                this._LoadingOptions.SecondaryLoadingType = eGetType;
                this._LoadingOptions.eBillType = eBillType;
                this._Request.iInvoiceType = (short)eInvoiceType;
                this._Request.iResItemId = iItemId;
                this._Request.iOrderId = iOrderId;
                this._Request.lstReservationLines = lstReservationLines;

                CFrmInvoiceResponse Response = new CFrmInvoiceResponse();
                Response = this._Get(ref Response);

                return Response;
            }
            return null;
        }

        /// <summary>
        /// Builds only the deposit line. The request's iResItemId is not changed here, so _Res and
        /// the down-payment percentage lookup use whatever item id the request already holds.
        /// </summary>
        public CFrmInvoiceResponse Get_DownPaymentOnly(eFrmInvoice_SecondaryLoadingType_t eGetType,
          eInvoiceType_t eInvoiceType, eBill_Type_t eBillType, short iItemId, int iOrderId)
        {

            if (eGetType == eFrmInvoice_SecondaryLoadingType_t.RES)
            {
                if (this._Request == null)
                    this._Request = new CFrmInvoiceRequest();
                if (this._LoadingOptions == null)
                    this._LoadingOptions = new CHandShakeLoadingOptions();
                this._LoadingOptions.SecondaryLoadingType = eGetType;
                this._LoadingOptions.eBillType = eBillType;
                this._Request.iInvoiceType = (short)eInvoiceType;
                this._Request.iOrderId = iOrderId;

                CFrmInvoiceResponse Response = new CFrmInvoiceResponse();
                Response = this._Get_DownPymentOnly(ref Response);

                return Response;
            }
            return null;
        }

        /// <summary>
        /// Builds only the VAT line. As with the down-payment overload, the request's item id is
        /// left as it is.
        /// </summary>
        public CFrmInvoiceResponse Get_Inv100Vat(eFrmInvoice_SecondaryLoadingType_t eGetType,
          eInvoiceType_t eInvoiceType, eBill_Type_t eBillType, short iItemId, int iOrderId)
        {

            if (eGetType == eFrmInvoice_SecondaryLoadingType_t.RES)
            {
                if (this._Request == null)
                    this._Request = new CFrmInvoiceRequest();
                if (this._LoadingOptions == null)
                    this._LoadingOptions = new CHandShakeLoadingOptions();
                this._LoadingOptions.SecondaryLoadingType = eGetType;
                this._LoadingOptions.eBillType = eBillType;
                this._Request.iInvoiceType = (short)eInvoiceType;
                this._Request.iOrderId = iOrderId;

                CFrmInvoiceResponse Response = new CFrmInvoiceResponse();
                Response = this._Get_Inv100Vat(ref Response);

                return Response;
            }
            return null;
        }

        /// <summary>
        /// Copies every line of the invoice whose internal key is _Request.iValue. The header's
        /// first row supplies the item, invoice number, attribution and order id. An empty header
        /// result throws, and ProcessResponse reports that as -2.
        /// </summary>
        public CFrmInvoiceResponse _Get_ServiceInvoiceBasedOn(ref CFrmInvoiceResponse Response)
        {

            if (Response == null)
                Response = new CFrmInvoiceResponse();

            Response.iClientId = _iClientId;

            int iInvoiceId;
            short iResItemId;

            decimal cExchangeRate = 1;
            var dsInvHdr = this._DBInterface.dsInvoiceHeader(this._ItemParams.iInvoiceItemId, this._Request.iValue);
            DataRow drHdr = dsInvHdr.Tables[0].Rows[0];
            int iInvoiceType = Convert.ToInt32(drHdr["iInvoiceType"]);
            iResItemId = Convert.ToInt16(drHdr["iResItemId"]);
            iInvoiceId = Convert.ToInt32(drHdr["iInvoiceId"]);
            decimal cInvHdrDiscount = Convert.ToDecimal(drHdr["cDiscount"].ToString());
            bool bInvHdrPriceWithNoVat = Convert.ToBoolean(drHdr["bPriceWithNoVat"]);
            Response.iAttribution = Convert.ToInt16(drHdr["iAttribution"]);
            int iOrderId = Convert.ToInt32(drHdr["iOrderId"]);

            var dsInvLines = this._DBInterface.dsInvoiceLines(this._ItemParams.iInvoiceItemId, this._Request.iValue);
            foreach (DataRow drInvLn in dsInvLines.Tables[0].Rows)
            {
                short iRefRoomId = Convert.ToInt16(drInvLn["iRefRoomId"]);
                eRefType_t eRefType = (eRefType_t)Convert.ToInt16(drInvLn["iRefType"]);
                int iItemInternalKey = Convert.ToInt32(drInvLn["iItemInternalKey"]);
                CInvoiceLines_Plus InvLine = new CInvoiceLines_Plus();
                // The barcode is built from the header's item id, the line's ref type cast to the
                // internal item type, the item key and the room id; its string form becomes
                // sItemInternalKey.
                CBarcode oCBarcode = new CBarcode(iResItemId, (eInternalItemType_t)eRefType,
                    iItemInternalKey,
                    iRefRoomId);
                InvLine.sItemInternalKey = oCBarcode.ToString();
                cExchangeRate = Convert.ToDecimal(drInvLn["cExchangeRate"]);

                InvLine.iResItemId = iResItemId;
                InvLine.sDesc = drInvLn["sDesc"].ToString();
                InvLine.cAmount = Convert.ToDecimal(drInvLn["cAmount"]);
                InvLine.iQty = Convert.ToInt16(drInvLn["iQty"]);
                InvLine.cUnitPrice = Convert.ToDecimal(drInvLn["cUnitPrice"]);
                InvLine.cDiscount = Convert.ToDecimal(drInvLn["cDiscount"]);
                InvLine.bIsReservationLine = false;
                InvLine.iCurrency = Convert.ToInt16(drInvLn["iCurrency"]);
                InvLine.cVat = Convert.ToDecimal(drInvLn["cVat"]);
                // A line with cVat 0 (or below) is marked as a no-VAT line.
                InvLine.bLineNoVat = InvLine.cVat > 0 ? false : true;
                InvLine.iBaseDocType = Convert.ToInt16(drInvLn["iBaseDocType"]);
                InvLine.iBaseDocId = Convert.ToInt32(drInvLn["iBaseDocId"]);
                InvLine.iTaxDealType = (Int16)bInvoiceItemTaxDealType_t.normal;

                InvLine.iRefType = (Int16)eRefType;
                InvLine.iRefId = Convert.ToInt32(drInvLn["iRefId"]);
                InvLine.iRefRoomId = iRefRoomId;
                InvLine.iItemInternalKey = iItemInternalKey;
                InvLine.cExchangeRate = cExchangeRate;
                if (Response.Lines == null)
                    Response.Lines = new List<CInvoiceLines_Plus>();

                Response.Lines.Add(InvLine);
            }
            // The remark is translated into _Client's language. For this loading type, _iClientId
            // reads the client from the same invoice header.
            Response.sRemark = this._DBInterface.Translate("Based On", (eLang_t)this._Client.eLang) + " " +
                this._DBInterface.Translate("ServiceInvoice", (eLang_t)this._Client.eLang) + " " +
                this._DBInterface.Translate("No.", (eLang_t)this._Client.eLang) + " " +
                 iInvoiceId.ToString();
            return Response;
        }

        /// <summary>
        /// Builds a single line from the request's LineToLoad_PreSaleCoupon, with quantity 1 and
        /// the item's country currency and VAT.
        /// </summary>
        public CFrmInvoiceResponse _Get_PreSaleCoupons(ref CFrmInvoiceResponse Response)
        {
            if (Response == null)
                Response = new CFrmInvoiceResponse();

            Response.iClientId = this._Request.iClientId;

            var oLineToLoad_PreSaleCoupon = this._Request.LineToLoad_PreSaleCoupon;

            CInvoiceLines_Plus InvLine = new CInvoiceLines_Plus();
            CBarcode oCBarcode = new CBarcode(oLineToLoad_PreSaleCoupon.iCouponItemId,
                eInternalItemType_t.PreSaleCoupon,
                (int)oLineToLoad_PreSaleCoupon.iCouponId);
            InvLine.sItemInternalKey = oCBarcode.ToString();


            InvLine.iResItemId = this._Item.iItemId;
            InvLine.sDesc = oLineToLoad_PreSaleCoupon.sDesc;
            InvLine.cAmount = oLineToLoad_PreSaleCoupon.cValue;
            InvLine.iQty = 1;
            // The unit price is derived back from the amount with cCalaculatedUnitPrice, using
            // whatever discounts the new line holds. For example, amount 100 with both discounts 0
            // and quantity 1 gives 100.
            InvLine.cUnitPrice = this.cCalaculatedUnitPrice(InvLine);
            InvLine.iCurrency = this._ItemParams.iCountryCurrency;
            InvLine.cVat = this._cVat;
            InvLine.bLineNoVat = this._cVat > 0 ? false : true;
            InvLine.iBaseDocType = 0;
            InvLine.iBaseDocId = 0;
            InvLine.iTaxDealType = (Int16)bInvoiceItemTaxDealType_t.preSale;

            InvLine.iRefType = 0;
            InvLine.iRefId = 0;
            InvLine.iRefRoomId = 0;
            InvLine.iItemInternalKey = 0;
            if (Response.Lines == null)
                Response.Lines = new List<CInvoiceLines_Plus>();
            Response.Lines.Add(InvLine);

            return Response;
        }

        /// <summary>
        /// Copies the lines of every invoice whose internal key is in _Request.lst, reading each
        /// header's first row and then its lines.
        /// </summary>
        public CFrmInvoiceResponse _Get_DeliveryList(ref CFrmInvoiceResponse Response)
        {
            if (Response == null)
                Response = new CFrmInvoiceResponse();

            Response.iClientId = this._Request.iClientId;

            DataSet dsInvLine = null;
            DataRow drInv;
            DataRow drInvLine;
            string sInvRemark = "";
            foreach (int InvItemInternalKey in this._Request.lst)
            {
                drInv = this._DBInterface.dsInvoiceHeader(this._Item.iInvoiceItemId, InvItemInternalKey).Tables[0].Rows[0];
                try
                {
                    // Set to 1 when the header's bPriceWithNoVat is true and 0 otherwise. When
                    // several invoices are listed, the last header read decides;
                    // _iDefault_ddlVatIncluded later returns this value for DeliveryList.
                    Response.Gui.iDefault_ddlVatIncluded = Convert.ToBoolean(drInv["bPriceWithNoVat"]) == true ? 1 : 0;
                }
                catch
                {
                }

                dsInvLine = this._DBInterface.dsInvoiceLines(this._Item.iInvoiceItemId, InvItemInternalKey);

                // With one invoice, the remark names it and the descriptions stay as they are.
                // With several, the remark stays empty and each line description is prefixed with
                // its invoice number instead.
                if (this._Request.lst.Count == 1)
                {
                    sInvRemark =
                        this._DBInterface.Translate("Delivery", (eLang_t)this._Client.eLang) + " " +
                        drInv["iInvoiceId"].ToString();
                }
                for (int iInvLine = 0; iInvLine < dsInvLine.Tables[0].Rows.Count; iInvLine++)
                {

                    drInvLine = dsInvLine.Tables[0].Rows[iInvLine];

                    short iCurrency = Convert.ToInt16(drInvLine["iCurrency"]);
                    decimal cExchangeRate = Convert.ToDecimal(drInvLine["cExchangeRate"]);
                    decimal cVat = Convert.ToDecimal(drInvLine["cVat"]);
                    decimal cAmount = Convert.ToDecimal(drInvLine["cAmount"]);
                    string sDesc = drInvLine["sDesc"].ToString();
                    if (this._Request.lst.Count > 1)
                    {
                        sDesc = this._DBInterface.Translate("Delivery", (eLang_t)this._Client.eLang) + " " +
                            drInv["iInvoiceId"].ToString() + " - " + sDesc;
                    }




                    CInvoiceLines_Plus InvLine = new CInvoiceLines_Plus();
                    CBarcode oCBarcode = new CBarcode(
                        Convert.ToInt16(drInvLine["iItemId"]),
                        (eInternalItemType_t)Convert.ToInt16(drInvLine["iRefType"]),
                        Convert.ToInt32(drInvLine["iItemInternalKey"]),
                        Convert.ToInt16(drInvLine["iRefRoomId"]));
                    InvLine.sItemInternalKey = oCBarcode.ToString();

                    InvLine.iResItemId = Convert.ToInt16(drInvLine["iResItemId"]);
                    InvLine.sDesc = sDesc;
                    InvLine.cAmount = cAmount;
                    InvLine.iQty = Convert.ToInt16(drInvLine["iQty"]);
                    // For example, amount 90 with quantity 3 gives 30. A quantity of 0 throws a
                    // DivideByZeroException for decimals.
                    InvLine.cUnitPrice = InvLine.cAmount / InvLine.iQty;
                    InvLine.bIsReservationLine = false;
                    // Copied lines get line id -1 and point back to the delivery's order as a
                    // reservation base document.
                    InvLine.iLineId = Convert.ToInt32(-1);
                    InvLine.iBaseDocType = (Int16)eTaxBaseDocType_t.Reservation;
                    InvLine.iBaseDocId = Convert.ToInt32(drInv["iOrderId"]);
                    InvLine.iTaxDealType = (Int16)bInvoiceItemTaxDealType_t.normal;

                    InvLine.iRefType = Convert.ToInt16(drInvLine["iRefType"]);
                    InvLine.iRefId = Convert.ToInt32(drInvLine["iRefId"]);
                    InvLine.iRefRoomId = Convert.ToInt16(drInvLine["iRefRoomId"]);
                    InvLine.iItemInternalKey = Convert.ToInt32(drInvLine["iItemInternalKey"]);
                    InvLine.iCurrency = iCurrency;
                    InvLine.cExchangeRate = cExchangeRate;
                    InvLine.cVat = cVat;
                    InvLine.bLineNoVat = InvLine.cVat > 0 ? false : true;

                    if (Response.Lines == null)
                        Response.Lines = new List<CInvoiceLines_Plus>();
                    Response.Lines.Add(InvLine);
                }
            }
            Response.sRemark = sInvRemark;

            return Response;
        }

        /// <summary>
        /// Turns the request's LinesToLoad_PropMngMonthly entries into lines, one per entry, all
        /// with quantity 1 and the country currency at rate 1.
        /// </summary>
        public CFrmInvoiceResponse _Get_MonthlyPropertyOwnerList(ref CFrmInvoiceResponse Response)
        {
            if (Response == null)
                Response = new CFrmInvoiceResponse();
            Response.iClientId = this._Request.iClientId;
            if (Response.Lines == null)
                Response.Lines = new List<CInvoiceLines_Plus>();

            foreach (var oLine in this._Request.LinesToLoad_PropMngMonthly)
            {
                CInvoiceLines_Plus InvLine = new CInvoiceLines_Plus();
                // ManagementFee, Expense, MonthlyPayAgentPackage and Reservations_MonthlyPaiment
                // become ReservationLine, and Extra_MonthlyPayment becomes AddsLine; other ref
                // types stay. The request objects themselves are changed in place.
                switch ((eRefType_t)oLine.iRefType)
                {
                    case eRefType_t.ManagementFee:
                    case eRefType_t.Expense:
                    case eRefType_t.MonthlyPayAgentPackage:
                    case eRefType_t.Reservations_MonthlyPaiment:
                        oLine.iRefType = (short)eRefType_t.ReservationLine;
                        break;
                    case eRefType_t.Extra_MonthlyPayment:
                        oLine.iRefType = (short)eRefType_t.AddsLine;
                        break;

                }


                var eRefType_t2 = (eRefType_t)oLine.iRefType;
                // The room id goes into the barcode only for non-AddsLine entries with a positive
                // room; otherwise 0 is used.
                CBarcode oCBarcode = new CBarcode(oLine.iItemId,
                    (eInternalItemType_t)oLine.iRefType,
                    oLine.iItemInternalKey,
                    eRefType_t2 != eRefType_t.AddsLine
                    && oLine.iRoomId > 0 ? oLine.iRoomId : (short)0);
                InvLine.sItemInternalKey = oCBarcode.ToString();


                decimal cExchangeRate = 1;
                string sDesc = oLine.sDesc;
                // The value is passed through its string form before being converted to decimal.
                decimal cPrice = Convert.ToDecimal(oLine.cValue.ToString());

                InvLine.cVat = this._cVat;
                // Here a line is marked no-VAT only when VAT is positive and the client itself is
                // a no-VAT client. For example, cVat 17 and a no-VAT client give true, while cVat
                // 0 gives false.
                InvLine.bLineNoVat = this._cVat > 0 && this._Client.bClientNoVat ? true : false;

                InvLine.iResItemId = oLine.iItemId;
                InvLine.iQty = 1;
                InvLine.cUnitPrice = InvLine.cAmount = cPrice;
                InvLine.sDesc = sDesc;
                InvLine.bIsReservationLine = false;
                InvLine.iLineId = Convert.ToInt32(-1);
                InvLine.iBaseDocType = (Int16)eTaxBaseDocType_t.Reservation;
                InvLine.iBaseDocId = oLine.iOrderId;
                InvLine.iTaxDealType = (Int16)bInvoiceItemTaxDealType_t.normal;

                InvLine.iRefType = oLine.iRefType;
                InvLine.iRefId = oLine.iRefId;
                InvLine.iRefId2 = oLine.iRefId2;
                InvLine.iRefRoomId = oLine.iRoomId;
                InvLine.iItemInternalKey = oLine.iItemInternalKey;
                InvLine.iCurrency = this._ItemParams.iCountryCurrency;
                InvLine.cExchangeRate = cExchangeRate;
                InvLine.cVat = this._cVat;

                Response.Lines.Add(InvLine);
            }


            return Response;
        }

        /// <summary>
        /// Builds one invoice from several orders by calling _Get once per order and merging lines,
        /// balances and remarks. Orders come from GetUnpaidOrders for UnpaidOrders, and from the
        /// request's lstOrderd otherwise.
        /// </summary>
        public CFrmInvoiceResponse _Get_Merakezet(ref CFrmInvoiceResponse Response, eFrmInvoice_OpenParamType_t eLoadingType)
        {
            if (Response == null)
                Response = new CFrmInvoiceResponse();


            string sRemark = "";
            Response.iClientId = this._Request.iClientId;

            bool bAllSameCurrency = true;
            bool bAllSame_PriceWithNoVat = true;

            List<FrmInvoice_LineToLoad_Order> lstRes = null;
            if (eLoadingType == eFrmInvoice_OpenParamType_t.UnpaidOrders)
            {
                DateTime dtMaxOrder;

                // Future orders are included unless the option is explicitly False, so both Null
                // and True include them.
                bool bTakeFutureReses_2 = this._LoadingOptions.eTakeFutureReses == eBoolean_t.False ? false : true;
                lstRes = this.GetUnpaidOrders(this._Request.iResItemId, Response.iClientId,
                    bTakeFutureReses_2, out bAllSameCurrency, out bAllSame_PriceWithNoVat, out dtMaxOrder);
            }
            else
            {
                lstRes = this._Request.lstOrderd;
            }
            // A mixed list returns without lines and with an empty remark. The handshake normally
            // stops these cases before this point.
            if (!bAllSameCurrency)
            {
                return Response;
            }
            if (!bAllSame_PriceWithNoVat)
            {
                return Response;
            }

            // The reservation client is set from whichever order the request points at before the
            // loop. Inside the loop, each _Get call resets it for that order.
            this._ResClient = new CClientLight(this._Item.iClientsItemId, this._DBInterface);
            this._ResClient.iClientId = this._Res.iClientId;
            var iOrigLoadingType = this._Request.iLoadingType;
            var iOrigResItemId = this._Request.iResItemId;
            foreach (var oItemOrder in lstRes)
            {
                // The shared request is pointed at each order in turn, so that _Res, _O and the
                // remark load that order. After the loop the order id is left on the last order.
                this._Request.iOrderId = oItemOrder.iOrderId;
                this._Request.iResItemId = oItemOrder.iItemId;

                CFrmInvoiceRequest oRequest = new CFrmInvoiceRequest();
                // While the loop runs, the loading type is switched to Payment so that properties
                // read by _Get behave as for a single order payment. It and the item id are
                // restored after the loop; an exception inside _Get skips that restore.
                this._Request.iLoadingType = (int)eFrmInvoice_OpenParamType_t.Payment;
                oRequest.iInvoiceType = this._Request.iInvoiceType;
                oRequest.iResItemId = oItemOrder.iItemId;
                oRequest.iOrderId = oItemOrder.iOrderId;

                CFrmInvoiceResponse oResponse = new CFrmInvoiceResponse();
                oResponse = this._Get(ref oResponse);

                // Commission, opening credits and paid and reservation totals are summed across
                // orders. Attribution and the currency fields are overwritten, so the last order's
                // values remain.
                Response.Gui.Balance.Res.cMidaliaCommission += oResponse.Gui.Balance.Res.cMidaliaCommission;
                Response.cOpeningCredits += oResponse.cOpeningCredits;

                Response.Gui.Balance.Res.cPaid_CountryCurrency += oResponse.Gui.Balance.Res.cPaid_CountryCurrency;
                Response.Gui.Balance.Res.cPaid_ResCurrency += oResponse.Gui.Balance.Res.cPaid_ResCurrency;
                Response.Gui.Balance.Res.cRes_ResCurrency += oResponse.Gui.Balance.Res.cRes_ResCurrency;


                Response.iAttribution = oResponse.iAttribution;

                Response.Gui.iCountryCurrency = oResponse.Gui.iCountryCurrency;
                Response.Gui.Balance.iCountryCurrency = oResponse.Gui.iCountryCurrency;
                Response.Gui.Balance.iResCurrency = oResponse.Gui.Balance.iResCurrency;


                foreach (var InvLn in oResponse.Lines)
                {
                    if (Response.Lines == null)
                    {
                        Response.Lines = new List<CInvoiceLines_Plus>();
                    }
                    Response.Lines.Add(InvLn);

                }
                // Only orders that produced lines are named. For example, orders 101 and 205 give
                // the ReservationNo translation followed by " 101, 205", since _sRemark in
                // MERAKEZET mode is the order id with the agent order id and group name when
                // present.
                if (oResponse.Lines.Count > 0)
                {
                    if (sRemark.Length == 0)
                        sRemark = this._DBInterface.Translate("ReservationNo", (eLang_t)this._ResClient.eLang);
                    else
                        sRemark += ",";


                    sRemark += " " + oResponse.sRemark;
                }
            }

            this._Request.iLoadingType = iOrigLoadingType;
            this._Request.iResItemId = iOrigResItemId;
            Response.sRemark = sRemark;
            return Response;
        }

        /// <summary>
        /// Builds one VAT line for the whole reservation. Nested extras under rooms are not
        /// counted, only the reservation's top-level extras. Any exception is swallowed, and the
        /// response then keeps whatever lines it had before.
        /// </summary>
        CFrmInvoiceResponse _Get_Inv100Vat(ref CFrmInvoiceResponse Response)
        {
            if (Response == null)
                Response = new CFrmInvoiceResponse();


            List<CInvoiceLines_Plus> lst100Lines = new List<CInvoiceLines_Plus>();
            try
            {
                int iItemInternalKey;
                eRefType_t eRefType;

                iItemInternalKey = 0;
                eRefType = 0;

                decimal cVatSum = 0;

                short iCurrency = this._Res.iCurrency;
                // The key is taken from the first non-coupon room, and every such room adds VAT.
                // Extras are always summed.
                for (int iSubItem = 0; iSubItem < this._Res.lstSubItems.Count; iSubItem++)
                {
                    var oCSubItem = this._Res.lstSubItems[iSubItem];
                    if (!oCSubItem.bCoupon)
                    {
                        if (iItemInternalKey == 0)
                        {
                            iItemInternalKey = oCSubItem.iSubItemId;
                            eRefType = eRefType_t.ReservationLine;
                        }
                        // For example, with cVat 17, a room priced 1000 with commission 100 adds
                        // 153, and an extra priced 200 with no commission adds 34, for a line of
                        // 187.
                        cVatSum += (oCSubItem.cPrice - oCSubItem.cMidaliaCommission) * (this._cVat / 100);

                    }
                }

                for (int iXtr = 0; iXtr < this._Res.lstAdds.Count; iXtr++)
                {
                    var oCAdd = this._Res.lstAdds[iXtr];
                    if (iItemInternalKey == 0)
                    {
                        iItemInternalKey = oCAdd.iExtraId;
                        eRefType = eRefType_t.AddsLine;
                    }
                    cVatSum += (oCAdd.cPrice - oCAdd.cMidaliaCommission) * (this._cVat / 100);

                }

                // The balance shows the whole reservation price, not the VAT amount.
                Response.Gui.iCountryCurrency = this._ItemParams.iCountryCurrency;
                Response.Gui.Balance.iResCurrency = this._Res.iCurrency;
                Response.Gui.Balance.Res.cRes_ResCurrency = this._Res.cPrice;

                this._ResClient = new CClientLight(this._Item.iClientsItemId, this._DBInterface);
                this._ResClient.iClientId = this._Res.iClientId;



                CInvoiceLines_Plus InvLine = new CInvoiceLines_Plus();
                InvLine.iResItemId = this._Res.iItemId;
                InvLine.sDesc = this._DBInterface.Translate("VAT", this._Client.eLang);
                InvLine.bIsReservationLine = eRefType == eRefType_t.ReservationLine;
                // The no-VAT flag of this line comes from the client, not from a rate.
                InvLine.bLineNoVat = this._Client.bClientNoVat;
                InvLine.cAmount = cVatSum;
                InvLine.iQty = 1;
                InvLine.cUnitPrice = cVatSum;
                InvLine.iBaseDocType = (Int16)eTaxBaseDocType_t.Reservation;
                InvLine.iBaseDocId = this._Res.iOrderId;
                InvLine.iTaxDealType = (Int16)bInvoiceItemTaxDealType_t.normal;
                InvLine.iRefId = 0;
                InvLine.iItemInternalKey = iItemInternalKey;
                InvLine.iCurrency = this._Res.iCurrency;
                InvLine.iRefType = (short)eRefType;
                CBarcode oCBarcode = new CBarcode(InvLine.iResItemId,
                    InvLine.bIsReservationLine ? eInternalItemType_t.SubItem : eInternalItemType_t.Extra,
                    InvLine.iItemInternalKey);
                InvLine.sItemInternalKey = oCBarcode.ToString();
                lst100Lines.Add(InvLine);


                // Tells the form that this is a 100-VAT invoice.
                Response.Gui.b100Vat = true;

                Response.sRemark = this._sRemark;
                Response.Lines = lst100Lines;
            }
            catch (Exception)
            {

            }
            return Response;
        }

        /// <summary>
        /// Builds one deposit line. Its amount is the reservation's commission, or a percentage of
        /// the price when the commission is 0. Any exception is swallowed, and the response then
        /// keeps whatever lines it had before.
        /// </summary>
        CFrmInvoiceResponse _Get_DownPymentOnly(ref CFrmInvoiceResponse Response)
        {
            if (Response == null)
                Response = new CFrmInvoiceResponse();


            List<CInvoiceLines_Plus> lstDwnPymntLines = new List<CInvoiceLines_Plus>();
            try
            {
                int iItemInternalKey;
                eRefType_t eRefType;

                iItemInternalKey = 0;
                eRefType = 0;


                // For example, with commission 0, price 2000 and parameter cDownPaymentOnOrder 10,
                // the deposit is 200. If the parameter cannot be read or converted, the deposit
                // stays 0.
                decimal cdwnpaymentPrice = this._Res.cCommission;
                if (cdwnpaymentPrice == 0)
                {
                    try
                    {
                        decimal cdownpaymentPercent = Convert.ToDecimal(this._DBInterface.GetParam(this._Request.iResItemId, "cDownPaymentOnOrder"));
                        cdwnpaymentPrice = this._Res.cPrice * cdownpaymentPercent / 100;
                    }
                    catch { }
                }

                short iCurrency = this._Res.iCurrency;
                // A room supplies the key only when the request names no reservation line. Both
                // loops stop once a key is found, so the first non-coupon room wins and extras are
                // tried only after that. With no key, the ref type stays 0 and the barcode is
                // built as an Extra.
                for (int iSubItem = 0; iItemInternalKey == 0 && this._Res.lstSubItems != null
                    && iSubItem < this._Res.lstSubItems.Count; iSubItem++)
                {
                    var oCSubItem = this._Res.lstSubItems[iSubItem];
                    if (!oCSubItem.bCoupon &&
                        ((this._Request.iReservationsLineId == 0 && iItemInternalKey == 0)))
                    {
                        iItemInternalKey = oCSubItem.iSubItemId;
                        eRefType = eRefType_t.ReservationLine;

                    }
                }

                for (int iXtr = 0; iItemInternalKey == 0 && this._Res.lstAdds != null && iXtr < this._Res.lstAdds.Count; iXtr++)
                {
                    var oCAdd = this._Res.lstAdds[iXtr];
                    if (iItemInternalKey == 0)
                    {
                        iItemInternalKey = oCAdd.iExtraId;
                        eRefType = eRefType_t.AddsLine;

                    }
                }

                Response.Gui.iCountryCurrency = this._ItemParams.iCountryCurrency;
                Response.Gui.Balance.iResCurrency = this._Res.iCurrency;
                Response.Gui.Balance.Res.cRes_ResCurrency = this._Res.cPrice;

                this._ResClient = new CClientLight(this._Item.iClientsItemId, this._DBInterface);
                this._ResClient.iClientId = this._Res.iClientId;


                CInvoiceLines_Plus InvLine = new CInvoiceLines_Plus();
                InvLine.iResItemId = this._Res.iItemId;
                InvLine.sDesc = this._DBInterface.Translate("deposit", this._Client.eLang);
                InvLine.bIsReservationLine = eRefType == eRefType_t.ReservationLine;
                InvLine.bLineNoVat = this._Client.bClientNoVat;
                InvLine.cAmount = cdwnpaymentPrice;
                InvLine.iQty = 1;
                InvLine.cUnitPrice = cdwnpaymentPrice;
                InvLine.iBaseDocType = (Int16)eTaxBaseDocType_t.Reservation;
                InvLine.iBaseDocId = this._Res.iOrderId;
                InvLine.iTaxDealType = (Int16)bInvoiceItemTaxDealType_t.normal;
                InvLine.iRefId = 0;
                InvLine.iItemInternalKey = iItemInternalKey;
                InvLine.iCurrency = this._Res.iCurrency;
                InvLine.iRefType = (short)eRefType;
                CBarcode oCBarcode = new CBarcode(InvLine.iResItemId, InvLine.bIsReservationLine ? eInternalItemType_t.SubItem : eInternalItemType_t.Extra,
                    InvLine.iItemInternalKey);
                InvLine.sItemInternalKey = oCBarcode.ToString();
                lstDwnPymntLines.Add(InvLine);


                Response.sRemark = this._sRemark;
                Response.Lines = lstDwnPymntLines;
            }
            catch (Exception)
            {

            }
            return Response;
        }

        /// <summary>
        /// The main builder for one reservation. It refreshes the exchange rate and recomputes
        /// agent commission, resets paid amounts, then spreads each income invoice row over the
        /// line it refers to. Overpayments and unmatched amounts move to openings, which are spread
        /// over what is still due. Finally it makes lines through RLine and ALine according to the
        /// bill type. It changes the cached _Res objects, which is why every paid field is zeroed
        /// first, so a repeat call on the same order starts from zero.
        /// </summary>
        CFrmInvoiceResponse _Get(ref CFrmInvoiceResponse Response)
        {
            if (Response == null)
                Response = new CFrmInvoiceResponse();


            List<CInvoiceLines_Plus> lstLines = new List<CInvoiceLines_Plus>();
            // The rate is refreshed only for reservations in a foreign currency. A rate missing
            // from ExchangeRates leaves 1, which changes nothing. Rates are compared at two
            // decimals, so 3.651 against 3.649 count as equal and are left alone.
            if (this._Res.iCurrency != this._ItemParams.iCountryCurrency)
            {
                decimal cCurrentExchangeRate = 1;
                try
                {
                    cCurrentExchangeRate = this._ItemParams.ExchangeRates[this._Res.iCurrency];
                }
                catch
                { }
                if (cCurrentExchangeRate != 1 && Math.Round(this._Res.cExchangeRate, 2) != Math.Round(cCurrentExchangeRate, 2))
                {
                    try
                    {
                        this._Res.cExchangeRate = cCurrentExchangeRate;
                        this._Res.cPrice = Math.Round(this._Res.cTotal, 2);
                    }
                    catch
                    { }
                }
            }
            CAgentLignt AgentLight = new CAgentLignt(this._DBInterface, this._Res.iItemId);
            if (this._Res.iAgentId > 0)
            {
                AgentLight.iAgentId = this._Res.iAgentId;
            }
            try
            {
                // Commission is recomputed only for an Offsiter agent with a positive percentage,
                // as (price − price × discount%) × agent%. For example, price 1000, reservation
                // discount 10 and agent percent 15 give 900 × 15 / 100 = 135. It applies to rooms,
                // the grouped rooms and the top-level extras, not to extras nested under rooms.
                if (AgentLight.iAgentId > 0 && AgentLight.eAgentType == EldeTro.eAgentType_t.Offsiter && AgentLight.cAgentPercent > 0)
                {
                    if (this._Res.lstSubItems != null)
                    {
                        foreach (var SubItem in this._Res.lstSubItems)
                        {
                            SubItem.cMidaliaCommission = (SubItem.cPrice - (SubItem.cPrice * _Res.cDiscount / 100)) * AgentLight.cAgentPercent / 100;
                        }
                        foreach (var SubItem in this._Res.lstSubItems_GroupBy)
                        {
                            SubItem.cMidaliaCommission = (SubItem.cPrice - (SubItem.cPrice * _Res.cDiscount / 100)) * AgentLight.cAgentPercent / 100;
                        }

                    }

                    if (this._Res.lstAdds != null)
                    {
                        foreach (var Extra in this._Res.lstAdds)
                        {
                            Extra.cMidaliaCommission = (Extra.cPrice - (Extra.cPrice * _Res.cDiscount / 100)) * AgentLight.cAgentPercent / 100;
                        }
                    }
                }
            }
            catch
            {
            }

            Response.Gui.iCountryCurrency = this._ItemParams.iCountryCurrency;
            Response.Gui.Balance.iResCurrency = this._Res.iCurrency;
            Response.Gui.Balance.Res.cRes_ResCurrency = this._Res.cPrice;

            this._ResClient = new CClientLight(this._Item.iClientsItemId, this._DBInterface);
            this._ResClient.iClientId = this._Res.iClientId;
            // Null lists are replaced with empty ones so that the loops below and the line
            // builders need no null checks.
            if (this._Res.lstSubItems == null)
            {
                this._Res.lstSubItems = new List<CSubItem>();
            }
            if (this._Res.lstAdds == null)
            {
                this._Res.lstAdds = new List<CAdd>();
            }
            decimal cCommission_ResCurrency = 0;
            // The commission total is gathered here, and every paid amount, including the monthly
            // client shares, is reset before invoices are applied.
            foreach (var SubItem in this._Res.lstSubItems)
            {
                cCommission_ResCurrency += SubItem.cMidaliaCommission;
                SubItem.cPaid = 0;
                if (this._Res.bMonthly)
                {
                    foreach (var oMonthlyPaymentLine in SubItem.lstMonthlyPayments)
                    {
                        oMonthlyPaymentLine.cPaid_ByClient = 0;
                    }
                }

                if (this._Request.lstReservationLines.Count > 0 &&
                    this._Request.lstReservationLines.Contains(SubItem.iLineId))
                {
                    // The room balance counts the room price, except for a Paying coupon, which
                    // counts 0. For example, rooms of 500 and a Paying coupon in the list give
                    // 500.
                    Response.Gui.Balance.Room.cRes_ResCurrency += SubItem.bCoupon && SubItem.eCouponType == eCouponType_t.Paying ? 0 : SubItem.cPrice;
                }

                // Package extras are skipped everywhere: they add no commission, keep their paid
                // amount and never take part in the balance.
                foreach (var Extra in SubItem.lstAdds)
                {
                    if (Extra.bIsPackageLine)
                    {
                        continue;
                    }

                    cCommission_ResCurrency += Extra.cMidaliaCommission;
                    Extra.cPaid = 0;
                    if (Extra.lstMonthlyPayments != null && Extra.lstMonthlyPayments.Count > 0)
                    {
                        foreach (var oMonthlyPaymentLine in Extra.lstMonthlyPayments)
                        {
                            oMonthlyPaymentLine.cPaid_ByClient = 0;
                        }
                    }


                    if (this._Request.lstReservationLines.Count > 0 &&
                        this._Request.lstReservationLines.Contains(SubItem.iLineId))
                    {
                        // A nested extra priced in another currency is converted with the
                        // reservation's exchange rate before being added to the room total.
                        Response.Gui.Balance.Room.cRes_ResCurrency += Extra.iCurrency == _Res.iCurrency ? Extra.cPrice : Extra.cPrice * _Res.cExchangeRate;
                    }
                }
            }

            foreach (var Extra in this._Res.lstAdds)
            {
                if (Extra.bIsPackageLine)
                {
                    continue;
                }

                cCommission_ResCurrency += Extra.cMidaliaCommission;
                Extra.cPaid = 0;
                if (Extra.lstMonthlyPayments != null && Extra.lstMonthlyPayments.Count > 0)
                {
                    foreach (var oMonthlyPaymentLine in Extra.lstMonthlyPayments)
                    {
                        oMonthlyPaymentLine.cPaid_ByClient = 0;
                    }
                }
            }


            decimal cOpenings_ResCurrency = 0;

            DataSet dsInvHdrLines;

            // Items that issue receipts only read tender rows. Those carry no ref or VAT columns,
            // so ref type None, ids 0 and VAT 0 are used, and every such amount ends up in
            // openings.
            if (!this._ItemParams.bRecieptsOnly)
            {
                dsInvHdrLines = this._DBInterface.dsInvoiceHeaderLines(this._Item.iInvoiceItemId, this._Request.iResItemId, this._Request.iOrderId);
            }
            else
            {
                dsInvHdrLines = this._DBInterface.dsInvoiceHeaderTender(this._Item.iInvoiceItemId, this._Request.iResItemId, this._Request.iOrderId);
            }
            foreach (DataRow dr in dsInvHdrLines.Tables[0].Rows)
            {
                Int16 iInvoiceType = Convert.ToInt16(dr["iInvoiceType"]);
                // Invoice types below 4 count as income. A plain receipt is excluded unless the
                // item issues receipts only.
                bool bIsIncome = iInvoiceType < 4 ? true : false;

                if (bIsIncome && !this._ItemParams.bRecieptsOnly && iInvoiceType == (short)eInvoiceType_t.Reciept)
                {
                    bIsIncome = false;
                }

                if (bIsIncome)
                {
                    Int16 iAttribution = Convert.ToInt16(dr["iAttribution"]);
                    eRefType_t iRefType = eRefType_t.None;
                    int iRefId = 0;
                    int iRefId2 = 0;
                    if (!this._ItemParams.bRecieptsOnly)
                    {
                        iRefType = (eRefType_t)Convert.ToInt16(dr["iRefType"]);
                        iRefId = Convert.ToInt32(dr["iRefId"]);
                        iRefId2 = Convert.ToInt32(dr["iRefId2"]);
                    }
                    bool bFoundIt = false;
                    // Rows with these four attributions are ignored completely; they count neither
                    // as paid nor as openings.
                    switch ((eAttribution_t)iAttribution)
                    {
                        case eAttribution_t.OpenCredit:
                        case eAttribution_t.MonthlyPayment:
                        case eAttribution_t.Presale:
                        case eAttribution_t.MonthlyPaymentRecipientTransfer:
                            bFoundIt = true;
                            break;
                    }

                    if (!bFoundIt)
                    {
                        bool bPriceWithNoVat;
                        decimal cInvLineVat;

                        decimal cAmount;
                        if (!this._ItemParams.bRecieptsOnly)
                        {
                            bPriceWithNoVat = Convert.ToBoolean(dr["bPriceWithNoVat"]);
                            cInvLineVat = Convert.ToDecimal(dr["cVat"]);
                            cAmount = Convert.ToDecimal(dr["IL_cAmount"]);
                            // Rows with cVat 100 are skipped as well; they are handled by the
                            // 100-VAT flow.
                            if (cInvLineVat == 100)
                            {
                                bFoundIt = true;
                            }
                        }
                        else
                        {
                            bPriceWithNoVat = this._Res.bPriceWithNoVat;
                            cInvLineVat=0;
                            cAmount = Convert.ToDecimal(dr["cAmount"]);
                        }



                        if (!bFoundIt)
                        {
                            // The amount is converted to the reservation's VAT basis. For example,
                            // at 17% an amount of 117 recorded with VAT becomes 100 for a
                            // reservation priced without VAT, and 100 becomes 117 the other way
                            // round.
                            if (_Res.bPriceWithNoVat != bPriceWithNoVat)
                            {
                                if (this._Res.bPriceWithNoVat)
                                {
                                    cAmount = cAmount / (1 + (cInvLineVat / 100));

                                }
                                else
                                {
                                    cAmount = cAmount * (1 + cInvLineVat / 100);
                                }
                            }

                            if (this._LoadingOptions.eBillType == eBill_Type_t.AgentBill)
                            {
                                if (this._bPayingNoVatAgent_NeedAddVat)
                                {
                                    if (cInvLineVat == 100)
                                    {
                                        cAmount = 0;
                                    }
                                }
                            }

                            // Credit invoices count negatively, so they reduce what has been paid.
                            cAmount = cAmount * (iInvoiceType == (short)eInvoiceType_t.InvoiceCredit ? -1 : 1);

                            Int16 iCurrency = Convert.ToInt16(dr["iCurrency"]);
                            decimal cExchangeRate = Convert.ToDecimal(dr["cExchangeRate"]);
                            // A stored rate of 0 is treated as 1.
                            if (cExchangeRate == 0)
                                cExchangeRate = 1;

                            // If the reservation is in the country currency, a foreign invoice
                            // amount is multiplied by the invoice's rate, so 100 at 3.5 becomes
                            // 350. Otherwise the amount is divided by the reservation's rate, so
                            // 400 at rate 4 becomes 100.
                            if (iCurrency != this._Res.iCurrency)
                            {
                                if (this._Res.iCurrency == this._ItemParams.iCountryCurrency)
                                {
                                    cAmount = cAmount * cExchangeRate;
                                }
                                else
                                {
                                    cAmount = cAmount / this._Res.cExchangeRate;
                                }
                            }
                            Response.Gui.Balance.Res.cPaid_ResCurrency += cAmount;

                            // Country-currency totals use the invoice's own rate, unless that rate
                            // is 1, in which case the reservation's rate is used.
                            Response.Gui.Balance.Res.cPaid_CountryCurrency +=
                            this._Res.iCurrency == this._ItemParams.iCountryCurrency ? cAmount :
                            cAmount * (cExchangeRate == 1 ? this._Res.cExchangeRate : cExchangeRate);


                            bool bSomethingFound = false;

                            // The row is applied to the line its ref type and ref id point at.
                            // When nothing matches, for example an unknown line, a package line or
                            // a bad month index, bSomethingFound stays false and the amount
                            // becomes an opening.
                            switch (iRefType)
                            {
                                case eRefType_t.ReservationLine:
                                    foreach (var SubItem in this._Res.lstSubItems)
                                    {
                                        // Every non-package room with a matching line id absorbs
                                        // the amount, and the room balance also gets it when the
                                        // room is among the requested lines.
                                        if (SubItem.iLineId == iRefId && !SubItem.bIsPackageLine)
                                        {
                                            SubItem.cPaid += cAmount;
                                            bSomethingFound = true;

                                            if (this._Request.lstReservationLines.Count > 0 &&
                                                this._Request.lstReservationLines.Contains(SubItem.iLineId))
                                            {
                                                Response.Gui.Balance.Room.cPaid_ResCurrency += cAmount;
                                                Response.Gui.Balance.Room.cPaid_CountryCurrency +=
                                                this._Res.iCurrency == this._ItemParams.iCountryCurrency ? cAmount :
                                                cAmount * (cExchangeRate == 1 ? this._Res.cExchangeRate : cExchangeRate);
                                            }
                                        }
                                    }

                                    break;
                                case eRefType_t.AddsLine:
                                    foreach (var SubItem in this._Res.lstSubItems)
                                    {
                                        foreach (var Extra in SubItem.lstAdds)
                                        {
                                            if (Extra.iLineId == iRefId && !Extra.bIsPackageLine)
                                            {
                                                // An extra in another currency receives the amount
                                                // converted with the invoice's rate, or with the
                                                // reservation's rate when the invoice's rate is 1.
                                                Extra.cPaid += (Extra.iCurrency == _Res.iCurrency ? cAmount :
                                               cAmount * (cExchangeRate == 1 ? this._Res.cExchangeRate : cExchangeRate));
                                                bSomethingFound = true;

                                                if (this._Request.lstReservationLines.Count > 0 &&
                                                    this._Request.lstReservationLines.Contains(SubItem.iLineId))
                                                {
                                                    Response.Gui.Balance.Room.cPaid_ResCurrency += cAmount;
                                                    Response.Gui.Balance.Room.cPaid_CountryCurrency +=
                                                    this._Res.iCurrency == this._ItemParams.iCountryCurrency ? cAmount :
                                                    cAmount * (cExchangeRate == 1 ? this._Res.cExchangeRate : cExchangeRate);
                                                }
                                            }
                                        }
                                    }

                                    // Top-level extras are checked as well, so an AddsLine id
                                    // found both nested and at top level is credited in both
                                    // places.
                                    foreach (var Extra in this._Res.lstAdds)
                                    {
                                        if (Extra.iLineId == iRefId && !Extra.bIsPackageLine)
                                        {
                                            Extra.cPaid += (Extra.iCurrency == _Res.iCurrency ? cAmount :
                                            cAmount * (cExchangeRate == 1 ? this._Res.cExchangeRate : cExchangeRate));
                                            bSomethingFound = true;
                                        }
                                    }


                                    break;
                                case eRefType_t.Reservations_MonthlyPaiment:
                                    // For monthly payments, iRefId2 indexes the room's
                                    // lstMonthlyPayments.
                                    foreach (var SubItem in this._Res.lstSubItems)
                                    {
                                        if (SubItem.iLineId == iRefId)
                                        {

                                            SubItem.cPaid += cAmount;


                                            try
                                            {
                                                // An index out of range is swallowed and leaves
                                                // bSomethingFound false, although SubItem.cPaid has
                                                // already been increased above.
                                                SubItem.lstMonthlyPayments[iRefId2].cPaid_ByClient += cAmount;
                                                bSomethingFound = true;
                                            }
                                            catch
                                            {
                                            }
                                        }
                                    }

                                    break;
                                // The same scheme applies to monthly extras, both nested under
                                // rooms and at top level.
                                case eRefType_t.Extra_MonthlyPayment:
                                    foreach (var SubItem in this._Res.lstSubItems)
                                    {
                                        foreach (var Extra in SubItem.lstAdds)
                                        {
                                            if (Extra.iLineId == iRefId)
                                            {
                                                Extra.cPaid += cAmount;

                                                try
                                                {
                                                    // The monthly line's cPaid_ByClient is added to
                                                    // here, so every invoice line referring to it
                                                    // counts.
                                                    Extra.lstMonthlyPayments[iRefId2].cPaid_ByClient += cAmount;
                                                    bSomethingFound = true;
                                                }
                                                catch
                                                {
                                                }

                                            }
                                        }
                                    }
                                    foreach (var Extra in this._Res.lstAdds)
                                    {
                                        if (Extra.iLineId == iRefId)
                                        {
                                            Extra.cPaid += cAmount;
                                            try
                                            {
                                                Extra.lstMonthlyPayments[iRefId2].cPaid_ByClient += cAmount;
                                                bSomethingFound = true;
                                            }
                                            catch
                                            {
                                            }
                                        }
                                    }


                                    break;
                            }
                            // Amounts that matched no line accumulate as openings in the
                            // reservation currency.
                            if (!bSomethingFound)
                            {
                                cOpenings_ResCurrency += cAmount;
                            }
                        }
                    }
                }
            }

            // Any line paid beyond its price is capped at its price, and the excess goes to
            // openings. For example, price 500 and paid 650 move 150 to openings. Top-level extras
            // are capped only when their price is positive.
            foreach (var SubItem in this._Res.lstSubItems)
            {
                if (SubItem.cPrice - SubItem.cPaid < 0)
                {
                    cOpenings_ResCurrency += (SubItem.cPaid - SubItem.cPrice);
                    SubItem.cPaid = SubItem.cPrice;
                }

                foreach (var Extra in SubItem.lstAdds)
                {
                    if (Extra.cPrice - Extra.cPaid < 0)
                    {
                        cOpenings_ResCurrency += (Extra.cPaid - Extra.cPrice);
                        Extra.cPaid = Extra.cPrice;
                    }
                }
            }

            foreach (var Extra in this._Res.lstAdds)
            {
                if (Extra.cPrice > 0 && Extra.cPrice - Extra.cPaid < 0)
                {
                    cOpenings_ResCurrency += (Extra.cPaid - Extra.cPrice);
                    Extra.cPaid = Extra.cPrice;
                }
            }

            // Openings are spread only for a whole-reservation load with a bill type other than
            // AgentBill.
            if (cOpenings_ResCurrency > 0 
                && this._LoadingOptions.eBillType != eBill_Type_t.AgentBill
                && this._Request.lstReservationLines.Count == 0)
            {
                // First the remaining due amount over all non-package lines is totalled. It
                // includes extras nested under package rooms, but not the package rooms
                // themselves.
                decimal cOpenings_ResCurrency_2 = 0;
                foreach (var SubItem in this._Res.lstSubItems)
                {
                    if (!SubItem.bIsPackageLine)
                        cOpenings_ResCurrency_2 += (SubItem.cPrice - SubItem.cPaid);
                    foreach (var Extra in SubItem.lstAdds)
                    {
                        cOpenings_ResCurrency_2 += Extra.bIsPackageLine ? 0 : ((Extra.cPrice - Extra.cPaid));
                    }
                }

                foreach (var Extra in this._Res.lstAdds)
                {
                    cOpenings_ResCurrency_2 += Extra.bIsPackageLine ? 0 : ((Extra.cPrice - Extra.cPaid));
                }

             

                // Each line gets a share of the openings in proportion to what it still owes. For
                // example, openings of 100 over rooms owing 300 and 100 (total 400) give 75 and
                // 25. Nothing here caps the share, so openings larger than the total still due
                // push cPaid past cPrice. A total of 0 assigns nothing.
                foreach (var SubItem in this._Res.lstSubItems)
                {
                    SubItem.cPaid += cOpenings_ResCurrency_2 == 0 || SubItem.bIsPackageLine ? 0 :
                      (cOpenings_ResCurrency * (SubItem.cPrice - SubItem.cPaid) / cOpenings_ResCurrency_2);

                    foreach (var Extra in SubItem.lstAdds)
                    {
                        Extra.cPaid += cOpenings_ResCurrency_2 == 0 || Extra.bIsPackageLine ? 0 :
                       (cOpenings_ResCurrency * (Extra.cPrice - Extra.cPaid) / cOpenings_ResCurrency_2);
                    }
                }

                foreach (var Extra in this._Res.lstAdds)
                {
                    Extra.cPaid += cOpenings_ResCurrency_2 == 0 || Extra.bIsPackageLine ? 0 :
                     (cOpenings_ResCurrency * (Extra.cPrice - Extra.cPaid) / cOpenings_ResCurrency_2);
                }
            }

            // A Regular bill gets room and extra lines, AgentBill only room lines, and Guest only
            // the extras nested under rooms. Top-level extras follow the room flag, so Guest bills
            // never get them.
            bool bAddRoomLines = this._LoadingOptions.eBillType == eBill_Type_t.Regular || this._LoadingOptions.eBillType == eBill_Type_t.AgentBill;
            bool bAddExtraLines = this._LoadingOptions.eBillType == eBill_Type_t.Regular || this._LoadingOptions.eBillType == eBill_Type_t.Guest;

            foreach (var SubItem in this._Res.lstSubItems)
            {
                // A room with its own client is billed in that client's name; otherwise the
                // reservation client is used.
                CClientLight oPaymantClient = null;
                if (SubItem.iClientId > 0)
                {
                    oPaymantClient = new CClientLight(this._Item.iClientsItemId, this._DBInterface);
                    oPaymantClient.iClientId = SubItem.iClientId;
                }

                // With no requested lines every room is taken; otherwise only the listed rooms
                // are.
                if (this._Request.lstReservationLines.Count == 0 || (this._Request.lstReservationLines.Count > 0 &&
                    this._Request.lstReservationLines.Contains(SubItem.iLineId)))
                {
                    if (bAddRoomLines)
                    {
                        var lstSubItemLines = this.RLine(SubItem, oPaymantClient == null ? this._ResClient : oPaymantClient);
                        foreach (var Line in lstSubItemLines)
                        {
                            lstLines.Add(Line);
                        }
                    }
                    if (bAddExtraLines)
                    {
                        foreach (var Extra in SubItem.lstAdds)
                        {
                            if (!Extra.bIsPackageLine)
                            {
                                var lstExtraLines = this.ALine(Extra, oPaymantClient == null ? this._ResClient : oPaymantClient, SubItem.iRoomId);
                                foreach (var Line in lstExtraLines)
                                {
                                    lstLines.Add(Line);
                                }
                            }
                        }
                    }
                }
            }

            // Top-level extras are added only for a whole-reservation load, and they are passed
            // room id 999.
            if (this._Request.lstReservationLines.Count == 0)
            {
                if (bAddRoomLines)
                {
                    foreach (var Extra in this._Res.lstAdds)
                    {
                        if (!Extra.bIsPackageLine)
                        {
                            var lstExtraLines = this.ALine(Extra, this._ResClient, 999);
                            foreach (var Line in lstExtraLines)
                            {
                                lstLines.Add(Line);
                            }
                        }
                    }
                }
            }

            // The commission total includes non-package extras both nested and at top level.
            Response.Gui.Balance.Res.cMidaliaCommission = cCommission_ResCurrency;

            // Every built line starts out included.
            foreach (var Line in lstLines)
            {
                Line.bInclude=true;
            }

            Response.Lines = lstLines;
            // The request's client wins when it is positive; otherwise the derived client is used.
            Response.iClientId = this._Request.iClientId > 0 ? this._Request.iClientId : this._iClientId;
            Response.iAttribution = (short)this._eAttribution;
            Response.cOpeningCredits = this._cOpeningCredits;

            Response.sRemark = this._sRemark;
            return Response;
        }

        /// <summary>
        /// Lists earlier receipts of the order, except those with the OpenCredit attribution, and
        /// only those that appear in neither join lookup. An exception stops the scan silently,
        /// which leaves the list as far as it got.
        /// </summary>
        CFrmInvoiceResponse _Load_Prev_Reciepts(ref CFrmInvoiceResponse Response)
        {
            if (Response == null)
                Response = new CFrmInvoiceResponse();

            try
            {
                DataSet dsInvHdr = this._DBInterface.dsInvoiceHeaderLines(this._Item.iInvoiceItemId, this._Request.iResItemId, this._Request.iOrderId);
                DataView dv = dsInvHdr.Tables[0].DefaultView;
                // When a reservation line is named, only receipts for that line are kept.
                string sFilter = "iInvoiceType = " + ((int)eInvoiceType_t.Reciept).ToString() + " and iAttribution != " + (Int16)eAttribution_t.OpenCredit;
                if (this._Request.iReservationsLineId > 0)
                {
                    sFilter += " and iReservationsLineId = " + this._Request.iReservationsLineId.ToString();
                }
                dv.RowFilter = sFilter;

                for (int iInv = 0; iInv < dv.Count; iInv++)
                {
                    int iInvInternalKey = Convert.ToInt32(dv[iInv]["iInvoiceInternalKey"]);
                    var dsInvJoin = this._DBInterface.dsInvoiceJoin_2(this._Item.iInvoiceItemId, iInvInternalKey);
                    // A receipt is listed only when both dsInvoiceJoin_2 and dsInvoiceJoin with
                    // type 1 return no rows for its key.
                    if (dsInvJoin.Tables[0].Rows.Count == 0)
                    {

                        var dsInvLink = this._DBInterface.dsInvoiceJoin(this._Item.iInvoiceItemId, iInvInternalKey, 1);
                        if (dsInvLink.Tables[0].Rows.Count == 0)
                        {
                            int iInvId = Convert.ToInt32(dv[iInv]["iInvoiceId"]);
                            decimal cAmount = Convert.ToDecimal(dv[iInv]["cAmount"]);
                            if (Response.Gui.PrevReciepts == null)
                                Response.Gui.PrevReciepts = new List<CFrmInvoice_PrevReciept>();
                            var oCFrmInvoice_PrevReciept = new CFrmInvoice_PrevReciept();
                            oCFrmInvoice_PrevReciept.iInvoiceId = iInvId;
                            oCFrmInvoice_PrevReciept.iInvoiceInternalKey = iInvInternalKey;
                            oCFrmInvoice_PrevReciept.cAmount = cAmount;
                            Response.Gui.PrevReciepts.Add(oCFrmInvoice_PrevReciept);

                        }
                    }
                }

            }
            catch (Exception)
            {
            }

            return Response;
        }
        /// <summary>
        /// Lists a client's unpaid orders and reports whether they share one currency and one VAT
        /// basis, together with the latest start date. For client 0 or the walk-in customer it
        /// returns an empty list with both flags true.
        /// </summary>
        List<FrmInvoice_LineToLoad_Order> GetUnpaidOrders(short iItemId, int iClientId, bool bTakeFutureReses,
       out bool bAllSameCurrency, out bool bAllSame_PriceWithNoVat, out DateTime dtMaxOrder)
        {
            List<FrmInvoice_LineToLoad_Order> lstRes = new List<FrmInvoice_LineToLoad_Order>();
            bAllSameCurrency = true;
            bAllSame_PriceWithNoVat = true;
            dtMaxOrder = dt.Now().AddYears(-50);
            if (iClientId > 0 && iClientId != this._ItemParams.iWalkInCustomer)
            {
                // The lower date bound comes from the dtCreated of invoice header key 1. A date
                // older than one year is clamped to one year ago; a newer one is moved back a
                // month; then one more day is taken off. For example, a creation date three months
                // ago gives four months ago minus a day.
                DateTime dtMinApprovedRecieptDate = dt.Now().AddYears(-50);
                var dsInv = this._DBInterface.dsInvoiceHeader(_Item.iInvoiceItemId, 1);
                try
                {
                    dtMinApprovedRecieptDate = Convert.ToDateTime(dsInv.Tables[0].Rows[0]["dtCreated"]);
                }
                catch { }
                if (dtMinApprovedRecieptDate < DateTime.Today.AddYears(-1))
                {
                    dtMinApprovedRecieptDate = DateTime.Today.AddYears(-1);
                }
                else
                {
                    dtMinApprovedRecieptDate = dtMinApprovedRecieptDate.AddMonths(-1);
                }
                dtMinApprovedRecieptDate = dtMinApprovedRecieptDate.AddDays(-1);
                DataSet dsOrders = this._DBInterface.dsUnPaidOrders(iItemId, iClientId, dtMinApprovedRecieptDate);
                int iCurrency = -1;
                bool bPriceWithNoVat = false;
                // Each row is compared only with the first row's currency and VAT basis, and a
                // single mismatch clears the flag for good.
                foreach (DataRow dr in dsOrders.Tables[0].Rows)
                {
                    if (iCurrency == -1)
                    {
                        iCurrency = Convert.ToInt32(dr["iCurrency"]);
                        bPriceWithNoVat = Convert.ToBoolean(dr["bPriceWithNoVat"]);
                    }
                    else
                    {
                        if (iCurrency != Convert.ToInt32(dr["iCurrency"]))
                        {
                            bAllSameCurrency = false;
                        }

                        if (bPriceWithNoVat != Convert.ToBoolean(dr["bPriceWithNoVat"]))
                        {
                            bAllSame_PriceWithNoVat = false;
                        }
                    }
                    // The latest start date is taken over every row, including future orders that
                    // are then left out of the list.
                    DateTime dtStart = Convert.ToDateTime(dr["dtStart"]);
                    if (dtStart > dtMaxOrder)
                        dtMaxOrder = dtStart;

                    // An order is future when it starts more than four days after today. Such
                    // orders are included only when bTakeFutureReses is true, while all other
                    // orders are always included.
                    bool _bTakeFutureRes = dtStart > DateTime.Today.AddDays(4) ? true : false;
                    if (_bTakeFutureRes && bTakeFutureReses || !_bTakeFutureRes)
                    {
                        FrmInvoice_LineToLoad_Order oItemOrder = new FrmInvoice_LineToLoad_Order();
                        oItemOrder.iItemId = Convert.ToInt16(dr["iItemId"]);
                        oItemOrder.iOrderId = Convert.ToInt32(dr["iOrderId"]);
                        lstRes.Add(oItemOrder);
                    }
                }
            }

            return lstRes;
        }
        /// <summary>
        /// Joins item, entity type and entity id with "~", adding the second id only when it is
        /// positive. For example, 5, 3, 42, 0 gives "5~3~42", and with 7 as the second id gives
        /// "5~3~42~7".
        /// </summary>
        private string GetsBarcodeKey(short iItemId, eBarcodeEntityType_t eBarcodeEntityType, int iEntityId, int iEntityId2)
        {
            string s = iItemId.ToString() + "~" + ((int)eBarcodeEntityType).ToString() + "~" + iEntityId.ToString();
            if (iEntityId2 > 0)
                s = s + "~" + iEntityId2.ToString();

            return s;
        }

        #region cFrmInvoiceProperties

        /// <summary>
        /// The invoice remark for the current reservation. It is recomputed on every read from
        /// _Res, _ResClient and the request's line list.
        /// </summary>
        string _sRemark
        {
            get
            {
                string sRemark = "";

                // In MERAKEZET mode the remark is short, such as "1234 - A9, Group", because
                // _Get_Merakezet adds its own prefix.
                if (this._LoadingOptions.SecondaryLoadingType == eFrmInvoice_SecondaryLoadingType_t.MERAKEZET)
                {
                    sRemark = this._Res.iOrderId.ToString();

                    if (this._Res.sAgentOrderId.Length > 0)
                        sRemark += " - " + this._Res.sAgentOrderId;
                    if (this._Res.sGroupName.Length > 0)
                        sRemark += ", " + this._Res.sGroupName;
                }
                else
                {
                    string sPayingClient = "";

                    sRemark = this._DBInterface.Translate("ReservationNo", (eLang_t)this._ResClient.eLang);
                    // A paying client other than the reservation client adds a name in
                    // parentheses; the name shown is _ResClient's full name.
                    if (this._Res.iPayClientId > 0 && this._Res.iPayClientId != this._Res.iClientId)
                    {

                        sPayingClient = this._ResClient.sFullName;
                    }
                    sRemark += ": " + this._Res.iOrderId.ToString();
                    sRemark += this._Res.sAgentOrderId.Length > 0 ? " - " + this._Res.sAgentOrderId : "";
                    if (this._Res.sGroupName.Length > 0)
                        sRemark += ", " + this._Res.sGroupName;
                    sRemark += sPayingClient.Length > 0 ? "(" + sPayingClient + ")" : "";


                    // The reservation date is printed as dd/MM/yyyy.
                    CDateTime oCDateTime = new CDateTime();
                    oCDateTime.SetDate(this._Res.sDate);
                    sRemark += " - " + oCDateTime.dtDate.ToString("dd/MM/yyyy");

                    if (this._Res.eResMode != FormResMode_t.MnthlyExpns)
                    {
                        // With exactly one requested line, that room's nights are (end − start) in
                        // days plus one; for example, start on day 1 and end on day 4 give 4. With
                        // any other count, the reservation's iNights is used. Nights are shown
                        // only for non-monthly-expense reservations whose item isn't
                        // v001s.Apartamens and whose iActiveDays is 0.
                        if (this._Request.lstReservationLines.Count == 1)
                        {
                            int iNightsForThisRoom = 0;
                            for (int i = 0; i < this._Res.lstSubItems.Count; i++)
                            {
                                if (this._Res.lstSubItems[i].iLineId == this._Request.lstReservationLines[0])
                                {
                                    iNightsForThisRoom = (this._Res.lstSubItems[i].dtEnd - this._Res.lstSubItems[i].dtStart).Days + 1;
                                }
                            }
                            if (this._Res.iItemId != (short)v001s.Apartamens && this._Res.iActiveDays == 0 && iNightsForThisRoom > 0)
                            {
                                sRemark += " - " + iNightsForThisRoom.ToString() + " " + this._DBInterface.Translate("Nights", (eLang_t)this._ResClient.eLang);
                            }
                        }
                        else
                        {
                            if (this._Res.iItemId != (short)v001s.Apartamens && this._Res.iActiveDays == 0)
                            {
                                sRemark += " - " + this._Res.iNights.ToString() + " " + this._DBInterface.Translate("Nights", (eLang_t)this._ResClient.eLang);
                            }
                        }
                    }
                }
                return sRemark;
            }
        }

        /// <summary>
        /// Returns the order's opening credits from the first row of dsOpeningCredits: column 1 for
        /// items that issue receipts only, column 0 otherwise. Order id 0, no rows or any exception
        /// give 0.
        /// </summary>
        decimal _cOpeningCredits
        {
            get
            {
                decimal cOpeningCredits = 0;

                try
                {
                    if (this._Request.iOrderId > 0)
                    {
                        var dsOpeningCredits = this._DBInterface.dsOpeningCredits(this._Request.iResItemId, this._iClientId, this._Request.iOrderId);

                        if (dsOpeningCredits.Tables.Count > 0 && dsOpeningCredits.Tables[0].Rows.Count > 0)
                        {
                            decimal cOpeningCredits_ByIncomingPay = Convert.ToDecimal(dsOpeningCredits.Tables[0].Rows[0][0]);
                            decimal cOpeningCredits_CIN_Invoices = Convert.ToDecimal(dsOpeningCredits.Tables[0].Rows[0][1]);
                            cOpeningCredits = this._ItemParams.bRecieptsOnly ? cOpeningCredits_CIN_Invoices : cOpeningCredits_ByIncomingPay;
                        }

                    }
                }
                catch
                {
                }

                return cOpeningCredits;
            }
        }

        /// <summary>
        /// For ServiceInvoiceBasedOn, returns the highest line VAT of the source invoice, or 0 when
        /// it has no lines; otherwise it returns the item's VAT. It queries the database on every
        /// read in that mode.
        /// </summary>
        decimal _cVat
        {
            get
            {

                if (this._Request.iLoadingType == (int)eFrmInvoice_OpenParamType_t.ServiceInvoiceBasedOn)
                {
                    var dsInvLines = this._DBInterface.dsInvoiceLines(this._ItemParams.iInvoiceItemId, this._Request.iValue);
                    decimal cVat = 0;
                    foreach (DataRow drInvLn in dsInvLines.Tables[0].Rows)
                    {
                        if (cVat < Convert.ToDecimal(drInvLn["cVat"]))
                        {
                            cVat = Convert.ToDecimal(drInvLn["cVat"]);
                        }
                    }

                    return cVat;
                }
                return this._ItemParams.cVat;
            }
        }

        /// <summary>
        /// Loaded once per instance from the request's iResItemId at the time of the first read,
        /// and never reloaded.
        /// </summary>
        CWhoAmI _Item
        {
            get
            {
                if (this.__Item == null)
                    this.__Item = this._DBInterface.WhoAmI(this._Request.iResItemId > 0 ? this._Request.iResItemId : this._Request.iResItemId);
                return this.__Item;
            }
        }

        /// <summary>
        /// Built once per instance from _Item and the request's machine name, and never reloaded.
        /// </summary>
        FrmInvoiceParams _ItemParams
        {
            get
            {
                if (this.__ItemParams == null)
                {
                    this.__ItemParams = new FrmInvoiceParams(this._DBInterface, this._Item, this._Request.sMachineName);
                }
                return this.__ItemParams;
            }
        }

        /// <summary>
        /// The client the invoice is issued to. It is not cached; every read recomputes it, often
        /// with database calls, and _Client reads it on each access.
        /// </summary>
        int _iClientId
        {
            get
            {
                int iClientId = this._Request.iClientId > 0 ? this._Request.iClientId :
                  (this._Res == null ? 0 : this._Res.iClientId);

                // For a service-invoice copy, the source invoice header's client always wins.
                if (this._Request.iLoadingType == (int)eFrmInvoice_OpenParamType_t.ServiceInvoiceBasedOn)
                {
                    var dsInvHdr = this._DBInterface.dsInvoiceHeader(this._ItemParams.iInvoiceItemId, this._Request.iValue);
                    DataRow drHdr = dsInvHdr.Tables[0].Rows[0];
                    iClientId = Convert.ToInt32(drHdr["iClientId"]);
                    return iClientId;
                }

                if (this._Request.lstReservationLines.Count > 0)
                {
                    // For a Guest bill over selected lines, the loop does not stop early, so the
                    // last selected room with a client wins. If none has one, the request or
                    // reservation client stays.
                    if (this._LoadingOptions.eBillType == eBill_Type_t.Guest)
                    {
                        for (int iSubItm = 0; iSubItm < this._Res.lstSubItems.Count; iSubItm++)
                        {
                            if (this._Request.lstReservationLines.Contains(this._Res.lstSubItems[iSubItm].iLineId)
                                && this._Res.lstSubItems[iSubItm].iClientId > 0)
                            {
                                iClientId = this._Res.lstSubItems[iSubItm].iClientId;
                            }
                        }
                    }
                    else
                    {


                        // For other bills over selected lines, a paying client wins. Without one,
                        // the first selected room with a client is used, and after that the
                        // reservation client.
                        if (this._Res.iPayClientId > 0)
                        {
                            iClientId = this._Res.iPayClientId;
                        }
                        else
                        {
                            iClientId = 0;
                            for (int iSubItm = 0; iClientId == 0 && iSubItm < this._Res.lstSubItems.Count; iSubItm++)
                            {
                                if (this._Request.lstReservationLines.Contains(this._Res.lstSubItems[iSubItm].iLineId)
                                    && this._Res.lstSubItems[iSubItm].iClientId > 0)
                                {
                                    iClientId = this._Res.lstSubItems[iSubItm].iClientId;

                                }
                            }

                            if (iClientId == 0)//No valid client
                            {
                                iClientId = this._Res.iClientId;
                            }
                        }
                    }

                }
                else
                {
                    // Without selected lines, the agent decides between the agent's client, the
                    // paying client and the reservation client. UnpaidOrders skips this and keeps
                    // the request or reservation client.
                    CAgentLignt oAgentLight = new CAgentLignt(this._DBInterface, this._Item.iClientsItemId);
                    if (this._Res.iAgentId > 0)
                    {
                        oAgentLight.iAgentId = this._Res.iAgentId;
                    }




                    if (this._Request.iLoadingType != (int)eFrmInvoice_OpenParamType_t.UnpaidOrders)
                    {
                        // This writes the agent's client into the cached reservation's
                        // iPayClientId, so later reads of _iClientId, _sRemark and
                        // _bPayingNoVatAgent_NeedAddVat for the same order see it.
                        if (_LoadingOptions.eBillType == eBill_Type_t.AgentBill && _Res.iPayClientId == 0 && _Res.iAgentId > 0 && oAgentLight.eAgentType == eAgentType_t.Offsiter)
                        {
                            this._Res.iPayClientId = oAgentLight.iAgentClientId;
                        }

                        if (this._Res.iPayClientId > 0)//if there is a manual,different pay client
                        {
                            if (this._Res.iAgentId > 0)
                            {
                                // When the paying client is the agent's own client, an AgentBill
                                // goes to the agent client and any other bill to the reservation
                                // client.
                                if (oAgentLight.iAgentClientId == this._Res.iPayClientId)
                                {
                                    if (_LoadingOptions.eBillType == eBill_Type_t.AgentBill)
                                    {
                                        iClientId = oAgentLight.iAgentClientId;
                                    }
                                    else
                                    {
                                        iClientId = this._Res.iClientId;
                                    }
                                }
                                else
                                {
                                    iClientId = this._Res.iPayClientId;
                                }
                            }
                            else
                            {
                                iClientId = this._Res.iPayClientId;
                            }
                        }
                        else
                        {
                            iClientId = this._Res.iClientId;
                        }

                    }
                }
                return iClientId;
            }
        }

        /// <summary>
        /// Cash register choices come from the "CashRegName" statuses. When there are none, five
        /// defaults numbered 0 to 4 are offered. A duplicate status id would make Dictionary.Add
        /// throw.
        /// </summary>
        List<MyKeyValue> _ddlCachRegNo
        {
            get
            {
                var lst = new List<MyKeyValue>();
                var d = new Dictionary<int, string>();
                var dsddl = this._DBInterface.tblStatus(this._Item.iInvoiceItemId, "CashRegName");
                foreach (var dr in dsddl)
                {
                    d.Add((int)dr.iStatusId, dr.sDesc);
                }
                if (dsddl.Count == 0)
                {
                    for (int i = 0; i <= 4; i++)
                    {
                        d.Add(i, i.ToString() + " - " + this._DBInterface.Translate("POS number", (eLang_t)(int)this._Request.iLang));
                    }
                }
                foreach (var kv in d)
                {
                    MyKeyValue kv2 = new MyKeyValue();
                    kv2.Key = kv.Key.ToString();
                    kv2.Value = kv.Value;
                    lst.Add(kv2);
                }
                return lst;
            }
        }

        /// <summary>
        /// The parameter name takes the HP index as a suffix when it is positive, so index 2 reads
        /// "InvoiceBusinessName2". Any failure yields an empty name.
        /// </summary>
        string _sBussinessName
        {
            get
            {
                string sBussinessName = "";

                try
                {
                    sBussinessName = this._DBInterface.GetParam(this._Item.iInvoiceItemId, "InvoiceBusinessName" +
                        (this._ItemParams.iHPIndex > 0 ? this._ItemParams.iHPIndex.ToString() : ""));
                }
                catch
                {

                }
                return sBussinessName;
            }
        }

        public List<MyKeyValue> _ExchangeRates
        {
            get
            {
                List<MyKeyValue> lst = new List<MyKeyValue>();
                var d = new Dictionary<int, decimal>();
                var dsExchangeRates = this._DBInterface.dsExchangeRates(DateTime.Today);
                if (dsExchangeRates.Tables.Count > 0 && dsExchangeRates.Tables[0].Rows.Count > 0)
                {
                    var drER = dsExchangeRates.Tables[0].Rows[0];

                    // Key 0 always has rate 1, and keys 1 to 3 come from today's first row. With
                    // no row, the list is empty.
                    d.Add(0, 1);
                    d.Add(1, Convert.ToDecimal(drER["cExchangeRate_1"]));
                    d.Add(2, Convert.ToDecimal(drER["cExchangeRate_2"]));
                    d.Add(3, Convert.ToDecimal(drER["cExchangeRate_3"]));

                }
                foreach (var kv in d)
                {
                    MyKeyValue kv2 = new MyKeyValue();
                    kv2.Key = kv.Key.ToString();
                    kv2.Value = kv.Value.ToString();
                    lst.Add(kv2);
                }
                return lst;
            }
        }

        /// <summary>
        /// Balance is reservation total minus paid; for example, 1000 − 600 gives 400. For a single
        /// room the room balance is computed as well and flagged for display. Nothing happens
        /// unless bDisplayBalance was set from _bDisplayBalance.
        /// </summary>
        void HandleBalance(ref CFrmInvoiceResponse Response)
        {
            if (Response.Gui.bDisplayBalance)
            {
                var oBalance = Response.Gui.Balance.Res;
                oBalance.cBalance_ResCurrency = oBalance.cRes_ResCurrency - oBalance.cPaid_ResCurrency;
                if (this._LoadingOptions.SecondaryLoadingType == eFrmInvoice_SecondaryLoadingType_t.ROOM)
                {
                    Response.Gui.Balance.bDisplayRoomBalance = true;
                    oBalance = Response.Gui.Balance.Room;
                    oBalance.cBalance_ResCurrency = oBalance.cRes_ResCurrency - oBalance.cPaid_ResCurrency;
                }
            }
        }

        /// <summary>
        /// Only the country currency and the reservation currency are offered, so a reservation in
        /// the country currency gives a single entry.
        /// </summary>
        List<MyKeyValue> _ddlLinesCurrency
        {
            get
            {
                var lst = new List<MyKeyValue>();
                var d = new Dictionary<int, string>();
                var ddl = this._DBInterface.Currencies(this._Item.iItemId);
                foreach (var dr in ddl)
                {
                    if (dr.iCurrencyId == this._ItemParams.iCountryCurrency || dr.iCurrencyId == this._Res.iCurrency)
                    {
                        if (!d.ContainsKey((int)dr.iCurrencyId))
                        {
                            d.Add((int)dr.iCurrencyId, dr.sCurrencySymbol);
                        }
                    }
                }

                foreach (var kv in d)
                {
                    MyKeyValue kv2 = new MyKeyValue();
                    kv2.Key = kv.Key.ToString();
                    kv2.Value = kv.Value;
                    lst.Add(kv2);

                }


                return lst;
            }
        }
        /// <summary>
        /// Offers every currency of the item; for a repeated currency id, the first symbol wins.
        /// </summary>
        public List<MyKeyValue> _CurrencySigns
        {
            get
            {
                var lst = new List<MyKeyValue>();
                var d = new Dictionary<int, string>();
                var ddl = this._DBInterface.Currencies(this._Item.iItemId);
                foreach (var dr in ddl)
                {
                    if (!d.ContainsKey((int)dr.iCurrencyId))
                    {
                        d.Add((int)dr.iCurrencyId, dr.sCurrencySymbol);
                    }
                }

                foreach (var kv in d)
                {
                    MyKeyValue kv2 = new MyKeyValue();
                    kv2.Key = kv.Key.ToString();
                    kv2.Value = kv.Value;
                    lst.Add(kv2);
                }
                return lst;
            }
        }

        /// <summary>
        /// Offers every currency of the item; for a repeated currency id, the first short
        /// description wins.
        /// </summary>
        public List<MyKeyValue> _CurrencyNames
        {
            get
            {
                var lst = new List<MyKeyValue>();
                var d = new Dictionary<int, string>();
                var ddl = this._DBInterface.Currencies(this._Item.iItemId);
                foreach (var dr in ddl)
                {
                    if (!d.ContainsKey((int)dr.iCurrencyId))
                    {
                        d.Add((int)dr.iCurrencyId, dr.sShortDesc);
                    }
                }

                foreach (var kv in d)
                {
                    MyKeyValue kv2 = new MyKeyValue();
                    kv2.Key = kv.Key.ToString();
                    kv2.Value = kv.Value;
                    lst.Add(kv2);
                }
                return lst;
            }
        }

        /// <summary>
        /// Uses the same HP-index suffix scheme as the business name, so index 2 reads
        /// "sHPNumber2". Any failure yields an empty value.
        /// </summary>
        string _sHPNumber
        {
            get
            {
                string sHPNumber = "";

                try
                {
                    sHPNumber = this._DBInterface.GetParam(this._Item.iInvoiceItemId, "sHPNumber" +
                        (this._ItemParams.iHPIndex > 0 ? this._ItemParams.iHPIndex.ToString() : ""));
                }
                catch
                {

                }
                return sHPNumber;
            }
        }

        /// <summary>
        /// The balance is shown only for Payment, EditInvoiceLines and AddInvoiceLines.
        /// </summary>
        bool _bDisplayBalance
        {
            get
            {
                bool bRet = true;
                switch ((eFrmInvoice_OpenParamType_t)this._Request.iLoadingType)
                {
                    case eFrmInvoice_OpenParamType_t.Payment:
                    case eFrmInvoice_OpenParamType_t.EditInvoiceLines:
                    case eFrmInvoice_OpenParamType_t.AddInvoiceLines:
                        bRet = true;
                        break;
                    default:
                        bRet = false;
                        break;
                }
                return bRet;
            }
        }

        /// <summary>
        /// The order id is echoed only for the three order-bound types; all other types, listed or
        /// not, give 0.
        /// </summary>
        int _iOrderId
        {
            get
            {
                int _iOrderId = 0;
                switch ((eFrmInvoice_OpenParamType_t)this._Request.iLoadingType)
                {
                    case eFrmInvoice_OpenParamType_t.NotSet:
                    case eFrmInvoice_OpenParamType_t.CouponList:
                    case eFrmInvoice_OpenParamType_t.DeliveryList:
                    case eFrmInvoice_OpenParamType_t.MonthlyPropertyOwnerList:
                    case eFrmInvoice_OpenParamType_t.MonthlyRecipientList:
                    case eFrmInvoice_OpenParamType_t.UnpaidOrders:
                    case eFrmInvoice_OpenParamType_t.GeneralInvoice:
                    case eFrmInvoice_OpenParamType_t.PreSaleCoupons:
                    case eFrmInvoice_OpenParamType_t.ServiceInvoiceBasedOn:
                    case eFrmInvoice_OpenParamType_t.AgentUnpaidOrders:
                        _iOrderId = 0;
                        break;

                    case eFrmInvoice_OpenParamType_t.Payment:
                    case eFrmInvoice_OpenParamType_t.EditInvoiceLines:
                    case eFrmInvoice_OpenParamType_t.AddInvoiceLines:
                        _iOrderId = this._Request.iOrderId;
                        break;
                }
                return _iOrderId;
            }
        }

        /// <summary>
        /// The line id is echoed only for a single-room load.
        /// </summary>
        int _iReservationsLineId
        {
            get
            {
                int _iResertavionsLineId = 0;
                if (this._LoadingOptions.SecondaryLoadingType == eFrmInvoice_SecondaryLoadingType_t.ROOM)
                {
                    _iResertavionsLineId = this._Request.iReservationsLineId;
                }
                return _iResertavionsLineId;
            }
        }
        /// <summary>
        /// The list types lock adding lines, and the order-bound types follow
        /// bInvPayRes_NotAllowNewLines. Any type not listed keeps the default true.
        /// </summary>
        bool _bAllowAddLines
        {
            get
            {
                bool _bNewLines = true;
                switch ((eFrmInvoice_OpenParamType_t)this._Request.iLoadingType)
                {
                    case eFrmInvoice_OpenParamType_t.CouponList:
                    case eFrmInvoice_OpenParamType_t.DeliveryList:
                    case eFrmInvoice_OpenParamType_t.MonthlyPropertyOwnerList:
                    case eFrmInvoice_OpenParamType_t.UnpaidOrders:
                    case eFrmInvoice_OpenParamType_t.PreSaleCoupons:
                    case eFrmInvoice_OpenParamType_t.ServiceInvoiceBasedOn:
                        _bNewLines = false;
                        break;

                    case eFrmInvoice_OpenParamType_t.Payment:
                    case eFrmInvoice_OpenParamType_t.GeneralInvoice:
                    case eFrmInvoice_OpenParamType_t.EditInvoiceLines:
                    case eFrmInvoice_OpenParamType_t.AddInvoiceLines:
                    case eFrmInvoice_OpenParamType_t.AgentUnpaidOrders:
                        _bNewLines = !this._ItemParams.bInvPayRes_NotAllowNewLines;
                        break;

                    case eFrmInvoice_OpenParamType_t.NotSet:
                    case eFrmInvoice_OpenParamType_t.MonthlyRecipientList:
                        _bNewLines = true;
                        break;
                }
                return _bNewLines;
            }
        }

        /// <summary>
        /// Maps each loading type to an attribution. Unlisted types give 0, which ProcessResponse
        /// compares against NotSet before overriding.
        /// </summary>
        eAttribution_t _eAttribution
        {
            get
            {
                eAttribution_t eAttribution = 0;
                switch ((eFrmInvoice_OpenParamType_t)this._Request.iLoadingType)
                {
                    case eFrmInvoice_OpenParamType_t.CouponList:
                        eAttribution = eAttribution_t.OpenCredit;
                        break;
                    case eFrmInvoice_OpenParamType_t.DeliveryList:
                        eAttribution = eAttribution_t.Tour;
                        break;

                    case eFrmInvoice_OpenParamType_t.UnpaidOrders:
                    case eFrmInvoice_OpenParamType_t.Payment:
                    case eFrmInvoice_OpenParamType_t.GeneralInvoice:
                    case eFrmInvoice_OpenParamType_t.EditInvoiceLines:
                    case eFrmInvoice_OpenParamType_t.AddInvoiceLines:
                    case eFrmInvoice_OpenParamType_t.AgentUnpaidOrders:
                        eAttribution = eAttribution_t.ColesDebtBalance;
                        break;

                    case eFrmInvoice_OpenParamType_t.PreSaleCoupons:
                        eAttribution = eAttribution_t.Presale;
                        break;

                    case eFrmInvoice_OpenParamType_t.MonthlyPropertyOwnerList:
                        eAttribution = eAttribution_t.MonthlyPayment;
                        break;
                    case eFrmInvoice_OpenParamType_t.MonthlyRecipientList:
                        eAttribution = eAttribution_t.MonthlyPaymentRecipientTransfer;
                        break;
                }
                return eAttribution;
            }
        }

        #endregion

        #region .


        /// <summary>
        /// The cached client is reused only while its id still equals a freshly computed
        /// _iClientId.
        /// </summary>
        CClientLight _Client
        {
            get
            {
                if (this.__Client != null && this.__Client.iClientId == this._iClientId)
                    return this.__Client;
                this.__Client = new CClientLight(this._Item.iClientsItemId, this._DBInterface);
                this.__Client.iClientId = this._iClientId;

                return this.__Client;
            }
        }


        /// <summary>
        /// The line total is (quantity × unit price − line discount), reduced by the reservation
        /// discount percentage. For example, 2 × 50 − 10 = 90, and a 10% reservation discount gives
        /// 81.
        /// </summary>
        decimal cCalaculatedPrice(CInvoiceLines_Plus InvLine)
        {
            decimal cSum_ByrefPolicy = InvLine.iQty * InvLine.cUnitPrice - InvLine.cDiscount;
            return (InvLine.iQty * InvLine.cUnitPrice - InvLine.cDiscount) - (cSum_ByrefPolicy * InvLine.cResDiscount / 100);
        }

        /// <summary>
        /// The inverse of cCalaculatedPrice. For example, 81 with a 10% reservation discount goes
        /// back to 90, plus discount 10 gives 100, and over quantity 2 gives 50. A reservation
        /// discount of 100 or a quantity of 0 throws a division by zero.
        /// </summary>
        decimal cCalaculatedUnitPrice(CInvoiceLines_Plus InvLine)
        {
            return ((InvLine.cAmount / (1 - InvLine.cResDiscount / 100) + InvLine.cDiscount) / InvLine.iQty);
        }

        /// <summary>
        /// In Policy mode the line discount is an amount; otherwise it is a percentage taken off
        /// after the reservation discount. For example, with non-Policy, 81 with a 10% reservation
        /// discount and 10% line discount gives 90 and then 100. A quantity of 0 is treated as 1.
        /// </summary>
        decimal cCalaculatedUnitPrice_2(CInvoiceLines_Plus InvLine)
        {
            decimal cUnitPrice = 0;
            if (this._ItemParams.eLineDiscountType == eLineDiscountType_t.Policy)
            {
                cUnitPrice = (InvLine.cAmount / (1 - InvLine.cResDiscount / 100) + InvLine.cDiscount) / (InvLine.iQty != 0 ? InvLine.iQty : 1);
            }
            else
            {
                cUnitPrice = (InvLine.cAmount / (1 - InvLine.cResDiscount / 100));
                cUnitPrice = cUnitPrice / (1 - InvLine.cDiscount / 100);
                cUnitPrice = cUnitPrice / (InvLine.iQty != 0 ? InvLine.iQty : 1);

            }

            return cUnitPrice;
        }


        /// <summary>
        /// The order header, reloaded when the request's order id changes. iRooms is overwritten
        /// with the number of lines whose iLineStatus is 1, and a load failure makes this read
        /// return null.
        /// </summary>
        private bxOrders _O
        {
            get
            {
                bool bSuccess = true;
                if (this.__O == null || this.__O.iOrderId != this._Request.iOrderId)
                {
                    try
                    {
                        this.__O = this._DBInterface.ResHeader(this._Request.iResItemId, this._Request.iOrderId, (short)eOrderLineType_t.Reservation);
                        var lst = from t in this._DBInterface.ResLines(this._Request.iResItemId, this._Request.iOrderId, (short)eOrderLineType_t.Reservation) where t.iLineStatus == 1 select t;
                        this.__O.iRooms = (short)lst.ToList().Count;
                    }
                    catch (Exception ex)
                    {
                        bSuccess = false;
                    }
                }

                if (!bSuccess)
                {
                    return null;
                }
                return this.__O;
            }
        }

        /// <summary>
        /// The reservation. With order id 0, every read creates a fresh empty reservation, so
        /// changes made to it are not kept between reads. Otherwise it is filled once per order,
        /// and the fill receives the single requested line when exactly one is listed, or 0. A
        /// failed fill or an exception returns null.
        /// </summary>
        private CReservation _Res
        {
            get
            {
                bool bSuccess = true;
                if (this._Request.iOrderId == 0)
                {
                    this.__Res = new CReservation();
                    this.__Res.DBInterface = this._DBInterface;
                }
                else if (this.__Res == null || this.__Res.iOrderId != this._Request.iOrderId)
                {
                    try
                    {
                        DataSet oFlightsData = null;
                        this.__Res = new CReservation();
                        this.__Res.DBInterface = this._DBInterface;
                        bSuccess = this.__Res.Fill(this._ItemParams.iClientsItemId, this._Request.iResItemId, EldeTro.eOrderLineType_t.All, this._Request.iOrderId,
                            ((short)this._eLang), 
                            ref oFlightsData, this._ItemParams.bMnthlyPay_CoordinatePayments, this._Request.lstReservationLines.Count == 1 ? this._Request.lstReservationLines.First():0,
                            eResFill_t.Full);
                    }
                    catch (Exception ex)
                    {
                        bSuccess = false;
                    }
                }

                if (!bSuccess)
                {
                    return null;
                }
                return this.__Res;
            }
        }

        /// <summary>
        /// Computed once per instance and not per order, so in a multi-order load the first order's
        /// value is kept. It is true only when the reservation is priced without VAT, its payer
        /// differs from its client, the payer is a no-VAT client and the reservation client is not.
        /// The payer is the paying client, or an Offsiter agent's client when there is none.
        /// </summary>
        bool? __bPayingNoVatAgent_NeedAddVat;
        bool _bPayingNoVatAgent_NeedAddVat
        {
            get
            {
                if (!this.__bPayingNoVatAgent_NeedAddVat.HasValue)
                {
                    bool b_bPayingNoVatAgent_NeedAddVat = false;

                    int iResClientId = 0;
                    int iResPayClientId = 0;
                    bool bResPriceWithNoVat = false;
                    Int16 iResItemId = 0;
                    Int16 iAgentID = 0;
                    iResClientId = this._Res.iClientId;
                    iResPayClientId = this._Res.iPayClientId;
                    bResPriceWithNoVat = this._Res.bPriceWithNoVat;
                    iResItemId = this._Res.iItemId;
                    iAgentID = this._Res.iAgentId;
                    if (iResPayClientId == 0 && this._Res.iAgentId > 0)
                    {
                        CAgentLignt AgentLight = new CAgentLignt(this._DBInterface, iResItemId);
                        AgentLight.iAgentId = iAgentID;
                        if (AgentLight.iAgentId > 0 && AgentLight.eAgentType == eAgentType_t.Offsiter)
                        {
                            iResPayClientId = AgentLight.iAgentClientId;
                        }
                    }
                    if ((bResPriceWithNoVat && iResPayClientId > 0 && iResClientId != iResPayClientId))
                    {
                        CClientLight ClientLight = new CClientLight(this._Item.iClientsItemId, this._DBInterface);
                        ClientLight.iClientId = iResPayClientId;
                        if (ClientLight.bClientNoVat)
                        {
                            ClientLight = new CClientLight(this._Item.iClientsItemId, this._DBInterface);
                            ClientLight.iClientId = iResClientId;
                            if (!ClientLight.bClientNoVat)
                            {
                                b_bPayingNoVatAgent_NeedAddVat = true;
                            }
                        }
                    }

                    this.__bPayingNoVatAgent_NeedAddVat = b_bPayingNoVatAgent_NeedAddVat;
                }
                return this.__bPayingNoVatAgent_NeedAddVat ?? false;
            }
        }

        /// <summary>
        /// Only Payment requests are checked, and they need a positive item id and order id; every
        /// other loading type passes with (0, "").
        /// </summary>
        Tuple<int, string> IsValidRequest(RalteRia.Data.Entity.CFrmInvoiceRequest Request)
        {
            Tuple<int, string> Response;
            int iErr = 0;
            string sErr = "";
            switch ((eFrmInvoice_OpenParamType_t)Request.iLoadingType)
            {
                case eFrmInvoice_OpenParamType_t.Payment:
                    if (Request.iResItemId <= 0 || Request.iOrderId <= 0)
                    {
                        iErr = -2;
                        sErr = "Order Key is missing";
                    }
                    break;
            }

            Response = new Tuple<int, string>(iErr, sErr);

            return Response;
        }
        /// <summary>
        /// Returns the answer of the first line whose key matches exactly, with case counted. A
        /// null list or a missing key gives "", which callers treat as unanswered, as they do a
        /// null answer.
        /// </summary>
        string GetAnswer(List<CHandShakeAnswerLine> lst, string sKey)
        {
            string sValue = "";
            if (lst != null)
            {
                foreach (var CHandShakeAnswerLine in lst)
                {
                    if (CHandShakeAnswerLine.sKey == sKey)
                        return CHandShakeAnswerLine.sAnswer;
                }
            }

            return sValue;
        }
        /// <summary>
        /// A message is shown only for Payment with a Guest bill; it is the order id followed by
        /// message 254.
        /// </summary>
        string DisplayMessage(CFrmInvoiceRequest Request)
        {
            string sMsg = "";
            switch ((eFrmInvoice_OpenParamType_t)Request.iLoadingType)
            {
                case eFrmInvoice_OpenParamType_t.Payment:
                    if (this._LoadingOptions.eBillType == eBill_Type_t.Guest)
                    {
                        sMsg = Request.iOrderId.ToString() + " - " +
                            this._DBInterface.Msg(254, (eLang_t)(int)Request.iLang);
                    }
                    break;
            }

            return sMsg;
        }

        /// <summary>
        /// MonthlyRecipientList and PreSaleCoupons default to InvoiceReciept and DeliveryList to
        /// Invoice; every other type uses the item's default invoice type.
        /// </summary>
        eInvoiceType_t _eDefault_ddlInvoiceType
        {
            get
            {
                EldeTro.eInvoiceType_t eDefault_ddlInvoiceType = 0;
                switch ((eFrmInvoice_OpenParamType_t)this._Request.iLoadingType)
                {
                    case eFrmInvoice_OpenParamType_t.MonthlyRecipientList:
                        eDefault_ddlInvoiceType = eInvoiceType_t.InvoiceReciept;
                        break;
                    case eFrmInvoice_OpenParamType_t.DeliveryList:
                        eDefault_ddlInvoiceType = eInvoiceType_t.Invoice;
                        break;
                    case eFrmInvoice_OpenParamType_t.PreSaleCoupons:
                        eDefault_ddlInvoiceType = eInvoiceType_t.InvoiceReciept;
                        break;
                    default:
                        eDefault_ddlInvoiceType = this._ItemParams.eDefaultInvoiceType;
                        break;
                }
                return eDefault_ddlInvoiceType;

            }
        }

        /// <summary>
        /// Always offers the same two choices, price with VAT and price without VAT, in the
        /// request's language.
        /// </summary>
        List<MyKeyValue> _ddlVatIncluded
        {

            get
            {
                var lst = new List<MyKeyValue>();
                var d = new Dictionary<int, string>();

                d.Add((int)eBVatIncludedType_t.bvtPriceIsWithVat, this._DBInterface.Translate("inc VAT", (eLang_t)(int)this._Request.iLang));
                d.Add((int)eBVatIncludedType_t.bvtPriceIsWithoutVat, this._DBInterface.Translate("without VAT", (eLang_t)(int)this._Request.iLang));

                foreach (var kv in d)
                {
                    MyKeyValue kv2 = new MyKeyValue();
                    kv2.Key = kv.Key.ToString();
                    kv2.Value = kv.Value;
                    lst.Add(kv2);
                }
                return lst;
            }
        }

        /// <summary>
        /// DeliveryList keeps the value _Get_DeliveryList took from the last invoice header,
        /// Payment follows the reservation's VAT basis, and all others default to price with VAT.
        /// </summary>
        int _iDefault_ddlVatIncluded(CFrmInvoiceResponse Response)
        {

            switch ((eFrmInvoice_OpenParamType_t)this._Request.iLoadingType)
            {
                case eFrmInvoice_OpenParamType_t.DeliveryList:
                    return Response.Gui.iDefault_ddlVatIncluded;
                case eFrmInvoice_OpenParamType_t.Payment:
                    return this._Res.bPriceWithNoVat ? (int)eBVatIncludedType_t.bvtPriceIsWithoutVat : (int)eBVatIncludedType_t.bvtPriceIsWithVat;
            }
            return (int)eBVatIncludedType_t.bvtPriceIsWithVat;
        }

        /// <summary>
        /// The VAT-included choice is locked only for DeliveryList.
        /// </summary>
        bool _bddlVatIncluded_Enable
        {
            get
            {
                switch ((eFrmInvoice_OpenParamType_t)this._Request.iLoadingType)
                {
                    case eFrmInvoice_OpenParamType_t.DeliveryList:
                        return false;

                }
                return true;
            }
        }

        /// <summary>
        /// Monthly recipient lists offer only InvoiceReciept, and delivery lists offer Invoice and
        /// InvoiceReciept. Every other type uses the status types of the request's item.
        /// </summary>
        List<MyKeyValue> _ddlInvoiceType
        {

            get
            {
                var lst = new List<MyKeyValue>();
                var d = new Dictionary<int, string>();


                switch ((eFrmInvoice_OpenParamType_t)this._Request.iLoadingType)
                {
                    case eFrmInvoice_OpenParamType_t.MonthlyRecipientList:
                        d.Add((int)eInvoiceType_t.InvoiceReciept, this._DBInterface.Translate(eInvoiceType_t.InvoiceReciept.ToString(), (eLang_t)(int)this._Request.iLang));
                        break;
                    case eFrmInvoice_OpenParamType_t.DeliveryList:
                        d.Add((int)eInvoiceType_t.Invoice, this._DBInterface.Translate(eInvoiceType_t.Invoice.ToString(), (eLang_t)(int)this._Request.iLang));
                        d.Add((int)eInvoiceType_t.InvoiceReciept, this._DBInterface.Translate(eInvoiceType_t.InvoiceReciept.ToString(), (eLang_t)(int)this._Request.iLang));
                        break;
                    default:
                        CStatusTypes oCStatusTypes = new CStatusTypes(this._DBInterface);
                        lst = oCStatusTypes.Get(this._Request.iResItemId, 1, (eLang_t)this._Request.iLang);
                        break;
                }

                if (d.Count > 0)
                {
                    foreach (var kv in d)
                    {
                        MyKeyValue kv2 = new MyKeyValue();
                        kv2.Key = kv.Key.ToString();
                        kv2.Value = kv.Value;
                        lst.Add(kv2);
                    }
                }
                return lst;
            }
        }

        #endregion
    }
}
