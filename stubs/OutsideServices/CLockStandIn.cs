// Stand-in for the door-lock key encoder (see Program.cs), which the program reaches at the station
// params sKeyCodingSystem_IP and sKeyCodingSystem_Port: a loopback listener that stores everything it
// is sent, through the callback the outside-services stand-in gives (list LockFrames). It takes
//   - ONITECK frames (raw TCP, 004 CResActions.btKeyCoding): "STX|CN|1|E|<room>|...ETX\r"; the card is
//     encoded for that room and the frame is answered back, as the encoder confirms it;
//   - ORBITA commands (plain HTTP, GarbeZa.MyClasses.CLock: CLock.Auth(mdb) + "<Command>", form fields
//     in the body): each is stored. BurnAccessCard encodes a card (Room, Locker, CardNo, Start, End)
//     and answers its tag number; GET Read answers the tag of the last card encoded (the key on the
//     encoder); LockerRanges answers the lockers the stand-in keeps (list Lockers, put in through
//     control/Lockers: {Locker, State}) one "locker,state" a line; ActivateLocker / DeactivateLocker
//     (Locker) set its state.
using System;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Web;
using Newtonsoft.Json.Linq;

namespace OutsideServices
{
    public class CLockStandIn : CTcpStandIn
    {
        private readonly COutsideServices _Owner;
        private string _sTag = "";
        private int _iTag = 1000;

        public CLockStandIn(int iPort, COutsideServices Owner) : base(iPort)
        {
            _Owner = Owner;
        }

        protected override void Session(TcpClient Client)
        {
            using (Client)
            {
                NetworkStream Stream = Client.GetStream();
                string sIn = "";
                byte[] aBuf = new byte[4096];
                int n;
                // An ONITECK frame ends with ETX\r; an HTTP request with its headers and Content-Length body.
                while (!Complete(sIn) && (n = Stream.Read(aBuf, 0, aBuf.Length)) > 0)
                    sIn += Encoding.ASCII.GetString(aBuf, 0, n);

                string sOut;
                if (sIn.StartsWith("STX|"))
                {
                    string[] a = sIn.Split('|');
                    Store(new JObject { ["System"] = "ONITECK", ["Command"] = a[1], ["Room"] = a[4], ["Frame"] = sIn }, true);
                    sOut = sIn;
                }
                else
                {
                    string sLine = sIn.Substring(0, sIn.IndexOf("\r\n"));
                    string sCommand = sLine.Split(' ')[1].Trim('/');
                    string sBody = sIn.Substring(sIn.IndexOf("\r\n\r\n") + 4);
                    string sAnswer = "OK";
                    var Frame = new JObject { ["System"] = "ORBITA", ["Command"] = sCommand, ["Frame"] = sBody };
                    var Fields = HttpUtility.ParseQueryString(sBody);
                    foreach (string sKey in Fields.AllKeys)
                        if (sKey != null) Frame[sKey] = Fields[sKey];
                    if (sCommand == "Read")
                        sAnswer = _sTag;
                    else if (sCommand == "LockerRanges")
                        sAnswer = string.Join("\n", _Owner.Get("Lockers").Select(l => l["Locker"] + "," + l["State"]));
                    else
                    {
                        if (sCommand.EndsWith("ActivateLocker"))
                            _Owner.Put("Lockers", new JObject { ["Locker"] = Fields["Locker"], ["State"] = sCommand == "ActivateLocker" ? "Active" : "Inactive" });
                        Store(Frame, sCommand == "BurnAccessCard");
                        if (sCommand == "BurnAccessCard")
                            sAnswer = _sTag;
                    }
                    sOut = "HTTP/1.0 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + Encoding.ASCII.GetByteCount(sAnswer) + "\r\nConnection: close\r\n\r\n" + sAnswer;
                }
                byte[] aOut = Encoding.ASCII.GetBytes(sOut);
                Stream.Write(aOut, 0, aOut.Length);
            }
        }

        // A card encoded gets the next tag number: it is the key now on the encoder.
        private void Store(JObject Frame, bool bCard)
        {
            Frame["Date"] = DateTime.Now;
            if (bCard)
            {
                Frame["Tag"] = _sTag = (++_iTag).ToString();
                if (!String.IsNullOrEmpty((string)Frame["Locker"]))
                    _Owner.Put("Lockers", new JObject { ["Locker"] = Frame["Locker"], ["State"] = "Card " + _sTag });
            }
            _Owner.Put("LockFrames", Frame);
        }

        private static bool Complete(string sIn)
        {
            if (sIn.StartsWith("STX|"))
                return sIn.EndsWith("ETX\r");
            int iHead = sIn.IndexOf("\r\n\r\n");
            if (iHead < 0)
                return false;
            int iLength = sIn.IndexOf("\r\nContent-Length:", StringComparison.OrdinalIgnoreCase);
            int iBody = iLength < 0 || iLength > iHead ? 0 : Convert.ToInt32(sIn.Substring(iLength + 17, sIn.IndexOf("\r\n", iLength + 2) - iLength - 17).Trim());
            return sIn.Length >= iHead + 4 + iBody;
        }
    }
}
