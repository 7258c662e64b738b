namespace RalteRia.Data.Entity
{
    /// <summary>
    /// Call-back order sent with a reservation: the item's CallBox account and the client's phone.
    /// </summary>
    public class CallBox
    {
        public string Account { get; set; }
        public bool IncAgentReservations { get; set; }
        public string Tel { get; set; }
        public string Amount { get; set; }
        public string Contact { get; set; }
        public short Lang { get; set; }
    }
}
