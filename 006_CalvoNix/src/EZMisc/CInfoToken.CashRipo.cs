using EZdb;

namespace EZMisc
{
    public partial class CInfoToken
    {
        /// <summary>Per-item extras and cleaning types, loaded once (CSettings.Init).</summary>
        public CCashRipo CashRipo;
    }
}
