/*
 * Shows and edits a room's meal plan in a dialog whose interface is an HTML page in a WebBrowser,
 * with the form itself exposed to the page's script. On load the form restores its saved size and
 * position and loads an empty page template. Once the page has loaded, LoadGui turns Plan into XML
 * (meal headers plus one entry per day) and renders it through MealsPlan.xsl into the page. Page
 * buttons then call bt_Click, which on update reads the checkboxes back into a bitmask per plan
 * line. Plan must be assigned before the form is shown, since LoadGui and bt_Click both read it.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Xsl;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace GarbeZa.Forms
{
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    [ComVisible(true)]
    public partial class RoomMealPlan : Form
    {
        #region Private Members
        private EZMisc.CInfoToken _Token;
        private EZdb.CMdb _mdb;
        private EldeTro.BCDBInterface _DBInterface;

        private EldeTro.CMealsPlan _MealsPlan;
        private GalvaRix.CMealsTypes _MealsTyps;
        private GalvaRix.CMealsCodes _MealsCodes;
        private GalvaRix.CSpecialBoards SpecialBoards;
        #endregion Private Members

        #region Public Members
        /// <summary>
        /// Source of every value shown and the target of btUpdate: Meals.lstMealsHeader gives the
        /// columns, aDays the rows, ThePlan.lst the lines that receive the results.
        /// </summary>
        public GalvaRix.RoomsBoard.MealsPlan Plan { get; set; }
        #endregion
        /// <summary>
        /// The constructor only stores the token and database; all page building waits for Load and
        /// DocumentCompleted.
        /// </summary>
        public RoomMealPlan(EZMisc.CInfoToken a_Token, EZdb.CMdb a_mdb)
        {
            InitializeComponent();
            _Token = a_Token;
            _mdb = a_mdb;
            _DBInterface = new EZdb.CDBInterface(_mdb);
        }

        public EldeTro.CMealsPlan MealsPlan
        {
            get { return _MealsPlan; }
            set { _MealsPlan = value; }
        }

        /// <summary>
        /// Size is kept as "Width,Height,Left,Top" under Name + "Size", so a stored
        /// "600,450,100,80" gives Width 600 and Height 450. Any missing or malformed value throws
        /// inside the try, and the designer size stays.
        /// </summary>
        private void RoomMealPlan_Load(object sender, EventArgs e)
        {
            // Page script can reach this object's public methods only through window.external,
            // which is why the form is ComVisible.
            webBrowser1.ObjectForScripting = this;
            #region Inits
            try
            {
                string[] asSizes = _mdb.GetParam(Name + "Size").Split(Convert.ToChar(","));
                Height = Convert.ToInt32(asSizes[1]);
                Width = Convert.ToInt32(asSizes[0]);
                Left = Convert.ToInt32(asSizes[2]);
                Top = Convert.ToInt32(asSizes[3]);
            }
            catch { }
            if (_Token.eLang != EldeTro.eLang_t.Esh)
            {
                Text = _mdb.Translate("Customer Details", _Token.eLang);
            }
            string sBody=null;
            sBody = CalvoNix.CWasMisc.InnerHTML("EmptyPage.htm", _mdb, _Token, _Token.eLang);

            // The handler names in the template are rewritten to window.external.* so the page's
            // clicks, blurs and dropdown changes call the public methods of this form.
            sBody = sBody.Replace("bt_Click(", "window.external.bt_Click(");
            sBody = sBody.Replace("On_Activate", "window.external.On_Activate");
            sBody = sBody.Replace("OnBlur(", "window.external.OnBlur(");
            sBody = sBody.Replace("ddl_Change(this.id)", "window.external.ddl_Change(this.id)");
            sBody = sBody.Replace("Images/", _Token.sImagesDir);
            sBody = sBody.Replace("Css\\", _Token.sCssDir);
            // Non-Hebrew languages use a stylesheet named by language number, e.g. iLang 3 gives
            // "Hotel_3.css".
            sBody = sBody.Replace("Default.css", _Token.eLang == EldeTro.eLang_t.Heb?"Hotel.css":"Hotel_"+ _Token.iLang.ToString()+".css");
            webBrowser1.DocumentText = sBody;
            // LoadGui needs the page's "Content" element, so it runs only after the document has
            // been parsed.
            webBrowser1.DocumentCompleted += WebBrowser1_DocumentCompleted;

            #endregion
        }

        private void WebBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            LoadGui();
        }
        /// <summary>
        /// Builds root/MealsList/Meals for each meal header (description, index, code) and one
        /// root/Day per day (date, weekday name, index, plus a Meal flag per meal). It then
        /// transforms this with MealsPlan.xsl and puts the HTML into the page's Content element.
        /// </summary>
        private void LoadGui()
        {
            #region XML

            const string strMealHeader = "MealsList";
            XmlDocument xmlAll = new XmlDocument(); //document for all elements


            XmlDeclaration xdecl = xmlAll.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement root = xmlAll.CreateElement("root");

            xmlAll.InsertBefore(xdecl, xmlAll.DocumentElement);
            xmlAll.AppendChild(root);
            XmlElement root_Meals = xmlAll.CreateElement(strMealHeader);
            root.AppendChild(root_Meals);

            XmlElement eMealHeader;
            XmlElement eDay;
            XmlElement eMeals;
            XmlElement eMeal;
            XmlText eText;
            #region Meal Trio XML
            for (int i = 0; i < Plan.Meals.lstMealsHeader.Count; i++)
            {
                eMeals = xmlAll.CreateElement("Meals");
                root_Meals.AppendChild(eMeals);
                eMeal = xmlAll.CreateElement("Meal");
                eText = xmlAll.CreateTextNode(Plan.Meals.lstMealsHeader[i].sDesc);
                eMeal.AppendChild(eText);
                eMeals.AppendChild(eMeal);

                eMeal = xmlAll.CreateElement("iMealIndex");
                eText = xmlAll.CreateTextNode(i.ToString());
                eMeal.AppendChild(eText);
                eMeals.AppendChild(eMeal);


                GalvaRix.CMealHeader CMealHead = Plan.Meals.lstMealsHeader[i];
                int iMealCode;
                // Types below 4 serve directly as the meal code. Higher types are looked up by the
                // plan's item id and the header's extra id.
                if(CMealHead.iExtraType<4)
                {
                    iMealCode = CMealHead.iExtraType;
                }
                else
                {
                    iMealCode = Plan.MealsCodes.iMealCode(Plan.ThePlan.iItemId, CMealHead.iExtraId);
                }

                // The iMealCode written here is the exponent bt_Click later uses to build the
                // iMeals bitmask.
                eMeal = xmlAll.CreateElement("iMealCode");
                eText = xmlAll.CreateTextNode( iMealCode.ToString());
                eMeal.AppendChild(eText);
                eMeals.AppendChild(eMeal);

            }
            #endregion Meal Trio XML

            #region Day Trio XML
            // Day i is dtStart plus i days, so a plan starting on a Monday shows day 2 as that
            // Wednesday with its translated weekday name.
            for (int i = 0; i < Plan.aDays.Length; i++)
            {
                GalvaRix.CDinningRoomRpt2_Line oLine;
                oLine = (GalvaRix.CDinningRoomRpt2_Line)Plan.aDays.GetValue(i);
                eDay = xmlAll.CreateElement("Day");
                root.AppendChild(eDay);
                eMeal = xmlAll.CreateElement("dtDate");
                eText = xmlAll.CreateTextNode(Plan.ThePlan.dtStart.AddDays(i).ToShortDateString());
                eMeal.AppendChild(eText);
                eDay.AppendChild(eMeal);

                eMeal = xmlAll.CreateElement("sDayWeek");
                eText = xmlAll.CreateTextNode(EldeTro.CMisc.sDayOfWeek((int)Plan.ThePlan.dtStart.AddDays(i).DayOfWeek, _Token.eLang));
                eMeal.AppendChild(eText);
                eDay.AppendChild(eMeal);

                eMeal = xmlAll.CreateElement("iIndex");
                eText = xmlAll.CreateTextNode(i.ToString());
                eMeal.AppendChild(eText);
                eDay.AppendChild(eMeal);


                // Each meal of the day is written with its position k as iMealIndex, the numbering
                // the header entries use. bValue is "1" when the meal has at least one adult.
                for (int k = 0; k < oLine.aaMeals.Count; k++)
                {
                    eMeals = xmlAll.CreateElement("Meal");
                    eDay.AppendChild(eMeals);

                    eMeal = xmlAll.CreateElement("bValue");
                    eText = xmlAll.CreateTextNode(oLine.aaMeals[k].iAdults > 0 ?  "1" : "0");
                    eMeal.AppendChild(eText);
                    eMeals.AppendChild(eMeal);


                    eMeal = xmlAll.CreateElement("iMealIndex");
                    eText = xmlAll.CreateTextNode(k.ToString());
                    eMeal.AppendChild(eText);
                    eMeals.AppendChild(eMeal);

                }
            }


            #endregion Day Trio XML
            #endregion XML

            string sXml = xmlAll.OuterXml;
            StringWriter stringWriter = new StringWriter(new StringBuilder());
            StringWriter stringWriter1 = new StringWriter(new StringBuilder());
            XmlDataDocument xmlDoc = new XmlDataDocument();
            xmlDoc.LoadXml(sXml);


            // A failing stylesheet load or transform is logged with the full XML and leaves the
            // output empty, so Content is then set to an empty string. Errors in the outer block
            // are ignored.
            try
            {
                XslCompiledTransform xslTransform = new XslCompiledTransform();
                try
                {
                    xslTransform.Load(CalvoNix.XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "MealsPlan.xsl"));
                    xslTransform.Transform(xmlAll, null, stringWriter);
                }
                catch (Exception ex)
                {
                    EldeTro.CLogger.LogErr("MealsPlan: sXml=" + sXml, ex);
                }

                StringBuilder sb = new StringBuilder();
                // sb now refers to the writer's own buffer, so the replacements below work on the
                // transform output itself.
                sb = stringWriter.GetStringBuilder();
                sb.Replace("Images/", _Token.sImagesDir);
                sb.Replace("bt_Click", "window.external.bt_Click");

                string sHtmlTxt = sb.ToString();
                webBrowser1.Document.GetElementById("Content").InnerHtml = sHtmlTxt;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// sId is a ';'-separated string whose first part names the action. chkMeal ids carry the
        /// day and meal indexes after it, e.g. "chkMeal;2;1".
        /// </summary>
        public void bt_Click(string sId)
        {
            string[] sAtt = sId.Split(Convert.ToChar(";"));
            switch (sAtt[0])
            {
                case "btCancel":
                    {
                        DialogResult = System.Windows.Forms.DialogResult.Cancel;
                    }
                    break;
                case "btUpdate":
                    {
                        // For each plan line i, every checked box chkMeal;i;k adds 2 to the power
                        // of that column's iMealCode. With codes 0 and 2 checked the line gets 1 +
                        // 4 = 5, and with none checked it gets 0.
                        for (int i = 0; i < Plan.ThePlan.lst.Count; i++)
                        {
                            int iMeals = 0,iMealCode=0;
                            webBrowser1.Document.GetElementById("dtDate;"+i.ToString());
                            for(int k=0;k < Plan.Meals.lstMealsHeader.Count;k++)
                            {
                                // The checked attribute is compared with "True", the text of
                                // true.ToString().
                                if(webBrowser1.Document.GetElementById("chkMeal;" + i.ToString()+";"+k.ToString()).GetAttribute("checked") == true.ToString())
                                {
                                    iMealCode = Convert.ToInt32(webBrowser1.Document.GetElementById("MealHeader;" + k.ToString()).GetAttribute("iMealCode"));
                                    iMeals += Convert.ToInt32(Math.Pow(2,iMealCode));
                                }
                            }

                            ((EldeTro.CMealPlanLine)Plan.ThePlan.lst[i]).iMeals = iMeals;



                        }

                        DialogResult = System.Windows.Forms.DialogResult.OK;
                    }
                    break;
                // Marks the day's dtDate element with bNeedUpdate; non-numeric indexes throw here.
                case "chkMeal":
                    {
                        int iDate = 0,iMeal;
                        string sDate;
                        sDate = sAtt[1]; iDate = Convert.ToInt32(sAtt[1]);
                        iMeal = Convert.ToInt32(sAtt[2]);

                        webBrowser1.Document.GetElementById("dtDate;" + iDate.ToString()).SetAttribute("bNeedUpdate", true.ToString());
                        break;
                    }
                default: break;
            }
        }

        /// <summary>
        /// Saves the size and position in the format Load reads back.
        /// </summary>
        private void RoomMealPlan_ResizeEnd(object sender, EventArgs e)
        {
            _mdb.SetParam(Name + "Size",
                Width.ToString() + "," + Height.ToString() + "," + Left.ToString() + "," + Top.ToString()
                );
        }
    }
}
