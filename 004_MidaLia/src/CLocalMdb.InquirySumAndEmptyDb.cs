/*
 * Builds a close-inquiry report from the local database and can also empty that database.
 * dsRptCloseInquirySum runs a stored query over a date range and turns each result row into a
 * reason, quantity, reason id and the range's dates. The reason text comes from status rows.
 * EmptyDB drops the user tables that SQLite lists.
 */
using System;
using System.Data;
using EZdb;
using EZMisc;

namespace MidaLia
{
	public static partial class CLocalMdb
	{
		public static DataSet dsRptCloseInquirySum(CMdb mdb, CInfoToken Token, DateTime dtStart, DateTime dtEnd)
		{
			// Takes the query at index 44 of the "~"-separated Misc text. Its placeholders receive
			// the parent item id, then the start and end as yyyy-MM-dd.
			var sStatistics = mdb.SQLQuery("Misc").Split(Convert.ToChar("~"))[44];
			sStatistics = string.Format(sStatistics, Token.iParentItemId, dtStart.ToString("yyyy-MM-dd"), dtEnd.ToString("yyyy-MM-dd"));
			DataSet ds = mdb.ds(sStatistics);

			DataTable dtQReport = new DataTable("Table");
			dtQReport.Columns.Add("sReason", typeof(string));
			dtQReport.Columns.Add("iQty", typeof(int));
			dtQReport.Columns.Add("iReason", typeof(int));
			dtQReport.Columns.Add("dtStart", typeof(DateTime));
			dtQReport.Columns.Add("dtEnd", typeof(DateTime));

			DataSet dsQReport = new DataSet();
			dsQReport.Tables.Add(dtQReport);

			// With no result rows, the caller still gets a DataSet holding the empty, typed table.
			if (ds != null && ds.Tables != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
			{
				DataSet dsStatus = mdb.ds("SELECT iStatusId, sDesc FROM tblStatus where sTblName = 'MarketingLines.Reasons'");

				foreach (DataRow dr in ds.Tables[0].Rows)
				{
					string sReason = string.Empty;
					// A next status of 0 gets the translated missing-reason text. Any other id is
					// looked up among the reason statuses and stays empty if no row matches.
					if (dr["iNextStatus"].ToString() == "0")
					{
						sReason = Token.Dictionary.Translate("MissingReason", Token.eLang);
					}
					else
					{
						if (dsStatus != null && dsStatus.Tables != null && dsStatus.Tables.Count > 0 && dsStatus.Tables[0].Rows.Count > 0)
						{
							var arrStatus = dsStatus.Tables[0].Select("iStatusId = " + dr["iNextStatus"].ToString());
							if (arrStatus != null && arrStatus.Length > 0)
							{
								sReason = arrStatus[0]["sDesc"].ToString();
							}
						}
					}

					// Values follow the column order above: iSum fills iQty and iNextStatus fills
					// iReason.
					dtQReport.Rows.Add(new object[] { sReason, dr["iSum"], dr["iNextStatus"], dtStart, dtEnd });
				}
			}

			return dsQReport;
		}
		public enum eSendSmsEMailType_t { All, All_But_Activity, ActivityOnly, WelcomeOnly, ByeByeOnly }

		/// <summary>
		/// Empties the local database for the tests' flag file: every table is dropped, so that
		/// CMdb.FillBlank makes a blank one again. False when a table could not be dropped.
		/// </summary>
		public static bool EmptyDB(CMdb mdb)
		{
			// Leaves out SQLite's internal sqlite_ tables.
			DataSet ds = mdb.ds("select name from sqlite_master where type = 'table' and name not like 'sqlite_%'");
			if (ds == null) return false;
			bool bOk = true;
			foreach (DataRow dr in ds.Tables[0].Rows)
			{
				// &= keeps dropping the remaining tables after a failure. The brackets quote each
				// name.
				bOk &= mdb.ExecuteSQL("DROP TABLE [" + dr["name"] + "]");
			}
			return bOk;
		}

	}
}
