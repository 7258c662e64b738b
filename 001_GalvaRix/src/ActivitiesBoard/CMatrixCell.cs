/*
 * Describes one cell of an activity line, which is free unless occupied or a break; in
 * iStartEndMark, bit 1 marks a start and bit 2 an end, so 3 is both, and ToString prints *** for a
 * busy cell.
 */
namespace GalvaRix.ActivitiesBoard
{
    public class CMatrixCell
    {
        public bool bOcc = false;
        public bool bFree { get { return !bOcc && !bBreak; } }
        public bool bBreak = false;
        public short iWorkerId;
        public bool bForign = false;
        //could be : 1=start, 2=end, 3=start&end
        public int iStartEndMark = 0;
        public override string ToString()
        {
            return (bFree ? "---" : "***") + (iWorkerId > 0 ? "iWorkerId: " + iWorkerId.ToString() : "");
        }
        public bool IsStart { get { return (iStartEndMark & 1) > 0; } }
        public bool IsEnd { get { return (iStartEndMark & 2) > 0; } }
        public EldeTro.BCActivityLine ActivityLine = null;
    }
}
