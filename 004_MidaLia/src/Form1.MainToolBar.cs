/*
 * Handles sign-in chores and main toolbar setup for the form. ChngPwd warns about or forces a
 * password change based on the user's stored update date. InitToken_Currencies fills the token's
 * currency list, first from fixed cultures and then from database rows. LoadMainToolBar fills the
 * status labels and builds the toolbar HTML for webBrowser1. It then hooks
 * webBrowser1_DocumentCompleted, which applies permissions, width, height and the spa label once
 * the page has loaded.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO.Ports;
using System.Net.Sockets;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Xml.Serialization;
using EZdb;
using EZMisc;
using GalvaRix;
using GalvaRix.RoomsBoard;
using EldeTro;
using GarbeZa;
using CalvoNix;
using EZInvoice;
using RalteRia.Data;

namespace MidaLia
{
    public partial class Form1 : Form, ISmsSender, IBlockRoom, IBrainUser, IDynamicCheckInOutDayUse, IRoomingListLine, IBezeqAlarmSystem
    {
        private void WebBrowserTopBar_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
        }

        private void ChngPwd()
        {
            // Runs only for a signed-in user in online mode who is not temporarily offline,
            // because it reads the Users table live.
            if (_Settings.iCurrUserId > 0 && _Settings.Token.eAppMode == AppMode.OnLine && !_Settings.Token.bTempOffLine)
            {
                string sSql = "select dtUpdate from Users where iItemId = " + _Settings.Token.iRealParentItemId.ToString() + " AND iUserId = " + _Settings.iCurrUserId.ToString();
                DateTime dt = new DateTime(2001, 1, 1);
                bool bSetPassw = false;
                bool bWarnToSetPassw = false;
                try
                {
                    // If this read or conversion throws, both flags stay false and the user gets
                    // neither a warning nor a forced change.
                    dt = Convert.ToDateTime(_mdb.ExecuteScaler(sSql));
                    // With dtUpdate 175 days ago, the first test is false (175 > 180) and the
                    // warning test is true (175 > 173). With 181 days, the change is forced.
                    bSetPassw = DateTime.Today > dt.AddDays(180);
                    if (!bSetPassw) bWarnToSetPassw = DateTime.Today > dt.AddDays(173);
                }
                catch
                {
                }
                if (bWarnToSetPassw)
                {
                    // The message's @X is replaced with the days left, for example 181 - 175 = 6
                    // when the password is 175 days old.
                    string s = _mdb.Msg(1138, _Token.eLang).Replace("@X", (181 - (DateTime.Today - dt).Days).ToString());
                    if (CMsg.Show(_Token, s, MessageBoxButtons.OK, MessageBoxIcon.Warning) == DialogResult.OK)
                        changePwdToolStripMenuItem_Click(this, new EventArgs());
                }
                // Reopens the change-password dialog until a fresh read of dtUpdate is within 180
                // days. A failed re-read leaves bSetPassw unchanged, so the dialog appears again.
                while (bSetPassw)
                {
                    changePwdToolStripMenuItem_Click(this, new EventArgs());
                    sSql = "select dtUpdate from Users where iItemId = " + _Settings.Token.iRealParentItemId.ToString() + " AND iUserId = " + _Settings.iCurrUserId.ToString();
                    try
                    {
                        dt = Convert.ToDateTime( _mdb.ExecuteScaler(sSql));
                        bSetPassw = DateTime.Now > dt.AddDays(180);
                    }
                    catch
                    {
                    }
                }
            }
        }

        private void InitToken_Currencies()
        {
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;

            // Symbols for the four built-in currencies come from .NET culture data. Short
            // descriptions are fixed strings. Rows read below can replace either value.
            culture = new System.Globalization.CultureInfo("he-IL");
            _Settings.Token.lstCurrencyInfo.SetCurrencySymbol((short)RalteRia.Data.Types.eCurrency_t.ILS, culture.NumberFormat.CurrencySymbol);
            _Settings.Token.lstCurrencyInfo.SetShortDesc((short)RalteRia.Data.Types.eCurrency_t.ILS, "NIS");

            culture = new System.Globalization.CultureInfo("en-US");
            _Settings.Token.lstCurrencyInfo.SetCurrencySymbol((short)RalteRia.Data.Types.eCurrency_t.USD, culture.NumberFormat.CurrencySymbol);
            _Settings.Token.lstCurrencyInfo.SetShortDesc((short)RalteRia.Data.Types.eCurrency_t.USD, "USD");

            culture = new System.Globalization.CultureInfo("fr-FR");
            _Settings.Token.lstCurrencyInfo.SetCurrencySymbol((short)RalteRia.Data.Types.eCurrency_t.EUR, culture.NumberFormat.CurrencySymbol);
            _Settings.Token.lstCurrencyInfo.SetShortDesc((short)RalteRia.Data.Types.eCurrency_t.EUR, "EURO");

            culture = new System.Globalization.CultureInfo("en-GB");
            _Settings.Token.lstCurrencyInfo.SetCurrencySymbol((short)RalteRia.Data.Types.eCurrency_t.GBP, culture.NumberFormat.CurrencySymbol);
            _Settings.Token.lstCurrencyInfo.SetShortDesc((short)RalteRia.Data.Types.eCurrency_t.GBP, "GBP");

            // Rows are scoped by iInvoiceItemId, and each row overwrites the symbol and short
            // description of its currency id.
            DataSet ds1 = _mdb.ds("select iCurrencyId, sShortDesc, sCurrencySymbol from Currencies where iItemId = @iItemId"
                .Replace("@iItemId", _Settings.Token.iInvoiceItemId.ToString()));
            for (int i = 0; i < ds1.Tables[0].Rows.Count; i++)
            {
                DataRow dr = ds1.Tables[0].Rows[i];
                short iCurr = 0;
                string sShortDesc = "";
                string sCurrencySymbol = "";
                try
                {
                    // A row whose id can't be converted to a short is skipped by the empty catch,
                    // and the entries set earlier are kept.
                    iCurr = Convert.ToInt16(dr["iCurrencyId"]);
                    sShortDesc = dr["sShortDesc"].ToString(); if (sShortDesc == null) sShortDesc = "xxx";
                    sCurrencySymbol = dr["sCurrencySymbol"].ToString(); if (sCurrencySymbol == null) sCurrencySymbol = "x";
                    _Settings.Token.lstCurrencyInfo.SetCurrencySymbol(iCurr, sCurrencySymbol);
                    _Settings.Token.lstCurrencyInfo.SetShortDesc(iCurr, sShortDesc);
                }
                catch {}
            }
        }
        public void LoadMainToolBar()
        {
            try
            {
                // Defaults to the station's own item. A head office station shows the call-centre
                // item for a foreign item and the parent item otherwise. If reading those
                // properties throws, the default stays.
                short iForceItemId = _Settings.Token.iItemId;
                try
                {
                    if (_Settings.Token.bHeadOfficeStation)
                    {
                        if (_Settings.Token.Item.bForeignItem)
                            iForceItemId = _Settings.Token.Item.iCallCntrItemId;
                        else
                            iForceItemId = _Settings.Token.Item.iParentItemId;
                    }
                }
                catch
                {
                }
                // Status bar shows "id - name", for example "12 - " followed by the item's name.
                toolStripStatusLabel2.Text = iForceItemId.ToString() + " - " + _Settings.mdb.ItemName(iForceItemId);
                // Keeps the version text left-to-right even when the form is right-to-left.
                toolStripStatusLabel_ver.RightToLeft = RightToLeft.No;
                toolStripStatusLabel_ver.Text = _Settings.mdb.GetParam("VersionDots") + (_Settings.Token.bBeta ? " Beta" : "");
            }
            catch (Exception ex)
            {
                CLogger.LogErr("LoadMainToolBar 3", ex);
            }

            try
            {
                String s = "";
                s = CWasMisc.InnerHTML("MainToolBar.htm", _mdb, _Settings.Token, _Settings.Token.eLang);
                try
                {
                    if (_Settings.Token.eLang != eLang_t.Esh)
                    {
                        // Special buttons are translated for every language except Esh, whose
                        // markup is used as loaded.
                        s = _mdb.TranslateSpecialButtons("", s, _Settings.Token.eLang);
                    }

                    if (_Settings.Token.eLangDir == eDir_t.rtl)
                    {
                        // Swaps the left and right arrow images for right-to-left layouts. The
                        // temporary LXXXeft name is needed because otherwise the second replace
                        // would also rename the original left arrows, leaving every arrow pointing
                        // left.
                        s = s.Replace("Arrow_Left_White.png", "Arrow_LXXXeft_White.png");
                        s = s.Replace("Arrow_Right_White.png", "Arrow_Left_White.png");
                        s = s.Replace("Arrow_LXXXeft_White.png", "Arrow_Right_White.png");
                    }

                    // -------- font size changes
                    
                    int iFontSize = 0;


                    try
                    {
                        // A missing or non-numeric iFontSize parameter leaves 0, which is treated
                        // as the default of 17.
                        iFontSize = Convert.ToInt32(_mdb.GetParam("iFontSize"));
                    }
                    catch
                    {
                    }
                    if (iFontSize == 0) iFontSize = 17;
                    // The markup's 19px font matches the default of 17 plus 2. A setting of 15
                    // therefore rewrites it to 17px.
                    if (iFontSize != 17) s = s.Replace("font-size:19px;", "font-size:" + (iFontSize + 2).ToString() + "px;");

                    // -------- font size changes
                }
                catch (Exception ex)
                {
                    CLogger.LogErr("LoadMainToolBar 6", ex);
                }

                // Prefixes the page's click handlers with window.external, the host object the
                // WebBrowser control exposes to scripts.
                s = s.Replace("bt_Click", "window.external.bt_Click");
                s = s.Replace("Css\\",_Settings.Token.sCssDir);
                // Hebrew uses Hotel.css, and other languages use a stylesheet numbered by
                // language, such as Hotel_2.css for iLang 2.
                s = s.Replace("Default.css", _Settings.Token.eLang == eLang_t.Heb ? "Hotel.css" : "Hotel_" + _Settings.Token.iLang.ToString() + ".css");
                // Relative image paths are redirected to the token's images directory.
                s = s.Replace("Images/", _Settings.Token.sImagesDir);

                webBrowser1.DocumentText = s;
                // The handler runs after the page is parsed. Element lookups such as MainDiv would
                // not find anything before that point.
                webBrowser1.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(webBrowser1_DocumentCompleted);
            }
            catch (Exception ex)
            {
                CLogger.LogErr("LoadMainToolBar", ex);
            }
        }
        void webBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // Applies permissions and width first, then sizes MainDiv to panel1's current height
            // so the toolbar scrolls vertically inside the panel.
            SetMainToolBarPermmissions();
            SetToolBarWidth(_eToolBarWidth);
            HtmlElement elm = webBrowser1.Document.GetElementById("MainDiv");
            if (elm != null)
                elm.Style = "OVERFLOW-X: hidden; OVERFLOW-Y: auto; WIDTH: 100%;height:" + panel1.Height.ToString() + "px";
            try
            {
                // _bHasSpa caches the count of active activity types with iType 7, so the database
                // is queried only on the first load.
                if (!_bHasSpa.HasValue)
                {
                    string sSql = string.Format("select count(*) from ActivitiesTypes where iType = 7 and bActive = 1");
                    _bHasSpa = _mdb.ExecuteIntScalar(sSql) > 0;
                }
                if (_bHasSpa.Value)
                {
                    elm = webBrowser1.Document.GetElementById("lblActivitiesBoard");
                    // Relabels the activities board button as the translated "Spa/activities". Any
                    // exception leaves the label as loaded.
                    if (elm != null) elm.InnerHtml = _Token.Dictionary.Translate("Spa") + "/" + _Token.Dictionary.Translate("activities");
                }
            }
            catch
            {
            }
        }
    }
}
