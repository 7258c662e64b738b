/*
 * Builds a group row of the reservations table. Like a room row, it reads and writes its cells in
 * the hosted browser document, but it also keeps a bulk number and gets an Extras object of type
 * None.
 */
using System.Windows.Forms;

namespace GarbeZa.MyClasses
{
    /// <summary>
    /// XTable row of Group.
    /// </summary>
    public class CGui_GroupRoom : CGui_Room
    {
        public CGui_GroupRoom(frmOrder a_Papa, int a_iBulk, int a_iResLineId)
        {
            _Papa = a_Papa;
            _webBrowser = _Papa._webBrowser;
            iBulk = a_iBulk;
            iResLineId = a_iResLineId;
            Extras = new CGui_Extras(eGuiExtraType_t.None, _Papa, this, iResLineId);
        }
    }
}
