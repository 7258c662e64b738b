/*
 * Shows the application's message dialogs. Modal messages all go through ShowDialog, which moves
 * onto the owner form's thread when needed. A non-modal notice opens at most once for each item
 * and notice id, and a choice dialog returns the option the user picked. The Show overloads only
 * forward to ShowDialog, and the jumping notice uses its form name to find a copy that is already
 * open.
 */
using System;
using System.Windows.Forms;
using EZMisc;

namespace CalvoNix
{
    public static class CMsg
    {
        public static DialogResult Show(CInfoToken a_Token, string sMessage,
        MessageBoxButtons msgboxButtons, MessageBoxIcon msgboxIcon)
        {
            // Passing a null owner makes ShowDialog open the dialog modally with no owner window.
            return Show(null,a_Token, sMessage, msgboxButtons, msgboxIcon);
        }
        public static DialogResult Show(Form Parent, CInfoToken a_Token, string sMessage,
        MessageBoxButtons msgboxButtons, MessageBoxIcon msgboxIcon)
        {
            return ShowDialog(Parent, a_Token, sMessage, msgboxButtons, msgboxIcon);
        }
        public static DialogResult ShowDialog(Form Parent, CInfoToken a_Token, string sMessage,
        MessageBoxButtons msgboxButtons, MessageBoxIcon msgboxIcon)
        {
            if (Parent == null)
            {
                var msg = new frmSimpleMsg(a_Token, sMessage, msgboxButtons, msgboxIcon);
                msg.ShowDialog();

                return msg.DialogResult;
            }
            else
            {
                // When called from a thread other than the owner's UI thread, the same method is
                // queued onto that thread through Invoke. The caller blocks until the user closes
                // the dialog, and the boxed result is cast back.
                if (Parent.InvokeRequired)
                {
                    var d = new ShowDialogCallback(ShowDialog);
                    return (DialogResult)Parent.Invoke(d, new object[] { Parent, a_Token, sMessage, msgboxButtons, msgboxIcon });
                }
                else
                {
                    var msg = new frmSimpleMsg(a_Token,sMessage, msgboxButtons, msgboxIcon);
                    msg.ShowDialog(Parent);
                    return msg.DialogResult;
                }
            }
        }
        private delegate DialogResult ShowDialogCallback(Form Parent, CInfoToken a_Token, string sMessage,
        MessageBoxButtons msgboxButtons, MessageBoxIcon msgboxIcon);
        public static void ShowJumpingNotice(CInfoToken a_Token, short iItemId, int iNoticeId, string sMessage,
        MessageBoxIcon msgboxIcon, int iOrderId, EldeTro.eOrderLineType_t eOrderType,int iClientId)
        {
            // The name built here is the same one given to the new form below, e.g. Notice_12_7
            // for item 12 and notice 7. A second call for a notice that is still open therefore
            // does nothing.
            if (a_Token.Forms.IsFormOpen("Notice_" + iItemId.ToString() + "_" + iNoticeId.ToString())==null)
            {
                frmSimpleMsg sm = new frmSimpleMsg(a_Token, sMessage, MessageBoxButtons.OK, msgboxIcon);
                sm.sSubMessage = a_Token.Msgs.Msg(429);
                sm.bIsJumpingNotice = true;
                sm.iNoticeId = iNoticeId;
                sm.iItemId = iItemId;
                sm.iOrderId = iOrderId;
                sm.eOrderType = eOrderType;
                sm.iClientId = iClientId;
                sm.Name = "Notice_" + iItemId + "_" + iNoticeId;

                // A failure to play the sound is ignored so the notice still opens.
                try
                {
                    EZMisc.WSounds snd = new EZMisc.WSounds();
                    EZMisc.WSounds.PlaySound((a_Token.sImagesDir + "notify.wav"), IntPtr.Zero, 0);
                }
                catch
                {
                }
                // Show, not ShowDialog: the notice is non-modal and the call returns at once.
                sm.Show();
                
            }
        }
    
        public static int ShowOptions(IWin32Window frmOwner, CInfoToken _Token,
        string sMsg1, string sMsg2)
        {
            return ShowOptions(frmOwner, _Token, "", sMsg1, sMsg2, "");
        }
        public static int ShowOptions3(IWin32Window frmOwner, CInfoToken _Token,
        string sMsg1, string sMsg2, string sMsg3)
        {
            return ShowOptions(frmOwner, _Token, "", sMsg1, sMsg2, sMsg3);
        }
        public static int ShowOptions(IWin32Window frmOwner, CInfoToken _Token,
        string sQuestion, string sAnswer1, string sAnswer2)
        {
            return ShowOptions(frmOwner, _Token, sQuestion, sAnswer1, sAnswer2, "");
        }
        public static int ShowOptions(IWin32Window frmOwner, CInfoToken _Token,
        string sQuestion, string sAnswer1, string sAnswer2, string sAnswer3)
        {
            DlgOption d = new DlgOption(_Token);
            // An empty question or third answer leaves the dialog's own value for that field
            // untouched. The four-argument overload passes an empty question, so its two strings
            // become the two answers.
            if (sQuestion.Length > 0)
            {
                d.sQuestion = sQuestion;
            }
            d.Msg1 = sAnswer1;
            d.Msg2 = sAnswer2;
            if (sAnswer3.Length > 0)
            {
                d.Msg3 = sAnswer3;
            }
            d.ShowDialog(frmOwner);
            return d.iDialogResult;
        }
    }
}
