using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using EldeTro;
using EZdb;
using EZMisc;
using CalvoNix;

namespace GarbeZa
{
    /// <summary>
    /// The order's credit cards and coupons, used without the form too (cash register, invoice,
    /// the reservation actions): the cards of an order are tblJoins lines of the order's card join
    /// type (left id = the order, right id = the card's number in the list, text = the card).
    /// </summary>
    public partial class frmOrder : Form
    {
        /// <summary>The cards kept for an order (iJoinType: CtblJoinLine.LineToJoin of the order's line type); with bActiveOnly only the active ones.</summary>
        public static List<CCard> QueryCreditCards(CMdb mdb, int iLicenseType, int iItemId, int iOrderId, int iJoinType, bool bActiveOnly)
        {
            List<CCard> lstCards = new List<CCard>();
            DataView dv = new CDBInterface(mdb).dvTblJoin_ByLeftId((short)iItemId, (eJoinType_t)iJoinType, iOrderId);
            if (dv == null)
                return lstCards;
            foreach (DataRowView dr in dv)
            {
                string sText = dr["sText"].ToString();
                if (sText.Length == 0)
                    continue;
                bool bActive = !(dr["bActive"] is DBNull) && Convert.ToBoolean(dr["bActive"]);
                if (bActiveOnly && !bActive)
                    continue;
                CCard Card = new CCard();
                Card.FromString(sText);
                Card.bActive = bActive;
                lstCards.Add(Card);
            }
            return lstCards;
        }

        /// <summary>
        /// Puts the card written on the order (Orders.sCCard) into the order's list of cards, as
        /// the next card, unless the list already holds that card number. On line the change is
        /// replicated to the server.
        /// </summary>
        public static bool RelocateCreditCard(CInfoToken Token, CMdb mdb, CWebService Service, string sCCard, int iOrderId, short iItemId, eOrderLineType_t eLineType)
        {
            if (string.IsNullOrEmpty(sCCard))
                return false;
            eJoinType_t eJoinType = CtblJoinLine.LineToJoin(eLineType);
            CCard Card = new CCard();
            Card.FromString(sCCard);
            List<CCard> lstCards = QueryCreditCards(mdb, Token.iLicenseType, iItemId, iOrderId, (int)eJoinType, false);
            foreach (CCard c in lstCards)
            {
                if (c.sCardNo == Card.sCardNo)
                    return true;
            }
            bool bOk = new CtblJoinLine(new CDBInterface(mdb, Service))
            {
                iItemId = iItemId,
                eJoinType = eJoinType,
                iLeftId = iOrderId,
                iRightId = lstCards.Count + 1,
                sText = sCCard,
                bActive = true
            }.InsUpd();
            if (bOk && Token.eAppMode == AppMode.OnLine)
            {
                CDoRepl.ReplOnDiferentThread(Token);
            }
            return bOk;
        }

        /// <summary>
        /// Lets the user pick a coupon of the item's coupon types (with bMyCouponsOnly, only the
        /// station's own coupons) in the list dialog; Item2 is "iItemId~iCouponId", empty when none
        /// was chosen.
        /// </summary>
        public static Tuple<DialogResult, string> SelectCoupon(CMdb mdb, CInfoToken Token, IWin32Window Owner, bool bMyCouponsOnly, short iItemId, string sTitle)
        {
            frmList frm = new frmList(Token, mdb);
            frm.bHidebtNewClient = true;
            frm.Title = sTitle;
            frm.sXslPath = XslFactory.XmlXslPath(Token, mdb, Token.eLang, "List.xsl");
            frm.sSQL = "select cast(iItemId as nvarchar) || '~' || cast(iCouponId as nvarchar) as sKey, sDesc from CouponTypes where iItemId = " + iItemId.ToString()
                + " and bActive = 1" + (bMyCouponsOnly ? " and bMyCoupon = 1" : "") + " and sDesc like @sFindWord order by sDesc";
            frm.bAllowZeroLengthFind = true;
            frm.sFindWord = "";
            frm.ShowDialog(Owner);
            string sRetVal = frm.DialogResult == DialogResult.OK ? frm.sRetVal : "";
            return new Tuple<DialogResult, string>(frm.DialogResult, sRetVal);
        }
    }
}
