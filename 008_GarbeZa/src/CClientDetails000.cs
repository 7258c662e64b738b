/*
 * Loads one client record, its reservation statistics and its linked contacts from the database,
 * then renders them as an XML report string. Fill must succeed first: it sets the public fields
 * from a client-details query, a statistics query and a join query. sXML then reads those same
 * fields, so calling it on an unfilled instance throws when it trims a null string. The contact
 * ids that Fill gathers into sContactList are loaded again inside sXML, one at a time, to build
 * Contact elements. iFlag packs three boolean attributes into bits, which are exposed through
 * properties.
 */
using System;
using System.Data; 
using System.Web.UI;
using System.Xml;
using System.Windows.Forms;

using EldeTro;


using EZdb;
using EZMisc;
using GalvaRix;


namespace GarbeZa
{
    /// <summary>
    /// Public fields hold the state shared between Fill and sXML; most keep their initial values
    /// until Fill has read a row.
    /// </summary>
    public class CClientDetails000
    {
        #region "Properties"

        /// <summary>
        /// 0 means no client; Fill does nothing and returns false for any id that is not greater
        /// than zero.
        /// </summary>
        public Int32 iClientId = 0;
        public Int16 iItemId = 0;
        public string sFullName;
        public string sAddress;
        public string sAddress2;
        public string sZipCode;
        public string sEmailAdd;
        public string sOriginalEmailAdd;
        public string sTel1;
        public string sTel2;
        public string sFax;
        public string sRemark;
        public string sRemark2;
        public string sID;
        public Int16 iLang = 0;
        public Int16 iCountryId = 0;
        public DateTime dtBirth;
        public DateTime dtBirth2;
        public DateTime dtMarriage;
        public bool bVIP = false;
        public bool bBlackList = false;
        public bool bActive;
        public bool bNoNewsLetter = false;
        public bool bNoVat = false;
        /// <summary>
        /// Filled from the sHashClientId column, not from a column named after this field.
        /// </summary>
        public string sHashClientNo = "";

        /// <summary>
        /// Counts come from the statistics query; they stay 0 when that query returns no row, and
        /// are reset to 0 if any of its values fails to convert.
        /// </summary>
        public int iPrevReservations = 0;
        public int iPrevCancelations = 0;

        public DateTime dtNoNewsLetter = Convert.ToDateTime("2011-01-01");


        /// <summary>
        /// Bit mask of status types: status id n is on when bit 2 to the power n is set, and sXML
        /// lists the description of each status whose bit is on.
        /// </summary>
        public Int32 iStatus = 0;

        /// <summary>
        /// Keeps the DateTime default when there is no statistics row; set to 1900-01-01 when
        /// converting the row fails.
        /// </summary>
        public DateTime dtLastReservation;

        /// <summary>
        /// Built by Fill as a comma-wrapped list of linked client ids, such as ",12,34,", or empty
        /// when the client has no active joins.
        /// </summary>
        public string sContactList;
        public string sJob;

        public Int32 iCreatedBy = 0;
        /// <summary>
        /// Holds the construction time until Fill overwrites it from the record.
        /// </summary>
        public DateTime dtCreated = DateTime.Now;

        /// <summary>
        /// Bit field: value 1 is male, value 2 is female and value 4 is club member; other bits are
        /// kept as read from the database.
        /// </summary>
        public int iFlag = 0;
        /// <summary>
        /// Reads and writes bit value 1 of iFlag.
        /// </summary>
        public bool bMale
        {
            get
            {
                return ((iFlag & 0x1) > 0);
            }
            set
            {
                // The bit is added or subtracted only when it is in the other state, so setting
                // the same value twice leaves iFlag unchanged; for example, iFlag 5 set true stays
                // 5 and set false becomes 4.
                if (value)
                {
                    if ((iFlag & 0x1) == 0)
                    {
                        iFlag = iFlag + 1;
                    }
                }
                else
                {
                    if ((iFlag & 0x1) > 0)
                    {
                        iFlag = iFlag - 1;
                    }
                }
            }
        }
        /// <summary>
        /// Reads and writes bit value 2 of iFlag; for example, iFlag 5 with bFemale set true
        /// becomes 7.
        /// </summary>
        public bool bFemale
        {
            get
            {
                return ((iFlag & 0x2) > 0);
            }
            set
            {
                if (value)
                {
                    if ((iFlag & 0x2) == 0)
                    {
                        iFlag = iFlag + 2;
                    }
                }
                else
                {
                    if ((iFlag & 0x2) > 0)
                    {
                        iFlag = iFlag - 2;
                    }
                }
            }

        }
        /// <summary>
        /// Reads and writes bit value 4 of iFlag, with the same add-or-subtract-only-on-change rule
        /// as bMale.
        /// </summary>
        public bool bClubMember
        {
            get
            {
                return ((iFlag & 0x4) > 0);
            }
            set
            {
                if (value)
                {
                    if ((iFlag & 0x4) == 0)
                    {
                        iFlag = iFlag + 4;
                    }
                }
                else
                {
                    if ((iFlag & 0x4) > 0)
                    {
                        iFlag = iFlag - 4;
                    }
                }
            }

        }

        #endregion
        #region "Fill"

        /// <summary>
        /// Returns false without querying when iClientId is not positive, and returns false after
        /// logging when any step throws, such as no row for the client; fields assigned before that
        /// failure keep their new values. Returns true once details, statistics and contacts are
        /// read.
        /// </summary>
        public bool Fill(CMdb mdb, Int16 iItemId, Int32 iClientId)
        {
            if (iClientId > 0)
            {

                // Assigned before the try, so the instance keeps the requested ids even when
                // loading fails.
                this.iItemId = iItemId;
                this.iClientId = iClientId;

                try
                {
                    DataSet ds = mdb.dsClientDetails(this.iItemId, this.iClientId);
                    
                    // Rows[0] throws when the query finds no client; the outer catch then logs it
                    // and Fill returns false.
                    DataRow dr = ds.Tables[0].Rows[0];

                    this.iClientId = Convert.ToInt32(dr["iClientId"]);
                    this.sFullName = dr["sFullName"].ToString();
                    this.sAddress = dr["sAddress"].ToString();
                    this.sEmailAdd = dr["sEmailAdd"].ToString();
                    this.sTel1 = dr["sTel1"].ToString();
                    this.sTel2 = dr["sTel2"].ToString();
                    this.sFax = dr["sFax"].ToString();
                    this.sRemark = dr["sRemark"].ToString();
                    this.sRemark2 = dr["sRemark2"].ToString();
                    // A null date column arrives as DBNull, which Convert.ToDateTime rejects; the
                    // catch substitutes 1900-01-01 as the no-date value, and sXML later prints
                    // that like any other date.
                    try
                    {
                        this.dtBirth = Convert.ToDateTime(dr["dtBirth"]);
                    }
                    catch
                    {
                        this.dtBirth = Convert.ToDateTime("01/01/1900");
                    }
                    try
                    {
                        this.dtBirth2 = Convert.ToDateTime(dr["dtBirth2"]);
                    }
                    catch
                    {
                        this.dtBirth2 = Convert.ToDateTime("01/01/1900");
                    }
                    try
                    {
                        this.dtMarriage = Convert.ToDateTime(dr["dtMarriage"]);
                    }
                    catch
                    {
                        this.dtMarriage = Convert.ToDateTime("01/01/1900");
                    }
                    // These conversions have no catch of their own, so a null in any of these
                    // columns aborts the whole load through the outer catch.
                    this.bVIP = Convert.ToBoolean(dr["bVIP"]);
                    this.bBlackList = Convert.ToBoolean(dr["bBlackList"]);
                    this.bActive = Convert.ToBoolean(dr["bActive"]);
                    this.bNoNewsLetter = Convert.ToBoolean(dr["bNoNewsLetter"]);
                    // iLang and bNoVat fall back to 0 and false instead of failing the load.
                    try
                    {
                        this.iLang = Convert.ToInt16(dr["iLang"]);
                    }
                    catch
                    {
                        this.iLang = 0;
                    }

                    try
                    {
                        this.bNoVat = Convert.ToBoolean(dr["bNoVat"]);
                    }
                    catch
                    {
                        this.bNoVat = false;
                    }

                    // sID, iCountryId, iStatus, sAddress2, sZipCode and sJob are read without
                    // fallbacks; a null in iCountryId or iStatus fails the whole load.
                    this.sID = dr["sID"].ToString();
                    this.iCountryId = Convert.ToInt16(dr["iCountryId"]);
                    this.iStatus = Convert.ToInt32(dr["iStatus"]);
                    this.sAddress2 = dr["sAddress2"].ToString();
                    this.sZipCode = dr["sZipCode"].ToString();

                    this.sHashClientNo = dr["sHashClientId"].ToString();

                    this.sJob = dr["sJob"].ToString();

                    // There is no fallback here either, so a null creator id also makes Fill
                    // return false.
                    this.iCreatedBy = Convert.ToInt32((dr["iCreatedBy"]));
                    try
                    {
                        this.dtCreated = Convert.ToDateTime(dr["dtCreated"]);
                    }
                    catch
                    {
                        this.dtCreated = Convert.ToDateTime("01/01/1900");
                    }
                    // Falling back to 0 clears all three flag properties at once.
                    try
                    { 
                        this.iFlag = Convert.ToInt32(dr["iFlag"]);
                    }
                    catch
                    {
                        this.iFlag = 0;
                    }

                    // Statistics are optional: the guard skips a null or empty result, and the
                    // inner catch resets all three statistics fields together, so a failed row
                    // never leaves them partly converted.
                    ds = mdb.dsClientStatistics(iItemId, iClientId);

                    if (ds != null
                        && ds.Tables.Count > 0
                        && ds.Tables[0].Rows.Count > 0)
                    {
                        try
                        {
                            dr = ds.Tables[0].Rows[0];

                            this.iPrevReservations = Convert.ToInt32(dr["iReservations"]);
                            this.iPrevCancelations = Convert.ToInt32(dr["iCancelations"]);
                            this.dtLastReservation = Convert.ToDateTime(dr["dtLastReservation"]);
                        }
                        catch 
                        {
                            this.iPrevReservations = 0;
                            this.iPrevCancelations = 0;
                            this.dtLastReservation = Convert.ToDateTime("01/01/1900");
                        }
                    }

                    

                    // Selects the right-hand ids of active type-1 joins whose left id is this
                    // client; the ids are substituted into the statement as text.
                    string sql = "select iRightId from tblJoins where iItemId = @iItemId and iJoinType = @iJoinType and iLeftId = @iClientId and bActive = 1";
                    sql = sql.Replace("@iItemId", iItemId.ToString());
                    sql = sql.Replace("@iJoinType", 1.ToString());
                    sql = sql.Replace("@iClientId", iClientId.ToString());
                    DataSet dsJoins = mdb.ds(sql);

                    // Adds a leading comma before the first id and a trailing comma after each id,
                    // so ids 12 and 34 give ",12,34,"; with no rows the list stays empty, and sXML
                    // reads that as having no contacts.
                    this.sContactList = "";
                    for (int i = 0; i < dsJoins.Tables[0].Rows.Count; i++)
                    {
                        dr = dsJoins.Tables[0].Rows[i];
                        if (i == 0)
                        {
                            this.sContactList += ",";
                        }

                        this.sContactList += dsJoins.Tables[0].Rows[i][0].ToString() + ",";

                        
                    }
                    return true;



                }
                catch (Exception rr)
                {
                    CLogger.LogErr("CClientDetails.Fill iClientId:" + iClientId.ToString(), rr);
                }
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Builds a root element holding sRptName (the title translated into the token's language),
        /// dNow and a Client element, then returns the document as text. It needs Fill to have set
        /// the string fields first, because each one is trimmed and null strings throw.
        /// </summary>
        public string sXML(CInfoToken _Token, CMdb _mdb)
        {
            XmlDocument NewDoc = new XmlDocument();
            XmlDeclaration xmldecl;
            xmldecl = NewDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement root, c, line;
            XmlText t;
            XmlElement xroot;
            xroot = NewDoc.CreateElement("root");
            // The document is still empty at this point, so the declaration ends up first and root
            // is appended after it.
            NewDoc.InsertBefore(xmldecl, NewDoc.DocumentElement);
            NewDoc.AppendChild(xroot);

            c = NewDoc.CreateElement("sRptName");
            t = NewDoc.CreateTextNode(_mdb.Translate("ClientDetails", _Token.eLang));
            c.AppendChild(t);
            xroot.AppendChild(c);

            c = NewDoc.CreateElement("dNow");
            // Current local date and time in short culture formats, joined by a space.
            t = NewDoc.CreateTextNode(System.DateTime.Now.ToShortDateString() + " " + System.DateTime.Now.ToShortTimeString());
            c.AppendChild(t);
            xroot.AppendChild(c);


            root = NewDoc.CreateElement("Client");

            xroot.AppendChild(root);

            c = NewDoc.CreateElement("iClientId");
            t = NewDoc.CreateTextNode(iClientId.ToString());
            c.AppendChild(t);
            root.AppendChild(c);

            c = NewDoc.CreateElement("iItemId");
            t = NewDoc.CreateTextNode(iItemId.ToString());
            c.AppendChild(t);
            root.AppendChild(c);

            c = NewDoc.CreateElement("sFullName");
            t = NewDoc.CreateTextNode(sFullName.Trim());
            c.AppendChild(t);
            root.AppendChild(c);

            c = NewDoc.CreateElement("sAddress");
            t = NewDoc.CreateTextNode(sAddress.Trim());
            c.AppendChild(t);
            root.AppendChild(c);

            c = NewDoc.CreateElement("sAddress2");
            t = NewDoc.CreateTextNode(sAddress2.Trim());
            c.AppendChild(t);
            root.AppendChild(c);

            c = NewDoc.CreateElement("sZipCode");
            t = NewDoc.CreateTextNode(sZipCode.Trim());
            c.AppendChild(t);
            root.AppendChild(c);

            c = NewDoc.CreateElement("sEmailAdd");
            t = NewDoc.CreateTextNode(sEmailAdd.Trim());
            c.AppendChild(t);
            root.AppendChild(c);

            c = NewDoc.CreateElement("sTel1");
            t = NewDoc.CreateTextNode(sTel1.Trim());
            c.AppendChild(t);
            root.AppendChild(c);

            c = NewDoc.CreateElement("sTel2");
            t = NewDoc.CreateTextNode(sTel2.Trim());
            c.AppendChild(t);
            root.AppendChild(c);

            c = NewDoc.CreateElement("sFax");
            t = NewDoc.CreateTextNode(sFax.Trim());
            c.AppendChild(t);
            root.AppendChild(c);

            // This overwrites the sRemark field itself. Any ~ already in the text also acts as a
            // split point. Example: "a\r\nb\n\n" becomes "a\r~b~~", splits into "a\r", "b", "",
            // "", and yields two Remark elements, "a" and "b", because Trim drops the \r and blank
            // parts are skipped.
            sRemark = sRemark.Replace("\n", "~");
            string[] sRemarks = sRemark.Split(Convert.ToChar("~"));
            for (int i = 0; i < sRemarks.Length; i++)
            {
                if (sRemarks[i].Trim().Length > 0)
                {
                    line = NewDoc.CreateElement("Remark");
                    root.AppendChild(line);

                    c = NewDoc.CreateElement("sLine");
                    t = NewDoc.CreateTextNode(sRemarks[i].Trim());
                    c.AppendChild(t);
                    line.AppendChild(c);
                }
            }

            c = NewDoc.CreateElement("sRemark2");
            t = NewDoc.CreateTextNode(sRemark2.Trim());
            c.AppendChild(t);
            root.AppendChild(c);

            c = NewDoc.CreateElement("sID");
            t = NewDoc.CreateTextNode(sID.Trim());
            c.AppendChild(t);
            root.AppendChild(c);

            c = NewDoc.CreateElement("iLang");
            t = NewDoc.CreateTextNode(iLang.ToString());
            c.AppendChild(t);
            root.AppendChild(c);

            c = NewDoc.CreateElement("iCountryId");
            t = NewDoc.CreateTextNode(iCountryId.ToString());
            c.AppendChild(t);
            root.AppendChild(c);

            // Dates use the current culture's short format, so the 1900-01-01 fallback from Fill
            // appears as an ordinary date.
            c = NewDoc.CreateElement("dtBirth");
            t = NewDoc.CreateTextNode(dtBirth.ToShortDateString());
            c.AppendChild(t);
            root.AppendChild(c);

            c = NewDoc.CreateElement("dtBirth2");
            t = NewDoc.CreateTextNode(dtBirth2.ToShortDateString());
            c.AppendChild(t);
            root.AppendChild(c);

            c = NewDoc.CreateElement("dtMarriage");
            t = NewDoc.CreateTextNode(dtMarriage.ToShortDateString());
            c.AppendChild(t);
            root.AppendChild(c);

            // Booleans are written as "1" or "0" rather than true or false.
            c = NewDoc.CreateElement("bVIP");
            t = NewDoc.CreateTextNode((bVIP ? "1" : "0"));
            c.AppendChild(t);
            root.AppendChild(c);

            c = NewDoc.CreateElement("bBlackList");
            t = NewDoc.CreateTextNode((bBlackList ? "1" : "0"));
            c.AppendChild(t);
            root.AppendChild(c);

            c = NewDoc.CreateElement("bNoVat");
            t = NewDoc.CreateTextNode((bNoVat ? "1" : "0"));
            c.AppendChild(t);
            root.AppendChild(c);

            c = NewDoc.CreateElement("sJob");
            // Calling ToString on sJob still throws when it is null, just as Trim does on the
            // other fields.
            t = NewDoc.CreateTextNode(sJob.ToString());
            c.AppendChild(t);
            root.AppendChild(c);

            c = NewDoc.CreateElement("dtCreated");
            t = NewDoc.CreateTextNode(dtCreated.ToShortDateString() + " " + dtCreated.ToShortTimeString());
            c.AppendChild(t);
            root.AppendChild(c);

            c = NewDoc.CreateElement("iCreatedBy");
            t = NewDoc.CreateTextNode(iCreatedBy.ToString());
            c.AppendChild(t);
            root.AppendChild(c);


            // A status of 0 skips the query and writes no status lines. Each status type of this
            // item is tested against its bit: iStatus 10 (binary 1010) lists ids 1 (value 2) and 3
            // (value 8), but not 0 (value 1) or 2 (value 4).
            if (iStatus > 0)
            {
                Int32 sum = iStatus;

               
                string sql = "select * from ClientStatusTypes WHERE iItemId = @iItemId";
                sql = sql.Replace("@iItemId", iItemId.ToString());
                DataSet dsStatus = _mdb.ds(sql);

                for (int i = 0; i < dsStatus.Tables[0].Rows.Count; i++)
                {
                    Int16 iStatusId = Convert.ToInt16(dsStatus.Tables[0].Rows[i]["iStatusId"]);
                    string sDesc = dsStatus.Tables[0].Rows[i]["sDesc"].ToString();

                    if ((sum & Convert.ToInt32(Math.Pow(2, iStatusId))) > 0)
                    {
                        line = NewDoc.CreateElement("ClientStatusTypes");
                        root.AppendChild(line);

                        c = NewDoc.CreateElement("sLine");
                        t = NewDoc.CreateTextNode(sDesc);
                        c.AppendChild(t);
                        line.AppendChild(c);
                    }
                }
            }

            // "1" when sContactList is non-empty; only then does a Contact element follow.
            c = NewDoc.CreateElement("bHasContacts");
            t = NewDoc.CreateTextNode(sContactList.Length > 0 ? "1" : "0");
            c.AppendChild(t);
            root.AppendChild(c);

            

            if (sContactList.Length > 0)
            {
                // Splitting ",12,34," gives "", "12", "34" and ""; the empty parts fail
                // Convert.ToInt32 and become 0, so only real ids are loaded.
                string[] sContacts = sContactList.Split(Convert.ToChar(","));


                int iContactClientId = 0;
                for (int i = 0; i < sContacts.Length; i++)
                {
                    try
                    {
                        iContactClientId = Convert.ToInt32(sContacts[i]);
                    }
                    catch { iContactClientId = 0; }

                    if (iContactClientId > 0)
                    {
                        // Each contact needs its own database load through a new CClient in this
                        // client's item; only identity, address, email and phone fields are
                        // written for it.
                        EZdb.CClient cc = new EZdb.CClient(_mdb);
                        cc.Fill(new CDBInterface(_mdb), iItemId, iContactClientId);

                        line = NewDoc.CreateElement("Contact");
                        root.AppendChild(line);

                        c = NewDoc.CreateElement("iClientId");
                        t = NewDoc.CreateTextNode(cc.iClientId.ToString());
                        c.AppendChild(t);
                        line.AppendChild(c);

                        c = NewDoc.CreateElement("iItemId");
                        t = NewDoc.CreateTextNode(cc.iItemId.ToString());
                        c.AppendChild(t);
                        line.AppendChild(c);

                        c = NewDoc.CreateElement("sFullName");
                        t = NewDoc.CreateTextNode(cc.sFullName.Trim());
                        c.AppendChild(t);
                        line.AppendChild(c);

                        c = NewDoc.CreateElement("sAddress");
                        t = NewDoc.CreateTextNode(cc.sAddress.Trim());
                        c.AppendChild(t);
                        line.AppendChild(c);

                        c = NewDoc.CreateElement("sAddress2");
                        t = NewDoc.CreateTextNode(cc.sAddress2.Trim());
                        c.AppendChild(t);
                        line.AppendChild(c);

                        c = NewDoc.CreateElement("sZipCode");
                        t = NewDoc.CreateTextNode(cc.sZipCode.Trim());
                        c.AppendChild(t);
                        line.AppendChild(c);

                        c = NewDoc.CreateElement("sEmailAdd");
                        t = NewDoc.CreateTextNode(cc.sEmailAdd.Trim());
                        c.AppendChild(t);
                        line.AppendChild(c);

                        c = NewDoc.CreateElement("sTel1");
                        t = NewDoc.CreateTextNode(cc.sTel1.Trim());
                        c.AppendChild(t);
                        line.AppendChild(c);

                        c = NewDoc.CreateElement("sTel2");
                        t = NewDoc.CreateTextNode(cc.sTel2.Trim());
                        c.AppendChild(t);
                        line.AppendChild(c);

                        c = NewDoc.CreateElement("sFax");
                        t = NewDoc.CreateTextNode(cc.sFax.Trim());
                        c.AppendChild(t);
                        line.AppendChild(c);
                        
                    }
                }
            }


            // The returned text includes the utf-8 declaration ahead of the root element.
            return NewDoc.OuterXml;
        }
    }
}
