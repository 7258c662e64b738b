/*
 * Edits one item's per-extra price list by duration, and the list of durations allowed for it, in
 * an HTML page hosted in a WebBrowser. On load the page text is rewritten so its event handlers
 * call this form's public methods through window.external. When loading completes, the two stored
 * text records are read, parsed, and written into numbered page fields (id ";" row). Each field
 * also gets a PrevValue attribute, so that a later btUpdate saves a record only if one of its
 * fields changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Security.Permissions;
using System.Runtime.InteropServices;

namespace GarbeZa.Forms
{
    [ComVisible(true)]
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public partial class DynamicDuration_PriceList : Form
    {
        /// <summary>
        /// Database and service handles come from the caller or are built in the constructor; the
        /// page data is loaded through _DBInterface.
        /// </summary>
        EZdb.CMdb _mdb;
        EZMisc.CInfoToken _Token;
        EZdb.CWebService _Service;
        EZdb.CDBInterface _DBInterface;

        /// <summary>
        /// Parsed from the stored text when the document completes; from then on, page rows and not
        /// this field drive saving.
        /// </summary>
        GalvaRix.CByHourPriceList _PriceList;
        GalvaRix.CIntList _PossibleDurations;

        /// <summary>
        /// Together with the ref type, these two ids form the key under which both text records are
        /// read and written.
        /// </summary>
        Int16 _iItemId;
        Int32 _iExtraId;

        /// <summary>
        /// _Service is created only in online mode, so _DBInterface gets a null service when
        /// offline. Layout is right-to-left except for Hebrew, and the title is translated once at
        /// construction.
        /// </summary>
        public DynamicDuration_PriceList(EZMisc.CInfoToken Token, EZdb.CMdb mdb, Int16 iItemId, Int32 iExtraId)
        {
            InitializeComponent();

            _Token = Token;
            _mdb = mdb;
            _iItemId = iItemId;
            _iExtraId = iExtraId;

            if (_Token.eAppMode == EldeTro.AppMode.OnLine)
            {
                _Service = new EZdb.CWebService(_Token);
            }
            _DBInterface = new EZdb.CDBInterface(_mdb, _Service);

            if (_Token.eLang != EldeTro.eLang_t.Heb)
            {
                RightToLeft = RightToLeft.No;
            }
            Text = _mdb.Translate(Text, _Token.eLang);
        }

        private void DynamicDuration_PriceList_Load(object sender, EventArgs e)
        {
            // The page's window.external calls reach this form's public methods; this needs the
            // class-level ComVisible attribute.
            webBrowser1.ObjectForScripting = this;

            String sText;

            try
            {
                // The stored value has the form "width,height,left,top", as written by the
                // ResizeEnd handler, so index 1 is height and index 2 is left. A missing or
                // malformed value throws and the designer size is kept.
                string[] sCoor = _mdb.GetParam(this.Name + "Size").Split(Convert.ToChar(","));
                Height = Convert.ToInt32(sCoor[1]);
                Width = Convert.ToInt32(sCoor[0]);
                Left = Convert.ToInt32(sCoor[2]);
                Top = Convert.ToInt32(sCoor[3]);
            }
            catch
            {
            }

            sText = CalvoNix.CWasMisc.InnerHTML("DynamicDuration_PriceList.htm", _mdb, _Token, _Token.eLang);
            // Bare handler names in the HTML template become window.external calls, which land on
            // bt_Click, OnBlur, On_Activate and the others here. Image and CSS paths are pointed
            // at this token's folders.
            sText = sText.Replace("bt_Click(this.id)", "window.external.bt_Click(this.id)");
            sText = sText.Replace("On_Click(", "window.external.On_Click(");
            sText = sText.Replace("On_Activate", "window.external.On_Activate");
            sText = sText.Replace("OnBlur(", "window.external.OnBlur(");
            sText = sText.Replace("ddl_Change(this.id)", "window.external.ddlChange(this.id)");
            sText = sText.Replace("Images/", _Token.sImagesDir);
            sText = sText.Replace("Css\\", _Token.sCssDir);
            sText = sText.Replace("Default.css", "Hotel.css");
            sText = sText.Replace("On_KeyDown(this.id)", "window.external.On_KeyDown(this.id)");

            webBrowser1.DocumentText = sText;

            // Subscribed after DocumentText is assigned. Navigation finishes asynchronously, so
            // the handler still runs once the new text has loaded.
            webBrowser1.DocumentCompleted += WebBrowser1_DocumentCompleted;
        }

        private void WebBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            HtmlElement Elem;

            // The duration dropdowns are filled first, so that setting their values further down
            // selects an existing option.
            Load_ddls_ddlAllowDuration();

            if (_Service == null && _Token.eAppMode == EldeTro.AppMode.OnLine)
            {
                _Service = new EZdb.CWebService(_Token);
            }

            // One text-line object is used for both reads. Only the ref type changes between the
            // price list and the allowed-durations list.
            GalvaRix.CtblTextLine t = new GalvaRix.CtblTextLine(_DBInterface);
            t.iItemId = _iItemId;
            t.etblTextRefType = EldeTro.etblTextRefType_t.ExtraByHourPriceList;
            t.iRefId = _iExtraId;
            t.LoadFromDB();

            _PriceList = new GalvaRix.CByHourPriceList();
            _PriceList.FromString(t.sText);

            t.etblTextRefType = EldeTro.etblTextRefType_t.DynamicActvPossibleDurations;
            t.LoadFromDB();
            _PossibleDurations = new GalvaRix.CIntList();
            _PossibleDurations.FromString(t.sText);


            // Each stored node gets page row n, and row n takes its ids from the index. For
            // example, node 2 fills "tbcPrice;2". PrevValue copies what the element reports back,
            // so an unedited field compares equal on save.
            for (int n = 0; n < _PriceList.lst.Count; n++)
            {
                AddRow(n);

                GalvaRix.CByHourPriceListNode p = _PriceList.lst[n];
                if (p != null)
                {
                    Elem = webBrowser1.Document.GetElementById("ddliMinutesInPrice;" + n.ToString());
                    Elem.SetAttribute("value", p.iMinutesInPrice.ToString());
                    Elem.SetAttribute("PrevValue", Elem.GetAttribute("value"));

                    Elem = webBrowser1.Document.GetElementById("tbcPrice;" + n.ToString());
                    Elem.SetAttribute("value", p.cPrice.ToString());
                    Elem.SetAttribute("PrevValue", Elem.GetAttribute("value"));

                    Elem = webBrowser1.Document.GetElementById("tbcWeekendPrice;" + n.ToString());
                    Elem.SetAttribute("value", p.cWeekendPrice.ToString());
                    Elem.SetAttribute("PrevValue", Elem.GetAttribute("value"));

                    Elem = webBrowser1.Document.GetElementById("ddliMinutesExtraInterval;" + n.ToString());
                    Elem.SetAttribute("value", p.iMinutesExtraInterval.ToString());
                    Elem.SetAttribute("PrevValue", Elem.GetAttribute("value"));

                    Elem = webBrowser1.Document.GetElementById("tbcPriceEachInterval;" + n.ToString());
                    Elem.SetAttribute("value", p.cPriceEachInterval.ToString());
                    Elem.SetAttribute("PrevValue", Elem.GetAttribute("value"));

                    Elem = webBrowser1.Document.GetElementById("tbcWeekendPriceEachInterval;" + n.ToString());
                    Elem.SetAttribute("value", p.cWeekendPriceEachInterval.ToString());
                    Elem.SetAttribute("PrevValue", Elem.GetAttribute("value"));
                }
            }

            // A blank row is always added after the loaded ones for new input. For an empty list
            // this is row 0, which AddRow fills in place.
            AddRow(_PriceList.lst.Count);

            // Only as many duration dropdowns as the page has ids for are set. Extra stored values
            // with no matching element are skipped.
            for (int n = 0; n < _PossibleDurations.lst.Count; n++)
            {
                int iDuration = _PossibleDurations.lst[n];
                Elem = webBrowser1.Document.GetElementById(string.Format("ddlAllowDuration;{0}", n));
                if (Elem != null)
                {
                    Elem.SetAttribute("value", iDuration.ToString());
                    Elem.SetAttribute("PrevValue", Elem.GetAttribute("value"));
                }
            }

        }

        /// <summary>
        /// Builds the options of every allowed-duration dropdown from the item's parameters. The
        /// step is iActvInterval, with default 60, and the window runs from iWorkingHoursStart to
        /// iWorkingHoursEnd, with defaults 10 and 20. With the defaults, the keys are 0, 60, 120 …
        /// 600 minutes, and 0 shows as "-----".
        /// </summary>
        private void Load_ddls_ddlAllowDuration()
        {
            HtmlElement Elem;

            int _iActvInterval = 60;
            try
            {
                _iActvInterval = Convert.ToInt32(_DBInterface.Params(_iItemId, "iActvInterval").sValue);
            }
            catch { }

            int _iWorkingHoursStart;
            try
            {
                _iWorkingHoursStart = Convert.ToInt32(_DBInterface.GetParam(_iItemId, "iWorkingHoursStart"));
            }
            catch
            {
                _iWorkingHoursStart = 10;
            }

            int _iWorkingHoursEnd;
            try
            {
                _iWorkingHoursEnd = Convert.ToInt32(_DBInterface.GetParam(_iItemId, "iWorkingHoursEnd"));
            }
            catch
            {
                _iWorkingHoursEnd = 20;
            }

            DateTime dStart = Convert.ToDateTime(string.Format("2001-01-01 {0}:00", _iWorkingHoursStart));
            Dictionary<int, string> dict = new Dictionary<int, string>();

            for (DateTime dt = dStart; dt <= Convert.ToDateTime(string.Format("2001-01-01 {0}:00", _iWorkingHoursEnd)); dt = dt.AddMinutes(_iActvInterval))
            {
                // The offset from the start time is split into hours and minutes and then
                // recombined. For example, 10:00 to 11:30 gives 90.
                int iHours = (dt - dStart).Hours;
                int iMinutes = (dt - dStart).Minutes;

                string sDesc = iHours * 60 + iMinutes == 0 ? "-----" : EldeTro.CMisc.DurationDesc(iHours * 60 + iMinutes, _DBInterface, (Int16) _Token.iLang);

                dict.Add(iHours * 60 + iMinutes, sDesc);
            }

            // Up to twelve dropdowns, indexes 0 to 11, are filled. Missing ids are skipped, and
            // every dropdown found gets the same options through the page's AddOption script.
            for (int n = 0; n < 12; n++)
            {
               Elem = webBrowser1.Document.GetElementById(string.Format("ddlAllowDuration;{0}", n));
                if (Elem != null)
                {
                    foreach (var de in dict)
                    {
                        webBrowser1.Document.InvokeScript("AddOption", new object[] {Elem.Id, de.Value, de.Key.ToString() });
                    }
                }
            }
        }

        /// <summary>
        /// Called from page buttons. Ids are split on ";" and only the prefix selects the action,
        /// so "btAddRow;3" acts like "btAddRow".
        /// </summary>
        public void bt_Click(String sId)
        {
            switch (sId.Split(Convert.ToChar(";"))[0])
            {
                case "btCancel":
                    Close();
                    return;
                case "btUpdate":

                    // This stays true, so the success message, Msg(6), is the one shown after a
                    // save.
                    bool bIsNewDB = true;

                    EZdb.CWebService ws = null;
                    if (_Token.eAppMode == EldeTro.AppMode.OnLine)
                    {
                        ws = new EZdb.CWebService(_Token);
                    }

                    GalvaRix.CByHourPriceList PriceList = new GalvaRix.CByHourPriceList();
                    bool bModified = false;

                    int iPriceRow = 0;
                    // Row 0 is probed first. The loop re-reads row iPriceRow on each pass and ends
                    // at the first missing tbcPrice index, so rows must be numbered without gaps.
                    HtmlElement em = webBrowser1.Document.GetElementById("tbcPrice;" + 0.ToString());
                    while (em != null)
                    {
                        em = webBrowser1.Document.GetElementById("tbcPrice;" + iPriceRow.ToString());
                        if (em != null)
                        {
                            GalvaRix.CByHourPriceListNode PriceListNode = new GalvaRix.CByHourPriceListNode();
                            PriceListNode.iItemId = _iItemId;
                            PriceListNode.bActive = true;

                            em = webBrowser1.Document.GetElementById("tbcPrice;" + iPriceRow.ToString());
                            // An empty field leaves the node's default value. A price that does
                            // not parse stops the save before anything is written, and the error
                            // is shown.
                            try
                            {
                                PriceListNode.cPrice = Convert.ToDecimal(em.GetAttribute("value"));
                            }
                            catch { if (em.GetAttribute("value").Length > 0) { webBrowser1.Document.GetElementById("lblRemark").InnerHtml = _mdb.Msg(45, _Token.eLang); return; } }
                            // A change in any of the six fields of any row marks the whole price
                            // list as modified.
                            if (em.GetAttribute("value") != em.GetAttribute("PrevValue"))
                            {
                                bModified = true;
                            }

                            em = webBrowser1.Document.GetElementById("tbcWeekendPrice;" + iPriceRow.ToString());
                            try
                            {
                                PriceListNode.cWeekendPrice = Convert.ToDecimal(em.GetAttribute("value"));
                            }
                            catch { if (em.GetAttribute("value").Length > 0) { webBrowser1.Document.GetElementById("lblRemark").InnerHtml = _mdb.Msg(45, _Token.eLang); return; } }
                            if (em.GetAttribute("value") != em.GetAttribute("PrevValue"))
                            {
                                bModified = true;
                            }

                            // Durations come from dropdowns, so a value that does not parse leaves
                            // the default and never aborts the save.
                            em = webBrowser1.Document.GetElementById("ddliMinutesInPrice;" + iPriceRow.ToString());
                            try
                            {
                                PriceListNode.iMinutesInPrice = Convert.ToInt32(em.GetAttribute("value"));
                            }
                            catch { }
                            if (em.GetAttribute("value") != em.GetAttribute("PrevValue"))
                            {
                                bModified = true;
                            }

                            em = webBrowser1.Document.GetElementById("tbcPriceEachInterval;" + iPriceRow.ToString());
                            try
                            {
                                PriceListNode.cPriceEachInterval = Convert.ToDecimal(em.GetAttribute("value"));
                            }
                            catch { if (em.GetAttribute("value").Length > 0) { webBrowser1.Document.GetElementById("lblRemark").InnerHtml = _mdb.Msg(45, _Token.eLang); return; } }
                            string s0 = em.GetAttribute("PrevValue");
                            if (em.GetAttribute("value") != s0)
                            {
                                bModified = true;
                            }

                            em = webBrowser1.Document.GetElementById("tbcWeekendPriceEachInterval;" + iPriceRow.ToString());
                            try
                            {
                                PriceListNode.cWeekendPriceEachInterval = Convert.ToDecimal(em.GetAttribute("value"));
                            }
                            catch { if (em.GetAttribute("value").Length > 0) { webBrowser1.Document.GetElementById("lblRemark").InnerHtml = _mdb.Msg(45, _Token.eLang); return; } }
                            s0 = em.GetAttribute("PrevValue");
                            if (em.GetAttribute("value") != s0)
                            {
                                bModified = true;
                            }

                            em = webBrowser1.Document.GetElementById("ddliMinutesExtraInterval;" + iPriceRow.ToString());
                            try
                            {
                                PriceListNode.iMinutesExtraInterval = Convert.ToInt32(em.GetAttribute("value"));
                            }
                            catch { }
                            if (em.GetAttribute("value") != em.GetAttribute("PrevValue"))
                            {
                                bModified = true;
                            }

                            // A row is kept only if it has a base or per-interval price above
                            // zero, so the blank trailing row is dropped.
                            if (PriceListNode.cPrice > 0 || PriceListNode.cPriceEachInterval > 0)
                            {
                                PriceList.lst.Add(PriceListNode);
                            }
                        }
                        iPriceRow++;
                    }
                    
                    // If nothing changed, nothing is written, even when rows were dropped. The
                    // list is stored sorted by included minutes, and when online a replication
                    // starts in the background.
                    if(bModified)
                    {
                        PriceList.lst = PriceList.lst.OrderBy(t => t.iMinutesInPrice).ToList();

                        GalvaRix.CtblTextLine tNew = new GalvaRix.CtblTextLine(_DBInterface);
                        tNew.iItemId = _iItemId;
                        tNew.etblTextRefType = EldeTro.etblTextRefType_t.ExtraByHourPriceList;
                        tNew.iRefId = _iExtraId;
                        tNew.sText = PriceList.ToString();
                        tNew.InsUpd();

                        if (_Token.eAppMode == EldeTro.AppMode.OnLine)
                        {
                            EZdb.CDoRepl.ReplOnDiferentThread(_Token);
                        }

                        HtmlElement elem = webBrowser1.Document.GetElementById("lblRemark");
                        if (bIsNewDB)
                        {
                            elem.InnerHtml = _mdb.Msg(6, _Token.eLang);
                        }
                        else
                        {
                            elem.InnerHtml = _mdb.Msg(45, _Token.eLang);
                        }
                    }

                    // Allowed durations are collected the same way. The change flag is reset, so
                    // this record is saved only if its own dropdowns changed.
                    GalvaRix.CIntList PossibleDurations = new GalvaRix.CIntList();

                    bModified = false;
                    int iDurationRow = 0;
                    em = webBrowser1.Document.GetElementById("ddlAllowDuration;" + 0.ToString());
                    while (em != null)
                    {
                        em = webBrowser1.Document.GetElementById("ddlAllowDuration;" + iDurationRow.ToString());
                        if (em != null)
                        {
                            int iDurationMinutes = 0;

                            em = webBrowser1.Document.GetElementById("ddlAllowDuration;" + iDurationRow.ToString());
                            try
                            {
                                iDurationMinutes = Convert.ToInt32(em.GetAttribute("value"));
                            }
                            catch { }
                            if (em.GetAttribute("value") != em.GetAttribute("PrevValue"))
                            {
                                bModified = true;
                            }

                            // A value of 0 is the "-----" option, which means no duration, so it
                            // is left out. The rest are stored in ascending order.
                            if (iDurationMinutes > 0)
                            {
                                PossibleDurations.lst.Add(iDurationMinutes);
                            }
                        }
                        iDurationRow++;
                    }

                    if (bModified)
                    {
                        PossibleDurations.lst = PossibleDurations.lst.OrderBy(t => t).ToList();

                        GalvaRix.CtblTextLine tNew = new GalvaRix.CtblTextLine(_DBInterface);
                        tNew.iItemId = _iItemId;
                        tNew.etblTextRefType = EldeTro.etblTextRefType_t.DynamicActvPossibleDurations;
                        tNew.iRefId = _iExtraId;
                        tNew.sText = PossibleDurations.ToString();
                        tNew.InsUpd();

                        if (_Token.eAppMode == EldeTro.AppMode.OnLine)
                        {
                            EZdb.CDoRepl.ReplOnDiferentThread(_Token);
                        }

                        HtmlElement elem = webBrowser1.Document.GetElementById("lblRemark");
                        if (bIsNewDB)
                        {
                            elem.InnerHtml = _mdb.Msg(6, _Token.eLang);
                        }
                        else
                        {
                            elem.InnerHtml = _mdb.Msg(45, _Token.eLang);
                        }
                    }

                    // Reached after both save steps, or when neither had changes. When the form
                    // was opened with ShowDialog, setting DialogResult closes it.
                    DialogResult = DialogResult.OK;
                    break;
                case "btAddRow":
                    // The next free row index is found by probing tbcPrice ids upward. With rows 0
                    // to 2 present, i ends at 3 and AddRow(3) is called.
                    int i = 0;
                    HtmlElement e = webBrowser1.Document.GetElementById("tbcPrice;" + i.ToString());
                    while (e != null)
                    {
                        i++;
                        e = webBrowser1.Document.GetElementById("tbcPrice;" + i.ToString());
                    }

                    AddRow(i);
                    break;
            }
        }

        /// <summary>
        /// Adds a row when focus leaves the last tbsDesc field and that field has text. For
        /// example, leaving "tbsDesc;4" with text, when there is no "tbsDesc;5", adds row 5.
        /// </summary>
        public void OnBlur(String sId, String sValue)
        {
            string[] saId = sId.Split(Convert.ToChar(";"));

            if (saId[0] == "tbsDesc")
            {
                int n = Convert.ToInt32(saId[1]);
                if (webBrowser1.Document.GetElementById("tbsDesc;" + (n + 1).ToString()) == null)
                {
                    if (webBrowser1.Document.GetElementById("tbsDesc;" + (n + 0).ToString()).GetAttribute("value").Length > 0)
                    {
                        AddRow(n + 1);
                    }
                }
            }
        }

        /// <summary>
        /// Switches the keyboard input language to the one the page passes in, but forces "en" when
        /// the token's language is Esh. Any failure, such as a malformed id, is logged and does not
        /// stop the form.
        /// </summary>
        public void On_Activate(String sId, String sName)
        {
            try
            {
                if (_Token.eLang == EldeTro.eLang_t.Esh)
                {
                    sName = "en";
                }
                EZMisc.CMisc.InputLang(sName);

                String[] sName0 = sId.Split(Convert.ToChar(";"));
                HtmlElement element;
                element = webBrowser1.Document.GetElementById(sName0[0] + ";" + (Convert.ToInt16(sName0[1]) + 1).ToString());
            }
            catch (Exception e)
            {
                EldeTro.CLogger.LogErr("RoomInfo.On_Activate", e);
            }
        }

        /// <summary>
        /// Row 0 already exists in the template, so only rows above 0 are created. The page script
        /// adds a container, and row 0's markup is copied into it with ";0" changed to ";i". For
        /// example, "tbcPrice;0" becomes "tbcPrice;3". All six fields are then filled and given a
        /// PrevValue.
        /// </summary>
        private void AddRow(int i)
        {
            HtmlElement Elem0;

            if (i > 0)
            {
                webBrowser1.Document.InvokeScript("AddRow", new object[] { i.ToString() });
                Elem0 = webBrowser1.Document.GetElementById("tdMain;" + i.ToString());

                HtmlElement Elem = webBrowser1.Document.GetElementById("tdMain;0");
                Elem0.InnerHtml = Elem.InnerHtml.Replace(";0", ";" + i.ToString());
            }

            String sDesc = "";
            String sHours = _mdb.Translate("Hours", _Token.eLang);
            String sMinutes = _mdb.Translate("Minutes", _Token.eLang);

            Elem0 = webBrowser1.Document.GetElementById("ddliMinutesInPrice;" + i.ToString());
            // Row markup copied from row 0 carries its options; they are cleared before the fill.
            webBrowser1.Document.InvokeScript("DdlClear", new object[] { Elem0.Id });
            // Steps in 15 minutes from 00:00 while the hour is below 13. Under one hour the
            // options are 0, 15, 30 and 45 minutes. Hours 1 to 3 list every quarter, such as
            // "1:15" for 75. From hour 4 on, only whole hours are listed, up to 12 hours, which is
            // 720.
            for (DateTime dtMinutes = Convert.ToDateTime("2001-01-01"); dtMinutes.Hour < 2 + 11; dtMinutes = dtMinutes.AddMinutes(15))
            {
                sDesc = "";
                if (dtMinutes.Hour == 0)
                {
                    sDesc = dtMinutes.Minute.ToString() + " " + sMinutes;
                }
                else if (dtMinutes.Minute == 0)
                {
                    sDesc = dtMinutes.Hour.ToString() + " " + sHours;
                }
                else if (dtMinutes.Hour < 4)
                {
                    sDesc = dtMinutes.Hour.ToString() + ":" + dtMinutes.Minute.ToString();
                }

                if (sDesc.Length > 0)
                {
                    webBrowser1.Document.InvokeScript("AddOption", new object[] { Elem0.Id, sDesc, (dtMinutes.Hour * 60 + dtMinutes.Minute).ToString() });
                }
            }
            Elem0.SetAttribute("value", "120");

            Elem0 = webBrowser1.Document.GetElementById("ddliMinutesExtraInterval;" + i.ToString());
            // Row markup copied from row 0 carries its options; they are cleared before the fill.
            webBrowser1.Document.InvokeScript("DdlClear", new object[] { Elem0.Id });

            int n;

            // The extra interval can be 5, 10, 15, 30 or 60 minutes.
            n = 5;
            sDesc = n.ToString() + " " + sMinutes;
            webBrowser1.Document.InvokeScript("AddOption", new object[] { Elem0.Id, sDesc, n.ToString() });

            n = 10;
            sDesc = n.ToString() + " " + sMinutes;
            webBrowser1.Document.InvokeScript("AddOption", new object[] { Elem0.Id, sDesc, n.ToString() });

            n = 15;
            sDesc = n.ToString() + " " + sMinutes;
            webBrowser1.Document.InvokeScript("AddOption", new object[] { Elem0.Id, sDesc, n.ToString() });

            n = 30;
            sDesc = n.ToString() + " " + sMinutes;
            webBrowser1.Document.InvokeScript("AddOption", new object[] { Elem0.Id, sDesc, n.ToString() });

            n = 60;
            sDesc = n.ToString() + " " + sMinutes;
            webBrowser1.Document.InvokeScript("AddOption", new object[] { Elem0.Id, sDesc, n.ToString() });

            Elem0.SetAttribute("value", "30");

            // Each field is set blank and PrevValue is set to what the element then reports. A new
            // row therefore compares as unchanged unless the user edits it.
            Elem0 = webBrowser1.Document.GetElementById("ddliMinutesInPrice;" + i.ToString());
            Elem0.SetAttribute("value", "");
            Elem0.SetAttribute("PrevValue", Elem0.GetAttribute("value"));

            Elem0 = webBrowser1.Document.GetElementById("tbcPrice;" + i.ToString());
            Elem0.SetAttribute("value", "");
            Elem0.SetAttribute("PrevValue", Elem0.GetAttribute("value"));

            Elem0 = webBrowser1.Document.GetElementById("tbcWeekendPrice;" + i.ToString());
            Elem0.SetAttribute("value", "");
            Elem0.SetAttribute("PrevValue", Elem0.GetAttribute("value"));

            Elem0 = webBrowser1.Document.GetElementById("ddliMinutesExtraInterval;" + i.ToString());
            Elem0.SetAttribute("value", "");
            Elem0.SetAttribute("PrevValue", Elem0.GetAttribute("value"));

            Elem0 = webBrowser1.Document.GetElementById("tbcPriceEachInterval;" + i.ToString());
            Elem0.SetAttribute("value", "");
            Elem0.SetAttribute("PrevValue", Elem0.GetAttribute("value"));

            Elem0 = webBrowser1.Document.GetElementById("tbcWeekendPriceEachInterval;" + i.ToString());
            Elem0.SetAttribute("value", "");
            Elem0.SetAttribute("PrevValue", Elem0.GetAttribute("value"));

        }

        private void eNew_Click(object sender, HtmlElementEventArgs e)
        {

        }

        private void e_LostFocus(object sender, HtmlElementEventArgs e)
        {
            OnBlur(((HtmlElement)sender).Id, "");
        }

        /// <summary>
        /// Cancels every key press except the digits 0 to 9 (codes 48–57) and Enter (13).
        /// </summary>
        private void e_KeyPress(object sender, HtmlElementEventArgs e)
        {
            String value = ((HtmlElement)sender).GetAttribute("value");
            if (e.KeyPressedCode < 48 || e.KeyPressedCode > 57)
            {
                if (e.KeyPressedCode != 13)
                {
                    e.ReturnValue = false;
                }
            }
        }

        private void DynamicDuration_PriceList_Shown(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Stores the size and position under "&lt;form name&gt;Size" in the order the Load handler
        /// reads back: width, height, left, top.
        /// </summary>
        private void DynamicDuration_PriceList_ResizeEnd(object sender, EventArgs e)
        {
            _mdb.SetParam(this.Name + "Size", this.Width.ToString() + "," + this.Height.ToString() + "," + this.Left.ToString() + "," + this.Top.ToString());
        }
    }
}
