/*
 * Workers board query for one item and date string, in a language.
 */
namespace RalteRia.Data.Request
{
    public class WorkersBoardRequest : BaseRequest
    {
        public short iItemId { get; set; }
        public string dtDate { get; set; }          //"2019-12-15"
        public short iLang { get; set; }
    }
}
