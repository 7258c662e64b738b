/*
 * Tracks a yes/no decision together with a count of outstanding requests to ask the user. A stored
 * Yes or No always wins on read; otherwise NeedAsk is reported while the counter is positive, else
 * None.
 */
namespace EldeTro{
    public class CUserDecision{
        private eUserDecision_t _eValue;
        /// <summary>
        /// Each NeedAsk assignment increments this, and each None decrements it, never below zero.
        /// </summary>
        private int iNeedAsk_Counter;
        public CUserDecision(){
        }

        // # If value not set - raise it to NeedAsk. If Set, keep it.
        public eUserDecision_t Value{
            get{
                if (_eValue == eUserDecision_t.Yes || _eValue == eUserDecision_t.No){
                    return _eValue;
                }else{
                    if (iNeedAsk_Counter > 0){
                        return eUserDecision_t.NeedAsk;
                    }else{
                        return eUserDecision_t.None;
                    }
                }
            }
            set{
                switch (value){
                    case eUserDecision_t.Yes:
                        _eValue = value;
                        break;
                    case eUserDecision_t.No:
                        _eValue = value;
                        break;
                    case eUserDecision_t.NeedAsk:
                        iNeedAsk_Counter = iNeedAsk_Counter + 1;
                        break;
                    case eUserDecision_t.None:
                        // None clears the stored value only once the counter is zero, e.g. after
                        // two NeedAsk sets a stored Yes survives the first None and is cleared by
                        // the second.
                        if (iNeedAsk_Counter > 0){
                            iNeedAsk_Counter -= 1;
                        }
                        if (iNeedAsk_Counter == 0){
                            _eValue = value;
                        }
                        break;
                }
            }
        }
    }
}
