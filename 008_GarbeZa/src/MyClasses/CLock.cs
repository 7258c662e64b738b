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
    }
}
