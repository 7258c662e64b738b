using System;
using EldeTro;

namespace EZdb
{
    /// <summary>One licensed module of the station and the date it runs to (from the central server).</summary>
    public class CLicense
    {
        public eLicenseType_t eLicenseType;
        public DateTime dtLicense;
    }
}
