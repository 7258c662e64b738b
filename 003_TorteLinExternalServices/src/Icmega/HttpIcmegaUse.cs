namespace TorteLin.External.Services.Icmega
{
    public class HttpIcmegaUse : Icmega
    {
        /// <summary>
        /// Used To vailed Icmega
        /// </summary>
        public IcmegaResponse Post()
        {
            // Overwrites any om already set. Request must be non-null.
            Request.om = "use";

            return Send();
        }
    }
}
