/*
 * Generic small update packing an item id, an action string, two integer keys, integer and string
 * values, the updater and a language into one request.
 */
namespace RalteRia.Data.Request
{
    public class GenericSmallUpdateRequest : BaseRequest
    {
        public short iItemId { get; set; }
        public string sAction { get; set; }
        public int iPK { get; set; }
        public int iSK { get; set; }
        public int iValue { get; set; }
        public string sValue { get; set; }
        public short iUpdateBy { get; set; }

        public short iLang { get; set; }
    }
}
