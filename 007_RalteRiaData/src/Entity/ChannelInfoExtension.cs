namespace RalteRia.Data.Entity
{
    /// <summary>
    /// The channel's own data on an order (Orders.sChnlInfoExt), read back through Container, the
    /// XML form it is stored in.
    /// </summary>
    public class ChannelInfoExtension
    {
        public a Container { get; set; }
        public string Creation { get { return Container == null ? null : Container.Creation; } }
        public string TimeStamp { get { return Container == null ? null : Container.TimeStamp; } }
    }

    /// <summary>
    /// Root element of the stored channel info: when the channel created the order and when it
    /// last sent it.
    /// </summary>
    public class a
    {
        public string Creation { get; set; }
        public string TimeStamp { get; set; }
    }
}
