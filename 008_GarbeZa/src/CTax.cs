namespace GarbeZa
{
    /// <summary>
    /// One tax of the item's tax settings (TaxSettings): a percent charged on the room rate and/or
    /// on the services of an order.
    /// </summary>
    public class CTax
    {
        public string sDesc = "";
        public decimal cPercent;
        public bool bRoomRate;
        public bool bServicies;
    }
}
