/*
 * Fills select lists in a page hosted by a WinForms WebBrowser by calling the page's own script
 * functions (ClearDdl, AddOption, AddOption2, RoomAdds_AddRow) with an element id and option text
 * and value. SetDdl builds a numeric list around a given count. RoomAdds_AddRow makes sure an
 * extras row exists for a reservation line, fills its extras list and, when a currency is given,
 * fills its currency list through LoadDDlCurrency. Element ids are built as name;line;index, so
 * the same two numbers tie one row's controls together.
 */
namespace GarbeZa
{
    using System;
    using System.Windows.Forms;
    using System.Data;

    using EZMisc;
    using EZdb;
    using EldeTro;
    using GalvaRix;

    public static class COrderExtras
    {
        /// <summary>
        /// Builds a window of ten numbers around iValue plus stepping entries, then stores iValue
        /// in the element's value, name and LastValue attributes. Only SetDdl catches and logs
        /// exceptions; the other two methods let them propagate.
        /// </summary>
        public static void SetDdl(WebBrowser webBrowser1, string sId, int iValue, int iMinValue)
        {
            try
            {
                object[] lstOfValuesToSend;
                // Kept because the else branch lowers iValue while it looks for the window start.
                int iTotalValue = iValue;
                HtmlElement ddlMyDdl = webBrowser1.Document.GetElementById(sId);

                // The list is cleared only when iMinValue is above zero; with iMinValue 0 the new
                // options are appended to whatever the list already holds.
                if (iMinValue > 0)
                {
                    webBrowser1.Document.InvokeScript("ClearDdl", lstOfValuesToSend = new string[] { ddlMyDdl.Id });
                }

                // Values up to 10 get the fixed list 1 to 10, preceded by 0 when iMinValue is 0
                // and followed by "++" with value 11.
                if (iValue < 11)
                {
                    if (iMinValue == 0)
                    {
                        webBrowser1.Document.InvokeScript("AddOption", lstOfValuesToSend = new string[] { ddlMyDdl.Id, "0", 0.ToString() });
                    }

                    for (int i = 1; i < 11; i++)
                    {
                        webBrowser1.Document.InvokeScript("AddOption", lstOfValuesToSend = new string[] { ddlMyDdl.Id, i.ToString(), i.ToString() });
                    }
                    webBrowser1.Document.InvokeScript("AddOption", lstOfValuesToSend = new string[] { ddlMyDdl.Id, "++", 11.ToString() });
                    // The two QuickComplex lists also get "++++" with value 999.
                    if (sId.IndexOf("ddlAdults_QuickComplex") > -1 || sId.IndexOf("ddlChilds_QuickComplex") > -1)
                    {
                        webBrowser1.Document.InvokeScript("AddOption", lstOfValuesToSend = new string[] { ddlMyDdl.Id, "++++", 999.ToString() });
                    }
                }
                else
                {
                    // Steps iValue down until its last digit is 0 or 1, which gives the window
                    // start. 27 goes to 21 and lists 21 to 30, with "---" as -21 and "++" as 31.
                    // 30 stays 30 and lists 30 to 39. 11 stays 11.
                    int iShowingValue;
                    int x = Math.DivRem(iValue, 10, out iShowingValue);
                    while (iShowingValue > 1)
                    {
                        x = Math.DivRem(iValue -= 1, 10, out iShowingValue);
                    }
                    // The "---" option carries the window start negated.
                    webBrowser1.Document.InvokeScript("AddOption", lstOfValuesToSend = new string[] { ddlMyDdl.Id, "---", (-1 * iValue).ToString() });
                    for (int i = 0; i < 10; i++)
                    {
                        webBrowser1.Document.InvokeScript("AddOption", lstOfValuesToSend = new string[] { ddlMyDdl.Id, (iValue + i).ToString(), (iValue + i).ToString() });
                    }
                    webBrowser1.Document.InvokeScript("AddOption", lstOfValuesToSend = new string[] { ddlMyDdl.Id, "++", (iValue + 10).ToString() });
                    if (sId.IndexOf("ddlAdults_QuickComplex") > -1 || sId.IndexOf("ddlChilds_QuickComplex") > -1)
                    {
                        webBrowser1.Document.InvokeScript("AddOption", lstOfValuesToSend = new string[] { ddlMyDdl.Id, "++++", 999.ToString() });
                    }
                }

                // The original value, not the window start, is written back.
                ddlMyDdl.SetAttribute("value", iTotalValue.ToString());
                ddlMyDdl.SetAttribute("name", iTotalValue.ToString());
                ddlMyDdl.SetAttribute("LastValue", iTotalValue.ToString());
            }
            catch (Exception err) { CLogger.LogErr("SetDdl sId" + sId + " iValue:" + iValue.ToString() + " iMinValue:" + iMinValue.ToString(), err); }
        }

        public static void RoomAdds_AddRow(CInfoToken _Token, CMdb _mdb, WebBrowser webBrowser1, int iResLineId
                                            , int iAdds, short iCurrency, string a_sRoomAddsLine_InnerHtml, CExtrasList AddsPriceList)
        {
            // The extras select for this line and index; when it is missing, the row has not been
            // built yet.
            HtmlElement ddlMyDdl = webBrowser1.Document.GetElementById("ddlsAdds;" + iResLineId.ToString() + ";" + iAdds.ToString());
            HtmlElement ddlddliAddsCurrency;

            if (ddlMyDdl == null)
            {
                object[] lstOfValuesToSend;
                // The page script adds an empty row. Its inner HTML then comes from the template,
                // with every "x;y" replaced by line;index, such as "5;2".
                webBrowser1.Document.InvokeScript("RoomAdds_AddRow", lstOfValuesToSend = new string[] { iResLineId.ToString(), iAdds.ToString() });
                if (iResLineId > 0 || iAdds > 0)
                {
                    ddlMyDdl = webBrowser1.Document.GetElementById("tblRoomAddsLine;" + iResLineId.ToString() + ";" + iAdds.ToString());
                    ddlMyDdl.InnerHtml = a_sRoomAddsLine_InnerHtml.Replace("x;y", iResLineId.ToString() + ";" + iAdds.ToString());
                }
                else
                {
                    // When neither number is above zero, the row is looked up by the fixed id
                    // tblRoomAddsLine;0;0.
                    ddlMyDdl = webBrowser1.Document.GetElementById("tblRoomAddsLine;0;0");
                    ddlMyDdl.InnerHtml = a_sRoomAddsLine_InnerHtml.Replace("x;y", iResLineId.ToString() + ";" + iAdds.ToString());
                }
            }

            // Looked up again because the template may have just created it.
            ddlMyDdl = webBrowser1.Document.GetElementById("ddlsAdds;" + iResLineId.ToString() + ";" + iAdds.ToString());
            if (ddlMyDdl != null)
            {
                object[] lstOfValuesToSend;
                // A translated "Choose Extra" entry with value 0 comes first, then every active
                // extra with its description and id; inactive extras are skipped. The list is not
                // cleared, so calling this for an existing row adds the options again.
                webBrowser1.Document.InvokeScript("AddOption", lstOfValuesToSend = new string[] { ddlMyDdl.Id.ToString(), _mdb.Translate("Choose Extra", _Token.eLang), 0.ToString() });
                for (int i = 0; i < AddsPriceList.lstExtras.Count; i++)
                {
                    if (((BCExtra)AddsPriceList.lstExtras[i]).bActive)
                    {
                        webBrowser1.Document.InvokeScript("AddOption", lstOfValuesToSend = new string[] { ddlMyDdl.Id.ToString(), ((BCExtra)AddsPriceList.lstExtras[i]).sDesc.ToString(), ((BCExtra)AddsPriceList.lstExtras[i]).iExtraId.ToString() });
                    }
                }
                // A currency of 0 or below leaves the currency list untouched.
                if (iCurrency > 0)
                {
                    // The token's country currency is passed as iCountryCurrency, so
                    // LoadDDlCurrency's first option and its comparison use the same code here;
                    // iCurrency is then selected.
                    ddlddliAddsCurrency = webBrowser1.Document.GetElementById("ddliAddsCurrency;" + iResLineId.ToString() + ";" + iAdds.ToString());
                    LoadDDlCurrency(_Token, _mdb, webBrowser1, ddlddliAddsCurrency.Id, _Token.iCountryCurrency, iCurrency);
                    ddlddliAddsCurrency.SetAttribute("value", iCurrency.ToString());
                }
            }
        }

        /// <summary>
        /// Clears the list and adds at most two options: the token's country currency, then
        /// iCurrency when it differs from iCountryCurrency. For example, country 0 and iCurrency 2
        /// give NIS with value 0 and EURO with value 2, while equal codes give a single option.
        /// </summary>
        public static void LoadDDlCurrency(CInfoToken _Token, CMdb _mdb, WebBrowser webBrowser1, string sDdlId, short iCountryCurrency, short iCurrency)
        {
            HtmlElement ddlMyDdl = webBrowser1.Document.GetElementById(sDdlId);
            object[] lstOfValuesToSend;

            webBrowser1.Document.InvokeScript("ClearDdl", lstOfValuesToSend = new string[] { ddlMyDdl.Id.ToString() });
            // Codes 0 to 3 map to fixed translated names; codes 4 to 9 and negative codes add
            // nothing.
            if (_Token.iCountryCurrency < 10)
            {
                if (_Token.iCountryCurrency == 0)
                {
                    webBrowser1.Document.InvokeScript("AddOption2", lstOfValuesToSend = new string[] { ddlMyDdl.Id.ToString(), _mdb.Translate("NIS", _Token.eLang), 0.ToString() });
                }
                else if (_Token.iCountryCurrency == 1)
                {
                    webBrowser1.Document.InvokeScript("AddOption2", lstOfValuesToSend = new string[] { ddlMyDdl.Id.ToString(), _mdb.Translate("USD", _Token.eLang), 1.ToString() });
                }
                else if (_Token.iCountryCurrency == 2)
                {
                    webBrowser1.Document.InvokeScript("AddOption2", lstOfValuesToSend = new string[] { ddlMyDdl.Id.ToString(), _mdb.Translate("EURO", _Token.eLang), 2.ToString() });
                }
                else if (_Token.iCountryCurrency == 3)
                {
                    webBrowser1.Document.InvokeScript("AddOption2", lstOfValuesToSend = new string[] { ddlMyDdl.Id.ToString(), _mdb.Translate("GBP", _Token.eLang), 3.ToString() });
                }
            }
            else
            {
                bool bFound = false;
                // Codes from 10 up are looked up in the first table of dsCurrency. The first row
                // with a matching iCurrencyId supplies sShortDesc, and no match adds nothing.
                for (int i = 0; !bFound && i < _Token.dsCurrency.Tables[0].Rows.Count; i++)
                {
                    DataRow dr = _Token.dsCurrency.Tables[0].Rows[i];

                    if (Convert.ToInt16(dr["iCurrencyId"]) == _Token.iCountryCurrency)
                    {
                        webBrowser1.Document.InvokeScript("AddOption2", lstOfValuesToSend = new string[] { ddlMyDdl.Id.ToString(), dr["sShortDesc"].ToString(), dr["iCurrencyId"].ToString() });
                        bFound = true;
                    }
                }
            }
            string sHtml = ddlMyDdl.InnerHtml;

            // The second option follows the same mapping as the first, applied to iCurrency.
            if (iCountryCurrency != iCurrency)
            {
                if (iCurrency < 10)
                {
                    if (iCurrency == 0)
                    {
                        webBrowser1.Document.InvokeScript("AddOption2", lstOfValuesToSend = new string[] { ddlMyDdl.Id.ToString(), _mdb.Translate("NIS", _Token.eLang), 0.ToString() });
                    }
                    else if (iCurrency == 1)
                    {
                        webBrowser1.Document.InvokeScript("AddOption2", lstOfValuesToSend = new string[] { ddlMyDdl.Id.ToString(), _mdb.Translate("USD", _Token.eLang), 1.ToString() });
                    }
                    else if (iCurrency == 2)
                    {
                        webBrowser1.Document.InvokeScript("AddOption2", lstOfValuesToSend = new string[] { ddlMyDdl.Id.ToString(), _mdb.Translate("EURO", _Token.eLang), 2.ToString() });
                    }
                    else if (iCurrency == 3)
                    {
                        webBrowser1.Document.InvokeScript("AddOption2", lstOfValuesToSend = new string[] { ddlMyDdl.Id.ToString(), _mdb.Translate("GBP", _Token.eLang), 3.ToString() });
                    }
                }
                else
                {
                    bool bFound1 = false;
                    for (int i = 0; !bFound1 && i < _Token.dsCurrency.Tables[0].Rows.Count; i++)
                    {
                        DataRow dr = _Token.dsCurrency.Tables[0].Rows[i];

                        if (Convert.ToInt16(dr["iCurrencyId"]) == iCurrency)
                        {
                            webBrowser1.Document.InvokeScript("AddOption2", lstOfValuesToSend = new string[] { ddlMyDdl.Id.ToString(), dr["sShortDesc"].ToString(), dr["iCurrencyId"].ToString() });
                            bFound1 = true;
                        }
                    }
                }
            }
        }
    }
}
