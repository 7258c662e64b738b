/*
 * Callback contract for rooming-list lines: error reporting, reservation-line history logging that
 * returns success as a bool, and a license type.
 */
namespace EldeTro
{
    public interface IRoomingListLine
    {

        void ShowFatalError();

        bool ResLinesHistory_InsertBaseLine(short iItemId, int iLineId);

        bool ResLinesHistory_Log(short iItemId, int iLineId, int iColsChanged, string sHistoryValue);

        int LicenseType { get; }
    }
}
