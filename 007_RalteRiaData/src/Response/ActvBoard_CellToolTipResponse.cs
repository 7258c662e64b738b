/*
 * Response that wraps the tooltip sections for one activities-board cell.
 */
namespace RalteRia.Data.Response
{
    public class ActvBoard_CellToolTipResponse : BaseResponse
    {
        public CellToolTip Result { get; set; }
    }
}
