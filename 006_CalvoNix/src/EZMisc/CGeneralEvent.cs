namespace EZMisc
{
    /// <summary>A named request (sDesc) with its ";"-separated parameters, handled by the main window.</summary>
    public class CGeneralEvent
    {
        public delegate void GeneralEvent_EventHandler(string sDesc, string sParam);
        public event GeneralEvent_EventHandler GeneralEvent_Event;

        public void RaiseEvent(string sDesc, string sParam)
        {
            if (GeneralEvent_Event != null) GeneralEvent_Event(sDesc, sParam);
        }
    }
}
