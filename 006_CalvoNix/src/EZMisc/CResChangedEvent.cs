using System;

namespace EZMisc
{
    /// <summary>Raised when a reservation changed, so open boards refresh.</summary>
    public class CResChangedEvent
    {
        public delegate void ResChangedEventHandler(EventArgs eArgs);
        public event ResChangedEventHandler ResChangedEvent;

        public void RaiseEvent(EventArgs eArgs)
        {
            if (ResChangedEvent != null) ResChangedEvent(eArgs);
        }
    }
}
