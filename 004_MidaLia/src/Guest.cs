/*
 * Carries guest contact data with no logic, and GuestList groups guests with a language and
 * head-office flag.
 */
using EldeTro;
using System.Collections.Generic;

namespace MidaLia {
    public class Guest {
        public string sFullName { get; set; }
        /// <summary>
        /// Declared int, not bool, so any integer can be stored here.
        /// </summary>
        public int bShowMail { get; set; }
        public int iLang { get; set; }
        public int iClientId { get; set; }
        public short iItemId { get; set; }
        public string sEmailAdd { get; set; }
        public int bShowSMS { get; set; }
        public string sTel { get; set; }
    }
    public class GuestList {
        public List<Guest> Guests { get; set; }
        public short iLang { get; set; }
        public bool bHeadOffice { get; set; }
    }
}
