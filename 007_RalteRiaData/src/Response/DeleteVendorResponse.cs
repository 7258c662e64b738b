/*
 * Delete-vendor result; adds no members to BaseResponse.
 */
namespace RalteRia.Data.Response
{
    public class DeleteVendorResponse : BaseResponse
    {
    }
}
