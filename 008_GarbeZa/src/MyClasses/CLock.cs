using EZdb;

namespace GarbeZa.MyClasses
{
    /// <summary>The room-key (door lock) coding system of the station.</summary>
    public static class CLock
    {
        /// <summary>The name of the key coding system in use (station parameter sKeyCodingSystem, beside its _IP and _Port); empty when there is none.</summary>
        public static string AccessCodingSystem(CMdb mdb)
        {
            return mdb.GetParam("sKeyCodingSystem") ?? "";
        }

        /// <summary>The address of the coding system's encoder service (station parameters sKeyCodingSystem_IP and _Port).</summary>
        public static string Auth(CMdb mdb)
        {
            return "http://" + mdb.GetParam("sKeyCodingSystem_IP") + ":" + mdb.GetParam("sKeyCodingSystem_Port") + "/";
        }

        /// <summary>The lock id of the key on the encoder (its Read answer); an encoder that cannot be reached is an EndpointNotFoundException.</summary>
        public static string Read(string sAuth)
        {
            try
            {
                using (System.Net.WebClient Client = new System.Net.WebClient())
                    return Client.DownloadString(sAuth + "Read").Trim();
            }
            catch (System.Net.WebException ex)
            {
                throw new System.ServiceModel.EndpointNotFoundException(sAuth, ex);
            }
        }

        /// <summary>A key stays valid through the whole day of its checkout.</summary>
        public static System.DateTime ToSafeCheckout(System.DateTime dtCheckout)
        {
            return dtCheckout.Date.AddDays(1).AddSeconds(-1);
        }
    }
}
