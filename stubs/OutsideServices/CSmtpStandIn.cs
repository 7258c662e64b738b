// Stand-in for an SMTP server (see Program.cs): a loopback listener that takes every message a
// client sends (EHLO/HELO, MAIL FROM, RCPT TO, DATA, QUIT; no TLS, any AUTH accepted) and stores it
// with its sender, recipients and raw text, through the callback the outside-services stand-in gives.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace OutsideServices
{
    public class CSmtpStandIn : CTcpStandIn
    {
        private readonly Action<JObject> _Store;

        public CSmtpStandIn(int iPort, Action<JObject> Store) : base(iPort)
        {
            _Store = Store;
        }

        protected override void Session(TcpClient Client)
        {
            using (Client)
            using (var Reader = new StreamReader(Client.GetStream(), Encoding.UTF8))
            using (var Writer = new StreamWriter(Client.GetStream(), new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\r\n" })
            {
                Writer.WriteLine("220 127.0.0.1 stand-in SMTP");
                string sFrom = null, sLine;
                var To = new List<string>();
                while ((sLine = Reader.ReadLine()) != null)
                {
                    string sCmd = sLine.Length >= 4 ? sLine.Substring(0, 4).ToUpperInvariant() : sLine.ToUpperInvariant();
                    // Any command not matched below gets "250 ok", where a real SMTP server
                    // answers an unknown command with 500 or 502.
                    if (sCmd == "EHLO")
                        Writer.WriteLine("250-127.0.0.1\r\n250-AUTH LOGIN PLAIN\r\n250 8BITMIME");
                    else if (sCmd == "AUTH")
                    {
                        // AUTH LOGIN asks for user and password; AUTH PLAIN carries them. Any is accepted.
                        if (sLine.ToUpperInvariant().StartsWith("AUTH LOGIN"))
                        {
                            foreach (var sPrompt in sLine.Trim().Split(' ').Length > 2 ? new[] { "UGFzc3dvcmQ6" } : new[] { "VXNlcm5hbWU6", "UGFzc3dvcmQ6" })
                            {
                                Writer.WriteLine("334 " + sPrompt);
                                Reader.ReadLine();
                            }
                        }
                        else if (sLine.Trim().Split(' ').Length == 2)
                        {
                            Writer.WriteLine("334 ");
                            Reader.ReadLine();
                        }
                        Writer.WriteLine("235 accepted");
                    }
                    else if (sCmd == "MAIL")
                    {
                        sFrom = Address(sLine);
                        To.Clear();
                        Writer.WriteLine("250 ok");
                    }
                    else if (sCmd == "RCPT")
                    {
                        To.Add(Address(sLine));
                        Writer.WriteLine("250 ok");
                    }
                    else if (sCmd == "DATA")
                    {
                        // DATA is accepted even without MAIL or RCPT, storing a null sender and no
                        // recipients, where a real server answers 503.
                        Writer.WriteLine("354 end with <CRLF>.<CRLF>");
                        var sbData = new StringBuilder();
                        while ((sLine = Reader.ReadLine()) != null && sLine != ".")
                            sbData.Append(sLine.StartsWith("..") ? sLine.Substring(1) : sLine).Append("\r\n");
                        string sData = sbData.ToString();
                        var Subject = Regex.Match(sData, @"^Subject: (.*)$", RegexOptions.Multiline);
                        _Store(new JObject { ["Via"] = "SMTP", ["From"] = sFrom, ["To"] = new JArray(To), ["Subject"] = Subject.Success ? Subject.Groups[1].Value.Trim() : "", ["Body"] = sData, ["Date"] = DateTime.Now });
                        Writer.WriteLine("250 stored");
                    }
                    else if (sCmd == "QUIT")
                    {
                        Writer.WriteLine("221 bye");
                        return;
                    }
                    else
                        Writer.WriteLine("250 ok");
                }
            }
        }

        private static string Address(string sLine)
        {
            var M = Regex.Match(sLine, "<(.*?)>");
            return M.Success ? M.Groups[1].Value : sLine.Substring(sLine.IndexOf(':') + 1).Trim();
        }
    }
}
