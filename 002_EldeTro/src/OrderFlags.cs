namespace EldeTro{
    /// <summary>
    /// Wraps a bit field. Each property tests a single bit, from 1 up to 256.
    /// </summary>
    public class OrderFlags{

        public int Flag{get;set;}

        /// <summary>
        /// This is true when bit 1 is set, despite its name.
        /// </summary>
        public bool NotSet{
            get{
                return ((this.Flag & 1) == 1);
            }
        }

        // Quotation    - This flag raise in case this quotation marked to send (to avoid send 2 quotations in same time)
        // Reservation  - This flag raise in case the client didn't approve the payment yet.
        public bool NeedSendConfirmLink{
            get{
                return ((this.Flag & 2) == 2);
            }
        }

        // Reservation  - This flag raised when client approve the reservation by email message.
        public bool ClientConfirmed{
            get{
                return ((this.Flag & 4) == 4);
            }
        }

        // Raised in case the quot converted to res by kupa
        public bool MadeByCashRegister{
            get{
                return ((this.Flag & 8) == 8);
            }
        }

        // If we pressed 'Pay on other system don't raise payment error page
        public bool PayOnOtherSystem{
            get{
                return ((this.Flag & 16) == 16);
            }
        }

        public bool NotRefundable{
            get{
                return ((this.Flag & 32) == 32);
            }
        }

        // Summarize : Call box update
        // For the situation that the call box need to call us in case update was made 
        public bool CallBoxUpdate{
            get{
                return ((this.Flag & 64) == 64);
            }
        }
        
        // Raised in case the client confirmed in-cw that he will arrive
        public bool ClientConfirmed_Arrival{
            get{
                return ((this.Flag & 128) == 128);
            }
        }

        // Summarize : Reservations  - This flag raise in case that the client filled the survey.
        //				Indicator to that the customer filled the survey
        public bool SurveyFilled{
            get{
                return ((this.Flag & 256) == 256);
            }
        }
    }
}
