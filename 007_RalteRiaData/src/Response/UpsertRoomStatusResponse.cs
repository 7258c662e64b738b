/*
 * Upsert room status result; adds nothing to BaseResponse.
 */
namespace RalteRia.Data.Response
{
    public class UpsertRoomStatusResponse: BaseResponse
    {
    }
}
