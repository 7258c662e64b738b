/*
 * Cancellation responses. The public one carries messages, an optional confirmation checkbox and a
 * remark flag. The internal subclass adds client ids and a history flag.
 */
using System.Collections.Generic;

namespace RalteRia.Data.Response
{
    public class CancelReservationResponse : BaseResponse
    {
        public List<string> Messages { get; set; }

        public CancelCheckbox CheckBox { get; set; }
        public bool OptionalRemark { get; set; }
    }

    /// <summary>
    /// Extends the public response, so internal callers get the same fields plus Clients and
    /// SaveHistory.
    /// </summary>
    public class InternalCancelReservationResponse : CancelReservationResponse
    {
        public List<int> Clients { get; set; }
        public bool SaveHistory { get; set; }
    }

    public class CancelCheckbox
    {
        public string Message { get; set; }
        public bool Last { get; set; }
    }
}
