/*
 * Holds one grid row header: item, sub-item and room ids, a description, two flags and an untyped
 * cell list.
 */
namespace MidaLia
{
    class CDayUseLineHeader
    {
        public short iItemId;
        public int iSubItemId;
        public short iRoomId;
        public string sDesc;
        public bool bIsEven;
        public bool bClean;
        public System.Collections.ArrayList lstLineCells;

        public string sKey
        {
            // Joins the three ids with semicolons, e.g. 3, 12 and 7 give "3;12;7".
            get { return iItemId.ToString() + ";" + iSubItemId.ToString() + ";" + iRoomId.ToString(); }
        }
    }
}
