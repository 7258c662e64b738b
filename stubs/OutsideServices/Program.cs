// Stand-in for the outside services that part 003 (TorteLin.External.Services) and 006's rate
// readers and mailer call, which can't be had here. One small console program: an HttpListener on
// loopback serves each service on its own path and does the real work of the calls from the data it
// keeps (COutsideServices.cs: coupon and card budgets, uses and refunds, rates, addresses ...), and a
// loopback SMTP listener on its own port stores every mail it receives (CSmtpStandIn.cs), and so does
// a door-lock encoder listener with every key it encodes (CLockStandIn.cs). Card charging (Z-Credit)
// answers unpaid unless a control call has put the card in (POST /control/...).
//
// Start: mono OutsideServices.exe [url [data file [smtp port [lock encoder port]]]]
//        (default http://127.0.0.1:18303/, OutsideServices.json in the current folder, SMTP 2525,
//        encoder 18304), then point the program's settings (MultiPass.Url, Dts.Url, ... see
//        COutsideServices.cs) at it, the SMTP port in system.net/mailSettings, and the station params
//        sKeyCodingSystem_IP/_Port at the encoder.
using System;
using System.Threading;

namespace OutsideServices
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string sUrl = args.Length > 0 ? args[0] : "http://127.0.0.1:18303/";
            string sData = args.Length > 1 ? args[1] : "OutsideServices.json";
            int iSmtpPort = args.Length > 2 ? Convert.ToInt32(args[2]) : 2525;
            int iLockPort = args.Length > 3 ? Convert.ToInt32(args[3]) : 18304;
            using (COutsideServices Server = new COutsideServices(sUrl, sData, iSmtpPort, iLockPort))
            {
                Server.Start();
                Console.WriteLine("Outside services stand-in on " + sUrl + ", SMTP on 127.0.0.1:" + iSmtpPort + ", door-lock encoder on 127.0.0.1:" + iLockPort + ", data " + sData);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
