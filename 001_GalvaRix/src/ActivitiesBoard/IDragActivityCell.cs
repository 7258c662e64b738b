/*
 * Declares what a host must provide while an activity cell is dragged on the board: user
 * permission, translation, messages and yes/no prompts, the drop position, working hours and
 * interval, layout direction and room view, date and cell lookups, room checks, and replication
 * and refresh callbacks.
 */
using System;
using System.Web;
using RalteRia.Data.Cache;
using RalteRia.Data.Types;
using EldeTro;
using eUserPermission_t = EldeTro.eUserPermission_t;

namespace GalvaRix.ActivitiesBoard
{
    public interface IDragActivityCell
    {
        eUserPermission_t Permission { get; }
        void showInfo(string Info);
        string Translate(string Word);
        Tuple<int, int, int> DropPosition { get; }
        int DayWorkingEndHour { get; }
        int DayWorkingStartHour { get; }
        int ActvIntervalMin { get; }
        bool Rtl { get; }
        Tuple<string, DateTime> Date(string Params, int MultiplierMinusPlus, int CellsMoved);
        string CellValue(string Id, string Name);
        bool ViewByRoom { get; }
        DateTime ActivityStart(string Id);
        bool CheckRoomIndex(string SourceId, string TargetId);
        DateTime EndOfDay { get; }
        bool ShowYesNo(int Msg);
        void ReplicateByLast();
        void RefreshTheDisplay();
        eLang_t Lang { get; }
        bool ShowYesNo(string Msg);

        void ShowError(int Msg);

        void Replicate();
        void OnReplBroughtData();
    }
}
