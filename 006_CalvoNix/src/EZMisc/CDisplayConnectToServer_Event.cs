namespace EZMisc
{
    /// <summary>Shows or hides the "connecting to server" sign (bError: the connection failed).</summary>
    public class CDisplayConnectToServer_Event
    {
        public delegate void DisplayConnectToServer_EventHandler(bool bShow, bool bError);
        public event DisplayConnectToServer_EventHandler DisplayConnectToServer_Event;

        public void RaiseEvent(bool bShow, bool bError)
        {
            if (DisplayConnectToServer_Event != null) DisplayConnectToServer_Event(bShow, bError);
        }
    }
}
