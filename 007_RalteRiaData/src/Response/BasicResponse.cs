/*
 * Concrete response with only BaseResponse's Ok and Message, for calls that return nothing else.
 */
using Newtonsoft.Json;

namespace RalteRia.Data.Response
{
    public class BasicResponse : BaseResponse
    {
    }
}
