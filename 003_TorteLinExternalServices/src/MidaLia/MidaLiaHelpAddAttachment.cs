/*
 * Uploads an attachment to the help desk. Request is serialized to JSON and posted to
 * UploadFile.ashx under the help base address, and Response is filled only on HTTP 200; otherwise
 * it is left unchanged.
 */
using RalteRia.Data.Request;
using RalteRia.Data.Response;
using Newtonsoft.Json;

namespace TorteLin.External.Services.MidaLia
{
    public class MidaLiaHelpAddAttachment : MidaLiaHelp
    {
        public UploadFileRequest Request { get; set; }
        public UploadFileResponse Response { get; set; }

        public void Upload()
        {
            Url = $"{Help}/{"UploadFile.ashx"}";
            string Body = JsonConvert.SerializeObject(Request);
            Post(Body);
            if (Ok)
            {
                Response = JsonConvert.DeserializeObject<UploadFileResponse>(Result);
            }
        }
    }
}
