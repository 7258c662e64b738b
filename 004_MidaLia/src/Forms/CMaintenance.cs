using System;
using EldeTro;
using EZdb;

namespace MidaLia
{
    /// <summary>
    /// The maintenance of the local database when the program's version changes (Form1_Shown): the
    /// tables and columns of the new version are added to it (CMdb.Upgrade4), and the version is
    /// kept (param iMaintVer).
    /// </summary>
    public class CMaintenance
    {
        private CMdb _mdb;
        private CSettings _Settings;

        public CMaintenance(CMdb mdb, CSettings Settings)
        {
            _mdb = mdb;
            _Settings = Settings;
        }

        /// <summary>Adds what the version sVer needs; true when the database has all of it.</summary>
        public bool AddCol(string sVer, System.Windows.Forms.Form frmOwner)
        {
            try
            {
                bool bOk = _mdb.Upgrade4();
                if (bOk) _mdb.SetParam("iMaintVer", sVer);
                return bOk;
            }
            catch (Exception e)
            {
                CLogger.LogErr("CMaintenance.AddCol " + sVer, e);
                return false;
            }
        }
    }
}
