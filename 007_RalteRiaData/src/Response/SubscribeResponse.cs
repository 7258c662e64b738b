/*
 * Subscription result carrying a ParentId. Failure builds a new instance on every read, with Ok
 * false and ParentId 0.
 */
namespace RalteRia.Data.Response
{
    public class SubscribeResponse: BaseResponse
    {
        public short ParentId
        {
            get; set;
        }

        public static SubscribeResponse Failure
        {
            get
            {
                return new SubscribeResponse()
                {
                    Ok = false
                };
            }
        }
    }
}
