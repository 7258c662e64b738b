using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace TorteLin.External.Services.Cellact
{
    /// <summary>
    /// Sends a template email. Steps must run in order: zip the content folder, upload it with
    /// AppendChunk, register it with AddTemplate, then SendMail referencing the template name.
    /// </summary>
    public class Cellact
    {
        private string _UniqueName;

        private static readonly string _Username = "<cellact-username>";
        private static readonly string _Password = "<cellact-password>";
        private static readonly string _Company = "<cellact-company>";
        private static readonly string _Url = System.Configuration.ConfigurationManager.AppSettings["Cellact.Url"] ?? "https://cellactpro.net/mewsext/wsext2.asmx";
        private static readonly string _SendUrl = System.Configuration.ConfigurationManager.AppSettings["Cellact.SendUrl"] ?? "https://cellactpro.net/mewsext/wssend.asmx";


        public string ContentPath { get; set; }
        public string SenderMail { get; set; }
        public string SenderName { get; set; }
        public string ReplyTo { get; set; }
        public string RecipientMail { get; set; }
        public string Subject { get; set; }
        public string ResponseAsString { get; set; }

        public string Error { get; set; }

        protected static string Username { get { return _Username; } }
        protected static string Password { get { return _Password; } }
        protected static string Company { get { return _Company; } }
        protected static string Url { get { return _Url; } }
        protected static string SendUrl { get { return _SendUrl; } }

        public virtual bool SendMail()
        {
            // The zip is written to the working directory under a GUID name. It throws if
            // ContentPath is missing.
            ZipFile.CreateFromDirectory(this.ContentPath, this.Zip);

            var Buffer = System.Convert.ToBase64String(System.IO.File.ReadAllBytes(this.Zip));
            System.IO.File.Delete(this.Zip);

            // The whole zip goes in one chunk at offset 0. The Size field is sent as the Offset
            // element.
            CellactChunk Chunk = new CellactChunk()
            {
                FileName = this.Zip,
                Buffer = Buffer,
                Size = 0.ToString()
            };

            var Chunked = Chunk.Append();
            if (!Chunked)
            {
                ResponseAsString = Chunk.ResponseAsString;
                this.Error = $"Append Chunk returned {ResponseAsString}";
                return false;
            }

            // FileName must match the uploaded chunk name. Name is what SendMail refers to.
            CellactTemplate Template = new CellactTemplate()
            {
                FileName = this.Zip,
                Name = this.UniqueName
            };

            var Templated = Template.Add();
            if (!Templated)
            {
                ResponseAsString = Template.ResponseAsString;
                this.Error = $"Add Template returned {ResponseAsString}";

                return false;
            }


            CellactMail MailInfo = new CellactMail()
            {
                SenderMail = this.SenderMail,
                SenderName = this.SenderName,
                RecipientMail = this.RecipientMail,
                ReplyTo = this.ReplyTo,
                Subject = this.Subject,
                Template = this.UniqueName
            };

            var Mailed = MailInfo.Send();

            if (!Mailed)
            {
                ResponseAsString = MailInfo.ResponseAsString;
                this.Error = $"Send Mail returned {ResponseAsString}";
            }

            return Mailed;

        }

        /// <summary>
        /// The zip name derives from UniqueName, so one instance always reuses the same file and
        /// template name. For example, a GUID g gives "g.zip".
        /// </summary>
        protected string Zip
        {
            get
            {
                return $"{this.UniqueName}.zip";
            }
        }

        /// <summary>
        /// Created lazily as a GUID, so each new instance gets a new template unless the name is
        /// set.
        /// </summary>
        protected string UniqueName
        {
            get
            {
                if (_UniqueName == null)
                {
                    _UniqueName = Guid.NewGuid().ToString();
                }

                return _UniqueName;
            }
            set
            {
                _UniqueName = value;
            }
        }

    }


    /// <summary>
    /// Inherits the mail fields but uses only FileName, Buffer and Size. Values go into the XML
    /// unescaped.
    /// </summary>
    public class CellactChunk : Cellact
    {
        public string FileName { get; set; }
        public string Buffer { get; set; }
        public string Size { get; set; }
        private static string _BodyAsText;

        //            POST /mewsext/wsext2.asmx HTTP/1.1
        //Host: cellactpro.net
        //Content-Type: text/xml 

        //<?xml version="1.0" encoding="utf-8"?>
        //<soap:Envelope xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance" xmlns:xsd="http://www.w3.org/2001/XMLSchema" xmlns:soap="http://schemas.xmlsoap.org/soap/envelope/">
        //  <soap:Header>
        //    <WSCredential xmlns = "http://cellact.com/" >
        //      < Username > username </ Username >
        //      < Password > password </ Password >
        //      < Company > company </ Company >
        //    </ WSCredential >
        //  </ soap:Header >
        //  < soap:Body >
        //    < AppendChunk xmlns = "http://cellact.com/" >
        //      < FileName > string </ FileName >
        //      < buffer > base64Binary </ buffer >
        //      < Offset > int </ Offset >
        //    </ AppendChunk >
        //  </ soap:Body >
        //</ soap:Envelope >


        public bool Append()
        {
            using (var Req = new HttpRequestMessage(HttpMethod.Post, Cellact.Url))
            {
                // Placeholders: 0 to 2 are credentials, 3 is the file, 4 is the base64 data, 5 is
                // the offset.
                var Body = string.Format(
                    BodyAsText, Cellact.Username, Cellact.Password, Cellact.Company, FileName, Buffer, Size);

                Req.Content = new System.Net.Http.StringContent(Body, System.Text.Encoding.UTF8, "text/xml");
                Req.Headers.Add("SOAPAction", "http://cellact.com/AppendChunk");

                using (var Clt = new HttpClient())
                {
                    var Res = Clt.SendAsync(Req).Result;
                    this.ResponseAsString = Res.Content.ReadAsStringAsync().Result;
                    // Success means only HTTP 200. A SOAP-level error inside a 200 reply counts as
                    // success.
                    return Res.StatusCode == System.Net.HttpStatusCode.OK;
                }
            }
        }

        private static string BodyAsText
        {
            get
            {
                if (_BodyAsText == null)
                {
                    _BodyAsText =
                        @"<?xml version=""1.0"" encoding=""utf-8""?><soap:Envelope xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:soap=""http://schemas.xmlsoap.org/soap/envelope/""><soap:Header><WSCredential xmlns=""http://cellact.com/""><Username>{0}</Username><Password>{1}</Password><Company>{2}</Company></WSCredential></soap:Header><soap:Body><AppendChunk xmlns=""http://cellact.com/""><FileName>{3}</FileName><buffer>{4}</buffer><Offset>{5}</Offset></AppendChunk></soap:Body></soap:Envelope>";
                }

                return _BodyAsText;
            }
        }

    }

    /// <summary>
    /// Sends mail but skips upload and template creation when the HTML file text equals the last
    /// one sent. In that case it reuses the previous template name.
    /// </summary>
    public class CellactCompact : Cellact
    {
        public string FileName { get; set; }

        /// <summary>
        /// Static, so the reuse is shared by all instances in the process. Concurrent sends can
        /// race on these two values.
        /// </summary>
        private static string PrevUniqueName { get; set; }
        private static string PrevContent { get; set; }

        public override bool SendMail()
        {
            var BodyAsHtm = System.IO.File.ReadAllText(System.IO.Path.Combine(this.ContentPath, this.FileName));

            // Only FileName is compared. Changes to other files in the folder do not force a new
            // template.
            if (BodyAsHtm == CellactCompact.PrevContent)
            {
                this.UniqueName = CellactCompact.PrevUniqueName;
            }
            else
            {
                ZipFile.CreateFromDirectory(this.ContentPath, this.Zip);

                var Buffer = System.Convert.ToBase64String(System.IO.File.ReadAllBytes(this.Zip));
                System.IO.File.Delete(this.Zip);

                CellactChunk Chunk = new CellactChunk()
                {
                    FileName = this.Zip,
                    Buffer = Buffer,
                    Size = 0.ToString()
                };

                var Chunked = Chunk.Append();

                if (!Chunked)
                {
                    ResponseAsString = Chunk.ResponseAsString;
                    this.Error = $"Append Chunk returned {ResponseAsString}";
                    return false;
                }

                CellactTemplate Template = new CellactTemplate()
                {
                    FileName = this.Zip,
                    Name = this.UniqueName
                };

                var Templated = Template.Add();
                if (!Templated)
                {
                    ResponseAsString = Template.ResponseAsString;
                    this.Error = $"Add Template returned {ResponseAsString}";
                    return false;
                }
            }

            // Recorded only after a successful upload, or on reuse, so a failed upload never
            // becomes the cached template.
            CellactCompact.PrevContent = BodyAsHtm;
            CellactCompact.PrevUniqueName = this.UniqueName;

            CellactMail MailInfo = new CellactMail()
            {
                SenderMail = this.SenderMail,
                SenderName = this.SenderName,
                RecipientMail = this.RecipientMail,
                ReplyTo = this.ReplyTo,
                Subject = this.Subject,
                Template = this.UniqueName
            };

            var Mailed = MailInfo.Send();

            if (!Mailed)
            {
                ResponseAsString = MailInfo.ResponseAsString;
                this.Error = $"Send Mail returned {ResponseAsString}";
            }

            return Mailed;


        }

    }

    /// <summary>
    /// Sends one email through a stored template. Sender mail, reply-to and recipient values are
    /// placed into the XML without escaping.
    /// </summary>
    public class CellactMail : Cellact
    {
        private static string _BodyAsText;

        public string Template { get; set; }

        //<?xml version="1.0" encoding="utf-8"?>
        //<soap:Envelope xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance" xmlns:xsd="http://www.w3.org/2001/XMLSchema" xmlns:soap="http://schemas.xmlsoap.org/soap/envelope/">
        //  <soap:Header>
        //    <WSCredential xmlns="http://cellact.com/">
        //      <Username>username</Username>
        //      <Password>password</Password>
        //      <Company>company</Company>
        //    </WSCredential>
        //  </soap:Header>
        //  <soap:Body>
        //            <SendMail xmlns="http://cellact.com/">
        //      <Email>
        //        <SenderMail>string</SenderMail>
        //        <SenderName>string</SenderName>
        //        <ReplyTo>string</ReplyTo>
        //        <RecipientGroups>ArrayOfString</RecipientGroups>
        //        <RecipientMails>
        //          <string>string</string>
        //          <string>string</string>
        //        </RecipientMails>
        //        <Subject>string</Subject>
        //        <TemplateName>string</TemplateName>
     //      </Email>
     //     </SendMail>
     //   </soap:Body>
     // </soap:Envelope>

        public bool Send()
        {
            // Uses the send endpoint, not the Url used for upload and template calls.
            using (var Req = new HttpRequestMessage(HttpMethod.Post, Cellact.SendUrl))
            {
                // RecipientMail goes into RecipientMails as raw inner XML, so it must already hold
                // <string> elements.
                var Body = string.Format(
                    BodyAsText, Cellact.Username, Cellact.Password, Cellact.Company, this.SenderMail, SecurityElement.Escape(this.SenderName), this.ReplyTo, this.RecipientMail, SecurityElement.Escape(this.Subject), this.Template);

                Req.Content = new System.Net.Http.StringContent(Body, System.Text.Encoding.UTF8, "text/xml");
                Req.Headers.Add("SOAPAction", "http://cellact.com/SendMail");

                using (var Clt = new HttpClient())
                {
                    var Res = Clt.SendAsync(Req).Result;
                    this.ResponseAsString = Res.Content.ReadAsStringAsync().Result;
                    return Res.StatusCode == System.Net.HttpStatusCode.OK;
                }
            }


        }

        private static string BodyAsText
        {
            get
            {
                if (_BodyAsText == null)
                {
                    _BodyAsText =
                        @"<?xml version=""1.0"" encoding=""utf-8""?>"
                        + @"<soap:Envelope xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:soap=""http://schemas.xmlsoap.org/soap/envelope/"">"
                        + @"<soap:Header>"
                        //- [Username] - is the WS web user given to your company (you will recieve them seperately).
                        //- [Password] - is the WS password given to your company (you will recieve them seperately).
                        //- [Company] - is the company name given to your company (you will recieve them seperately).
                        + @"<WSCredential xmlns=""http://cellact.com/"">"
                        + @"<Username>{0}</Username>"
                        + @"<Password>{1}</Password>"
                        + @"<Company>{2}</Company>"
                        + @"</WSCredential>"
                        + @"</soap:Header>"
                        + @"<soap:Body>"
                        + @"<SendMail xmlns=""http://cellact.com/"">"
                        + @"<Email>"
                        //- [SenderMail] - is the mail from which the mail should be sent. Please note for security and antispam considiration we allow only registered email.
                        //- [SenderName] - is the name from which the mail should be sent.
                        //- [ReplyTo] - the reply mail - when the recipint will reply to this mail, to which email the recipient's email should arrive to.
                        + @"<SenderMail>{3}</SenderMail>"
                        + @"<SenderName>{4}</SenderName>"
                        + @"<ReplyTo>{5}</ReplyTo>"
                        + @"<RecipientGroups></RecipientGroups>"
                        + @"<RecipientMails>{6}</RecipientMails>"
                        + @"<Subject>{7}</Subject>"
                        + @"<TemplateName>{8}</TemplateName>"
                        + @"</Email>"
                        + @"</SendMail>"
                        + @"</soap:Body>"
                        + @"</soap:Envelope>";
                }

                return _BodyAsText;
            }
        }

    }

    /// <summary>
    /// Renders phones as &lt;string&gt; elements for the SMS body. For ["050","052"] it gives
    /// "&lt;string&gt;050&lt;/string&gt;&lt;string&gt;052&lt;/string&gt;". An empty list gives
    /// null, and a null List throws.
    /// </summary>
    public class Phones
    {
        public List<string> List { get; set; }

        public override string ToString()
        {
            string Phones = null;

            foreach (var Phone in this.List)
            {
                Phones += $"<string>{Phone}</string>";
            }

            return Phones;
        }

    }

    /// <summary>
    /// Sends one SMS. Callback is inserted into the XML unescaped, and must be in the email-style
    /// format described above.
    /// </summary>
    public class CellactSms : Cellact
    {
        //- [Username] - is the WS web user given to your company (you will recieve them seperately).
        //- [Password] - is the WS password given to your company (you will recieve them seperately).
        //- [Company] - is the company name given to your company (you will recieve them seperately).
        //- [Message] - is the message body. Note no HTML can be sent (only regular text).
        //- [Phones] - format inside: <string>05XXXXXXXX</string> - all the phones that the message should be sent to. If you wish to us the group based on the alias (described below) leave this empty.
        //- [Callback] - the callback number that will appear when the recipient gets his SMS. Must be in email format. for example if number is 9725XXXXXXXX then the 
        //value appearing should be <string>05XXXXXXXX@name.cellact.co.il</string>. The word "name" represent a unique name which company should give and provide so the 
        //mails will be sent and people would know from whom the SMS was sent to them(for example XYZonline@name.cellact... for Xyz company.

        public Phones Phones { get; set; }
        public string Text { get; set; }
        public string Callback { get; set; }

        private readonly string _Url = SendUrl;
        private readonly string _Action = "http://cellact.com/SendSMS2";

        public bool Post()
        {
            using (var Req = new HttpRequestMessage(HttpMethod.Post, _Url))
            {
                Req.Content = new System.Net.Http.StringContent(this.Body, System.Text.Encoding.UTF8, "text/xml");
                Req.Headers.Add("SOAPAction", _Action);

                using (var Clt = new HttpClient())
                {
                    var Res = Clt.SendAsync(Req).Result;
                    // The reply body is not kept, so only the HTTP status is available to the
                    // caller.
                    return Res.StatusCode == System.Net.HttpStatusCode.OK;
                }
            }

        }

        private string Body
        {
            get
            {
                // Phones must be set, or ToString on null throws here.
                return string.Format(@"<?xml version=""1.0"" encoding=""utf-8""?>
                    <soap:Envelope
                        xmlns:soap=""http://schemas.xmlsoap.org/soap/envelope/""
                        xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""
                        xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">
                        <soap:Header>
                            <WSCredential
                                xmlns=""http://cellact.com/"">
                                <Username>{0}</Username>
                                <Password>{1}</Password>
                                <Company>{2}</Company>
                            </WSCredential></soap:Header>
                        <soap:Body>
                            <SendSMS2
                                xmlns=""http://cellact.com/"">
                                <SMS>
                                    <Message>{3}</Message>
                                    <RecipientPhones>
                                        {4}
                                    </RecipientPhones>
                                    <TTL>0</TTL>
                                    <RateType>Default</RateType>
                                    <SystemRate>Low</SystemRate>
                                    <SpecificRate>0</SpecificRate>
                                    <UseDefaultCallback>false</UseDefaultCallback>
                                    <Callback>{5}</Callback>
                                    <UseDefaultSignature>false</UseDefaultSignature>
                                    <IsWap>false</IsWap>
                                    <TTS>0</TTS>
                                </SMS>
                                <RecipientGroupsByAlias>false</RecipientGroupsByAlias>
                            </SendSMS2>
                        </soap:Body>
                    </soap:Envelope>", Cellact.Username, Cellact.Password, Cellact.Company, SecurityElement.Escape(Text), this.Phones.ToString(), Callback);
            }
        }


    }

    /// <summary>
    /// Registers an uploaded zip as a named template. FileName must equal the name used in
    /// AppendChunk.
    /// </summary>
    public class CellactTemplate : Cellact
    {
        public string FileName { get; set; }
        public string Name { get; set; }

        private static string _BodyAsText;

        //- [Username] - is the WS web user given to your company (you will recieve them seperately).
        //- [Password] - is the WS password given to your company (you will recieve them seperately).
        //- [Company] - is the company name given to your company (you will recieve them seperately).
        //- [FileName] - is the file within our system where the zip will be saved. Because the file name is the unique identifier in the system this must change in diffrent templates.
        //(same as sent in AppendChunk).
        //- [Name] - is the name of the template. This name is how you will refer to this template when you send mails/sms.

        //POST /mewsext/wsext2.asmx HTTP/1.1
        //Host: cellactpro.net
        //Content-Type: text/xml

        //<?xml version="1.0" encoding="utf-8"?>
        //<soap:Envelope xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance" xmlns:xsd="http://www.w3.org/2001/XMLSchema" xmlns:soap="http://schemas.xmlsoap.org/soap/envelope/">
        //  <soap:Header>
        //    <WSCredential xmlns="http://cellact.com/">
        //      <Username>username</Username>
        //      <Password>password</Password>
        //      <Company>company</Company>
        //    </WSCredential>
        //  </soap:Header>
        //  <soap:Body>
        //    <AddTemplate xmlns="http://cellact.com/">
        //      <FileName>string</FileName>
        //      <Name>string</Name>
        //    </AddTemplate>
        //  </soap:Body>
        //</soap:Envelope>


        public bool Add()
        {
            using (var Req = new HttpRequestMessage(HttpMethod.Post, Cellact.Url))
            {
                string Body = string.Format(BodyAsText, Cellact.Username, Cellact.Password, Cellact.Company, FileName, Name);

                Req.Content = new System.Net.Http.StringContent(Body, System.Text.Encoding.UTF8, "text/xml");
                Req.Headers.Add("SOAPAction", "http://cellact.com/AddTemplate");

                using (var Clt = new HttpClient())
                {
                    var Res = Clt.SendAsync(Req).Result;
                    this.ResponseAsString = Res.Content.ReadAsStringAsync().Result;
                    // HTTP 200 is treated as success, without parsing the SOAP reply.
                    return Res.StatusCode == System.Net.HttpStatusCode.OK;
                }
            }


        }

        private static string BodyAsText
        {
            get
            {
                if (_BodyAsText == null)
                {
                    _BodyAsText =
                        @"<?xml version=""1.0"" encoding=""utf-8""?><soap:Envelope xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:soap=""http://schemas.xmlsoap.org/soap/envelope/""><soap:Header><WSCredential xmlns=""http://cellact.com/""><Username>{0}</Username><Password>{1}</Password><Company>{2}</Company></WSCredential></soap:Header><soap:Body><AddTemplate xmlns=""http://cellact.com/""><FileName>{3}</FileName><Name>{4}</Name></AddTemplate></soap:Body></soap:Envelope>";
                }

                return _BodyAsText;
            }
        }


    }

}
