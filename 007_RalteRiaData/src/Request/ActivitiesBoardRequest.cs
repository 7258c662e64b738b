/*
 * Activities board query: item, date string, period, department and language, alongside the
 * inherited Jwt and ItemId.
 */
namespace RalteRia.Data.Request
{
    public class ActivitiesBoardRequest: BaseRequest
    {
        public short iItemId { get; set; }
        public string dtDate { get; set; }          //"2019-12-15"
        public int iPeriod { get; set; }
        public short iDeptId { get; set; }
        public short iLang { get; set; }
    }
}
