namespace EldeTro.Cache
{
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

        public void Exit_Write()
        {
            lock (this)
            {
                _CanRead = true;
                _CanWrite = true;
            }
        }

        #endregion  //- Methods


    }
}
