namespace TorteLin.External.Services.Icmega
{
    /// <summary>
    /// Check costumer Icmega by code
    /// </summary>
    public class HttpIcmegaCheck : Icmega
    {
        public IcmegaResponse Post()
        {
            // Overwrites any om already set. Request must be non-null.
            Request.om = "check";

            return Send();
        }
    }
}
