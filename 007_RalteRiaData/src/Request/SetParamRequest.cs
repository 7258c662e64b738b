/*
 * Has the same members as SetParamLongRequest minus iLang, and the two types are unrelated.
 */
namespace RalteRia.Data.Request
{
    public class SetParamRequest : BaseRequest
    {
        public short iItemId { get; set; }
        public string sParam { get; set; }
        public string sValue { get; set; }
        public short iUpdateBy { get; set; }
    }
}
