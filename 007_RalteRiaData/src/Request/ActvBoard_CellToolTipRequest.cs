/*
 * Identifies one activities board cell for a tooltip by item, line, index and activity, with
 * language and view type.
 */
namespace RalteRia.Data.Request
{
    public class ActvBoard_CellToolTipRequest: BaseRequest
    {
        public short iItemId { get; set; }
        public int iAddsLineId { get; set; }
        public short iIndex { get; set; }
        public short iActivityId { get; set; }
        public short iLang { get; set; }
        public Types.eActvBooard_ViewType_t eActvBooard_ViewType { get; set; }
    }
}
