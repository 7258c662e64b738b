namespace EZdb
{
    /// <summary>The proxy the station reaches the central server through (from the Params table).</summary>
    public class CProxyDetails
    {
        public string sProxyAddress = "";
        public int iProxyPort;
        public string sProxyUsrName = "";
        public string sProxyPwd = "";
    }
}
