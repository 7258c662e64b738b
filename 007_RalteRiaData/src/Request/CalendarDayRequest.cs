namespace RalteRia.Data.Request
{
    /// <summary>
    /// Day is a plain string, so its format is not checked here. Omitted numeric filters default to
    /// 0.
    /// </summary>
    public class CalendarDayRequest : BaseRequest
    {
        /// <summary>
        /// Day in E.g. [2020-01-01] format
        /// </summary>
        public string Day { get; set; }
        /// <summary>
        /// indicates a filter for the children
        /// </summary>
        public short BranchIdFilter { get; set; }
        /// <summary>
        ///  indicates a filter for the Rooms in branch
        /// </summary>
        public int SubItemIdFilter { get; set; }
        public short Lang { get; set; }
        public bool HeadOffice { get; set; }
        public short All0_CheckIn1_checkOut2_CheckStay3 { get; set; }
        public bool FiveButtons { get; set; }
    }
}
