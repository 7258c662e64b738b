/*
 * Keeps one MarketingLines row in public fields and moves it to and from storage. InsUpd writes
 * the fields as SQL through mdb, or hands them to the web service when Service is set. FillFromDB
 * reads one row by item and line id back into the fields, and Clear resets them. Callers set
 * iItemId before InsUpd, because both the new-id lookup and the row key use it, and leave iLineId
 * at 0 to get a new row.
 */
using EZdb;
using System;
using System.Data;

namespace GarbeZa
{
    public class CMarketingLines
    {
        /// <summary>
        /// Connection given to the constructor; FillFromDB always reads through it, and InsUpd uses
        /// it only while Service is null.
        /// </summary>
        public CMdb mdb;
        /// <summary>
        /// When set, InsUpd forwards every field to the service instead of running SQL.
        /// </summary>
        public CWebService Service;

        public short iItemId;
        public short iStatus;
        public short iNextStatus;
        public short iLineType;
        public int iLineId;
        public int iHeaderLineId;
        public int iClerkId;
        public string sSummary;
        public DateTime dtStatus;
        public DateTime dtNextStatus;

        public CMarketingLines(CMdb a_mdb)
        {
            mdb = a_mdb;
        }
        /// <summary>
        /// Returns the row's line id on success and 0 when the SQL write reports failure; any
        /// exception is logged and also gives 0, so a null sSummary on the SQL path ends here.
        /// </summary>
        public int InsUpd()
        {
            int ret = 0;
            try
            {

                if (Service == null)
                {
                    string ssql;

                    // A new id is one above this item's current highest line id, e.g. highest 7
                    // gives 8; if the scalar query throws, the new line gets 1. The field itself
                    // takes the new id, so after an insert the object holds its key.
                    if (iLineId == 0)
                    { // insert

                        ssql = "select max(iLineId) from MarketingLines where iItemId = @iItemId";
                        ssql = ssql.Replace("@iItemId", iItemId.ToString());
                        try
                        {
                            iLineId = mdb.ExecuteIntScalar(ssql);
                        }
                        catch
                        {
                            iLineId = 0;
                        }
                        iLineId++;

                        // iLineType is written only here; the update leaves it, iItemId and
                        // iLineId unchanged, the last two being the row key.
                        ssql = "insert into MarketingLines (iItemId, iLineId, iHeaderLineId, iStatus, dtStatus, iNextStatus, dtNextStatus, iClerkId, dtRepl, iLineType, sSummary)";
                        ssql += " Values(@iItemId, @iLineId, @iHeaderLineId, @iStatus, '@dtStatus', @iNextStatus, '@dtNextStatus', @iClerkId, '@dtRepl', @iLineType, '@sSummary')";
                    }
                    else
                    {
                        ssql = "update MarketingLines set iStatus = @iStatus, dtStatus = '@dtStatus', iNextStatus = @iNextStatus, dtNextStatus = '@dtNextStatus', iClerkId = @iClerkId, dtRepl = '@dtRepl', sSummary = '@sSummary', iHeaderLineId = @iHeaderLineId where iItemId = @iItemId and iLineId = @iLineId";
                    }

                    ssql = ssql.Replace("@iItemId", iItemId.ToString());
                    ssql = ssql.Replace("@iLineId", iLineId.ToString());
                    ssql = ssql.Replace("@iHeaderLineId", iHeaderLineId.ToString());
                    // Doubled quotes are first collapsed and then every quote is doubled, so
                    // already-doubled input is not doubled twice: "it''s" becomes "it's" and then
                    // "it''s" again. The field keeps this doubled form afterwards.
                    sSummary = sSummary.Replace("''", "'");
                    sSummary = sSummary.Replace("'", "''");
                    ssql = ssql.Replace("@sSummary", sSummary.ToString());
                    ssql = ssql.Replace("@iStatus", iStatus.ToString());
                    ssql = ssql.Replace("@iNextStatus", iNextStatus.ToString());
                    ssql = ssql.Replace("@iClerkId", iClerkId.ToString());

                    // Both dates are written to the minute, so seconds are dropped; dtRepl is
                    // stamped with the current time from EldeTro.dt.Now().
                    ssql = ssql.Replace("@dtStatus", dtStatus.ToString("yyyy-MM-dd HH:mm"));
                    ssql = ssql.Replace("@dtNextStatus", dtNextStatus.ToString("yyyy-MM-dd HH:mm"));
                    ssql = ssql.Replace("@dtRepl", EldeTro.dt.Now().ToString("yyyy-MM-dd HH:mm"));
                    ssql = ssql.Replace("@iLineType", iLineType.ToString());

                    // ret stays 0 unless ExecuteSQL reports success.
                    if (mdb.ExecuteSQL(ssql))
                    {
                        ret = iLineId;
                    }
                }
                else
                {
                    ret = Service.InsUpdMarketingLines(iItemId, iLineId, iHeaderLineId, iStatus, iNextStatus, iClerkId, sSummary, dtStatus, dtNextStatus, iLineType);
                }
            }
            catch (Exception myExc)
            {
                EldeTro.CLogger.LogErr("CMarketingLines.InsUpd", myExc);
            }
            return ret;
        }
        /// <summary>
        /// iLineType is not touched, and both dates become 2001-01-01 rather than
        /// DateTime.MinValue.
        /// </summary>
        public void Clear()
        {
            iItemId = iStatus = iNextStatus = 0;
            iLineId = iHeaderLineId = iClerkId = 0;
            sSummary = "";
            dtStatus = dtNextStatus = Convert.ToDateTime("2001-01-01");
        }
        /// <summary>
        /// Returns the line id when the row exists and 0 otherwise; iItemId and iLineId are set to
        /// the arguments even when nothing is found, and iLineType is not loaded.
        /// </summary>
        public int FillFromDB(short a_iItemId, int a_iLineId)
        {
            iItemId = a_iItemId;
            iLineId = a_iLineId;
            string ssql = "select * from MarketingLines where iItemId = @iItemId and iLineId = @iLineId";

            ssql = ssql.Replace("@iItemId", iItemId.ToString());
            ssql = ssql.Replace("@iLineId", iLineId.ToString());

            DataSet myds = mdb.ds(ssql);

            if (myds.Tables[0].Rows.Count > 0)
            {
                DataRow myrow = myds.Tables[0].Rows[0];

                iItemId = a_iItemId;
                iLineId = a_iLineId;
                iHeaderLineId = Convert.ToInt32(myrow["iHeaderLineId"]);
                iStatus = Convert.ToInt16(myrow["iStatus"]);
                iNextStatus = Convert.ToInt16(myrow["iNextStatus"]);
                iClerkId = Convert.ToInt32(myrow["iClerkId"]);
                sSummary = myrow["sSummary"].ToString();
                dtStatus = Convert.ToDateTime(myrow["dtStatus"]);
                dtNextStatus = Convert.ToDateTime(myrow["dtNextStatus"]);

                return iLineId;
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// Compares only status, clerk, summary, next status and its date, and header line; item
        /// id, line id, line type and dtStatus are ignored.
        /// </summary>
        public override Boolean Equals(object obj)
        {
            CMarketingLines cMarketingLines = (CMarketingLines)obj;
            if (!(this.iStatus.Equals(cMarketingLines.iStatus)))
                return false;
            if (!(this.iClerkId.Equals(cMarketingLines.iClerkId)))
                return false;
            if (!(this.sSummary.Equals(cMarketingLines.sSummary)))
                return false;
            if (!(this.dtNextStatus.Equals(cMarketingLines.dtNextStatus)))
                return false;
            if (!(this.iNextStatus.Equals(cMarketingLines.iNextStatus)))
                return false;
            if (!(this.iHeaderLineId.Equals(cMarketingLines.iHeaderLineId)))
                return false;

            return true;

        }
    }
}
