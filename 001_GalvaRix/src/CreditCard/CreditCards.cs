/*
 * Holds a customer's cards and exposes them as XML, as display rows and as totals. Outside
 * clearing mode, ToXml reveals each card's number and holder id, fetching them from the gateway
 * when the card holds only a token. In clearing mode it shows the last digits and blanks the CVV.
 * Rows wraps each card in a CCardExt through its string form, and cObligo and bChanged summarize
 * the list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using EldeTro;
using RalteRia.Data.Types;

namespace GalvaRix.CreditCard
{
    /// <summary>
    /// A row exposes its ordered display columns; CCardExt implements this interface.
    /// </summary>
    public interface IRow
    {
        List<IColumn> Columns { get; }
    }

    public class CreditCards : List<CCard>, ISelection
    {
        /// <summary>
        /// Fixed at construction; true selects clearing mode in ToXml.
        /// </summary>
        private readonly bool _bCreditClearing;
        private List<IRow> _Rows;

        public string TerminalNumber { get; set; }
        public string TerminalPassword { get; set; }

        public CreditCards(bool bCreditClearing)
        {
            _bCreditClearing = bCreditClearing;
        }

        public XmlDocument ToXml()
        {
            var dataTable = new DataTable("Table");
            dataTable.Columns.Add("iLineId", typeof(Int32));
            dataTable.Columns.Add("sCardNumber", typeof(string));
            dataTable.Columns.Add("sExpiry", typeof(string));
            dataTable.Columns.Add("iChecked", typeof(Int32));
            dataTable.Columns.Add("cAmount", typeof(decimal));
            dataTable.Columns.Add("sAuthorization", typeof(string));
            dataTable.Columns.Add("iActive", typeof(Int16));
            dataTable.Columns.Add("iSolid", typeof(Int16));
            dataTable.Columns.Add("sSecurity", typeof(string));
            dataTable.Columns.Add("sID", typeof(string));
            dataTable.Columns.Add("iCredit", typeof(Int16));
            var ds = new DataSet();
            ds.Tables.Add(dataTable);
            // Allows one second per gateway request. A single card can cost up to four requests,
            // because the service tries up to two terminals and the fallback repeats that.
            var timeSpan = new TimeSpan(0, 0, 1);
            for (int i = 0; i < Count; i++)
            {
                // These masked defaults stay in place whenever the real values cannot be obtained.
                string sCardNo = "XXXX",
                    sHolderId = "XXXX",
                    sCvv = "XXX";

                if (!_bCreditClearing)
                {
                    sCvv = this[i].sCVV;

                    if (!string.IsNullOrEmpty(this[i].sToken))
                    {
                        try
                        {
                            var Req = new ZCreditTokenDataRequest
                            {
                                Token = this[i].sToken
                            };

                            // EzCreditService.RequestTokenData assigns the terminal and password
                            // itself from its own list, so the values set here and in the fallback
                            // are replaced before sending.
                            if (this[i].bEzToken)
                            {
                                Req.TerminalNumber = EzCreditService.EzTerminalNumber;
                                Req.Password = EzCreditService.EzTerminalPass;
                            }
                            else
                            {
                                Req.TerminalNumber = TerminalNumber;
                                Req.Password = TerminalPassword;
                            }

                            var svc = new EzCreditService();
                            var dres = svc.RequestTokenData(Req, timeSpan);

                            if (Convert.ToBoolean(dres.HasError) && this[i].bEzToken)
                            {
                                Req.TerminalNumber = "<FALLBACK_TERMINAL_NUMBER>";
                                Req.Password = "<FALLBACK_TERMINAL_PASSWORD>";
                                dres = svc.RequestTokenData(Req, timeSpan);
                            }

                            // Only an error-free reply replaces the masks. An exception, including
                            // one caused by a null reply, leaves them as XXXX.
                            if (!Convert.ToBoolean(dres.HasError))
                            {
                                sCardNo = dres.CardNumber;
                                sHolderId = dres.HolderID;
                            }
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        sCardNo = this[i].sCardNo;
                        sHolderId = this[i].sID;
                    }
                }
                else
                {
                    // Clearing mode shows the stored last digits, keeps the holder id masked and
                    // sends an empty CVV.
                    sCardNo = this[i].sCardNoLastDigits;
                    sCvv = string.Empty;
                }

                // The value order must match the columns added above: line index, number, expiry,
                // checked, amount, authorization, active, solid, CVV, holder id and clearing flag.
                dataTable.Rows.Add(
                    i,
                    sCardNo,
                    this[i].sExp,
                    this[i].bChecked ? 1 : 0,
                    this[i].cAouthorization,
                    this[i].sAouthorizationNo,
                    this[i].bActive ? 1 : 0,
                    this[i].bSolid ? 1 : 0,
                    sCvv,
                    sHolderId,
                    _bCreditClearing ? 1 : 0);
            }
            var xmlCards = CGetXml.GetXml(ds.Tables[0].DefaultView);
            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xmlCards);
            return xmlDoc;
        }

        public void Add(string sCardNo, string sExpiryMonth, string sExpiryYear, string sCCV, string sHolderId)
        {
            var c = new CCard();
            c.sCardNo = sCardNo;
            // Joins month and year with a slash and no padding, e.g. 1 and 9 give 1/9.
            c.sExp = string.Concat(sExpiryMonth, "/", sExpiryYear);
            c.sCVV = sCCV;
            c.sID = sHolderId;
            Add(c);
        }

        public decimal cObligo
        {
            get
            {
                // Sums the authorization amounts of active cards only; an empty list gives 0.
                decimal result = 0;
                foreach (var card in this)
                    if (card.bActive)
                        result += card.cAouthorization;
                return result;
            }
        }
        public bool bChanged
        {
            get
            {
                // Returns true as soon as one card is not solid; an empty list gives false.
                foreach (var card in this)
                    if (!card.bSolid)
                        return true;
                return false;
            }
        }

        public List<IRow> Rows
        {
            get
            {
                // Built once, on first access, through each card's ToString and FromString round
                // trip. Cards added later are not included.
                if (_Rows == null)
                {
                    _Rows = new List<IRow>();
                    foreach (var ccard in this)
                    {
                        var c = new CCardExt();
                        c.FromString(ccard.ToString());
                        _Rows.Add(c);
                    }
                }
                return _Rows;
            }
        }
    }
}
