/*
 * Returns the worker id after upserting a service worker.
 */
namespace RalteRia.Data.Response
{
    public class UpsertServiceWorkerResponse : BaseResponse
    {
        public short WorkerId { get; set; }
    }
}
