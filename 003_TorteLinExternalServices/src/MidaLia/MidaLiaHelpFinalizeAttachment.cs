/*
 * Finalizes an uploaded attachment by posting Request as JSON to FinalizeUpload.ashx under the
 * help base address. On HTTP 200 the reply becomes Response; otherwise Response keeps its prior
 * value.
 */
using RalteRia.Data.Request;
using RalteRia.Data.Response;
using Newtonsoft.Json;

namespace TorteLin.External.Services.MidaLia
{
    public class MidaLiaHelpFinalizeAttachment : MidaLiaHelp
    {
        public UploadFileRequest Request { get; set; }
        public UploadFileResponse Response { get; set; }

        public void FinalizeAttachment()
        {
            Url = $"{Help}/{"FinalizeUpload.ashx"}";
            string Body = JsonConvert.SerializeObject(Request);
            Post(Body);
            if (Ok)
            {
                Response = JsonConvert.DeserializeObject<UploadFileResponse>(Result);
            }
        }
    }
}
