/*
 * Routes card validation, commits and token lookups through CreditCard, choosing the terminal and
 * whether a token or the card number is sent. A fixed static list of terminals backs the token
 * lookups. Its first entry serves as the service's own terminal, and commits addressed to any
 * listed terminal are refused. User must be set before the validate and commit calls, which read
 * and update its token flags.
 */
using System;
using System.Collections.Generic;
using EzApi.Iface;
using RalteRia.Data.Types;

namespace GalvaRix.CreditCard
{
    public class EzCreditService
    {
        public static string PciTokenParamName = "sEZCredit_TokenSupport";

        /// <summary>
        /// Order matters: the first entry supplies EzTerminalNumber and EzTerminalPass, and
        /// RequestTokenData tries entries from the top.
        /// </summary>
        private static List<Terminal> _Terminals = new List<Terminal>
        {
            new Terminal { Number = "<TERMINAL_NUMBER_1>", Password = "<TERMINAL_PASSWORD_1>" },
            new Terminal { Number = "<TERMINAL_NUMBER_2>", Password = "<TERMINAL_PASSWORD_2>" }
        };

        public IEzCreditServiceUser User { get; set; }

        public ZCreditCommitFullTransactionResponse ValidateCreditCard(ZCreditCommitFullTransactionRequest Req)
        {
            if (User.CreditTokenSupport)
                return new CreditCard().ValidateCard(Req);

            // Without known token support, up to three validations run. The first uses the card
            // number and the second uses the returned token. If either fails, the number is
            // restored and a last validation runs on the service's own terminal. Each ValidateCard
            // call also rewrites Req's type and sum.
            var oResponse = new EzCreditServiceResponse(new CreditCard().ValidateCard(Req));

            var sCardNumberClone = string.Copy(Req.CardNumber);

            if (oResponse.Ok)
            {
                Req.CardNumber = oResponse.Res.Token;
                oResponse = new EzCreditServiceResponse(new CreditCard().ValidateCard(Req));
                if (oResponse.Ok)
                {
                    User.CreditTokenSupport = true;
                    return oResponse.Res;
                }
            }

            Req.CardNumber = sCardNumberClone;
            User.CreditTokenSupport = false;
            Req.TerminalNumber = EzTerminalNumber;
            Req.Password = EzTerminalPass;
            return new CreditCard().ValidateCard(Req);
        }

        public ZCreditCommitFullTransactionResponse CommitFullTransaction(ZCreditCommitFullTransactionRequest Req, string Token)
        {
            return CommitFullTransaction(Req, Token, new TimeSpan(0, 1, 40)); // 1:40 min
        }

        public ZCreditCommitFullTransactionResponse CommitFullTransaction(ZCreditCommitFullTransactionRequest Req, string Token, TimeSpan Timeout)
        {
            // Throws before any request if Req names one of the listed terminals, so those
            // terminals serve only validation and token lookups.
            foreach (var terminal in _Terminals)
                if (Req.TerminalNumber == terminal.Number)
                    throw new Exception("Forbidden terminal");

            if (User.CreditTokenSupport)
                return new CreditCard().CommitFullTransaction(Req, Timeout);

            var sCardNumberClone = string.Copy(Req.CardNumber);

            // Token handling runs only on success. A failed commit is returned as the gateway sent
            // it, and a null reply throws.
            var ccres = new CreditCard().CommitFullTransaction(Req, Timeout);

            if (!ccres.HasError)
            {
                // if pci did not send us a token
                if (User.NeedToken && string.IsNullOrEmpty(Token))
                {
                    // ask pci for a token
                    var ccres2 = new CreditCard().ValidateCard(
                    new ZCreditCommitFullTransactionRequest
                    {
                        TerminalNumber = EzTerminalNumber,
                        Password = EzTerminalPass,
                        CardNumber = sCardNumberClone,
                        Track2 = Req.Track2,
                        ExpDate_MMYY = Req.ExpDate_MMYY,
                        HolderID = Req.HolderID,
                        CVV = Req.CVV
                    });
                    // A failed token request leaves the commit reply's own token field untouched.
                    if (!ccres2.HasError)
                        ccres.Token = ccres2.Token;
                }
                else
                    ccres.Token = Token;
            }

            return ccres;
        }

        public ZCreditTokenDataResponse RequestTokenData(ZCreditTokenDataRequest Req, TimeSpan Timeout)
        {
            ZCreditTokenDataResponse result = null;
            // Stops at the first terminal that answers without error. If all fail, the last reply
            // is returned, and Req keeps that terminal's credentials.
            foreach (var terminal in _Terminals)
            {
                Req.TerminalNumber = terminal.Number;
                Req.Password = terminal.Password;
                result = new CreditCard().RequestTokenData(Req, Timeout);
                if (!Convert.ToBoolean(result.HasError))
                    break;
            }
            return result;
        }

        public static string EzTerminalNumber { get { return _Terminals[0].Number; } }
        public static string EzTerminalPass { get { return _Terminals[0].Password; } }
    }

    public class Terminal
    {
        public string Number { get; set; }
        public string Password { get; set; }
    }

    public class EzCreditServiceResponse
    {
        private readonly ZCreditCommitFullTransactionResponse _Res;

        public EzCreditServiceResponse(ZCreditCommitFullTransactionResponse Res)
        {
            _Res = Res;
        }

        /// <summary>
        /// Throws if ReturnCode does not convert to an integer.
        /// </summary>
        public int Error { get { return Convert.ToInt32(_Res.ReturnCode); } }

        public bool Ok { get { return !_Res.HasError; } }

        public ZCreditCommitFullTransactionResponse Res { get { return _Res; } }
    }
}
