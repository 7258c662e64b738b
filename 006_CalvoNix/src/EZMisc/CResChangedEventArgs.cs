using System;

namespace EZMisc
{
    /// <summary>The argument of a reservation-changed event, carrying one value (e.g. whether the boards highlight the change).</summary>
    public class CResChangedEventArgs<T> : EventArgs
    {
        public T Data;

        public CResChangedEventArgs(T a_Data)
        {
            Data = a_Data;
        }
    }
}
