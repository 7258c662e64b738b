/*
 * Produces display-ready HTML from script templates in the scripts directory. InnerHTML parses a
 * template and, unless its file name already carries the language suffix, passes it to
 * TranslateScript. TranslateScript replaces $...$ placeholders from the message table or the
 * dictionary and keeps or drops ~n language blocks. For any language other than the default, it
 * also mirrors the layout to left-to-right and switches button image names through
 * TranslateButtons.
 */
using System;
using EldeTro;
using EZdb;
using EZMisc;

namespace CalvoNix
{
    public static class CWasMisc
    {
        public static string InnerHTML(string sName, CMdb mdb,  CInfoToken a_Token, eLang_t eLang)
        {
            string sTxtScript = "";
            var html = new CHtmlTemplateParser();
            html.sTemplateFileName = a_Token.sScriptsDir + sName;
            sTxtScript = Convert.ToString(html.GetParsedHtmlFile());
            // A name ending in the language number, e.g. Report_1.htm when eLang is 1, is taken as
            // already written for that language and is returned untranslated. InvBookParams_1.htm
            // is still translated.
            bool isTranslateIt = (sName.IndexOf("_" + ((int)eLang).ToString() + ".htm") != -1);
            if (sName == "InvBookParams_1.htm") { isTranslateIt = false; }

            if (!isTranslateIt)
            {
                sTxtScript = TranslateScript(sTxtScript, mdb, a_Token, eLang);
            }

            return sTxtScript;
        }
        public static string TranslateScript(string sTxtScript, CMdb mdb, CInfoToken a_Token, eLang_t eLang)
        {
            int i, j;

            try
            {
                // The flag is set for the whole lookup loop and reset in finally, so it is cleared
                // even when an exception is swallowed.
                mdb.bKeepConnOpen = true;
                string sField;

                i = sTxtScript.IndexOf(Convert.ToChar("$"));
                // Each pass takes the text between the first $ and the next one. Replace changes
                // every copy of the placeholder and the search restarts from the start, so the
                // loop ends once no $ remains. An unpaired $ makes Substring throw, and the outer
                // catch ends the pass with the text as it stands.
                while (i > 0)
                {
                    j = sTxtScript.IndexOf(Convert.ToChar("$"), i + 1);
                    sField = sTxtScript.Substring(i + 1, j - i - 1);
                    if (sField.Length >= 3 && sField.Substring(0, 3) == "Msg")
                    {
                        // Msg_429 becomes message 429 in the requested language, with newlines
                        // turned into <br />. A number part that is missing or not numeric, e.g.
                        // Msg_x, is logged and replaced by the bare field name.
                        string[] aParts = sField.Split(Convert.ToChar("_"));
                        try
                        {
                            int iMsgId = Convert.ToInt32(aParts[1]);
                            string sNewField = mdb.Msg(iMsgId, eLang).Replace("\n", "<br />");
                            sTxtScript = sTxtScript.Replace("$" + sField + "$", sNewField);
                        }
                        catch
                        {
                            CLogger.LogErr("TranslateScript.iMsgId " + sField);
                            sTxtScript = sTxtScript.Replace("$" + sField + "$", sField);
                        }
                    }
                    else
                    {
                        // Any other field, e.g. $Name$, is replaced by its dictionary translation
                        // for eLang.
                        sTxtScript = sTxtScript.Replace("$" + sField + "$", a_Token.Dictionary.Translate(sField, eLang));
                    }
                    i = sTxtScript.IndexOf(Convert.ToChar("$"));
                }
            }
            catch
            {
            }
            finally
            {
                mdb.bKeepConnOpen = false;
            }
            i = sTxtScript.IndexOf(Convert.ToChar("~"));
            while (i > 0)
            {
                j = sTxtScript.IndexOf(Convert.ToChar("~"), i + 1);
                // A ~ without a digit after it or without a closing ~ is left as it is.
                if (j == -1 || sTxtScript[i + 1] < '0' || sTxtScript[i + 1] > '9')
                {
                    i = sTxtScript.IndexOf(Convert.ToChar("~"), i + 1);
                    continue;
                }
                // A ~ followed by a digit opens a block for that language number, and the next ~
                // closes it. When the digit equals eLang, the characters around both markers are
                // cut and the enclosed text is kept. Otherwise everything from the opening ~
                // through the closing ~ is dropped, so for language 1 the block ~2Hello~
                // disappears.
                if (Convert.ToInt32(sTxtScript.Substring(i + 1, 1)) == ((int)eLang))
                {
                    sTxtScript = sTxtScript.Substring(0, i - 1) + sTxtScript.Substring(i + 2);
                    i = sTxtScript.IndexOf(Convert.ToChar("~"), i - 1);
                    sTxtScript = sTxtScript.Substring(0, i - 1) + sTxtScript.Substring(i + 1);
                }
                else
                {
                    sTxtScript = sTxtScript.Substring(0, i) + sTxtScript.Substring(j + 1);
                }
                i = sTxtScript.IndexOf(Convert.ToChar("~"));
            }

            // Every language except the default one is treated as left-to-right, so direction,
            // alignment, floats, margins, image sides and arrows are mirrored.
            if (eLang != default(eLang_t))
            {
                sTxtScript = sTxtScript.Replace("dir=\"rtl\"", "dir=\"ltr\"");
                sTxtScript = sTxtScript.Replace("direction:rtl;", "direction:ltr;");
                // Swaps go through a temporary token, because replacing left with right and then
                // right with left would turn everything back to left. E.g. align="left" becomes
                // align=NeedRight, then align="right" becomes align="left", then the token becomes
                // align="right".
                sTxtScript = sTxtScript.Replace("align=\"left\"","align=NeedRight");
                sTxtScript = sTxtScript.Replace("align=\"right\"", "align=\"left\"");
                sTxtScript = sTxtScript.Replace("align=NeedRight", "align=\"right\"");

               
                sTxtScript = sTxtScript.Replace("_r.png", "_Needl.png");
                sTxtScript = sTxtScript.Replace("_l.png", "_r.png");
                sTxtScript = sTxtScript.Replace("_Needl.png", "_l.png");

                sTxtScript = sTxtScript.Replace("float:right", "float:Needleft");
                sTxtScript = sTxtScript.Replace("float:left", "float:right");
                sTxtScript = sTxtScript.Replace("float:Needleft", "float:left");

                sTxtScript = sTxtScript.Replace("text-align:right", "text-align:Needleft");
                sTxtScript = sTxtScript.Replace("text-align:left", "text-align:right");
                sTxtScript = sTxtScript.Replace("text-align:Needleft", "text-align:left");

                sTxtScript = sTxtScript.Replace("margin-right:", "margin-Needleft:");
                sTxtScript = sTxtScript.Replace("margin-left:", "margin-right:");
                sTxtScript = sTxtScript.Replace("margin-Needleft:", "margin-left:");

                sTxtScript = sTxtScript.Replace("padding-align:right", "padding-align:Needleft");
                sTxtScript = sTxtScript.Replace("padding-align:left", "padding-align:right");
                sTxtScript = sTxtScript.Replace("padding-align:Needleft", "padding-align:left");

                sTxtScript = sTxtScript.Replace("background-position-x:right;", "background-position-x:NeedLeft;");
                sTxtScript = sTxtScript.Replace("background-position-x:left;", "background-position-x:right;");
                sTxtScript = sTxtScript.Replace("background-position-x:NeedLeft;", "background-position-x:left;");

                sTxtScript = sTxtScript.Replace("Arrow_Left", "Arrow_NeedRight");
                sTxtScript = sTxtScript.Replace("Arrow_Right", "Arrow_Left");
                sTxtScript = sTxtScript.Replace("Arrow_NeedRight", "Arrow_Right");

                sTxtScript = TranslateButtons(sTxtScript, eLang);
            }

            return sTxtScript;
        }
        /// <summary>
        /// Appends the language number to each known button name before the dot, e.g. btOK.png
        /// becomes btOK_2.png for language 2. Replace acts on every occurrence of the text,
        /// wherever it appears.
        /// </summary>
        public static string TranslateButtons(string sInnerHTML, eLang_t eLang)
        {
            sInnerHTML = sInnerHTML.Replace("btClose.", "btClose_" + ((int)eLang).ToString() + ".");
            sInnerHTML = sInnerHTML.Replace("btCancel.", "btCancel_" + ((int)eLang).ToString() + ".");
            sInnerHTML = sInnerHTML.Replace("btOK.", "btOK_" + ((int)eLang).ToString() + ".");
            sInnerHTML = sInnerHTML.Replace("btUpdate.", "btUpdate_" + ((int)eLang).ToString() + ".");
            sInnerHTML = sInnerHTML.Replace("btFind.", "btFind_" + ((int)eLang).ToString() + ".");
            sInnerHTML = sInnerHTML.Replace("btPrint.", "btPrint_" + ((int)eLang).ToString() + ".");
            sInnerHTML = sInnerHTML.Replace("btShow.", "btShow_" + ((int)eLang).ToString() + ".");
            sInnerHTML = sInnerHTML.Replace("btEdit.", "btEdit_" + ((int)eLang).ToString() + ".");
            sInnerHTML = sInnerHTML.Replace("btOrder.", "btOrder_" + ((int)eLang).ToString() + ".");
            sInnerHTML = sInnerHTML.Replace("btSend.", "btSend_" + ((int)eLang).ToString() + ".");
            sInnerHTML = sInnerHTML.Replace("btAddNew.", "btAddNew_" + ((int)eLang).ToString() + ".");
            sInnerHTML = sInnerHTML.Replace("btCheck.", "btCheck_" + ((int)eLang).ToString() + ".");
            return sInnerHTML;
        }
    }
}
