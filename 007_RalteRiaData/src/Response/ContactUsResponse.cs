namespace RalteRia.Data.Response
{
    /// <summary>
    /// Stands alone, not derived from BaseResponse, and adds the id of the created issue.
    /// </summary>
    public class ContactUsResponse
    {
        /// <summary>
        /// true = success
        /// false = failure with reason in 'Message'
        /// </summary>
        public bool Ok { get; set; }
        public string Message { get; set; }
        public int IssueId { get; set; }
    }
}
