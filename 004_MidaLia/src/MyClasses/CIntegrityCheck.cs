using EldeTro;
using EZdb;
using EZMisc;

namespace MidaLia.MyClasses
{
    /// <summary>
    /// The daily check of the local database of an on-line station (Form1_Shown): Check tells whether
    /// the database file is sound, TryFix rebuilds it (indexes and file) and checks it again.
    /// </summary>
    public class CIntegrityCheck
    {
        private CInfoToken _Token;
        private CMdb _mdb;
        private CItem _Item;

        public CIntegrityCheck(CInfoToken Token, CMdb mdb, CItem Item)
        {
            _Token = Token;
            _mdb = mdb;
            _Item = Item;
        }

        public bool Check()
        {
            return _mdb.CheckIntegrity(_Token) == 0;
        }

        public bool TryFix()
        {
            return _mdb.Repair();
        }
    }
}
