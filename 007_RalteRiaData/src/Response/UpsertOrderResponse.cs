/*
 * Upsert order result: order id, an error code, and warnings that each pair a short error code
 * with a description.
 */
namespace RalteRia.Data.Response
{
    public class UpsertOrderResponse: BaseResponse
    {
        public int OrderId { get; set; }
        public int Error { get; set; }
        public System.Collections.Generic.List<Warning> Warnings { get; set; }

    }

    public class Warning
    {
        public short Error { get; set; }
        public string Desc { get; set; }
    }
}
