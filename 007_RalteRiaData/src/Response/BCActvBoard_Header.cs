/*
 * Column header for a board. The date travels as a string together with display parts and minute
 * labels, and the derived class parses and formats that date.
 */
using System.Collections.Generic;

namespace RalteRia.Data.Response
{
    public class BCActvBoard_Header
    {
        public string sdtDate;
        public string sDate;
        public string sHour;
        public string wd;
        public List<string> Minutes;
        public int iIntervalsInHour;
    }

    public class CActvBoard_Header : BCActvBoard_Header
    {
        public System.DateTime dtDate
        {
            get
            {
                // An empty string reads as 2001-01-01. The getter also writes that default back
                // into sdtDate.
                if(string.IsNullOrEmpty(sdtDate))
                    sdtDate = "2001-01-01";

                return System.Convert.ToDateTime(sdtDate);
            }
            set
            {
                // Stores the date as yyyy-MM-dd HH:mm, which the getter parses back. Seconds and
                // finer parts are dropped.
                sdtDate = value.ToString("yyyy-MM-dd HH:mm");
            }
        }
    }
}
