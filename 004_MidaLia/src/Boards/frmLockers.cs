using System;
using System.Collections.Generic;
using System.Xml;

using EldeTro;
using EZMisc;
using EZdb;

namespace MidaLia
{
    /// <summary>
    /// The lockers of a locker range (CResActions, the "ORBITA" access coding system): one row per
    /// locker of lstLockerCells (its number and state) through Lockers.xsl. The page's
    /// "Locker;n" chooses a locker (Locker, its index in the list) and "Action;n" closes with OK and
    /// the action: 0 a card for the locker, 1 a card with no locker, 2 activate the locker,
    /// 3 deactivate it. The maintenance locker and card number are shown for the staff.
    /// </summary>
    public class frmLockers : frmBoardBase
    {
        private short _iItemId;
        private List<System.Tuple<string, string>> _lstLockerCells;
        private string _sLockerMaintenance;
        private string _sCardNoMaintenance;

        public int Locker = -1;
        public int Action = -1;

        public frmLockers(CMdb a_mdb, CInfoToken a_Token, short a_iItemId, List<System.Tuple<string, string>> a_lstLockerCells, string a_sLockerMaintenance, string a_sCardNoMaintenance)
            : base(null, a_Token, a_mdb, "Lockers.xsl")
        {
            _iItemId = a_iItemId;
            _lstLockerCells = a_lstLockerCells;
            _sLockerMaintenance = a_sLockerMaintenance;
            _sCardNoMaintenance = a_sCardNoMaintenance;
            Text = a_mdb.Translate("Lockers", a_Token.eLang);
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        }

        protected override string BuildXml()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("NewDataSet");
            doc.AppendChild(root);
            AddEl(doc, root, "iItemId", _iItemId.ToString());
            AddEl(doc, root, "sLockerMaintenance", _sLockerMaintenance);
            AddEl(doc, root, "sCardNoMaintenance", _sCardNoMaintenance);
            AddEl(doc, root, "iSelected", Locker.ToString());
            for (int i = 0; i < _lstLockerCells.Count; i++)
            {
                XmlElement el = doc.CreateElement("Table");
                root.AppendChild(el);
                AddEl(doc, el, "iIndex", i.ToString());
                AddEl(doc, el, "sLocker", _lstLockerCells[i].Item1);
                AddEl(doc, el, "sStatus", _lstLockerCells[i].Item2);
            }
            return doc.OuterXml;
        }

        protected override void Command(string[] ss)
        {
            switch (ss[0])
            {
                case "Locker":
                    Locker = Convert.ToInt32(ss[1]);
                    RefreshDisplay();
                    break;
                case "Action":
                    Action = Convert.ToInt32(ss[1]);
                    DialogResult = System.Windows.Forms.DialogResult.OK;
                    break;
            }
        }
    }
}
