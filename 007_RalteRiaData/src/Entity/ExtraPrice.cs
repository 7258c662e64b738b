namespace RalteRia.Data.Entity
{
    /// <summary>
    /// An extra of the item as it is sold; Type is its eExtraType_t, Flag holds its option bits.
    /// </summary>
    public class ExtraPrice
    {
        public string Desc { get; set; }
        public byte Type { get; set; }
        public int Flag { get; set; }
    }
}
