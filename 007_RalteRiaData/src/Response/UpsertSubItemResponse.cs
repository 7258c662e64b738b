/*
 * Returns the sub-item id after an upsert, in a field named SubItem.
 */
namespace RalteRia.Data.Response
{
    public class UpsertSubItemResponse: BaseResponse
    {
        public int SubItem { get; set; }
    }
}
