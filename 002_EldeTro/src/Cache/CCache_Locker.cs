namespace EldeTro.Cache
{
    /// <summary>
    /// Polling reader/writer lock: waiters sleep 5 ms and retry. Every Enter must be paired with
    /// its Exit, and no owner is tracked. It is not reentrant: a thread holding a read that calls
    /// Enter_Write waits forever for its own read to leave.
    /// </summary>
    public class CCache_Locker
    {
        #region Fields
        private int _Readers = 0;
        private bool _CanRead = true;
        private bool _CanWrite = true; // starts free
        #endregion  //- Fields
        #region Constructors
        #endregion  //- Constructors
        #region Methods
        public void Enter_Read(string sCaller)
        {
            while (true)
            {
                lock (this)
                {
                    if (_CanRead)
                    {
                        _Readers++;
                        // Logs, tagged with the caller, each time the count reaches exactly five
                        // concurrent readers.
                        if (_Readers == 5)
                            CLogger.LogErr("Enter_Read." + sCaller);
                        break; // breal out of the while(True) loop
                    }
                }
                System.Threading.Thread.Sleep(5); // wait and retry to enter.
            }
        }

        public void Exit_Read()
        {
            lock (this)
            {
                _Readers--;
            }
        }

        /// <summary>
        /// The order matters. Claim the single writer slot, then stop new readers, then wait for
        /// the current readers to leave. Readers already inside run until they exit.
        /// </summary>
        public void Enter_Write()
        {
            while (true) // loop until we win the writing
            {
                lock (this)  // a mutex loop. this we won the writing
                {
                    if (_CanWrite)
                    {
                        _CanWrite = false; // we won the writing. we are the only writer
                        break; // breal out of the while(True) loop
                    }
                }
                System.Threading.Thread.Sleep(5);
            }
            lock (this)
            {
                _CanRead = false; // do not allow new readers
            }

            while (true)
            {
                lock (this)
                {
                    if (_Readers <= 0)
                    {
                        _Readers = 0;  // _Readers might gets negative
                        break; // breal out of the while(True) loop
                    }
                }
                System.Threading.Thread.Sleep(5);
            }
        }

        /// <summary>
        /// Reopens reads and writes in one step.
        /// </summary>
        public void Exit_Write()
        {
            lock (this)
            {
                _CanRead = true;
                _CanWrite = true;
            }
        }

        /// <summary>
        /// Adds an item key by replacing the outer dictionary with an extended copy, so threads
        /// reading other items under their own item lock never see a dictionary being changed.
        /// </summary>
        public static void AddItemKey<T>(object oSync, ref System.Collections.Generic.Dictionary<short, T> dict, short iItemId, T value)
        {
            // The caller's field is swapped only after the copy is complete, and code holding the
            // old reference keeps reading the old dictionary. An existing key is left untouched.
            lock (oSync)
            {
                if (dict.ContainsKey(iItemId)) return;
                var copy = new System.Collections.Generic.Dictionary<short, T>(dict);
                copy.Add(iItemId, value);
                dict = copy;
            }
        }

        #endregion  //- Methods


    }
}
