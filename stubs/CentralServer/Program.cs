// Stand-in for the vendor's central server (Service.asmx), which can't be had here. A small
// console program: it listens on loopback (HttpListener) and answers the operations that
// EZdb.CWebService posts (POST Service.asmx/<Operation>, form fields, XML answers) from its own
// SQLite database, created with the program's schema (006_CalvoNix/src/EZdb/Schema.sql). It does
// the real work: replication by dtRepl, upserts and deletes, reservation and invoice writes,
// numbering and the generic checks. Sign-in (dsClientDetails) is a plain stand-in; the licence it
// carries is never a valid one, and every licence answer (dstblRepl of dtLicense or ItemLicense,
// dsClientLicense, ItemRegistration) refuses.
//
// Start: mono CentralServer.exe [url [database file]]
//        (default http://127.0.0.1:8733/ and CentralServer.db in the current folder), then point
//        the program's setting CentralServerUrl at http://127.0.0.1:8733/Service.asmx.
using System;
using System.Threading;

namespace CentralServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string sUrl = args.Length > 0 ? args[0] : "http://127.0.0.1:8733/";
            string sDb = args.Length > 1 ? args[1] : "CentralServer.db";
            using (CCentralServer Server = new CCentralServer(sUrl, sDb))
            {
                Server.Start();
                Console.WriteLine("Central server stand-in on " + sUrl + "Service.asmx, database " + sDb);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
