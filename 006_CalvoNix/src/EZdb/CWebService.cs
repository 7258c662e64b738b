/*
 * Turns each public method into one form-encoded HTTP POST to the central service and converts the
 * XML answer into an int, short, bool, string, DataSet or deserialized object. Arguments travel as
 * alternating name/value pairs: ToField turns each value into text, and Flat first reduces complex
 * objects to dictionaries and lists for JSON. Post stores the HTTP outcome in the shared _Ok
 * field, which Ok exposes after a call. Station-specific calls read iItemId from the token given
 * to the constructor. The connectivity checks catch failures and report false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using EldeTro;
using EZMisc;
using Newtonsoft.Json;

namespace EZdb
{
    /// <summary>
    /// Client of the central server: each operation is an HTTP POST of form fields to
    /// Service.asmx/&lt;Operation&gt;, answered in XML (as 003's MidaLia classes call the same server).
    /// DataSets come back as XML with their schema, so the column types survive.
    /// </summary>
    public partial class CWebService
    {
        /// <summary>
        /// Static, so every instance shares it; it is null until first read or set.
        /// </summary>
        private static string _sServiceUrl;

        /// <summary>
        /// Address of Service.asmx, from the setting "CentralServerUrl" (default: the vendor's own)
        /// unless set here.
        /// </summary>
        public static string sServiceUrl
        {
            // The setting is looked up only while the cache is null, so a later change to the
            // config file has no effect. Assigning null makes the next read consult the config
            // again.
            get { return _sServiceUrl ?? (_sServiceUrl = ConfigurationManager.AppSettings["CentralServerUrl"] ?? "https://api.vendor.example/Service.asmx"); }
            set { _sServiceUrl = value; }
        }

        /// <summary>
        /// SetVer, Spy and dstblRepl_Params read iItemId from it without a null check, so they
        /// throw NullReferenceException if the instance was built with a null token.
        /// </summary>
        private CInfoToken _Token;
        /// <summary>
        /// Set by each Post that receives a response; if the send itself throws, it keeps the
        /// previous call's value.
        /// </summary>
        private bool _Ok;

        /// <summary>The station's mode, as its agent last set it.</summary>
        public AppMode AppMode;

        public CWebService(CInfoToken Token)
        {
            _Token = Token;
        }

        public bool Ok
        {
            get { return _Ok; }
        }

        #region transport

        /// <summary>
        /// Values of these types are sent as they are, with no flattening; Flat and ToField both
        /// use this test. Nullable types do not pass it.
        /// </summary>
        private static bool IsSimple(Type t)
        {
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime);
        }

        /// <summary>
        /// An object as plain data for JSON: its public fields and properties of simple types, and
        /// the same for the objects and lists it holds (a DataRow as its columns).
        /// </summary>
        private static object Flat(object o, int iDepth)
        {
            if (o == null || o == DBNull.Value) return null;
            // Enums go out as their numbers, so an enum member declared with value 2 is sent as 2
            // rather than as its name.
            if (IsSimple(o.GetType())) return o is Enum ? (object)Convert.ToInt32(o) : o;
            // The depth check comes after the simple-value test, so simple values at any depth
            // survive. A complex value at depth 4 or deeper becomes null, which also stops
            // self-referencing objects from recursing forever.
            if (iDepth > 3) return null;
            Dictionary<string, object> d = new Dictionary<string, object>();
            if (o is DataRow)
            {
                DataRow dr = (DataRow)o;
                // Each column becomes one entry under its column name; DBNull cells come out as
                // null through the first check.
                foreach (DataColumn c in dr.Table.Columns) d[c.ColumnName] = Flat(dr[c], iDepth + 1);
                return d;
            }
            if (o is System.Collections.IEnumerable)
            {
                List<object> l = new List<object>();
                // Strings have already returned as simple values, so only collections reach this
                // loop, and each element is flattened one level deeper.
                foreach (object x in (System.Collections.IEnumerable)o) l.Add(Flat(x, iDepth + 1));
                return l;
            }
            // Public instance fields of any type are included and recursed into; properties are
            // filtered more strictly below.
            foreach (System.Reflection.FieldInfo fi in o.GetType().GetFields())
            {
                if (!fi.IsStatic) d[fi.Name] = Flat(fi.GetValue(o), iDepth + 1);
            }
            foreach (System.Reflection.PropertyInfo pi in o.GetType().GetProperties())
            {
                // Only readable, non-indexed properties of simple types are kept; a property of a
                // nullable or complex type is skipped. A field and a property with the same name
                // would share one key, and the property's value wins.
                if (!pi.CanRead || pi.GetIndexParameters().Length > 0 || !IsSimple(pi.PropertyType)) continue;
                // A getter that throws only drops that property; the rest of the object is still
                // sent.
                try
                {
                    d[pi.Name] = Flat(pi.GetValue(o, null), iDepth + 1);
                }
                catch { }
            }
            return d;
        }

        private static string ToField(object o)
        {
            // A null value posts an empty field, so the field name is still sent.
            if (o == null || o == DBNull.Value) return "";
            // Seconds precision with no zone or fraction, the same format the JSON path uses.
            if (o is DateTime) return ((DateTime)o).ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
            if (o is bool) return ((bool)o) ? "true" : "false";
            if (o is Enum) return Convert.ToInt32(o).ToString();
            // The invariant culture keeps a decimal such as 1.5 as "1.5" under any station
            // culture.
            if (IsSimple(o.GetType())) return Convert.ToString(o, CultureInfo.InvariantCulture);
            // Anything not simple is posted as JSON text inside a single form field.
            return JsonConvert.SerializeObject(Flat(o, 0), new JsonSerializerSettings { DateFormatString = "yyyy-MM-ddTHH:mm:ss" });
        }

        /// <summary>
        /// Posts the form fields (name, value, name, value ...) to the operation and returns the
        /// answer's text; an answer other than HTTP 200 throws, as a web-service proxy does.
        /// </summary>
        protected string Post(string Operation, params object[] aNameValue)
        {
            StringBuilder sb = new StringBuilder();
            // Arguments are read in pairs; an odd trailing name without a value is ignored, so
            // five arguments post two fields.
            for (int i = 0; i + 1 < aNameValue.Length; i += 2)
            {
                if (sb.Length > 0) sb.Append('&');
                // Both name and value are URL-encoded. The name is converted with ToString, so a
                // null name throws NullReferenceException.
                sb.Append(WebUtility.UrlEncode(aNameValue[i].ToString())).Append('=').Append(WebUtility.UrlEncode(ToField(aNameValue[i + 1])));
            }
            using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, sServiceUrl + "/" + Operation))
            {
                request.Content = new StringContent(sb.ToString(), Encoding.UTF8, "application/x-www-form-urlencoded");
                using (HttpClient httpClient = new HttpClient())
                {
                    var respone = httpClient.SendAsync(request).Result;
                    // Only exactly 200 counts as success; any other status, including other 2xx
                    // codes, is a failure.
                    _Ok = respone.StatusCode == HttpStatusCode.OK;
                    // The body is read before the status check, so the exception message carries
                    // the server's error text.
                    string sBody = respone.Content.ReadAsStringAsync().Result;
                    if (!_Ok) throw new WebException(Operation + ": " + sBody);
                    return sBody;
                }
            }
        }

        /// <summary>
        /// Returns the root element's text, so an answer of &lt;int&gt;42&lt;/int&gt; yields "42".
        /// Malformed XML throws XmlException.
        /// </summary>
        private static string Text(string sXml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(sXml);
            return doc.DocumentElement.InnerText;
        }

        protected int PostInt(string Operation, params object[] aNameValue)
        {
            return Convert.ToInt32(Text(Post(Operation, aNameValue)), CultureInfo.InvariantCulture);
        }

        protected short PostShort(string Operation, params object[] aNameValue)
        {
            return Convert.ToInt16(Text(Post(Operation, aNameValue)), CultureInfo.InvariantCulture);
        }

        protected bool PostBool(string Operation, params object[] aNameValue)
        {
            // XmlConvert accepts "true", "false", "1" and "0"; Trim removes surrounding whitespace
            // first.
            return XmlConvert.ToBoolean(Text(Post(Operation, aNameValue)).Trim());
        }

        protected string PostString(string Operation, params object[] aNameValue)
        {
            return Text(Post(Operation, aNameValue));
        }

        protected DataSet PostDataSet(string Operation, params object[] aNameValue)
        {
            DataSet ds = new DataSet();
            // ReadSchema applies the inline schema, so columns keep their declared types instead
            // of all becoming strings.
            ds.ReadXml(new StringReader(Post(Operation, aNameValue)), XmlReadMode.ReadSchema);
            return ds;
        }

        protected T PostObject<T>(string Operation, params object[] aNameValue)
        {
            // The answer's root element must match the XML mapping of T, or Deserialize throws
            // InvalidOperationException.
            return (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(Post(Operation, aNameValue)));
        }

        #endregion

        #region connectivity

        public bool IsOnLine
        {
            get
            {
                try
                {
                    // Any failure here, whether network error, non-200 status or unparsable
                    // answer, counts as offline.
                    return PostBool("IsOnLine");
                }
                catch
                {
                    return false;
                }
            }
        }

        public bool IsConnectedToInternet
        {
            // The local network test runs first, and the && skips the request when no interface is
            // available.
            get { return System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable() && IsOnLine; }
        }

        /// <summary>
        /// Tries to reach the server up to three times, a second apart.
        /// </summary>
        public bool LoopConnect()
        {
            // Each failed attempt, the last one included, is followed by a one-second sleep, so a
            // full failure takes three requests and about three seconds of waiting.
            for (int i = 0; i < 3; i++)
            {
                if (IsOnLine) return true;
                System.Threading.Thread.Sleep(1000);
            }
            return false;
        }

        public string HelloWorldServerPath()
        {
            return PostString("HelloWorldServerPath");
        }

        /// <summary>Tells the server the version the station runs.</summary>
        public void SetVer(int iVer)
        {
            Post("SetVer", "iItemId", _Token.iItemId, "iVer", iVer);
        }

        public int GetPublishedVer(short iLang, int iVer, ref bool bSilent)
        {
            DataSet ds = PostDataSet("GetPublishedVer", "iLang", iLang, "iVer", iVer);
            // An empty answer returns 0 and leaves bSilent as the caller passed it.
            if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0) return 0;
            bSilent = Convert.ToBoolean(ds.Tables[0].Rows[0]["bSilent"]);
            return Convert.ToInt32(ds.Tables[0].Rows[0]["iVer"]);
        }

        public bool Spy(string sValue)
        {
            return PostBool("Spy", "iItemId", _Token.iItemId, "sValue", sValue);
        }

        /// <summary>
        /// The server's clock; false (dtServer untouched) when the server can't be reached.
        /// </summary>
        public bool Now(ref DateTime dtServer)
        {
            try
            {
                // Unspecified kind keeps the server's clock value as sent, with no conversion to
                // local time.
                dtServer = XmlConvert.ToDateTime(PostString("Now"), XmlDateTimeSerializationMode.Unspecified);
                return true;
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region sign-in and licence

        public DataSet dsClientDetails(string sAccessCode, string sUsrName, string sPwd)
        {
            return PostDataSet("dsClientDetails", "sAccessCode", sAccessCode, "sUsrName", sUsrName, "sPwd", sPwd);
        }

        public DataSet dsClientLicense(string sAccessCode, string sUsrName, string sPwd)
        {
            return PostDataSet("dsClientLicense", "sAccessCode", sAccessCode, "sUsrName", sUsrName, "sPwd", sPwd);
        }

        public int ItemRegistration(string sName, string sCityName, string sTel1, string sTel2, string sFax, string sActId, string sActCnt)
        {
            return PostInt("ItemRegistration", "sName", sName, "sCityName", sCityName, "sTel1", sTel1, "sTel2", sTel2, "sFax", sFax, "sActId", sActId, "sActCnt", sActCnt);
        }

        public int iClientsCount(short iParentItemId)
        {
            // The parent item's id travels in the field named iItemId.
            return PostInt("iClientsCount", "iItemId", iParentItemId);
        }

        #endregion

        #region replication and checks

        /// <summary>
        /// The rows of a table changed at or after sdtStart (by their dtRepl), of all items.
        /// </summary>
        public DataSet dstblRepl(string sTblName, string sdtStart, int iVer)
        {
            // Item 0 stands for all items.
            return dstblRepl(0, sTblName, sdtStart, iVer);
        }

        /// <summary>As above, only the item's rows when iItemId is not 0.</summary>
        public DataSet dstblRepl(short iItemId, string sTblName, string sdtStart, int iVer)
        {
            // An iPKEntity of 0 means no order filter.
            return dstblRepl(iItemId, sTblName, sdtStart, iVer, 0);
        }

        /// <summary>As above, only the rows of the order iPKEntity when it is not 0.</summary>
        public DataSet dstblRepl(short iItemId, string sTblName, string sdtStart, int iVer, int iPKEntity)
        {
            // sdtStart is a string, so it is posted exactly as the caller formatted it.
            return PostDataSet("dstblRepl", "iItemId", iItemId, "sTblName", sTblName, "sdtStart", sdtStart, "iVer", iVer, "iPKEntity", iPKEntity);
        }

        public DataSet dstblRepl_Params(string sTblName, int iPrevVer, int iVer)
        {
            // Unlike the dstblRepl overloads, the item always comes from the token here.
            return PostDataSet("dstblRepl_Params", "iItemId", _Token.iItemId, "sTblName", sTblName, "iPrevVer", iPrevVer, "iVer", iVer);
        }

        public int Init_iOrderId(short iItemId, int iOrderId)
        {
            return PostInt("Init_iOrderId", "iItemId", iItemId, "iOrderId", iOrderId);
        }

        public int GeneralCheck(short iItemId, string sWhat, string s1, string s2)
        {
            return PostInt("GeneralCheck", "iItemId", iItemId, "sWhat", sWhat, "s1", s1, "s2", s2);
        }

        public DataSet dsGeneralCheck(short iItemId, string sWhat, string s1, string s2)
        {
            return PostDataSet("dsGeneralCheck", "iItemId", iItemId, "sWhat", sWhat, "s1", s1, "s2", s2);
        }

        #endregion
    }
}
