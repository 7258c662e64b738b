/*
 * Describes one child of a client, with an age worked out from the birth date and an encrypted
 * string form for storage. ToString pushes the five fields into a CStringFactory and encrypts the
 * result with CMyEncryptString, and FromString decrypts the text and pops the fields back in the
 * same order.
 */
using System;


namespace EldeTro
{
    public class CClientChild
    {
        public int iIndex;
        public string sFirstName;
        public string sLastName;
        public DateTime dtBirth;
        public bool bSign;

        public string sFullName { get { return $"{sFirstName} {sLastName}"; }}
        public Int16 iAge
        {
            get
            {
                // Starts from the year difference minus one and adds one once this year's birthday
                // has arrived. For a child born on June 15, the age on June 14 is the year
                // difference minus 1, and from June 15 it is the full difference.
                var liveDuration = DateTime.Today.Year - this.dtBirth.Year - 1;
                // The day is clamped to the month's length in the current year, so a February 29
                // birthday falls on February 28 in a non-leap year.
                var iBirthDay = Math.Min(this.dtBirth.Day, DateTime.DaysInMonth(DateTime.Today.Year, this.dtBirth.Month));
                var thisYearBDay = new DateTime(DateTime.Today.Year, this.dtBirth.Month, iBirthDay);
                return Convert.ToInt16(liveDuration + (thisYearBDay > DateTime.Today ? 0 : 1)); 
            }

        }
        public override string ToString()
        {
            var oStrf = new RalteRia.Data.Types.CStringFactory();
            oStrf.Push(this.iIndex);
            oStrf.Push(this.sFirstName);
            oStrf.Push(this.sLastName);
            // The birth date is written as yyyy-MM-dd; FromString reads it back with
            // Convert.ToDateTime.
            oStrf.Push(this.dtBirth.ToString("yyyy-MM-dd"));
            oStrf.Push(this.bSign);
            return CMyEncryptString.Encrypt("ENCRYPTION_KEY_PLACEHOLDER", oStrf.GetString());
        }

        public void FromString(string sEncrypted)
        {
            var oSearPar = new RalteRia.Data.Types.CStringReader(CMyEncryptString.Decrypt("ENCRYPTION_KEY_PLACEHOLDER", sEncrypted));
            // The pops must keep the same order and types as the pushes in ToString.
            this.iIndex = oSearPar.Pop_Int();
            this.sFirstName = oSearPar.Pop_Str();
            this.sLastName = oSearPar.Pop_Str();
            this.dtBirth = Convert.ToDateTime(oSearPar.Pop_Str());
            this.bSign = oSearPar.Pop_Bool();
            
        }

    }
}
