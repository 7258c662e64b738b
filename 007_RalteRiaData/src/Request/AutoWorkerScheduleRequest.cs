/*
 * Parameters for automatic scheduling of one worker: a period code, Start/End and From/To kept as
 * strings, and a language.
 */
namespace RalteRia.Data.Request
{
    public class AutoWorkerScheduleRequest : BaseRequest
    {
        public short WorkerId { get; set; }
        public byte Period { get; set; }
        public string Start { get; set; }
        public string End { get; set; }
        public short Lang { get; set; }
        public string From { get; set; }
        public string To { get; set; }
    }
}
