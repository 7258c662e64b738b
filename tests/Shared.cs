using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using CentralServer;
using EldeTro;
using EZdb;
using EZMisc;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// What the test classes set up alike: a local database made by CMdb.Upgrade4, rows written to
    /// it, the token a signed-in station has, the folders of 004_MidaLia, the central-server stand-in.
    /// </summary>
    static class Shared
    {
        /// <summary>
        /// The token's data folder with its local database: a zero-byte file that Upgrade4 fills, as
        /// CSettings.Init makes it.
        /// </summary>
        internal static CMdb LocalDb(CInfoToken Token)
        {
            Directory.CreateDirectory(Token.sDataDir);
            File.WriteAllBytes(Token.sMdbPath, new byte[0]);
            CMdb mdb = new CMdb(Token, Token.sDataDir + "log.txt");
            Assert.True(mdb.Upgrade4());
            return mdb;
        }

        /// <summary>Inserts one row: column names and values in pairs, each value as a parameter of its type.</summary>
        internal static void Ins(CMdb mdb, string sTable, params object[] a)
        {
            List<EzSqlParam> p = new List<EzSqlParam>();
            List<string> cols = new List<string>();
            for (int i = 0; i < a.Length; i += 2)
            {
                cols.Add((string)a[i]);
                object v = a[i + 1];
                p.Add(new EzSqlParam(v is DateTime ? SqlDbType.DateTime : v is bool ? SqlDbType.Bit : v is decimal ? SqlDbType.Money : v is string ? SqlDbType.NVarChar : SqlDbType.Int, v, "@" + a[i]));
            }
            Assert.True(mdb.ExecuteSQL("insert into " + sTable + " (" + string.Join(", ", cols) + ") values (@" + string.Join(", @", cols) + ")", p.ToArray()));
        }

        /// <summary>
        /// The signed-in station of one hotel (item 1) that the screens' tests open: its local database
        /// in sDir, the shipped named queries and views, Settings holding the token and the database.
        /// </summary>
        internal static CMdb Station(CInfoToken Token, MidaLia.CSettings Settings, string sDir)
        {
            Token.sDataDir = sDir;
            Token.iItemId = 1;
            Token.eLang = eLang_t.Esh;
            Token.sQueriesDir = RepoDir("Queries");
            Token.sXmlXslDir = sDir + "XmlXsl" + Path.DirectorySeparatorChar;
            Token.sCssDir = sDir;
            CalvoNix.XslFactory.sShippedXslDir = RepoDir("XmlXsl");
            CMdb mdb = LocalDb(Token);
            Settings.Token = Token;
            Settings.mdb = mdb;
            SignIn(Token, mdb);
            Token.AddItem(new CItem { iItemId = 1, iParentItemId = 1, sName = "Hotel" });
            return mdb;
        }

        /// <summary>What CSettings.Init gives the token at the program's start: the cache and the dictionary.</summary>
        internal static void SignIn(CInfoToken Token, CMdb mdb)
        {
            Token.Cache = new GalvaRix.Cache.CCache(new CDBInterface(mdb));
            Token.Dictionary = new CDictionary(new CDBInterface(mdb, (CWebService)null, Token.Cache), Token.eLang);
        }

        /// <summary>A folder of 004_MidaLia (with a closing separator), found above the test assembly.</summary>
        internal static string RepoDir(string sName)
        {
            foreach (string sStart in new[] { Path.GetDirectoryName(typeof(Shared).Assembly.Location), AppDomain.CurrentDomain.BaseDirectory, Directory.GetCurrentDirectory() })
                for (DirectoryInfo d = new DirectoryInfo(sStart); d != null; d = d.Parent)
                {
                    string s = Path.Combine(d.FullName, "004_MidaLia", sName);
                    if (Directory.Exists(s)) return s + Path.DirectorySeparatorChar;
                }
            throw new DirectoryNotFoundException("004_MidaLia/" + sName);
        }

        /// <summary>
        /// The central-server stand-in, started on a free loopback port (tried again should another
        /// process take it first) with its database at sDbPath; CWebService is pointed at it.
        /// </summary>
        internal static CCentralServer StartCentralServer(string sDbPath)
        {
            for (int i = 0; ; i++)
            {
                TcpListener l = new TcpListener(IPAddress.Loopback, 0);
                l.Start();
                string sUrl = "http://127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port + "/";
                l.Stop();
                CCentralServer Server = new CCentralServer(sUrl, sDbPath);
                try
                {
                    Server.Start();
                    CWebService.sServiceUrl = sUrl + "Service.asmx";
                    return Server;
                }
                catch (Exception) when (i < 5)
                {
                    Server.Dispose();
                }
            }
        }
    }
}
