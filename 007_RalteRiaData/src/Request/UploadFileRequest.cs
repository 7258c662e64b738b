/*
 * Upload payload that does not derive from BaseRequest, holding an issue id, a token, attachment
 * and buffer strings, and a create flag.
 */
using RalteRia.Data.Entity;
using System;

namespace RalteRia.Data.Request
{
    public class UploadFileRequest
    {
        public int IssueId { get; set; }
        public string Token { get; set; }
        public string Attachment { get; set; }
        public string Buffer { get; set; }
        public bool Create { get; set; }
    }
}
