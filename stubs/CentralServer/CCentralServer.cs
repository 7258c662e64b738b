// Stand-in for the vendor's central server: the listener, its SQLite database and the answers to
// the operations of EZdb.CWebService (see Program.cs).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Transactions;
using Mono.Data.Sqlite;
using Newtonsoft.Json.Linq;

namespace CentralServer
{
    /// <summary>
    /// Answers the central server's operations over HTTP from one SQLite database: the constructor
    /// opens it and creates the embedded Schema.sql and the Counters and ServerExchangeRates
    /// tables, and only Start begins listening. Each request runs on the thread pool; its operation
    /// is the last path segment, its form body is parsed by hand, and Answer runs under one lock,
    /// so database work is serialized. Operations in _dWrites go straight to Upsert, which keeps
    /// only known columns, stamps dtRepl and numbers key columns as max plus one. Answers are XML;
    /// an exception gives status 500 with its message.
    /// </summary>
    public class CCentralServer : IDisposable
    {
        /// <summary>
        /// The key of each table the server writes, where the schema declares none; the last
        /// column is the one numbered when a write brings 0 for it.
        /// </summary>
        private static readonly Dictionary<string, string> _dKeys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Clients", "iItemId,iClientId" }, { "Orders", "iItemId,iLineType,iOrderId" }, { "Reservations", "iItemId,iLineId" },
            { "Adds", "iItemId,iLineId" }, { "Activities", "iItemId,iAddsLineId,iIndex" }, { "ActivitiesTypes", "iItemId,iActivityId" },
            { "ActivitiesJoinExtras", "iActivityItemId,iActivityId,iExtraItemId,iExtraId" }, { "ActvTreatTypes", "iItemId,iTreatId" },
            { "AddsLinesLines", "iItemId,iAddsLineId,iLineType,iLineId" }, { "Agents", "iItemId,iAgentId" },
            { "CashRegisterHistory", "iItemId,iLineId" }, { "CleaningsLines", "iItemId,iLineId" }, { "ClientStatusTypes", "iItemId,iStatusId" },
            { "CouponLines", "iItemId,iCouponInternalKey" }, { "CouponLinesLines", "iItemId,iCouponInternalKey,iIndex" },
            { "CouponTypes", "iItemId,iCouponId" }, { "ExtrasDepartments", "iItemId,iDeptId" },
            { "InvoiceHeader", "iItemId,iInvoiceInternalKey" }, { "InvoiceLines", "iItemId,iInvoiceInternalKey,iLineId" },
            { "InvoiceTender", "iItemId,iInvoiceInternalKey,iLineId" }, { "InvoiceJoin", "iItemId,iLineId" }, { "ItemPrice", "iItemId,iLineId" },
            { "Items", "iItemId" }, { "ItemsLang", "iItemId,iLang" }, { "SubItemsLang", "iItemId,iSubItemId,iLang" },
            { "MarketingLines", "iItemId,iLineId" }, { "MarketingHeader", "iItemId,iLineId" }, { "ResTerms", "iItemId,iLineId" }, { "MealsPlan", "iItemId,iReservationsLineId,iIndex" },
            { "PackageHeader", "iItemId,iPackageId" }, { "PackageLines", "iItemId,iPackageId,iIndex" }, { "PriceLevels", "iItemId,iPriceLevel" },
            { "ResLinesLines", "iItemId,iReservationLineId,iLineType,iLineId" }, { "ResNightPrice", "iItemId,iReservationsLineId,iIndex" },
            { "RoomingList", "iItemId,iReservationsLineId" }, { "ServiceWorkers", "iItemId,iWorkerId" }, { "TaxSettings", "iItemId,iLineId" },
            { "tblJoins", "iItemId,iLineId" }, { "tblStatus", "iItemId,sTblName,iStatusId" }, { "Users", "iItemId,iUserId" },
            { "OffLineToOnLineLog", "iItemId,iTransId" }, { "RestaurantTblsStatus", "iItemId,iTableId" }, { "SubItems", "iItemId,iSubItemId" },
            { "Currencies", "iItemId,iCurrencyId" }, { "RoomReceptionInfo", "iItemId,iRoomId" }, { "tblRemarks", "iItemId,iLineId" },
            { "tblTexts", "iItemId,iRefType,iRefId" }, { "ItemOverBooking", "iItemId,dtDate" }, { "WorkersScheduler", "iItemId,iLineId" },
            { "AddsMealsTiming", "iItemId,iAddsLineId,dtDate" }, { "ItemExtrasPriceList", "iItemId,iExtraId" }, { "tblExpenses", "iItemId,iLineId" },
        };

        /// <summary>
        /// The plain writes: operation, its table, how it writes (N: numbers the last key column
        /// when it comes as 0 and answers it; U: updates only; B: answers true/false; I: answers
        /// the last key column when a row was written; otherwise the answer is the rows written)
        /// and, when the row is found by other columns than the table's key, those columns.
        /// </summary>
        private static readonly Dictionary<string, string[]> _dWrites = new Dictionary<string, string[]>
        {
            { "InsUpdItemParam", new[] { "Params", "B" } }, { "InsUpdClientStatusType", new[] { "ClientStatusTypes", "N" } },
            { "InsUpdtblStatus", new[] { "tblStatus", "N" } }, { "InsUpdExtrasDepartments", new[] { "ExtrasDepartments", "N" } },
            { "InsUpdCouponLines", new[] { "CouponLines", "N" } }, { "InsUpdCouponLinesLines", new[] { "CouponLinesLines", "" } },
            { "InsUpdCouponTypes", new[] { "CouponTypes", "N" } }, { "ActivateDynamicCoupon", new[] { "CouponLines", "U" } },
            { "InsUpdItemPrice", new[] { "ItemPrice", "N" } }, { "InsUpdPriceLevels", new[] { "PriceLevels", "N" } },
            { "InsUpdAgents", new[] { "Agents", "N" } }, { "InsUpdPackageHeader", new[] { "PackageHeader", "N" } },
            { "InsUpdPackageLine", new[] { "PackageLines", "" } }, { "InsUpdTaxSettings", new[] { "TaxSettings", "N" } },
            { "InsUpdUsers", new[] { "Users", "N" } }, { "InsUpdServiceWorkers", new[] { "ServiceWorkers", "N" } },
            { "InsUpdActivityType", new[] { "ActivitiesTypes", "N" } }, { "InsUpdActvTreatTypes", new[] { "ActvTreatTypes", "N" } },
            { "InsUpdActivitiesJoinExtras", new[] { "ActivitiesJoinExtras", "" } }, { "InsUpdMarketingLines", new[] { "MarketingLines", "N" } }, { "InsUpdMarketingHeader", new[] { "MarketingHeader", "N" } }, { "InsUpdResTerms", new[] { "ResTerms", "B" } },
            { "InsUpd_CashRegisterHistory", new[] { "CashRegisterHistory", "N" } }, { "InsUpdActivity", new[] { "Activities", "" } },
            { "ReplByLocal_Activity", new[] { "Activities", "" } }, { "UpdActivity_RoomStatus", new[] { "Activities", "UB" } },
            { "InsUpdRoomingList", new[] { "RoomingList", "" } }, { "InsUpdMealsPlan", new[] { "MealsPlan", "" } },
            { "InsUpd_AddsLinesLines", new[] { "AddsLinesLines", "" } }, { "InsUpd_ResLinesLines", new[] { "ResLinesLines", "" } },
            { "ReplByLocal_ResLinesLines", new[] { "ResLinesLines", "" } },
            { "UpdResLinesLines_MonthlyPaymentInvoice", new[] { "ResLinesLines", "U" } },
            { "UpdAddsLinesLines_MonthlyPaymentInvoice", new[] { "AddsLinesLines", "U" } },
            { "InvoiceJoin_InsUpdLine", new[] { "InvoiceJoin", "NB" } }, { "InvoiceSetAmounts", new[] { "InvoiceHeader", "UB" } }, { "InvoiceSetRemark", new[] { "InvoiceHeader", "UB" } }, { "InsInvoiceLines", new[] { "InvoiceLines", "B" } },
            { "InsInvoiceTender", new[] { "InvoiceTender", "B" } }, { "SetExtraBonPrinted", new[] { "Adds", "U" } },
            { "ReplByLocal_Reservations", new[] { "Reservations", "" } }, { "ReplByLocal_Extras", new[] { "Adds", "N" } },
            { "ReplByLocalCleaningsLines", new[] { "CleaningsLines", "" } }, { "UpdReservationLinesExt", new[] { "Reservations", "U" } },
            { "UpdReservation_iRoomStatus", new[] { "Reservations", "U" } }, { "UpdResLine", new[] { "Reservations", "N" } },
            { "InsUpdResExtra", new[] { "Adds", "N" } }, { "SetServiceWorker", new[] { "CleaningsLines", "U" } },
            { "SetIsClean", new[] { "CleaningsLines", "U" } }, { "InsUpdAddsMonthlyPayment", new[] { "Adds", "U" } },
            { "UpdateOrder_ExchangeRate", new[] { "Orders", "UB" } }, { "SetRoomReceptionStatus", new[] { "RoomReceptionInfo", "B" } },
            { "tblJoinLine_InsUpd", new[] { "tblJoins", "B", "iItemId,iJoinType,iLeftId,iRightId" } },
            { "tblJoinLine_Del", new[] { "tblJoins", "UB", "iItemId,iJoinType,iLeftId,iRightId" } },
            { "InsUpdtblRemarks", new[] { "tblRemarks", "B", "iItemId,iRefType,iRefId" } }, { "InsUpdtblTexts", new[] { "tblTexts", "B" } },
            { "InsUpdItemOverBooking", new[] { "ItemOverBooking", "B" } }, { "InvoiceJoin_UpdLine", new[] { "InvoiceJoin", "UB" } },
            { "MoveDayUseRoom_RoomOnly", new[] { "Reservations", "UI" } }, { "MoveRoom_ByLineId2", new[] { "Reservations", "UI" } },
            { "RemRoomBlock", new[] { "Reservations", "UI" } }, { "InsUpdSIRoomsNames", new[] { "TblSIRoomsNames", "", "iItemId,iRoomId" } },
            { "InsUpdExpense", new[] { "tblExpenses", "N" } }, { "InsUpdRestaurantTblStatus", new[] { "RestaurantTblsStatus", "" } },
            { "UpdAddsCouponRecieved", new[] { "Adds", "U" } }, { "UpdResLinesLinesCouponRecieved", new[] { "ResLinesLines", "U", "iItemId,iReservationLineId,iLineId" } },
            { "InsUpdItemBarcode", new[] { "tblBarcodes", "B", "iItemId,sInternalBarcode" } }, { "InsUpdRoomMaintenance", new[] { "RoomMaintenance", "N", "iItemId,iLineId" } },
            { "InsUpdRoomInfo", new[] { "RoomInfo", "N", "iItemId,iLineId" } }, { "InsUpdCleanTypes", new[] { "CleanTypes", "N", "iItemId,iCleanId" } },
            { "InsUpdRoomsCleanTime", new[] { "RoomsCleanTime", "", "iItemId,iRefType,iSubItemId,iRoomId,iCleanId" } }, { "InsDeposit", new[] { "Deposits", "N", "iItemId,iDepositId" } },
            { "UpdDepositLine", new[] { "DepositsLines", "B", "iItemId,iDepositId,iLineId" } }, { "InsUpdHolidays", new[] { "Holidays", "N", "iItemId,iLineId" } },
            { "InsUpdExpensesTypes", new[] { "ExpensesTypes", "B", "iItemId,iExpenseId" } }, { "InsUpdCurrencies", new[] { "Currencies", "B" } },
            { "InsUpdPriceLevels_BetweenDates", new[] { "PriceLevels_BetweenDates", "N", "iItemId,iLineId" } },
        };

        private const string _sOwnTables =
            "CREATE TABLE IF NOT EXISTS [Counters] ([iItemId] int NOT NULL, [sName] nvarchar(100) NOT NULL, [iValue] int, [dtValue] datetime, PRIMARY KEY ([iItemId], [sName]));\n" +
            "CREATE TABLE IF NOT EXISTS [ServerExchangeRates] ([iCurrency] smallint NOT NULL, [dtDate] datetime NOT NULL, [cExchangeRate_1] money, [cExchangeRate_2] money, [cExchangeRate_3] money, PRIMARY KEY ([iCurrency], [dtDate]));\n";

        private readonly HttpListener _Listener = new HttpListener();
        private readonly SqliteConnection _Conn;
        private readonly object _Lock = new object();
        private readonly Dictionary<string, Dictionary<string, string>> _dCols = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
        private Thread _Thread;

        public CCentralServer(string sUrl, string sDbPath)
        {
            _Listener.Prefixes.Add(sUrl.EndsWith("/") ? sUrl : sUrl + "/");
            _Conn = new SqliteConnection("Data Source=" + sDbPath + ";Version=3;");
            // Mono.Data.Sqlite asks for the ambient transaction when it opens, and a completed one
            // left on the thread would make it throw; the database takes part in none.
            using (new TransactionScope(TransactionScopeOption.Suppress))
            {
                _Conn.Open();
            }
            using (StreamReader sr = new StreamReader(typeof(CCentralServer).Assembly.GetManifestResourceStream("Schema.sql")))
            {
                Exec(sr.ReadToEnd());
            }
            Exec(_sOwnTables);
        }

        public void Start()
        {
            _Listener.Start();
            _Thread = new Thread(Listen);
            _Thread.IsBackground = true;
            _Thread.Start();
        }

        public void Dispose()
        {
            try
            {
                _Listener.Stop();
                _Listener.Close();
            }
            catch { }
            lock (_Lock)
            {
                _Conn.Dispose();
            }
        }

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext Ctx;
                try
                {
                    Ctx = _Listener.GetContext();
                }
                catch
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(delegate { Handle(Ctx); });
            }
        }

        private void Handle(HttpListenerContext Ctx)
        {
            string sPath = Ctx.Request.Url.AbsolutePath;
            string sOp = sPath.Substring(sPath.LastIndexOf('/') + 1);
            string sAnswer;
            int iStatus = 200;
            try
            {
                string sBody = new StreamReader(Ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                // Parsed here, not by System.Web's HttpUtility: under Mono that sets up the web
                // configuration, which empties the appSettings of a process that hosts this server.
                NameValueCollection f = new NameValueCollection();
                foreach (string sPair in sBody.Split('&'))
                {
                    if (sPair.Length == 0) continue;
                    int i = sPair.IndexOf('=');
                    string sKey = i < 0 ? sPair : sPair.Substring(0, i);
                    string sValue = i < 0 ? "" : sPair.Substring(i + 1);
                    f.Add(Uri.UnescapeDataString(sKey.Replace('+', ' ')), Uri.UnescapeDataString(sValue.Replace('+', ' ')));
                }
                lock (_Lock)
                {
                    sAnswer = Answer(sOp, f);
                }
            }
            catch (Exception ex)
            {
                iStatus = 500;
                sAnswer = sOp + ": " + ex.Message;
                Console.Error.WriteLine(sOp + ": " + ex);
            }
            try
            {
                byte[] aBytes = Encoding.UTF8.GetBytes(sAnswer);
                Ctx.Response.StatusCode = iStatus;
                Ctx.Response.ContentType = "text/xml; charset=utf-8";
                Ctx.Response.ContentLength64 = aBytes.Length;
                Ctx.Response.OutputStream.Write(aBytes, 0, aBytes.Length);
                Ctx.Response.Close();
            }
            catch { }
        }

        #region the database

        private static string Now()
        {
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        private SqliteCommand Command(string sql, IDictionary<string, object> dParams)
        {
            SqliteCommand cmd = new SqliteCommand(sql, _Conn);
            if (dParams != null)
            {
                foreach (KeyValuePair<string, object> kv in dParams)
                    cmd.Parameters.Add(new SqliteParameter("@" + kv.Key, kv.Value ?? DBNull.Value));
            }
            return cmd;
        }

        private static Dictionary<string, object> P(params object[] aNameValue)
        {
            Dictionary<string, object> d = new Dictionary<string, object>();
            for (int i = 0; i + 1 < aNameValue.Length; i += 2) d[(string)aNameValue[i]] = aNameValue[i + 1];
            return d;
        }

        private int Exec(string sql, IDictionary<string, object> dParams = null)
        {
            using (SqliteCommand cmd = Command(sql, dParams))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        private long Long(string sql, IDictionary<string, object> dParams = null)
        {
            using (SqliteCommand cmd = Command(sql, dParams))
            {
                object o = cmd.ExecuteScalar();
                return (o == null || o is DBNull) ? 0 : Convert.ToInt64(o);
            }
        }

        private DataTable Table(string sTblName, string sql, IDictionary<string, object> dParams = null)
        {
            using (SqliteCommand cmd = Command(sql, dParams))
            using (SqliteDataAdapter da = new SqliteDataAdapter(cmd))
            {
                DataTable t = new DataTable(sTblName);
                da.Fill(t);
                return t;
            }
        }

        /// <summary>A table's columns and their declared types; empty when there is no such table.</summary>
        private Dictionary<string, string> Columns(string sTblName)
        {
            Dictionary<string, string> d;
            if (_dCols.TryGetValue(sTblName, out d)) return d;
            d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (DataRow dr in Table("info", "PRAGMA table_info([" + sTblName.Replace("]", "") + "])").Rows)
                d[dr["name"].ToString()] = dr["type"].ToString().ToLowerInvariant();
            if (d.Count > 0) _dCols[sTblName] = d;
            return d;
        }

        private string[] Keys(string sTblName)
        {
            List<string> aPk = new List<string>();
            foreach (DataRow dr in Table("info", "PRAGMA table_info([" + sTblName.Replace("]", "") + "])").Select("pk > 0", "pk"))
                aPk.Add(dr["name"].ToString());
            string s;
            if (aPk.Count == 0 && _dKeys.TryGetValue(sTblName, out s)) aPk.AddRange(s.Split(','));
            return aPk.ToArray();
        }

        /// <summary>A form or JSON value as the column's type (dates as ISO text).</summary>
        private static object Value(string sType, string s)
        {
            if (s == null) return DBNull.Value;
            if (sType.Contains("char") || sType.Contains("text")) return s;
            if (s.Length == 0) return DBNull.Value;
            if (sType == "bit") return s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase);
            if (sType.Contains("int"))
            {
                if (s.Equals("true", StringComparison.OrdinalIgnoreCase)) return 1L;
                if (s.Equals("false", StringComparison.OrdinalIgnoreCase)) return 0L;
                return Convert.ToInt64(decimal.Parse(s, CultureInfo.InvariantCulture));
            }
            if (sType.Contains("date")) return DateTime.Parse(s, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            if (sType.Contains("money") || sType.Contains("dec") || sType.Contains("num") || sType.Contains("float") || sType.Contains("real"))
                return decimal.Parse(s, NumberStyles.Any, CultureInfo.InvariantCulture);
            return s;
        }

        /// <summary>
        /// Writes a row: the values of the table's columns among dRow, stamped with dtRepl, updated
        /// by the key and inserted when no row has it. With bNumber, a last key column of 0 gets
        /// the next number and the answer is that key; otherwise it is the rows written.
        /// </summary>
        private long Upsert(string sTblName, IDictionary<string, string> dRow, bool bNumber, bool bUpdateOnly, string[] aFindBy = null, bool bAnswerKey = false)
        {
            Dictionary<string, string> dCols = Columns(sTblName);
            if (dCols.Count == 0) throw new ArgumentException("no table " + sTblName);
            Dictionary<string, object> d = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (KeyValuePair<string, string> kv in dRow)
            {
                string sType;
                if (dCols.TryGetValue(kv.Key, out sType)) d[kv.Key] = Value(sType, kv.Value);
            }
            if (dCols.ContainsKey("dtRepl")) d["dtRepl"] = Now();
            string[] aTblKey = Keys(sTblName);
            string[] aKey = (aFindBy ?? aTblKey).Where(k => d.ContainsKey(k)).ToArray();
            string sLast = aKey.Length > 0 ? aKey[aKey.Length - 1] : null;
            bool bNew = false;
            if (bNumber && sLast != null && (d[sLast] is DBNull || Convert.ToInt64(d[sLast]) <= 0))
            {
                string sWhere = string.Join(" AND ", aKey.Take(aKey.Length - 1).Select(k => k + " = @" + k));
                d[sLast] = Long("SELECT ifnull(max(" + sLast + "), 0) + 1 FROM " + sTblName + (sWhere.Length > 0 ? " WHERE " + sWhere : ""), d);
                bNew = true;
            }
            string[] aSet = d.Keys.Where(k => !aKey.Contains(k)).ToArray();
            int n = 0;
            if (!bNew && aKey.Length > 0 && aSet.Length > 0)
            {
                n = Exec("UPDATE " + sTblName + " SET " + string.Join(", ", aSet.Select(k => k + " = @" + k)) +
                    " WHERE " + string.Join(" AND ", aKey.Select(k => k + " = @" + k)), d);
            }
            if (n == 0 && !bUpdateOnly)
            {
                // A new row gets the next number of the table's last key column when it has none.
                string sId = aTblKey.Length > 0 ? aTblKey[aTblKey.Length - 1] : null;
                if (sId != null && !d.ContainsKey(sId) && dCols[sId].Contains("int"))
                {
                    string sWhere = string.Join(" AND ", aTblKey.Take(aTblKey.Length - 1).Where(k => d.ContainsKey(k)).Select(k => k + " = @" + k));
                    d[sId] = Long("SELECT ifnull(max(" + sId + "), 0) + 1 FROM " + sTblName + (sWhere.Length > 0 ? " WHERE " + sWhere : ""), d);
                }
                n = Exec("INSERT INTO " + sTblName + " (" + string.Join(", ", d.Keys) + ") VALUES (" + string.Join(", ", d.Keys.Select(k => "@" + k)) + ")", d);
            }
            if (bNumber || bAnswerKey) return n > 0 ? Convert.ToInt64(d[sLast]) : 0;
            return n;
        }

        private int Delete(string sTblName, IDictionary<string, string> dKey)
        {
            Dictionary<string, string> dCols = Columns(sTblName);
            Dictionary<string, object> d = dKey.Where(kv => dCols.ContainsKey(kv.Key)).ToDictionary(kv => kv.Key, kv => Value(dCols[kv.Key], kv.Value));
            return Exec("DELETE FROM " + sTblName + " WHERE " + string.Join(" AND ", d.Keys.Select(k => k + " = @" + k)), d);
        }

        private static Dictionary<string, string> Row(NameValueCollection f)
        {
            Dictionary<string, string> d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string s in f.AllKeys) if (s != null) d[s] = f[s];
            return d;
        }

        /// <summary>The simple values of a JSON object (nested objects and lists left out).</summary>
        private static Dictionary<string, string> Row(JObject o)
        {
            Dictionary<string, string> d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (JProperty p in o.Properties())
            {
                JValue v = p.Value as JValue;
                if (v == null) continue;
                if (v.Type == JTokenType.Null) d[p.Name] = null;
                else if (v.Type == JTokenType.Date) d[p.Name] = ((DateTime)v.Value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                else if (v.Type == JTokenType.Boolean) d[p.Name] = ((bool)v.Value) ? "true" : "false";
                else d[p.Name] = Convert.ToString(v.Value, CultureInfo.InvariantCulture);
            }
            return d;
        }

        /// <summary>
        /// Of an object that marks its assigned fields (bSet_&lt;field&gt;), its ids (i...Id) and the
        /// fields marked; other objects whole.
        /// </summary>
        private static Dictionary<string, string> SetFields(Dictionary<string, string> d)
        {
            if (!d.Keys.Any(k => k.StartsWith("bSet_"))) return d;
            return d.Where(kv => (kv.Key.StartsWith("i") && kv.Key.EndsWith("Id")) || (d.ContainsKey("bSet_" + kv.Key) && d["bSet_" + kv.Key] == "true"))
                .ToDictionary(kv => kv.Key, kv => kv.Value, StringComparer.OrdinalIgnoreCase);
        }

        private static IEnumerable<JObject> Objects(JToken t)
        {
            return t == null || t.Type != JTokenType.Array ? Enumerable.Empty<JObject>() : t.Children<JObject>();
        }

        #endregion

        #region answers

        private const string _sXmlHead = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n";

        private static string XInt(long n)
        {
            return _sXmlHead + "<int xmlns=\"http://tempuri.org/\">" + n.ToString(CultureInfo.InvariantCulture) + "</int>";
        }

        private static string XBool(bool b)
        {
            return _sXmlHead + "<boolean xmlns=\"http://tempuri.org/\">" + (b ? "true" : "false") + "</boolean>";
        }

        private static string XString(string s)
        {
            return _sXmlHead + "<string xmlns=\"http://tempuri.org/\">" + SecurityElement.Escape(s) + "</string>";
        }

        private static string XDs(DataTable t)
        {
            DataSet ds = new DataSet("NewDataSet");
            ds.Tables.Add(t);
            StringWriter sw = new StringWriter();
            ds.WriteXml(sw, XmlWriteMode.WriteSchema);
            return sw.ToString();
        }

        private static DataTable NewTable(string sName, params object[] aNameType)
        {
            DataTable t = new DataTable(sName);
            for (int i = 0; i + 1 < aNameType.Length; i += 2) t.Columns.Add((string)aNameType[i], (Type)aNameType[i + 1]);
            return t;
        }

        #endregion

        private string Answer(string sOp, NameValueCollection f)
        {
            Dictionary<string, string> d = Row(f);
            short iItemId = Convert.ToInt16(f["iItemId"] ?? "0", CultureInfo.InvariantCulture);
            string[] aWrite;
            if (_dWrites.TryGetValue(sOp, out aWrite))
            {
                string sTbl = aWrite[0], sHow = aWrite[1];
                if (sOp == "InvoiceJoin_InsUpdLine") d["iLineStatus"] = "1";
                long n = Upsert(sTbl, d, sHow.Contains("N"), sHow.Contains("U"), aWrite.Length > 2 ? aWrite[2].Split(',') : null, sHow.Contains("I"));
                return sHow.Contains("B") ? XBool(n > 0) : XInt(n);
            }
            switch (sOp)
            {
                // connectivity
                case "IsOnLine":
                    return XBool(true);
                case "Now":
                    return _sXmlHead + "<dateTime xmlns=\"http://tempuri.org/\">" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture) + "</dateTime>";
                case "HelloWorldServerPath":
                    return XString(AppDomain.CurrentDomain.BaseDirectory);
                case "SetVer":
                    Upsert("Params", new Dictionary<string, string> { { "iItemId", f["iItemId"] }, { "sName", "iClientVer" }, { "sValue", f["iVer"] } }, false, false);
                    return XBool(true);
                case "Spy":
                    Console.WriteLine("Spy " + iItemId + ": " + f["sValue"]);
                    return XBool(true);
                case "GetPublishedVer":
                    {
                        // No newer version is published than the one the station runs.
                        DataTable t = NewTable("Ver", "iVer", typeof(int), "bSilent", typeof(bool));
                        t.Rows.Add(Convert.ToInt32(f["iVer"]), false);
                        return XDs(t);
                    }

                // sign-in (plain stand-in) and licence (always refused)
                case "dsClientDetails":
                    return XDs(ClientDetails(f["sUsrName"]));
                case "dsClientLicense":
                    return XDs(NewTable("ClientLicense", "iLicenseType", typeof(int), "dtLicense", typeof(DateTime)));
                case "ItemRegistration":
                    return XInt(0);
                case "iClientsCount":
                    return XInt(Long("SELECT count(*) FROM Clients WHERE iItemId = @iItemId", P("iItemId", iItemId)));

                // replication and checks
                case "dstblRepl":
                    return XDs(TblRepl(iItemId, f["sTblName"], f["sdtStart"], Convert.ToInt32(f["iPKEntity"] ?? "0")));
                case "dstblRepl_Params":
                    return XDs(TblRepl(iItemId, f["sTblName"], "2000-01-01", 0));
                case "Init_iOrderId":
                    return XInt(InitOrderId(iItemId, Convert.ToInt32(f["iOrderId"])));
                case "GeneralCheck":
                    return XInt(GeneralCheck(iItemId, f["sWhat"], f["s1"], f["s2"]));
                case "dsGeneralCheck":
                    {
                        if (f["sWhat"] != "NextNumertor") throw new ArgumentException("dsGeneralCheck " + f["sWhat"]);
                        DataTable t = NewTable("GeneralCheck", "iValue", typeof(int));
                        t.Rows.Add(NextNumerator(iItemId, f["s1"], f["s2"]));
                        return XDs(t);
                    }

                // params and clients
                case "InsUpdItemParamLong":
                    {
                        short iLang = Convert.ToInt16(f["iLang"]);
                        if (iLang > 0) d["sName"] = f["sName"] + "_" + iLang;
                        return XBool(Upsert("ParamsLong", d, false, false) > 0);
                    }
                case "InsUpdClientDetails":
                    {
                        Dictionary<string, string> dClient = SetFields(Row(JObject.Parse(f["Client"])));
                        dClient["iItemId"] = f["iItemId"];
                        return XInt(Upsert("Clients", dClient, true, false));
                    }
                case "InsUpdClientsDetails":
                    {
                        bool b = true;
                        foreach (JObject o in Objects(JToken.Parse(f["aClients"])))
                        {
                            Dictionary<string, string> dClient = SetFields(Row(o));
                            dClient["iItemId"] = f["iItemId"];
                            b = b && Upsert("Clients", dClient, true, false) > 0;
                        }
                        return XBool(b);
                    }
                case "DelClient":
                    return XBool(Delete("Clients", d) > 0);
                case "SetLangName":
                    {
                        // iSubType: 0 the item's name, 1 its city, otherwise a room type's name.
                        int iSubType = Convert.ToInt32(f["iSubType"]);
                        if (iSubType <= 1)
                            return XInt(Upsert("ItemsLang", P2(d, iSubType == 0 ? "sName" : "sCityName", f["sName"]), false, false));
                        d["iSubItemId"] = f["iRefId"];
                        return XInt(Upsert("SubItemsLang", d, false, false));
                    }

                // activities
                case "InsUpdActivities":
                    {
                        long n = 0;
                        foreach (JObject o in Objects(JToken.Parse(f["lst"])))
                        {
                            Dictionary<string, string> dLine = Row(o);
                            dLine["iItemId"] = f["iItemId"];
                            dLine["iAddsLineId"] = f["iAddsLineId"];
                            n += Upsert("Activities", dLine, false, false);
                        }
                        return XBool(n > 0);
                    }
                case "dsInsUpdActivity":
                    Upsert("Activities", d, false, false);
                    return XDs(Table("Activities", "SELECT * FROM Activities WHERE iItemId = @iItemId AND iAddsLineId = @iAddsLineId AND iIndex = @iIndex",
                        P("iItemId", iItemId, "iAddsLineId", Convert.ToInt32(f["iAddsLineId"]), "iIndex", Convert.ToInt32(f["iIndex"]))));

                // reservations
                case "InsUpdRes_NewWay":
                    return InsUpdRes(iItemId, JObject.Parse(f["Res"]));
                case "CancelReservation":
                    return XBool(SetOrderStatus(iItemId, f, 0));
                case "RevivedReservation":
                    return XBool(SetOrderStatus(iItemId, f, 1));
                case "UpdResLines":
                    return UpdResLines(iItemId, f);
                case "ReCalcOrderPrice":
                    return XInt(ReCalcOrderPrice(iItemId, Convert.ToInt32(f["iOrderId"]), Convert.ToInt32(f["iLineType"])));
                case "Res_Mark_Paid":
                    return XInt(Exec("UPDATE Reservations SET bPaid = 1, dtRepl = @dtRepl WHERE iItemId = @iItemId AND iOrderId = @iOrderId AND (iLineId = @iLineId OR @iLineId = 0)",
                        P("dtRepl", Now(), "iItemId", iItemId, "iOrderId", Convert.ToInt32(f["iOrderId"]), "iLineId", Convert.ToInt32(f["iLineId"]))));
                case "DelResExtra":
                    return XInt(Delete("Adds", P2(d, "bIsJournalVoucher", null)));
                case "InsUpd_ResNightPrice":
                    return XInt(ResNightPrice(f["sNightPrices"]));
                case "ReplByLocal_Orders":
                    {
                        Dictionary<string, string> dOrder = Row(JObject.Parse(f["Row"]));
                        return XInt(Upsert("Orders", dOrder, false, false) > 0 ? Convert.ToInt64(dOrder["iOrderId"]) : 0);
                    }
                case "GetSIInternetPrice":
                    return XDs(SIInternetPrice(iItemId, f));
                case "UpdDynamicInventory_Line":
                    {
                        // The stock of an extra for a day, kept as a counter of the item.
                        string sName = "Inventory_" + f["iExtraId"] + "_" + DateTime.Parse(f["dtDate"], CultureInfo.InvariantCulture).ToString("yyyyMMdd");
                        long n = Long("SELECT iValue FROM Counters WHERE iItemId = @iItemId AND sName = @sName", P("iItemId", iItemId, "sName", sName)) + Convert.ToInt32(f["iQty"]);
                        Exec("INSERT OR REPLACE INTO Counters (iItemId, sName, iValue, dtValue) VALUES (@iItemId, @sName, @iValue, @dtValue)", P("iItemId", iItemId, "sName", sName, "iValue", n, "dtValue", Now()));
                        return XInt(n);
                    }
                case "Locker_Hold":
                    return XInt(LockerHold(iItemId, f));
                case "Locker_Assign":
                    {
                        int iLocker = Convert.ToInt32(f["iLeftId"]);
                        // As the station does it off line: the held locker moves to iRightId, inactive, its text cleared.
                        return XInt(Exec("UPDATE tblJoins SET iRightId = @iLocker, iLeftId = 0, bActive = 0, sText = '', dtRepl = @dtRepl WHERE iItemId = @iItemId AND iLeftId = @iLocker AND bActive = 1",
                            P("iLocker", iLocker, "dtRepl", Now(), "iItemId", iItemId)) > 0 ? iLocker : 0);
                    }
                case "Locker_Release":
                    return XInt(Exec("UPDATE tblJoins SET bActive = 0, dtRepl = @dtRepl WHERE iItemId = @iItemId AND iLeftId = @iLeftId AND iRightId = @iRightId",
                        P("dtRepl", Now(), "iItemId", iItemId, "iLeftId", Convert.ToInt32(f["iLeftId"]), "iRightId", Convert.ToInt32(f["iRightId"]))) > 0 ? 1 : 0);

                // invoices
                case "InsInvoiceHeader":
                    {
                        // A new invoice: the next internal key of the item, and the next number of its type.
                        d["iInvoiceInternalKey"] = "0";
                        d["iInvoiceId"] = Long("SELECT ifnull(max(iInvoiceId), 0) + 1 FROM InvoiceHeader WHERE iItemId = @iItemId AND iInvoiceType = @iInvoiceType",
                            P("iItemId", iItemId, "iInvoiceType", Convert.ToInt32(f["iInvoiceType"]))).ToString(CultureInfo.InvariantCulture);
                        d["bStatus"] = "true";
                        return XInt(Upsert("InvoiceHeader", d, true, false));
                    }
                case "InsInvoice_OffLineToOnLine":
                    return XInt(InvoiceOffLineToOnLine(iItemId, f));
                case "InvoiceSetPrint":
                    d["bPrint"] = "true";
                    return XBool(Upsert("InvoiceHeader", d, false, true) > 0);
                case "InvoiceCount":
                    return XInt(Long("SELECT count(*) FROM InvoiceHeader WHERE iItemId = @iItemId", P("iItemId", iItemId)));
                case "InvoiceJoin_CancelJoin":
                    return XBool(Exec("UPDATE InvoiceJoin SET iLineStatus = 0, dtRepl = @dtRepl WHERE iItemId = @iItemId AND iInvInternalKey = @iInvInternalKey",
                        P("dtRepl", Now(), "iItemId", iItemId, "iInvInternalKey", Convert.ToInt32(f["iInvInternalKey"]))) > 0);
                case "InvoiceJoin_UpdAfterInvoiceCanceled":
                    return XBool(Exec("UPDATE InvoiceJoin SET iLineStatus = 0, dtRepl = @dtRepl WHERE iItemId = @iItemId AND iBaseInvInternalKey = @iBaseInvInternalKey",
                        P("dtRepl", Now(), "iItemId", iItemId, "iBaseInvInternalKey", Convert.ToInt32(f["iBaseInvInternalKey"]))) >= 0);
                case "InvoiceJoin_UpdAfterRecieptCanceled":
                    return XBool(Exec("UPDATE InvoiceJoin SET iLineStatus = 0, dtRepl = @dtRepl WHERE iItemId = @iItemId AND iInvInternalKey = @iInvInternalKey",
                        P("dtRepl", Now(), "iItemId", iItemId, "iInvInternalKey", Convert.ToInt32(f["iInvInternalKey"]))) >= 0);

                // cleaning
                case "SchedManualCleaning":
                    d["iLineId"] = "0";
                    d["bManualSched"] = "true";
                    d["iLineStatus"] = "1";
                    return XInt(Upsert("CleaningsLines", d, true, false));
                case "SchedAutoRoomCleanings":
                    return XInt(SchedAutoRoomCleanings(iItemId, Convert.ToInt32(f["iRefLineId"])));
                case "DelClean":
                    return XInt(Delete("CleaningsLines", d));

                // CDBInterface's on-line writes
                case "InsUpdExtra":
                    {
                        // e<Name> is column i<Name>, sBonCookOptions is sCookOptions.
                        Dictionary<string, string> dExtra = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        foreach (KeyValuePair<string, string> kv in SetFields(Row(JObject.Parse(f["Extra"]))))
                            dExtra[kv.Key == "sBonCookOptions" ? "sCookOptions" : kv.Key.StartsWith("e") ? "i" + kv.Key.Substring(1) : kv.Key] = kv.Value;
                        dExtra["iItemId"] = f["iItemId"];
                        return XInt(Upsert("ItemExtrasPriceList", dExtra, true, false));
                    }
                case "Upsert_SubItem":
                    return XInt(Upsert("SubItems", P2(Row(JObject.Parse(f["SI"])), "iItemId", f["iItemId"]), true, false));
                case "InsUpdWorkersScheduler":
                    return XInt(Upsert("WorkersScheduler", P2(Row(JObject.Parse(f["Line"])), "iItemId", f["iItemId"]), true, false));
                case "InsUpdAddsMealsTiming":
                    return XBool(Upsert("AddsMealsTiming", P2(Row(JObject.Parse(f["Line"])), "iItemId", f["iItemId"]), false, false) > 0);
                case "InvoiceJoin_UpdKey":
                    return XBool(Exec("UPDATE InvoiceJoin SET iInvInternalKey = @iKey, dtRepl = @dtRepl WHERE iItemId = @iItemId AND ifnull(iInvInternalKey, 0) = 0 AND iLineStatus = 1",
                        P("iKey", Convert.ToInt32(f["iInvInternalKey"]), "dtRepl", Now(), "iItemId", iItemId)) >= 0);
                case "UpdResLinesLines_iCouponInvoiceId":
                    // An extra's coupon (reference type 2) stands on the extra; a room's on its ResLinesLines line.
                    return XBool(Exec("UPDATE " + (f["iCouponType"] == "2" ? "Adds" : "ResLinesLines") + " SET iCouponInvoiceId = @iKey, dtRepl = @dtRepl WHERE iItemId = @iItemId AND iLineId = @iLineId",
                        P("iKey", Convert.ToInt32(f["iCouponInvoiceId"]), "dtRepl", Now(), "iItemId", iItemId, "iLineId", Convert.ToInt32(f["iLineId"]))) > 0);
                case "MoveRoom":
                    {
                        DateTime dtStart = DateTime.Parse(f["dtStart"], CultureInfo.InvariantCulture).Date;
                        d["dtStart"] = dtStart.ToString("yyyy-MM-dd");
                        d["dtEnd"] = dtStart.AddDays(Math.Max(Convert.ToInt32(f["iNights"]) - 1, 0)).ToString("yyyy-MM-dd");
                        return XInt(Upsert("Reservations", d, false, true, null, true));
                    }
                case "SplitRoom":
                    return XInt(SplitRoom(iItemId, f));
                case "UpdReservation_TryMergeRoom":
                    return XInt(TryMergeRoom(iItemId, Convert.ToInt32(f["iLineId"])));
                case "AgencyChannels_SearchHotels":
                    {
                        // The hotels of the chain (or the one asked for); their rooms are not priced here.
                        StringBuilder sb = new StringBuilder(_sXmlHead + "<wsSearchHorels_Response><aHotels>");
                        foreach (DataRow dr in Table("Items", "SELECT iItemId FROM Items WHERE (@iItemId = 0 OR iItemId = @iItemId)", P("iItemId", iItemId)).Rows)
                            sb.Append("<wsSearchHotel><iHotelCode>" + dr["iItemId"] + "</iHotelCode></wsSearchHotel>");
                        return sb.Append("</aHotels></wsSearchHorels_Response>").ToString();
                    }

                // exchange rates and mail
                case "GetExchangeRates":
                    return XDs(ExchangeRates(f));
                case "SetExchangeRates":
                    d["dtDate"] = DateTime.Parse(f["dtDate"], CultureInfo.InvariantCulture).Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                    return XBool(Exec("INSERT OR REPLACE INTO ServerExchangeRates (iCurrency, dtDate, cExchangeRate_1, cExchangeRate_2, cExchangeRate_3) VALUES (@iCurrency, @dtDate, @cExchangeRate_1, @cExchangeRate_2, @cExchangeRate_3)",
                        d.ToDictionary(kv => kv.Key, kv => (object)kv.Value)) > 0);
                case "Mail_Get_Smtp":
                    return MailSmtp(iItemId, Convert.ToInt32(f["Type"]));
            }
            throw new NotSupportedException("no operation " + sOp);
        }

        private static Dictionary<string, string> P2(Dictionary<string, string> d, string sName, string sValue)
        {
            Dictionary<string, string> d2 = new Dictionary<string, string>(d, StringComparer.OrdinalIgnoreCase);
            if (sValue == null) d2.Remove(sName);
            else d2[sName] = sValue;
            return d2;
        }

        /// <summary>
        /// Sign-in stand-in: the item and user of the user name (else the first item), with a
        /// licence that is never valid (off-line, no licence type, expired in 2001).
        /// </summary>
        private DataTable ClientDetails(string sUsrName)
        {
            DataTable tUser = Table("Users", "SELECT iItemId, iUserId FROM Users WHERE sUserName = @sUserName", P("sUserName", sUsrName ?? ""));
            short iItemId = tUser.Rows.Count > 0 ? Convert.ToInt16(tUser.Rows[0]["iItemId"]) : (short)Math.Max(1, Long("SELECT ifnull(min(iItemId), 1) FROM Items"));
            int iUserId = tUser.Rows.Count > 0 ? Convert.ToInt32(tUser.Rows[0]["iUserId"]) : 0;
            long iParentItemId = Long("SELECT ifnull(iParentItemId, 0) FROM Items WHERE iItemId = @iItemId", P("iItemId", iItemId));
            DataTable t = NewTable("ClientDetails", "iItemId", typeof(short), "iUserId", typeof(int), "bClientOnLine", typeof(bool),
                "iLicenseType", typeof(int), "dtLicense", typeof(DateTime), "dtNow", typeof(DateTime), "iParentItemId", typeof(short),
                "iChainStatus", typeof(int), "bHotel", typeof(bool));
            t.Rows.Add(iItemId, iUserId, false, 0, new DateTime(2001, 1, 1), DateTime.Now, (short)(iParentItemId > 0 ? iParentItemId : iItemId), 0, true);
            return t;
        }

        /// <summary>
        /// The rows of a table changed at or after sdtStart (all rows of a table without dtRepl),
        /// of one item and one order when they are given; the licence tables answer no rows.
        /// </summary>
        private DataTable TblRepl(short iItemId, string sTblName, string sdtStart, int iPKEntity)
        {
            DateTime dtFrom;
            if (!DateTime.TryParse(sdtStart, CultureInfo.InvariantCulture, DateTimeStyles.None, out dtFrom)) dtFrom = new DateTime(2000, 1, 1);
            Dictionary<string, object> dP = P("dtFrom", dtFrom.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), "iItemId", iItemId, "iPKEntity", iPKEntity);
            switch (sTblName)
            {
                case "dtLicense":
                    return NewTable("License", "bClientOnLine", typeof(bool), "dtLicense", typeof(DateTime), "iLicense", typeof(int));
                case "ItemLicense":
                    return NewTable("ItemLicense", "iLicenseType", typeof(int), "dtLicense", typeof(DateTime));
                case "iMaxClient":
                    return Table("iMaxClient", "SELECT ifnull(max(iClientId), 0) AS iClientId FROM Clients WHERE iItemId = @iItemId", dP);
                case "CheckDbIntegrity":
                    return Table("CheckDbIntegrity", "SELECT (SELECT count(*) FROM Orders WHERE iItemId = @iItemId) AS iOrders, " +
                        "(SELECT count(*) FROM Reservations WHERE iItemId = @iItemId AND bOnLine = 1) AS iReservations, " +
                        "(SELECT count(*) FROM Adds WHERE iItemId = @iItemId) AS iAdds, (SELECT count(*) FROM Clients WHERE iItemId = @iItemId) AS iClients, " +
                        "(SELECT count(*) FROM InvoiceHeader WHERE iItemId = @iItemId) AS iInvoiceHeader, (SELECT count(*) FROM InvoiceLines WHERE iItemId = @iItemId) AS iInvoiceLines, " +
                        "(SELECT count(*) FROM InvoiceTender WHERE iItemId = @iItemId) AS iInvoiceTender, (SELECT count(*) FROM InvoiceJoin WHERE iItemId = @iItemId) AS iInvoiceJoin", dP);
            }
            string sName = Table("t", "SELECT name FROM sqlite_master WHERE type = 'table' AND name = @name COLLATE NOCASE", P("name", sTblName ?? ""))
                .Rows.Cast<DataRow>().Select(r => r["name"].ToString()).FirstOrDefault();
            if (sName == null) throw new ArgumentException("no table " + sTblName);
            Dictionary<string, string> dCols = Columns(sName);
            List<string> aWhere = new List<string>();
            if (dCols.ContainsKey("dtRepl")) aWhere.Add("dtRepl >= @dtFrom");
            if (iItemId > 0 && dCols.ContainsKey("iItemId")) aWhere.Add("iItemId = @iItemId");
            if (iPKEntity > 0 && dCols.ContainsKey("iOrderId")) aWhere.Add("iOrderId = @iPKEntity");
            DataTable t = Table(sName, "SELECT * FROM [" + sName + "]" + (aWhere.Count > 0 ? " WHERE " + string.Join(" AND ", aWhere) : ""), dP);
            try
            {
                t.PrimaryKey = Keys(sName).Where(k => t.Columns.Contains(k)).Select(k => t.Columns[k]).ToArray();
            }
            catch { }
            return t;
        }

        /// <summary>Raises the item's next order id to at least iOrderId; answers the next id.</summary>
        private long InitOrderId(short iItemId, int iOrderId)
        {
            long iNext = Math.Max(iOrderId, Long("SELECT ifnull(max(iOrderId), 0) + 1 FROM Orders WHERE iItemId = @iItemId", P("iItemId", iItemId)));
            iNext = Math.Max(iNext, Long("SELECT ifnull(iValue, 0) FROM Counters WHERE iItemId = @iItemId AND sName = 'iOrderId'", P("iItemId", iItemId)));
            Exec("INSERT OR REPLACE INTO Counters (iItemId, sName, iValue, dtValue) VALUES (@iItemId, 'iOrderId', @iValue, @dtValue)", P("iItemId", iItemId, "iValue", iNext, "dtValue", Now()));
            return iNext;
        }

        private long NextOrderId(short iItemId)
        {
            long iNext = InitOrderId(iItemId, 1);
            Exec("UPDATE Counters SET iValue = @iValue WHERE iItemId = @iItemId AND sName = 'iOrderId'", P("iItemId", iItemId, "iValue", iNext + 1));
            return iNext;
        }

        /// <summary>
        /// IsSame_Order_&lt;line type&gt; / IsSame_Invoice: 1 when the station's newest order (or
        /// invoice) is the server's newest too, with the same creation time. IsUseCashReg: 1 when
        /// the item has cash-register invoices.
        /// </summary>
        private int GeneralCheck(short iItemId, string sWhat, string s1, string s2)
        {
            if (sWhat.StartsWith("IsSame_Order_"))
            {
                Dictionary<string, object> dP = P("iItemId", iItemId, "iLineType", Convert.ToInt32(sWhat.Substring(13)), "iOrderId", Convert.ToInt32(s1), "dtCreated", s2);
                bool bSame = Long("SELECT count(*) FROM Orders WHERE iItemId = @iItemId AND iLineType = @iLineType AND iOrderId = @iOrderId AND dtCreated = @dtCreated", dP) > 0;
                bool bNewer = Long("SELECT count(*) FROM Orders WHERE iItemId = @iItemId AND dtCreated > @dtCreated", dP) > 0;
                return bSame && !bNewer ? 1 : 0;
            }
            if (sWhat == "IsSame_Invoice")
            {
                Dictionary<string, object> dP = P("iItemId", iItemId, "iKey", Convert.ToInt32(s1), "dtCreated", s2);
                bool bSame = Long("SELECT count(*) FROM InvoiceHeader WHERE iItemId = @iItemId AND iInvoiceInternalKey = @iKey AND dtCreated = @dtCreated", dP) > 0;
                bool bNewer = Long("SELECT count(*) FROM InvoiceHeader WHERE iItemId = @iItemId AND iInvoiceInternalKey > @iKey AND (bForceOffLine IS NULL OR bForceOffLine = 0)", dP) > 0;
                return bSame && !bNewer ? 1 : 0;
            }
            if (sWhat == "IsUseCashReg")
                return Long("SELECT count(*) FROM InvoiceHeader WHERE iItemId = @iItemId AND iCashRegistrNo > 0", P("iItemId", iItemId)) > 0 ? 1 : 0;
            throw new ArgumentException("GeneralCheck " + sWhat);
        }

        /// <summary>The next number of a numerator, restarting at 1 each DAY, MONTH or YEAR when so asked.</summary>
        private int NextNumerator(short iItemId, string sName, string sPeriod)
        {
            DataTable t = Table("Counters", "SELECT iValue, dtValue FROM Counters WHERE iItemId = @iItemId AND sName = @sName", P("iItemId", iItemId, "sName", sName));
            int n = t.Rows.Count > 0 ? Convert.ToInt32(t.Rows[0]["iValue"]) : 0;
            DateTime dtLast = t.Rows.Count > 0 ? Convert.ToDateTime(t.Rows[0]["dtValue"]) : DateTime.Now;
            DateTime dtNow = DateTime.Now;
            bool bReset = (sPeriod == "DAY" && dtLast.Date != dtNow.Date) || (sPeriod == "MONTH" && (dtLast.Month != dtNow.Month || dtLast.Year != dtNow.Year))
                || (sPeriod == "YEAR" && dtLast.Year != dtNow.Year);
            n = bReset ? 1 : n + 1;
            Exec("INSERT OR REPLACE INTO Counters (iItemId, sName, iValue, dtValue) VALUES (@iItemId, @sName, @iValue, @dtValue)", P("iItemId", iItemId, "sName", sName, "iValue", n, "dtValue", Now()));
            return n;
        }

        /// <summary>
        /// A reservation written whole: the order (a new order id when it has none), its room lines
        /// and extras (new line ids when they have none), the lines and extras to delete, then the
        /// order's price. Answers the order id and the ids of the lines written.
        /// </summary>
        private string InsUpdRes(short iItemId, JObject Res)
        {
            JObject Header = (JObject)Res["Header"];
            Dictionary<string, string> dH = Row(Header);
            string sLineType = dH.ContainsKey("eLineType") ? dH["eLineType"] : "0";
            long iOrderId = Convert.ToInt64(dH["iOrderId"] ?? "0");
            if (iOrderId <= 0) iOrderId = NextOrderId(iItemId);
            dH["iItemId"] = iItemId.ToString();
            dH["iOrderId"] = iOrderId.ToString();
            dH["iLineType"] = sLineType;
            if (dH.ContainsKey("iItemClientId")) dH["iClientId"] = dH["iItemClientId"];
            if (dH.ContainsKey("eResMode")) dH["iResMode"] = dH["eResMode"];
            if (!dH.ContainsKey("dtCreated") || dH["dtCreated"] == null || dH["dtCreated"].StartsWith("0001")) dH["dtCreated"] = Now();
            dH["dtUpdate"] = Now();
            Upsert("Orders", dH, false, false);

            StringBuilder sbRooms = new StringBuilder();
            foreach (JObject Line in Objects(Res["aLines"]))
            {
                Dictionary<string, string> dL = Row(Line);
                dL["iItemId"] = iItemId.ToString();
                dL["iOrderId"] = iOrderId.ToString();
                dL["iLineType"] = sLineType;
                if (dL.ContainsKey("eBoardBase")) dL["iBoardBase"] = dL["eBoardBase"];
                dL["bOnLine"] = "true";
                dL["dtUpdate"] = Now();
                long iLineId = Upsert("Reservations", dL, true, false);
                sbRooms.Append("<InsUpdRoom><LineId>" + iLineId + "</LineId></InsUpdRoom>");
            }
            StringBuilder sbAdds = new StringBuilder();
            foreach (JObject Extra in Objects(Res["aResExtras"]))
            {
                Dictionary<string, string> dE = Row(Extra);
                dE["iItemId"] = iItemId.ToString();
                dE["iOrderId"] = iOrderId.ToString();
                dE["iLineType"] = sLineType;
                if (dE.ContainsKey("sDesc")) dE["sAdds"] = dE["sDesc"];
                if (dE.ContainsKey("cPrice")) dE["cAdds"] = dE["cPrice"];
                dE["bOnLine"] = "true";
                dE["dtUpdate"] = Now();
                sbAdds.Append("<int>" + Upsert("Adds", dE, true, false) + "</int>");
            }
            foreach (JObject Line in Objects(Res["aRoomsToDelete"]))
                Delete("Reservations", new Dictionary<string, string> { { "iItemId", iItemId.ToString() }, { "iLineId", (string)Line["iLineId"] } });
            foreach (JObject Extra in Objects(Res["aExtrasToDelete"]))
                Delete("Adds", new Dictionary<string, string> { { "iItemId", iItemId.ToString() }, { "iLineId", (string)Extra["iLineId"] } });
            ReCalcOrderPrice(iItemId, (int)iOrderId, Convert.ToInt32(sLineType));

            return _sXmlHead + "<wsInsUpdRes_response><iItemId>" + iItemId + "</iItemId><iOrderId>" + iOrderId + "</iOrderId><iLineType>" + sLineType +
                "</iLineType><sErrMessage /><Rooms>" + sbRooms + "</Rooms><Adds>" + sbAdds + "</Adds></wsInsUpdRes_response>";
        }

        private DataTable ResLine(short iItemId, int iLineId)
        {
            return Table("Reservations", "SELECT * FROM Reservations WHERE iItemId = @iItemId AND iLineId = @iLineId", P("iItemId", iItemId, "iLineId", iLineId));
        }

        /// <summary>
        /// The room line that holds dtSplit ends the night before it; a copy of it (a new line id)
        /// covers dtSplit on. Answers the new line's id.
        /// </summary>
        private long SplitRoom(short iItemId, NameValueCollection f)
        {
            DateTime dtSplit = DateTime.Parse(f["dtSplit"], CultureInfo.InvariantCulture).Date;
            DataTable t = ResLine(iItemId, Convert.ToInt32(f["iLineId"]));
            if (t.Rows.Count == 0 || dtSplit <= Convert.ToDateTime(t.Rows[0]["dtStart"]).Date || dtSplit > Convert.ToDateTime(t.Rows[0]["dtEnd"]).Date) return 0;
            Dictionary<string, string> dNew = t.Columns.Cast<DataColumn>().Where(c => !(t.Rows[0][c] is DBNull))
                .ToDictionary(c => c.ColumnName, c => t.Rows[0][c] is DateTime ? ((DateTime)t.Rows[0][c]).ToString("yyyy-MM-dd HH:mm:ss") : Convert.ToString(t.Rows[0][c], CultureInfo.InvariantCulture));
            dNew["iLineId"] = "0";
            dNew["dtStart"] = dtSplit.ToString("yyyy-MM-dd");
            dNew["dtUpdate"] = Now();
            long iNewLineId = Upsert("Reservations", dNew, true, false);
            Exec("UPDATE Reservations SET dtEnd = @dtEnd, dtUpdate = @dtRepl, dtRepl = @dtRepl WHERE iItemId = @iItemId AND iLineId = @iLineId",
                P("dtEnd", dtSplit.AddDays(-1).ToString("yyyy-MM-dd HH:mm:ss"), "dtRepl", Now(), "iItemId", iItemId, "iLineId", Convert.ToInt32(f["iLineId"])));
            return iNewLineId;
        }

        /// <summary>
        /// A room line that starts the day after another active line of the same order, room and
        /// room type ends is merged into it; answers the merged line's id (0 when none).
        /// </summary>
        private long TryMergeRoom(short iItemId, int iLineId)
        {
            DataTable t = ResLine(iItemId, iLineId);
            if (t.Rows.Count == 0) return 0;
            DataRow r = t.Rows[0];
            Dictionary<string, object> dP = P("iItemId", iItemId, "iLineId", iLineId, "iOrderId", r["iOrderId"], "iLineType", r["iLineType"], "iRoomId", r["iRoomId"],
                "iSubItemId", r["iSubItemId"], "dtPrevEnd", Convert.ToDateTime(r["dtStart"]).Date.AddDays(-1).ToString("yyyy-MM-dd"),
                "dtEnd", Convert.ToDateTime(r["dtEnd"]).ToString("yyyy-MM-dd HH:mm:ss"), "dtRepl", Now());
            long iPrev = Long("SELECT iLineId FROM Reservations WHERE iItemId = @iItemId AND iOrderId = @iOrderId AND iLineType = @iLineType AND iRoomId = @iRoomId AND iSubItemId = @iSubItemId " +
                "AND iLineStatus = 1 AND iLineId <> @iLineId AND date(dtEnd) = date(@dtPrevEnd)", dP);
            if (iPrev == 0) return 0;
            dP["iPrev"] = iPrev;
            Exec("UPDATE Reservations SET dtEnd = @dtEnd, cPrice = ifnull(cPrice, 0) + (SELECT ifnull(cPrice, 0) FROM Reservations WHERE iItemId = @iItemId AND iLineId = @iLineId), " +
                "dtUpdate = @dtRepl, dtRepl = @dtRepl WHERE iItemId = @iItemId AND iLineId = @iPrev", dP);
            Exec("UPDATE Reservations SET iLineStatus = 0, dtUpdate = @dtRepl, dtRepl = @dtRepl WHERE iItemId = @iItemId AND iLineId = @iLineId", dP);
            return iPrev;
        }

        /// <summary>Cancels (0) or revives (1) an order with its room lines and extras.</summary>
        private bool SetOrderStatus(short iItemId, NameValueCollection f, int iStatus)
        {
            Dictionary<string, object> dP = P("iItemId", iItemId, "iOrderId", Convert.ToInt32(f["iOrderId"]), "iLineType", Convert.ToInt32(f["iLineType"]),
                "iStatus", iStatus, "iUpdateBy", Convert.ToInt32(f["iUpdateBy"]), "dtRepl", Now());
            int n = Exec("UPDATE Orders SET iStatus = @iStatus, dtUpdate = @dtRepl, dtRepl = @dtRepl WHERE iItemId = @iItemId AND iOrderId = @iOrderId AND iLineType = @iLineType", dP);
            Exec("UPDATE Reservations SET iLineStatus = @iStatus, iUpdateBy = @iUpdateBy, dtUpdate = @dtRepl, dtRepl = @dtRepl WHERE iItemId = @iItemId AND iOrderId = @iOrderId AND iLineType = @iLineType", dP);
            Exec("UPDATE Adds SET iLineStatus = @iStatus, iUpdateBy = @iUpdateBy, dtUpdate = @dtRepl, dtRepl = @dtRepl WHERE iItemId = @iItemId AND iOrderId = @iOrderId AND iLineType = @iLineType", dP);
            return n > 0;
        }

        /// <summary>Writes the room lines of several orders; answers each line's id (0 when it failed).</summary>
        private string UpdResLines(short iItemId, NameValueCollection f)
        {
            JArray aOrderIds = JArray.Parse(f["aiOrderIds"]);
            StringBuilder sb = new StringBuilder(_sXmlHead + "<ArrayOfInt>");
            int i = 0;
            foreach (JObject Line in Objects(JToken.Parse(f["aLines"])))
            {
                Dictionary<string, string> dL = Row(Line);
                dL["iItemId"] = iItemId.ToString();
                dL["iOrderId"] = (string)aOrderIds[i++];
                dL["iLineType"] = f["iLineType"];
                dL["iUpdateBy"] = f["iUpdateBy"];
                if (dL.ContainsKey("eBoardBase")) dL["iBoardBase"] = dL["eBoardBase"];
                dL["dtUpdate"] = Now();
                sb.Append("<int>" + Upsert("Reservations", dL, true, false) + "</int>");
            }
            return sb.Append("</ArrayOfInt>").ToString();
        }

        /// <summary>The order's price: its active room lines, its active extras and their total.</summary>
        private int ReCalcOrderPrice(short iItemId, int iOrderId, int iLineType)
        {
            Dictionary<string, object> dP = P("iItemId", iItemId, "iOrderId", iOrderId, "iLineType", iLineType, "dtRepl", Now());
            Exec("UPDATE Orders SET cPrice = (SELECT ifnull(sum(cPrice), 0) FROM Reservations R WHERE R.iItemId = @iItemId AND R.iOrderId = @iOrderId AND R.iLineType = @iLineType AND ifnull(R.iLineStatus, 1) > 0), " +
                "cAdds = (SELECT ifnull(sum(cAdds), 0) FROM Adds A WHERE A.iItemId = @iItemId AND A.iOrderId = @iOrderId AND A.iLineType = @iLineType AND ifnull(A.iLineStatus, 1) > 0), dtRepl = @dtRepl " +
                "WHERE iItemId = @iItemId AND iOrderId = @iOrderId AND iLineType = @iLineType", dP);
            return Exec("UPDATE Orders SET cTotal = ifnull(cPrice, 0) + ifnull(cAdds, 0) WHERE iItemId = @iItemId AND iOrderId = @iOrderId AND iLineType = @iLineType", dP);
        }

        /// <summary>
        /// The night prices of room lines, as CResNightPriceList sends them: lines joined by "~",
        /// fields by "^" (iItemId, iReservationsLineId, iOrderId, iResLineId, iIndex, iAdults,
        /// iChilds, iInfants, cPrice, bActive, iBoardBase).
        /// </summary>
        private int ResNightPrice(string sNightPrices)
        {
            int n = 0;
            foreach (string sLine in (sNightPrices ?? "").Split(new[] { '~' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] a = sLine.Split('^');
                decimal cPrice;
                if (!decimal.TryParse(a[8], NumberStyles.Any, CultureInfo.CurrentCulture, out cPrice)) cPrice = decimal.Parse(a[8], NumberStyles.Any, CultureInfo.InvariantCulture);
                Dictionary<string, string> d = new Dictionary<string, string>
                {
                    { "iItemId", a[0] }, { "iReservationsLineId", a[1] }, { "iIndex", a[4] }, { "iNightIndex", a[4] }, { "iAdults", a[5] },
                    { "iChilds", a[6] }, { "iInfants", a[7] }, { "cPrice", cPrice.ToString(CultureInfo.InvariantCulture) }, { "bActive", a[9] },
                    { "iBoardBase", a.Length > 10 ? a[10] : "0" },
                };
                n += (int)Upsert("ResNightPrice", d, false, false);
            }
            return n;
        }

        /// <summary>
        /// The price of a room type for a stay, night by night, from the item's price lines valid on
        /// each night (weekend nights: Friday and Saturday).
        /// </summary>
        private DataTable SIInternetPrice(short iItemId, NameValueCollection f)
        {
            DataTable t = NewTable("SIInternetPrice", "iNightIndex", typeof(int), "cPrice", typeof(decimal), "sRestrictionRemark", typeof(string));
            DateTime dtStart = DateTime.Parse(f["dtStart"], CultureInfo.InvariantCulture).Date;
            Dictionary<string, string> dCols = Columns("ItemPrice");
            bool bPrices = dCols.ContainsKey("cMidWeek") && dCols.ContainsKey("cWeekEnd");
            for (int i = 0; i < Convert.ToInt32(f["iNights"]); i++)
            {
                DateTime dt = dtStart.AddDays(i);
                decimal cPrice = 0;
                string sRemark = "";
                if (bPrices)
                {
                    DataTable tp = Table("ItemPrice", "SELECT cMidWeek, cWeekEnd FROM ItemPrice WHERE iItemId = @iItemId AND iSubItemId = @iSubItemId AND dtStart <= @dt AND dtEnd >= @dt ORDER BY dtRepl DESC",
                        P("iItemId", iItemId, "iSubItemId", Convert.ToInt32(f["iSubItemId"]), "dt", dt.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)));
                    if (tp.Rows.Count > 0)
                        cPrice = Convert.ToDecimal(tp.Rows[0][dt.DayOfWeek == DayOfWeek.Friday || dt.DayOfWeek == DayOfWeek.Saturday ? "cWeekEnd" : "cMidWeek"]);
                    else
                        sRemark = "No price on " + dt.ToString("yyyy-MM-dd");
                }
                else
                    sRemark = "No price list";
                t.Rows.Add(i, cPrice, sRemark);
            }
            return t;
        }

        /// <summary>
        /// Holds the first locker of the range ("1-10,15") that no active hold or assignment takes
        /// until the checkout day; answers its number, 0 when all are taken.
        /// </summary>
        private int LockerHold(short iItemId, NameValueCollection f)
        {
            HashSet<int> Taken = new HashSet<int>();
            foreach (DataRow dr in Table("tblJoins", "SELECT iLeftId, iRightId, sText FROM tblJoins WHERE iItemId = @iItemId AND bActive = 1", P("iItemId", iItemId)).Rows)
            {
                string[] a = dr["sText"].ToString().Split(',');
                DateTime dtCO;
                if (a.Length > 2 && DateTime.TryParse(a[2], out dtCO) && dtCO.Date.AddHours(20) < DateTime.Now) continue;
                Taken.Add(Convert.ToInt32(dr["iLeftId"] is DBNull ? 0 : dr["iLeftId"]));
            }
            foreach (string sRange in (f["sText"] ?? "").Split(','))
            {
                string[] a = sRange.Split('-');
                int iLow, iHigh;
                if (!int.TryParse(a[0].Trim(), out iLow)) continue;
                if (a.Length < 2 || !int.TryParse(a[1].Trim(), out iHigh)) iHigh = iLow;
                for (int i = iLow; i <= iHigh; i++)
                {
                    if (Taken.Contains(i)) continue;
                    DateTime dtCheckout = DateTime.Parse(f["dtCheckout"], CultureInfo.InvariantCulture);
                    Upsert("tblJoins", new Dictionary<string, string> { { "iItemId", iItemId.ToString() }, { "iLineId", "0" }, { "iLeftId", i.ToString() },
                        { "iRightId", "0" }, { "bActive", "true" }, { "sText", "H,0," + dtCheckout.ToString("dd/MM/yyyy") } }, true, false);
                    return i;
                }
            }
            return 0;
        }

        /// <summary>
        /// Closes an invoice uploaded from off-line work: its lines and tenders must all have come;
        /// then its status and print flag are set and the upload is logged.
        /// </summary>
        private int InvoiceOffLineToOnLine(short iItemId, NameValueCollection f)
        {
            Dictionary<string, object> dP = P("iItemId", iItemId, "iKey", Convert.ToInt32(f["iInvoiceInternalKey"]), "bStatus", f["bStatus"] == "true",
                "bPrint", f["bPrint"] == "true", "dtRepl", Now(), "iTransId", Convert.ToInt32(f["iLocalInvoiceInternalKey"]));
            if (Long("SELECT count(*) FROM InvoiceLines WHERE iItemId = @iItemId AND iInvoiceInternalKey = @iKey", dP) != Convert.ToInt32(f["iLines"])
                || Long("SELECT count(*) FROM InvoiceTender WHERE iItemId = @iItemId AND iInvoiceInternalKey = @iKey", dP) != Convert.ToInt32(f["iTenders"]))
                return 0;
            Exec("UPDATE InvoiceHeader SET bStatus = @bStatus, bPrint = @bPrint, dtRepl = @dtRepl WHERE iItemId = @iItemId AND iInvoiceInternalKey = @iKey", dP);
            Exec("INSERT OR REPLACE INTO OffLineToOnLineLog (iItemId, iTransId, dtRepl) VALUES (@iItemId, @iTransId, @dtRepl)", dP);
            return 1;
        }

        /// <summary>A daily cleaning line for each night of a room line; answers the lines written.</summary>
        private int SchedAutoRoomCleanings(short iItemId, int iRefLineId)
        {
            DataTable t = Table("Reservations", "SELECT iRoomId, dtStart, dtEnd FROM Reservations WHERE iItemId = @iItemId AND iLineId = @iLineId", P("iItemId", iItemId, "iLineId", iRefLineId));
            if (t.Rows.Count == 0) return 0;
            int n = 0;
            for (DateTime dt = Convert.ToDateTime(t.Rows[0]["dtStart"]).Date; dt < Convert.ToDateTime(t.Rows[0]["dtEnd"]).Date; dt = dt.AddDays(1))
            {
                if (Long("SELECT count(*) FROM CleaningsLines WHERE iItemId = @iItemId AND iRefType = 0 AND iRefLineId = @iRefLineId AND dtDate = @dtDate",
                    P("iItemId", iItemId, "iRefLineId", iRefLineId, "dtDate", dt.ToString("yyyy-MM-dd HH:mm:ss"))) > 0) continue;
                n += Upsert("CleaningsLines", new Dictionary<string, string> { { "iItemId", iItemId.ToString() }, { "iLineId", "0" }, { "iRefType", "0" },
                    { "iRefLineId", iRefLineId.ToString() }, { "iRoomId", t.Rows[0]["iRoomId"].ToString() }, { "dtDate", dt.ToString("yyyy-MM-dd") },
                    { "bManualSched", "false" }, { "iLineStatus", "1" } }, true, false) > 0 ? 1 : 0;
            }
            return n;
        }

        /// <summary>The rates of the last day at or before dtDate; a row of cDefaultRate when none is known and it is not 0.</summary>
        private DataTable ExchangeRates(NameValueCollection f)
        {
            DataTable t = Table("ExchangeRates", "SELECT dtDate, cExchangeRate_1, cExchangeRate_2, cExchangeRate_3 FROM ServerExchangeRates WHERE iCurrency = @iCurrency AND dtDate <= @dtDate ORDER BY dtDate DESC LIMIT 1",
                P("iCurrency", Convert.ToInt32(f["iCurrency"]), "dtDate", DateTime.Parse(f["dtDate"], CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss")));
            decimal cDefault = decimal.Parse(f["cDefaultRate"] ?? "0", CultureInfo.InvariantCulture);
            if (t.Rows.Count == 0 && cDefault != 0)
            {
                t = NewTable("ExchangeRates", "dtDate", typeof(DateTime), "cExchangeRate_1", typeof(decimal), "cExchangeRate_2", typeof(decimal), "cExchangeRate_3", typeof(decimal));
                t.Rows.Add(DateTime.Parse(f["dtDate"], CultureInfo.InvariantCulture), cDefault, cDefault, cDefault);
            }
            return t;
        }

        /// <summary>The mail server of a connection code, from the server's params SmtpHost_&lt;Type&gt;, SmtpUser_ ...</summary>
        private string MailSmtp(short iItemId, int iType)
        {
            StringBuilder sb = new StringBuilder(_sXmlHead + "<EzSmtp>");
            foreach (string s in new[] { "SmtpHost", "SmtpUser", "SmtpFrom", "SmtpPassword", "SmtpTrustedUser", "EnableSsl" })
            {
                object o;
                using (SqliteCommand cmd = Command("SELECT sValue FROM Params WHERE iItemId IN (0, @iItemId) AND sName = @sName ORDER BY iItemId DESC", P("iItemId", iItemId, "sName", s + "_" + iType)))
                {
                    o = cmd.ExecuteScalar();
                }
                if (o != null && !(o is DBNull)) sb.Append("<" + s + ">" + SecurityElement.Escape(o.ToString()) + "</" + s + ">");
            }
            return sb.Append("</EzSmtp>").ToString();
        }
    }
}
