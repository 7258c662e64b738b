/*
 * Sets a named parameter to a string value for an item, also carrying a language and the updater.
 */
namespace RalteRia.Data.Request
{
    public class SetParamLongRequest : BaseRequest
    {
        public short iItemId { get; set; }
        public string sParam { get; set; }
        public string sValue { get; set; }
        public short iLang { get; set; }
        public short iUpdateBy { get; set; }
    }
}
