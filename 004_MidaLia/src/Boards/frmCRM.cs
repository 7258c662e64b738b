using System;

using EldeTro;
using CalvoNix;

namespace MidaLia
{
    /// <summary>
    /// CRM: the clients list (CClientList, ClientList.xsl) and the greetings of the day
    /// (CGreetings, ClientGreetingsList.xsl), both put by their engines into the page's Content
    /// element (Scripts/CRM.htm). "btFind;word" searches the clients; a client row
    /// (ClientList_Click "iItemId;iClientId") opens the client's card, marked on the list;
    /// "btGreetings" shows the greetings, "btSendMails" sends them.
    /// </summary>
    public class frmCRM : frmBoardBase
    {
        private CClientList _ClientList;
        private CGreetings _Greetings;
        private string _sFindWord = "";
        private short _iPrevItemId = 0;
        private int _iPrevClientId = 0;

        public frmCRM(CSettings a_Settings) : base(a_Settings, a_Settings.Token, a_Settings.mdb, "")
        {
            Name = "frmCRM";
            _ClientList = new CClientList(webBrowser1, a_Settings);
            _Greetings = new CGreetings(webBrowser1, _mdb, a_Settings);
            webBrowser1.DocumentText = CWasMisc.InnerHTML("CRM.htm", _mdb, _Token, _Token.eLang);
        }

        public override void RefreshDisplay()
        {
            RefreshLists(false);
        }

        /// <summary>Loads the clients list again; bReset clears the find word first.</summary>
        public void RefreshLists(bool bReset)
        {
            if (bReset)
                _sFindWord = "";
            try
            {
                _sXml = _ClientList.Load(_sFindWord);
            }
            catch (Exception exp)
            {
                CLogger.LogErr("frmCRM.RefreshLists", exp);
            }
        }

        public void RefreshGreetings()
        {
            _Greetings.Load(true);
        }

        /// <summary>Shows the greetings of one kind (while its mails go out).</summary>
        public void RefreshGreetings(eMailType_t eMailType)
        {
            _Greetings.Load(true, eMailType == eMailType_t.Welcome, eMailType == eMailType_t.ByeBye, eMailType == eMailType_t.BirthDay,
                eMailType == eMailType_t.Marriage, false, eMailType == eMailType_t.FreeText, eMailType == eMailType_t.Roshhashana, eMailType == eMailType_t.Passover);
        }

        protected override void Command(string[] ss)
        {
            switch (ss[0])
            {
                case "btFind":
                    _sFindWord = ss.Length > 1 ? ss[1] : "";
                    RefreshLists(false);
                    break;
                case "btGreetings":
                    RefreshGreetings();
                    break;
                case "btSendMails":
                    _Greetings.SendMails();
                    break;
            }
        }

        public void ClientList_Click(string sId)
        {
            string[] ss = sId.Split(';');
            short iItemId = Convert.ToInt16(ss[0]);
            int iClientId = Convert.ToInt32(ss[1]);
            try
            {
                _ClientList.MarkClient(iItemId, iClientId, _iPrevClientId, _iPrevItemId);
            }
            catch (Exception exp)
            {
                CLogger.LogErr("frmCRM.ClientList_Click", exp);
            }
            _iPrevItemId = iItemId;
            _iPrevClientId = iClientId;
            GarbeZa.frmEdtClient frm = new GarbeZa.frmEdtClient(iItemId, iClientId, _Token, _mdb);
            frm.ShowDialog(this);
        }

        /// <summary>A greeting row: its id begins with the client id.</summary>
        public void Greetings_Click(string sId)
        {
            int iClientId;
            if (int.TryParse(sId.Split(';')[0], out iClientId) && iClientId > 0)
            {
                GarbeZa.frmEdtClient frm = new GarbeZa.frmEdtClient(_Token.iParentItemId, iClientId, _Token, _mdb);
                frm.ShowDialog(this);
            }
        }

        /// <summary>The item chosen in the greetings' item list: greetings are shown again.</summary>
        public void ddl_Change(string sId)
        {
            RefreshGreetings();
        }
    }
}
