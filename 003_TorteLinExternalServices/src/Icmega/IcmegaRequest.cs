/*
 * JSON body for Icmega.Send. The om value is set by each subclass to "check" or "use".
 */
namespace TorteLin.External.Services.Icmega
{
    public class IcmegaRequest
    {
        public string om { get; set; }
        public string sapak_id { get; set; }
        public string barcode { get; set; }
    }
}
