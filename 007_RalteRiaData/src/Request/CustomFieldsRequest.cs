/*
 * Declares no members, so it carries only what BaseRequest defines.
 */
namespace RalteRia.Data.Request
{
    public class CustomFieldsRequest : BaseRequest
    {
    }
}
