/*
 * Builds, per category, the lists of clients who should receive an SMS greeting or activity
 * reminder today, and records afterwards that the SMS was sent. iPrepare_SMSList fills one shared
 * SQL template with dates and day offsets. For each enabled category it takes one '~'-separated
 * segment and runs it through dsSMS_to_Send and dsGetClientsForGreetings, which look up client
 * details and pick a cell number that CSMS.CheckCellNo accepts. iCheckSendMailSms reads the Items
 * row to decide whether a category is switched on. After sending, the bUpdateSMSSent overloads and
 * bUpdateSMSSent_Package_ActvityReminder set sent flags or dates in Orders, Clients or Activities.
 */
namespace MidaLia
{
    using EldeTro;
    using EZdb;
    using EZMisc;
    using GarbeZa;
    using System;
    using System.Collections;
    using System.Data;

    public static partial class CLocalMdb
    {

        /// <summary>
        /// Get all greetings which to be sent today. There are 7 categories greeting and one more category of activity reminder
        /// </summary>
        /// <param name="_mdb">database to query</param>
        /// <param name="_Token"> list that identifies user n item</param>
        /// <param name="iItemId">to get server date time holida and weekends</param>
        /// <param name="eSendSmsEMailType">if test we want to send only w (_Welcome.aspx) for sample (eSendSmsEMailType_t.WelcomeOnly) </param>
        /// <param name="iTestOrderId">send to specific client if have value</param>
        /// <returns>8 datasets or null</returns>
        public static ArrayList iPrepare_SMSList(CMdb _mdb, CInfoToken _Token, bool bHeadOffice, short iItemId, eSendSmsEMailType_t eSendSmsEMailType, int iTestOrderId = 0)
        {
            // Declared outside the try so the catch block can log the SQL as it stood when the
            // failure happened.
            string sSQL = "";
            // The time is read once, so every date placeholder and every category uses the same
            // moment.
            DateTime _now = dt.Now();
            int h = 0;
            int iPackageReminderId = 0;

            bool bRun = true;
            int type = 0;
            eMailType_t eMailType;

            // The result list gets one slot per category index, 0 to 7; a slot stays null when
            // that category is skipped or not queried.
            ArrayList dsALL = new ArrayList();
            try
            {
                DataSet Agents = null;
                short iAgentsItemId = 0;
                // The named template is fetched once. The placeholders that don't depend on the
                // category are filled here, before the loop; the per-category day offsets are
                // filled inside it.
                sSQL = _mdb.SQLQuery("ClientSMSList");
                sSQL = sSQL.Replace("@bHeadOffice", bHeadOffice ? "1" : "0");
                // @dtDate gets only the day, while @dtStartAct also keeps hours and minutes
                // ("yyyy-MM-dd HH:mm", e.g. a run at 14:05 puts 14:05 in the string).
                sSQL = sSQL.Replace("@dtDate", _now.ToString("yyyy-MM-dd"));
                sSQL = sSQL.Replace("@iItemId", iItemId.ToString());
                sSQL = sSQL.Replace("@dtStartAct", _now.ToString("yyyy-MM-dd HH:mm"));
                // Each pass handles the category whose index equals type, from 0 up to 7.
                while (bRun && type<8)
                {
                    // The slot is added before any work, so dsALL[type] at the end of the pass is
                    // a valid index and skipped categories keep their position as null.
                    dsALL.Add(null);

                    // Filters out the combinations that are excluded: in ActivityOnly mode every
                    // index but 7, and in All_But_Activity mode index 7.
                    if (!(eSendSmsEMailType == eSendSmsEMailType_t.ActivityOnly && type != 7 ||
                        (eSendSmsEMailType == eSendSmsEMailType_t.All_But_Activity && type == 7)))
                    {
                        // Lists the modes and indexes to process. WelcomeOnly runs only index 0
                        // and ByeByeOnly only index 1. A mode not named here processes nothing, so
                        // all eight slots stay null.
                        if (eSendSmsEMailType == eSendSmsEMailType_t.All ||
                            (eSendSmsEMailType == eSendSmsEMailType_t.ActivityOnly && type == 7)||
                            (eSendSmsEMailType == eSendSmsEMailType_t.All_But_Activity && type != 7)||
                            (eSendSmsEMailType == eSendSmsEMailType_t.WelcomeOnly && type == 0) ||
                            (eSendSmsEMailType == eSendSmsEMailType_t.ByeByeOnly  && type == 1))
                        {

                            // The loop index is cast straight to the category enum, so the enum
                            // order must match the template's segment order.
                            eMailType = (eMailType_t)type;
                            // iHow is 0 when the category is off, 2 for mail only, 11 for SMS only
                            // and 12 for both, so only 11 and 12 continue to the SMS query.
                            int iHow = iCheckSendMailSms(_mdb, iItemId, eMailType);
                            // A test order forces the category through even when the Items row has
                            // it switched off.
                            if (iTestOrderId > 0)
                                iHow = 11;
                            if (iHow == 11 || iHow == 12)
                            {
                                int iDaysTerm;
                                try
                                {
                                    // A parameter that is missing or not numeric throws and is
                                    // caught below, which makes it 0 and triggers the default.
                                    iDaysTerm = Convert.ToInt32(_mdb.GetParam(iItemId, "iDaysBeforeTerm_" + type));
                                }
                                catch { iDaysTerm = 0; }
                                // Zero means "use the default": 1 day for index 1 and 5 days for
                                // every other index. For example, index 2 with no
                                // iDaysBeforeTerm_2 parameter gets 5.
                                if (iDaysTerm == 0)
                                {
                                    iDaysTerm = type == 1 ? 1 : 5;
                                }
                                if (iDaysTerm == 0)
                                {
                                    iDaysTerm = type == 1 ? 1 : 5;
                                }
                                int iSMSDaysTerm;
                                try
                                {
                                    // The SMS-specific offset has its own parameter and falls back
                                    // to the same 1-or-5 default.
                                    iSMSDaysTerm = Convert.ToInt32(_mdb.GetParam(iItemId, "iDaysBeforeTermSMS_" + type));
                                }
                                catch { iSMSDaysTerm = 0; }
                                if (iSMSDaysTerm == 0)
                                {
                                    iSMSDaysTerm = type == 1 ? 1 : 5;
                                }
                                // Only index 0 has the separate _Esh offsets. Each one falls back
                                // to the general value just computed for index 0.
                                if (type == 0)
                                {
                                    int iDaysTermEsh;
                                    try
                                    {
                                        iDaysTermEsh = Convert.ToInt32(_mdb.GetParam(iItemId, "iDaysBeforeTerm_" + type + "_Esh"));
                                    }
                                    catch { iDaysTermEsh = 0; }
                                    if (iDaysTermEsh == 0)
                                        iDaysTermEsh = iDaysTerm;

                                    int iSMSDaysTermEsh;
                                    try
                                    {
                                        iSMSDaysTermEsh = Convert.ToInt32(_mdb.GetParam(iItemId, "iDaysBeforeTermSMS_" + type + "_Esh"));
                                    }
                                    catch { iSMSDaysTermEsh = 0; }
                                    if (iSMSDaysTermEsh == 0)
                                        iSMSDaysTermEsh = iSMSDaysTerm;

                                    // These must be replaced before the plain ones on the next
                                    // lines. "@iDaysTerm_0" is a prefix of "@iDaysTerm_0_Esh", so
                                    // replacing it first would leave "5_Esh" in the SQL.
                                    sSQL = sSQL.Replace("@iDaysTerm_" + type + "_Esh", iDaysTermEsh.ToString());
                                    sSQL = sSQL.Replace("@iSMSDaysTerm_" + type + "_Esh", iSMSDaysTermEsh.ToString());
                                }

                                // sSQL is changed in place, so the values filled for earlier
                                // categories remain in the string seen by later passes.
                                sSQL = sSQL.Replace("@iDaysTerm_" + type, iDaysTerm.ToString());
                                sSQL = sSQL.Replace("@iSMSDaysTerm_" + type, iSMSDaysTerm.ToString());

                                string aSQL;

                                // The whole template is split again on each pass. Segment type+1
                                // holds the query for category type; for example, index 2 uses
                                // s[3], and segment 0 is not used here. A template with too few
                                // segments throws here, and the outer catch then turns the whole
                                // result into null.
                                string[] s = sSQL.Split(Convert.ToChar("~"));
                                iPackageReminderId = type;
                                iPackageReminderId++;
                                // Only indexes 0, 1, 2, 6 and 7 are queried. Indexes 3, 4 and 5
                                // keep their null slot even when they are switched on.
                                if (type == 0 || type == 1 || type == 2 || type == 6 || type == 7)
                                {
                                    // The placeholders are matched with their trailing space,
                                    // which is removed together with them. A placeholder written
                                    // without that space is left in the SQL unchanged.
                                    s[iPackageReminderId] = s[iPackageReminderId].Replace("@bUseMail ", "0");
                                    s[iPackageReminderId] = s[iPackageReminderId].Replace("@bUseSMS ", "1");

                                    // The segment is copied, so the test-order rewrite changes
                                    // only the SQL run for this category.
                                    aSQL = s[iPackageReminderId];
                                    if (iTestOrderId > 0)
                                    {//need to send to specific client
                                        // Narrows the query to the single test order; see
                                        // ChangeSqlToOrderId for the text it requires.
                                        ChangeSqlToOrderId(ref aSQL, eMailType, iItemId, iTestOrderId);
                                    }
                                    // When the query fails, this returns null. The next access to
                                    // ds.Tables then throws, and the whole list becomes null.
                                    DataSet ds = dsSMS_to_Send(_mdb, _Token, iItemId, aSQL, eMailType);

                                    // iPackageReminderId is type+1, so this block runs for indexes
                                    // 0 and 1 only.
                                    if (iPackageReminderId == 1 || iPackageReminderId == 2)
                                    {
                                        //if this is a package, than we don't want webservice reminder
                                        // since we can't change webservice to send package ids instead of courses
                                        foreach (DataRow r in ds.Tables[0].Rows)
                                        {
                                            // Each result row must carry iParentItemId and
                                            // iAgentId, or the conversion throws and the outer
                                            // catch discards the whole list.
                                            short iParentItemId = Convert.ToInt16(r["iParentItemId"]);
                                            int iAgentId = Convert.ToInt32(r["iAgentId"]);
                                            // The Agents table is read once per parent item and
                                            // reused for later rows and categories.
                                            if (Agents == null || iAgentsItemId != iParentItemId)
                                            {
                                                Agents = _mdb.ds(string.Format("SELECT iAgentId, iItemId, iAgentType FROM Agents WHERE iItemId = {0}", iParentItemId));
                                                iAgentsItemId = iParentItemId;
                                            }
                                            // If the Agents query returns null, the loop over the
                                            // remaining result rows stops and those rows are kept.
                                            if (Agents == null) break;
                                            foreach (DataRow rr in Agents.Tables[0].Rows)
                                            {
                                                // A row is removed when its agent, under the same
                                                // parent item, has agent type 16.
                                                if (Convert.ToInt32(rr["iAgentId"]) == iAgentId &&
                                                    Convert.ToInt32(rr["iItemId"]) == iParentItemId &&
                                                    rr["iAgentType"] != DBNull.Value && Convert.ToInt16(rr["iAgentType"]) == 16)
                                                {
                                                    // Delete only marks the row; AcceptChanges below
                                                    // removes the marked rows from the table.
                                                    r.Delete();
                                                }
                                            }
                                        }
                                        // After this call the deleted rows are gone, so the count
                                        // and the stored DataSet hold only the rows that remain.
                                        ds.AcceptChanges();
                                    }
                                    int iCount = ds.Tables[0].Rows.Count;
                                    // Stored in the slot that matches the category index, which
                                    // the caller reads back by position.
                                    dsALL[type] = ds;
                                    bRun = h >= 0;
                                }//if selected send category
                            }
                        }
                    }
                    type++;
                }//while
            }
            catch (Exception exc)
            {
                // Any failure in any category is logged with the current SQL and makes the whole
                // result null, not a partial list.
                CLogger.LogErr("bCreateSMSList " + sSQL, exc);
                dsALL = null;
            }
            return dsALL;
        }

        /// <summary>
        /// Rewrites a category query so it selects one order. The SQL must contain the marker words
        /// in the expected order: if IndexOf returns -1, Substring throws and the caller's catch
        /// discards the whole list.
        /// </summary>
        private static void ChangeSqlToOrderId(ref string a_sSQL, eMailType_t eCategory, short iItemId, int iOrderId)
        {
            int i, j;
            string sSQL = a_sSQL, s;
            switch (eCategory)
            {
                case eMailType_t.Welcome:
                case eMailType_t.ByeBye:
                    // Everything from the first WHERE up to the first UNION is replaced with the
                    // order filter. For example, "... WHERE x UNION SELECT ... WHERE y" with item
                    // 3 and order 42 becomes "... WHERE O.iItemId = 3 and O.iOrderId = 42 and
                    // O.iLineType = 0 UNION SELECT ... WHERE y".
                    i = sSQL.IndexOf("WHERE");
                    j = sSQL.IndexOf("UNION");
                    s = string.Format(" WHERE O.iItemId = {0} and O.iOrderId = {1} and O.iLineType = 0 ", iItemId, iOrderId);
                    sSQL = sSQL.Substring(0, i) + s + sSQL.Substring(j);

                    //last we are taking different activity to send from different category, so we need to change the end of the sql also
                    i = sSQL.LastIndexOf("WHERE");
                    // From the last WHERE, the rest of the string is cut off and replaced with the
                    // same filter, so any text after that WHERE is dropped.
                    sSQL = sSQL.Substring(0, i) + s;
                    break;
                case eMailType_t.ActvityReminder:
                    // For activity reminders the filter replaces the text from the first WHERE up
                    // to the first GROUP BY, so the grouping clause is kept.
                    i = sSQL.IndexOf("WHERE");
                    j = sSQL.IndexOf("GROUP BY");
                    s = string.Format(" WHERE O.iItemId = {0} and O.iOrderId = {1} and O.iLineType = 0 ", iItemId, iOrderId);
                    sSQL = sSQL.Substring(0, i) + s + sSQL.Substring(j);
                    //last we are taking activity for packages, so we need to change the end of the sql also
                    i = sSQL.LastIndexOf("WHERE");
                    // The second filter goes between the last WHERE and the last GROUP BY.
                    // LastIndexOf is computed after the first rewrite, so it sees the shifted
                    // positions.
                    j = sSQL.LastIndexOf("GROUP BY");
                    sSQL = sSQL.Substring(0, i) + s + sSQL.Substring(j);
                    break;
                default:
                    // Any other category gets "1=2" added to every WHERE, so its query returns no
                    // rows in test mode.
                    sSQL = sSQL.Replace("WHERE", "WHERE 1=2 AND ");
                    break;

            }
            // Written back through the ref parameter; the caller's string is replaced, not edited.
            a_sSQL = sSQL;
        }

        public static bool bUpdateSMSSent(CMdb _mdb, short iItemId, DataSet dsSMS,
            eMailType_t eCategory)
        {
            // DefaultView shows the current rows, so rows deleted but not yet accepted are not
            // marked as sent.
            return bUpdateSMSSent(_mdb, iItemId, dsSMS.Tables[0].DefaultView, eCategory);
        }

        /// <summary>
        /// Runs one UPDATE per row in the view, choosing the table and column by category.
        /// </summary>
        public static bool bUpdateSMSSent(CMdb _mdb, short iItemId, DataView dvSMS,
            eMailType_t eCategory)
        {
            string sSQL = "";
            bool bRes = false;
            int id = 0;
            short i;
            for (i = 0; i < dvSMS.Count; i++)
            {
                switch (eCategory)
                {
                    case eMailType_t.Welcome:
                        // The iItemId parameter is overwritten with each row's own item id, so the
                        // value passed in is not used in these statements.
                        iItemId = Convert.ToInt16(dvSMS[i]["iItemId"].ToString());
                        id = Convert.ToInt32(dvSMS[i]["iOrderID"].ToString());
                        sSQL = "UPDATE Orders SET bWelcomeSMS = 1 WHERE iItemId = " + iItemId + " and iLineType = 0 and iOrderId = " + id;
                        break;
                    case eMailType_t.ByeBye:
                        iItemId = Convert.ToInt16(dvSMS[i]["iItemId"].ToString());
                        id = Convert.ToInt32(dvSMS[i]["iOrderID"].ToString());
                        sSQL = "UPDATE Orders SET bByeByeSMS = 1 WHERE iItemId = " + iItemId + " and iLineType = 0 and iOrderId = " + id;
                        break;
                    case eMailType_t.BirthDay:
                        iItemId = Convert.ToInt16(dvSMS[i]["iItemId"].ToString());
                        id = Convert.ToInt32(dvSMS[i]["iClientId"].ToString());
                        // The birthday SMS is recorded as today's date rather than as a flag.
                        sSQL = "UPDATE Clients SET dtBirthSMS = '" + dt.Now().ToString("yyyy-MM-dd") + "' WHERE iItemId = " + iItemId + " and iClientId = " + id;
                        break;
                    case eMailType_t.Marriage:
                        iItemId = Convert.ToInt16(dvSMS[i]["iItemId"].ToString());
                        id = Convert.ToInt32(dvSMS[i]["iClientId"].ToString());
                        sSQL = "UPDATE Clients SET dtMarriageSMS = '" + dt.Now().ToString("yyyy-MM-dd") + "' WHERE iItemId = " + iItemId + " and iClientId = " + id;
                        break;
                    case eMailType_t.ActvityReminder:
                        iItemId = Convert.ToInt16(dvSMS[i]["iItemId"]);
                        int iAddsLineId = Convert.ToInt32(dvSMS[i]["iAddsLineId"]);
                        short iIndex = Convert.ToInt16(dvSMS[i]["iIndex"]);
                        short iMaxIndex = Convert.ToInt16(dvSMS[i]["iMaxIndex"]);
                        // Marks the whole index range, both ends included. For example, iIndex 2
                        // and iMaxIndex 4 mark activities 2, 3 and 4 of that line.
                        sSQL = string.Format("UPDATE Activities SET bSMS = 1 WHERE iItemId = {0} and iAddsLineId = {1} and iIndex >= {2} and iIndex <= {3}",
                            iItemId, iAddsLineId, iIndex, iMaxIndex);
                        break;
                }
                // bRes is overwritten on every row, so the return value reflects only the last
                // UPDATE.
                bRes = _mdb.ExecuteSQL(sSQL);
            }
            // An empty view returns false, because no UPDATE ran.
            return bRes;
        }

        public static bool bUpdateSMSSent_Package_ActvityReminder(CMdb _mdb, short iItemId, int iPackageParentLineId, eMailType_t eCategory)
        {
            string sSQL = "";
            bool bRes = true;
            try
            {
                // Only child lines of the package with iLineStatus = 1 are included.
                sSQL = string.Format("select iLineId from Adds where iItemId = {0} and iPackageParentLineId = {1} and iLineStatus = 1",iItemId, iPackageParentLineId);
                DataSet dsLines = _mdb.ds(sSQL);
                foreach(DataRow dr in dsLines.Tables[0].Rows)
                {
                    int iLineId = Convert.ToInt32(dr["iLineId"]);
                    // Unlike the single-line update, this marks every activity of the line, with
                    // no index range.
                    sSQL = string.Format("UPDATE Activities SET bSMS = 1 WHERE iItemId = {0} and iAddsLineId = {1}", iItemId, iLineId);
                    bRes = _mdb.ExecuteSQL(sSQL);
                }
            }
            catch { }
            return bRes;
        }

        /// <summary>
        /// Depend on the env and the sql (last field is "iSMSCREDIT" if the sms is on test sql) bring back the sql result to be sent by sms 
        /// </summary>
        public static DataSet dsSMS_to_Send(CMdb _mdb, CInfoToken _Token, short iItemId, string sSQL, eMailType_t eCategory)
        {

            // Calls the string overload with mail off and SMS on, so only the SMS fields of each
            // row are filled.
            return dsGetClientsForGreetings(_mdb, (int)iItemId, eCategory, sSQL, false, true);
        }

        public static int iCheckSendMailSms(CMdb _mdb, short iItemId, eMailType_t eCategory)
        {
            int iRes = 0;
            string sSQL = "";
            bool bMail = false, bSms = false;
            // The column names are built from the category number; for example, category 3 reads
            // bGreet_3 and bGreetSMS_3 from the item's row.
            sSQL = string.Format("SELECT bGreet_" + (int)eCategory + " as bMail, bGreetSMS_" + (int)eCategory + " as bSMS FROM Items WHERE iItemId = {0}", iItemId);
            DataSet ds = _mdb.ds(sSQL);
            // A missing row, a null value or a failed query makes the conversion throw; the catch
            // then leaves the flag false.
            try
            {
                bMail = Convert.ToBoolean(ds.Tables[0].Rows[0][0]);
            }
            catch { }
            try
            {
                bSms = Convert.ToBoolean(ds.Tables[0].Rows[0][1]);
            }
            catch { }
            // Encodes both flags in one number: 1 plus 1 for mail plus 10 for SMS. So mail only
            // gives 2, SMS only gives 11, both give 12, and neither gives 0.
            if (bMail || bSms)
            {
                iRes = 1;
                if (bMail)
                {
                    iRes++;
                }
                if (bSms)
                {
                    iRes += 10;
                }
            }
            return iRes;
        }

        public static string sGetCallBack(CMdb mdb, short iItemId)
        {
            // Wraps the database in a CDBInterface and returns the callback value that CItem
            // provides for the item.
            return CItem.sGetCallBack(new CDBInterface(mdb), iItemId);
        }

        /// <summary>
        /// Fills the address fields of the given DataSet in place and returns the same instance.
        /// Rows are updated one by one according to the category; categories not handled here are
        /// returned unchanged.
        /// </summary>
        public static DataSet dsGetClientsForGreetings(CMdb _mdb, int iParentItemId, eMailType_t eCategory, DataSet a_ds, bool bMails, bool bSms)
        {
            DataSet ds = a_ds;
            DataSet dsClient = null;
            int i, iId;
            string sSQL = "", s, sTel;

            CSMS _checkCell = null;
            switch (eCategory)
            {
                case eMailType_t.Welcome:
                    for (i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        try
                        {
                            // A missing or non-numeric client id becomes 0, which the check below
                            // treats as "no client".
                            iId = Convert.ToInt32(ds.Tables[0].Rows[i]["iClientId"].ToString());
                        }
                        catch { iId = 0; }
                        // Looks the client up only among active, non-blacklisted clients who
                        // accept newsletters. A phone stored as '0' comes back as an empty string,
                        // so CheckCellNo sees it as blank.
                        sSQL = string.Format("SELECT iClientId, sFullName, iLang, sEmailAdd," +
                            "case sTel1 when '0' then '' else sTel1 end as sTel1, " +
                            "case sTel2 when '0' then '' else sTel2 end as sTel2 " +
                            "FROM Clients WHERE iItemId = {0} AND iClientId = {1} " +
                            "AND bActive = 1 AND bBlackList = 0 AND bNoNewsLetter = 0",
                            iParentItemId, iId);
                        dsClient = _mdb.ds(sSQL);
                        // When no qualifying client is found, the row keeps whatever the original
                        // query returned.
                        if (iId > 0 && dsClient != null && dsClient.Tables.Count > 0 && dsClient.Tables[0].Rows.Count > 0)
                        {
                            // Name and language are copied for every matched client, whether or
                            // not a mail or SMS is chosen.
                            ds.Tables[0].Rows[i]["sFullName"] = dsClient.Tables[0].Rows[0]["sFullName"];
                            ds.Tables[0].Rows[i]["iLang"] = dsClient.Tables[0].Rows[0]["iLang"];
                            if (bMails)
                            {
                                s = dsClient.Tables[0].Rows[0]["sEmailAdd"].ToString();
                                if (s == null) s = "";
                                s = s.Trim();
                                // sTel is reused here to hold the row's welcome-mail flag as a
                                // string; only "1" enables the mail.
                                sTel = ds.Tables[0].Rows[i]["bWelcomeMail"].ToString();
                                if (s.Length > 0 && sTel == "1")
                                {
                                    ds.Tables[0].Rows[i]["sEmailAdd"] = dsClient.Tables[0].Rows[0]["sEmailAdd"].ToString();
                                    ds.Tables[0].Rows[i]["bShowMail"] = 1;
                                }
                            }
                            sTel = ds.Tables[0].Rows[i]["bWelcomeSMS"].ToString();
                            // SMS needs both the caller's bSms and the row's own welcome-SMS flag
                            // equal to "1".
                            if (bSms && sTel == "1")
                            {
                                // A single CSMS instance is created on first need and reused for
                                // the remaining rows of this call.
                                if (_checkCell == null)
                                {
                                    _checkCell = new CSMS();
                                }
                                // sTel1 is preferred; sTel2 is used only when sTel1 fails
                                // CheckCellNo. If both fail, bShowSMS is left as the query set it.
                                if (_checkCell.CheckCellNo(dsClient.Tables[0].Rows[0]["sTel1"].ToString()))
                                {
                                    ds.Tables[0].Rows[i]["sTel"] = dsClient.Tables[0].Rows[0]["sTel1"].ToString();
                                    ds.Tables[0].Rows[i]["bShowSMS"] = 1;
                                }
                                else if (_checkCell.CheckCellNo(dsClient.Tables[0].Rows[0]["sTel2"].ToString()))
                                {
                                    ds.Tables[0].Rows[i]["sTel"] = dsClient.Tables[0].Rows[0]["sTel2"].ToString();
                                    ds.Tables[0].Rows[i]["bShowSMS"] = 1;
                                }
                            }
                        }
                    }
                    break;
                // Same steps as the welcome case, driven by the row's bye-bye mail and SMS flags.
                case eMailType_t.ByeBye:
                    for (i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        try
                        {
                            iId = Convert.ToInt32(ds.Tables[0].Rows[i]["iClientId"].ToString());
                        }
                        catch { iId = 0; }
                        sSQL = string.Format("SELECT iClientId, sFullName, iLang, sEmailAdd," +
                            "case sTel1 when '0' then '' else sTel1 end as sTel1, " +
                            "case sTel2 when '0' then '' else sTel2 end as sTel2 " +
                            "FROM Clients WHERE iItemId = {0} AND iClientId = {1} " +
                            "AND bActive = 1 AND bBlackList = 0 AND bNoNewsLetter = 0",
                            iParentItemId, iId);
                        dsClient = _mdb.ds(sSQL);
                        if (iId > 0 && dsClient != null && dsClient.Tables.Count > 0 && dsClient.Tables[0].Rows.Count > 0)
                        {
                            ds.Tables[0].Rows[i]["sFullName"] = dsClient.Tables[0].Rows[0]["sFullName"];
                            ds.Tables[0].Rows[i]["iLang"] = dsClient.Tables[0].Rows[0]["iLang"];
                            if (bMails)
                            {
                                s = dsClient.Tables[0].Rows[0]["sEmailAdd"].ToString();
                                if (s == null) s = "";
                                s = s.Trim();
                                sTel = ds.Tables[0].Rows[i]["bByeByeMail"].ToString();
                                if (s.Length > 0 && sTel == "1")
                                {
                                    ds.Tables[0].Rows[i]["sEmailAdd"] = dsClient.Tables[0].Rows[0]["sEmailAdd"].ToString();
                                    ds.Tables[0].Rows[i]["bShowMail"] = 1;
                                }
                            }
                            sTel = ds.Tables[0].Rows[i]["bByeByeSMS"].ToString();
                            if (bSms && sTel == "1")
                            {
                                if (_checkCell == null)
                                {
                                    _checkCell = new CSMS();
                                }
                                if (_checkCell.CheckCellNo(dsClient.Tables[0].Rows[0]["sTel1"].ToString()))
                                {
                                    ds.Tables[0].Rows[i]["sTel"] = dsClient.Tables[0].Rows[0]["sTel1"].ToString();
                                    ds.Tables[0].Rows[i]["bShowSMS"] = 1;
                                }
                                else if (_checkCell.CheckCellNo(dsClient.Tables[0].Rows[0]["sTel2"].ToString()))
                                {
                                    ds.Tables[0].Rows[i]["sTel"] = dsClient.Tables[0].Rows[0]["sTel2"].ToString();
                                    ds.Tables[0].Rows[i]["bShowSMS"] = 1;
                                }
                            }
                        }
                    }
                    break;
                case eMailType_t.BirthDay:
                    for (i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        // For birthdays the query already supplies addresses and show flags. This
                        // case only turns a flag from 1 to 0 and never sets one to 1.
                        if (bMails && Convert.ToInt32(ds.Tables[0].Rows[i]["bShowMail"]) == 1)
                        {
                            s = ds.Tables[0].Rows[i]["sEmailAdd"].ToString();
                            if (s == null) s = "";
                            s = s.Trim();
                            if (s.Length <= 0)
                            {
                                ds.Tables[0].Rows[i]["bShowMail"] = 0;
                            }
                        }
                        if (bSms && Convert.ToInt32(ds.Tables[0].Rows[i]["bShowSMS"]) == 1)
                        {
                            if (_checkCell == null)
                            {
                                _checkCell = new CSMS();
                            }
                            if (_checkCell.CheckCellNo(ds.Tables[0].Rows[i]["sTel1"].ToString()))
                            {
                                ds.Tables[0].Rows[i]["sTel"] = ds.Tables[0].Rows[i]["sTel1"].ToString();
                            }
                            else if (_checkCell.CheckCellNo(ds.Tables[0].Rows[i]["sTel2"].ToString()))
                            {
                                ds.Tables[0].Rows[i]["sTel"] = ds.Tables[0].Rows[i]["sTel2"].ToString();
                            }
                            else
                            {
                                // Neither phone is a valid cell number, so the SMS is suppressed
                                // for this row.
                                ds.Tables[0].Rows[i]["bShowSMS"] = 0;
                            }
                        }
                    }
                    break;
                // Same checks as the birthday case, applied to the rows returned for marriage
                // greetings.
                case eMailType_t.Marriage:
                    for (i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        if (bMails && Convert.ToInt32(ds.Tables[0].Rows[i]["bShowMail"]) == 1)
                        {
                            s = ds.Tables[0].Rows[i]["sEmailAdd"].ToString();
                            if (s == null) s = "";
                            s = s.Trim();
                            if (s.Length <= 0)
                            {
                                ds.Tables[0].Rows[i]["bShowMail"] = 0;
                            }
                        }
                        if (bSms && Convert.ToInt32(ds.Tables[0].Rows[i]["bShowSMS"]) == 1)
                        {
                            if (_checkCell == null)
                            {
                                _checkCell = new CSMS();
                            }
                            if (_checkCell.CheckCellNo(ds.Tables[0].Rows[i]["sTel1"].ToString()))
                            {
                                ds.Tables[0].Rows[i]["sTel"] = ds.Tables[0].Rows[i]["sTel1"].ToString();
                            }
                            else if (_checkCell.CheckCellNo(ds.Tables[0].Rows[i]["sTel2"].ToString()))
                            {
                                ds.Tables[0].Rows[i]["sTel"] = ds.Tables[0].Rows[i]["sTel2"].ToString();
                            }
                            else
                            {
                                ds.Tables[0].Rows[i]["bShowSMS"] = 0;
                            }
                        }
                    }
                    break;
                case eMailType_t.ActvityReminder:
                    // For activity reminders bShowSMS is set to 1 when a phone passes, but it is
                    // never cleared, so a row with no valid number keeps its queried value.
                    for (i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        if (_checkCell == null)
                        {
                            _checkCell = new CSMS();
                        }
                        if (_checkCell.CheckCellNo(ds.Tables[0].Rows[i]["sTel1"].ToString()))
                        {
                            ds.Tables[0].Rows[i]["sTel"] = ds.Tables[0].Rows[i]["sTel1"].ToString();
                            ds.Tables[0].Rows[i]["bShowSMS"] = 1;
                        }
                        else if (_checkCell.CheckCellNo(ds.Tables[0].Rows[i]["sTel2"].ToString()))
                        {
                            ds.Tables[0].Rows[i]["sTel"] = ds.Tables[0].Rows[i]["sTel2"].ToString();
                            ds.Tables[0].Rows[i]["bShowSMS"] = 1;
                        }
                    }
                    break;
            }
            return ds;
        }

        /// <summary>
        /// Runs the query first. If it throws, the error is logged and null is returned without any
        /// enrichment.
        /// </summary>
        public static DataSet dsGetClientsForGreetings(CMdb _mdb, int iParentItemId, eMailType_t eCategory, string sSQL, bool bMails, bool bSms)
        {
            DataSet ds = null;
            try
            {
                ds = _mdb.ds(sSQL);
            }
            catch (Exception objExc)
            {
                CLogger.LogErr("dsGetClientsForGreetings " + sSQL, objExc);
                return ds;
            }
            return dsGetClientsForGreetings(_mdb, iParentItemId, eCategory, ds, bMails, bSms);

        }

        /// <summary>
        /// bcreatesmslist old code is still needed in old DB where there is 6 or less greetings Mails/SMS
        /// </summary>
        public static DataSet dsGetClientsForGreetings000(CMdb _mdb, int iParentItemId, short iCategoryNo, string sSQL, bool bMails, bool bSms)
        {
            // bRes records whether any row got a mail or SMS. If none did, the DataSet is reset
            // before it is returned.
            DataSet ds = null, dsClient;
            int i, iId;
            string sSQLLocal = "", s, sTel;
            bool bRes = false;
            CSMS _checkCell = null;
            try
            {
                ds = _mdb.ds(sSQL);
            }
            catch (Exception objExc)
            {
                CLogger.LogErr("dsGetClientsForGreetings " + sSQL, objExc);
                return ds;
            }
            switch (iCategoryNo)
            {
                case 0:
                    for (i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        try
                        {
                            // A missing or non-numeric client id becomes 0, which skips the client
                            // lookup result below.
                            iId = Convert.ToInt32(ds.Tables[0].Rows[i]["iClientId"].ToString());
                        }
                        catch { iId = 0; }
                        // This lookup has no iLang column, so unlike the enum-based version the
                        // row's language is not filled.
                        sSQLLocal = string.Format("SELECT iClientId, sFullName, sEmailAdd," +
                            "case sTel1 when '0' then '' else sTel1 end as sTel1, " +
                            "case sTel2 when '0' then '' else sTel2 end as sTel2 " +
                            "FROM Clients WHERE iItemId = {0} AND iClientId = {1} " +
                            "AND bActive = 1 AND bBlackList = 0 AND bNoNewsLetter = 0",
                            iParentItemId, iId);
                        dsClient = _mdb.ds(sSQLLocal);
                        if (iId > 0 && dsClient != null && dsClient.Tables.Count > 0 && dsClient.Tables[0].Rows.Count > 0)
                        {
                            ds.Tables[0].Rows[i]["sFullName"] = dsClient.Tables[0].Rows[0]["sFullName"];
                            if (bMails)
                            {
                                s = dsClient.Tables[0].Rows[0]["sEmailAdd"].ToString();
                                if (s == null) s = "";
                                s = s.Trim();
                                sTel = ds.Tables[0].Rows[i]["bWelcomeMail"].ToString();
                                if (s.Length > 0 && sTel == "1")
                                {
                                    ds.Tables[0].Rows[i]["sEmailAdd"] = dsClient.Tables[0].Rows[0]["sEmailAdd"].ToString();
                                    // Any row that qualifies for mail or SMS keeps the DataSet
                                    // from being reset at the end.
                                    bRes = true;
                                    ds.Tables[0].Rows[i]["bShowMail"] = 1;
                                }
                            }
                            sTel = ds.Tables[0].Rows[i]["bWelcomeSMS"].ToString();
                            if (bSms && sTel == "1")
                            {
                                if (_checkCell == null)
                                {
                                    _checkCell = new CSMS();
                                }
                                if (_checkCell.CheckCellNo(dsClient.Tables[0].Rows[0]["sTel1"].ToString()))
                                {
                                    ds.Tables[0].Rows[i]["sTel"] = dsClient.Tables[0].Rows[0]["sTel1"].ToString();
                                    bRes = true;
                                    ds.Tables[0].Rows[i]["bShowSMS"] = 1;
                                }
                                else if (_checkCell.CheckCellNo(dsClient.Tables[0].Rows[0]["sTel2"].ToString()))
                                {
                                    ds.Tables[0].Rows[i]["sTel"] = dsClient.Tables[0].Rows[0]["sTel2"].ToString();
                                    bRes = true;
                                    ds.Tables[0].Rows[i]["bShowSMS"] = 1;
                                }
                            }
                        }
                    }
                    break;
                case 1:
                    for (i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        try
                        {
                            iId = Convert.ToInt32(ds.Tables[0].Rows[i]["iClientId"].ToString());
                        }
                        catch { iId = 0; }
                        sSQLLocal = string.Format("SELECT iClientId, sFullName, sEmailAdd," +
                            "case sTel1 when '0' then '' else sTel1 end as sTel1, " +
                            "case sTel2 when '0' then '' else sTel2 end as sTel2 " +
                            "FROM Clients WHERE iItemId = {0} AND iClientId = {1} " +
                            "AND bActive = 1 AND bBlackList = 0 AND bNoNewsLetter = 0",
                            iParentItemId, iId);
                        dsClient = _mdb.ds(sSQLLocal);
                        if (iId > 0 && dsClient != null && dsClient.Tables.Count > 0 && dsClient.Tables[0].Rows.Count > 0)
                        {
                            ds.Tables[0].Rows[i]["sFullName"] = dsClient.Tables[0].Rows[0]["sFullName"];
                            if (bMails)
                            {
                                s = dsClient.Tables[0].Rows[0]["sEmailAdd"].ToString();
                                if (s == null) s = "";
                                s = s.Trim();
                                sTel = ds.Tables[0].Rows[i]["bByeByeMail"].ToString();
                                if (s.Length > 0 && sTel == "1")
                                {
                                    ds.Tables[0].Rows[i]["sEmailAdd"] = dsClient.Tables[0].Rows[0]["sEmailAdd"].ToString();
                                    bRes = true;
                                    ds.Tables[0].Rows[i]["bShowMail"] = 1;
                                }
                            }
                            sTel = ds.Tables[0].Rows[i]["bByeByeSMS"].ToString();
                            if (bSms && sTel == "1")
                            {
                                if (_checkCell == null)
                                {
                                    _checkCell = new CSMS();
                                }
                                if (_checkCell.CheckCellNo(dsClient.Tables[0].Rows[0]["sTel1"].ToString()))
                                {
                                    ds.Tables[0].Rows[i]["sTel"] = dsClient.Tables[0].Rows[0]["sTel1"].ToString();
                                    bRes = true;
                                    ds.Tables[0].Rows[i]["bShowSMS"] = 1;
                                }
                                else if (_checkCell.CheckCellNo(dsClient.Tables[0].Rows[0]["sTel2"].ToString()))
                                {
                                    ds.Tables[0].Rows[i]["sTel"] = dsClient.Tables[0].Rows[0]["sTel2"].ToString();
                                    bRes = true;
                                    ds.Tables[0].Rows[i]["bShowSMS"] = 1;
                                }
                            }
                        }
                    }
                    break;
                case 2:
                    for (i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        // For categories 2 and 6 a flag is set to 1 whenever the row's own address
                        // or phone is usable, whatever the flag held before.
                        if (bMails)
                        {
                            s = ds.Tables[0].Rows[i]["sEmailAdd"].ToString();
                            if (s == null) s = "";
                            s = s.Trim();
                            if (s.Length > 0)
                            {
                                bRes = true;
                                ds.Tables[0].Rows[i]["bShowMail"] = 1;
                            }
                        }
                        if (bSms)
                        {
                            if (_checkCell == null)
                            {
                                _checkCell = new CSMS();
                            }
                            if (_checkCell.CheckCellNo(ds.Tables[0].Rows[i]["sTel1"].ToString()))
                            {
                                ds.Tables[0].Rows[i]["sTel"] = ds.Tables[0].Rows[i]["sTel1"].ToString();
                                bRes = true;
                                ds.Tables[0].Rows[i]["bShowSMS"] = 1;
                            }
                            else if (_checkCell.CheckCellNo(ds.Tables[0].Rows[i]["sTel2"].ToString()))
                            {
                                ds.Tables[0].Rows[i]["sTel"] = ds.Tables[0].Rows[i]["sTel2"].ToString();
                                bRes = true;
                                ds.Tables[0].Rows[i]["bShowSMS"] = 1;
                            }
                        }
                    }
                    break;
                case 6:
                    for (i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        if (bMails)
                        {
                            s = ds.Tables[0].Rows[i]["sEmailAdd"].ToString();
                            if (s == null) s = "";
                            s = s.Trim();
                            if (s.Length > 0)
                            {
                                bRes = true;
                                ds.Tables[0].Rows[i]["bShowMail"] = 1;
                            }
                        }
                        if (bSms)
                        {
                            if (_checkCell == null)
                            {
                                _checkCell = new CSMS();
                            }
                            if (_checkCell.CheckCellNo(ds.Tables[0].Rows[i]["sTel1"].ToString()))
                            {
                                ds.Tables[0].Rows[i]["sTel"] = ds.Tables[0].Rows[i]["sTel1"].ToString();
                                bRes = true;
                                ds.Tables[0].Rows[i]["bShowSMS"] = 1;
                            }
                            else if (_checkCell.CheckCellNo(ds.Tables[0].Rows[i]["sTel2"].ToString()))
                            {
                                ds.Tables[0].Rows[i]["sTel"] = ds.Tables[0].Rows[i]["sTel2"].ToString();
                                bRes = true;
                                ds.Tables[0].Rows[i]["bShowSMS"] = 1;
                            }
                        }
                    }
                    break;
                // Category 7 checks phones only. A valid sTel1 or sTel2 sets sTel and bShowSMS.
                case 7:
                    for (i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        if (_checkCell == null)
                        {
                            _checkCell = new CSMS();
                        }
                        if (_checkCell.CheckCellNo(ds.Tables[0].Rows[i]["sTel1"].ToString()))
                        {
                            ds.Tables[0].Rows[i]["sTel"] = ds.Tables[0].Rows[i]["sTel1"].ToString();
                            bRes = true;
                            ds.Tables[0].Rows[i]["bShowSMS"] = 1;
                        }
                        else if (_checkCell.CheckCellNo(ds.Tables[0].Rows[i]["sTel2"].ToString()))
                        {
                            ds.Tables[0].Rows[i]["sTel"] = ds.Tables[0].Rows[i]["sTel2"].ToString();
                            bRes = true;
                            ds.Tables[0].Rows[i]["bShowSMS"] = 1;
                        }
                    }
                    break;
            }
            // Reset removes all tables, so callers get an empty DataSet with no Tables[0]. This
            // happens for an empty result, for rows where nothing qualified, and for every
            // category number not handled in the switch.
            if (!bRes) ds.Reset();
            return ds;
        }
    }
}
