/*
 * Adds reception fields to ResLine, such as guest counts, cleaning state and remark or survey
 * flags, and defines a DayRemark holder for one line of text.
 */
namespace GalvaRix
{
    public class ReceptionResLine : ResLine
    {
        public short Adults { get; set; }
        public short Children { get; set; }
        public string SubItem { get; set; }
        public byte Clean { get; set; }
        public string CleanDesc { get; set; }
        public string CleanColor { get; set; }
        public byte HasRemark { get; set; }
        public byte HasSurveys { get; set; }
    }

    public class DayRemark
    { 
        public string Line { get; set; }
    }
}
