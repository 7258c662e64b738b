/*
 * Binds the message lookup to the one language given at construction, so callers fetch a message
 * by its id alone.
 */
using EldeTro;

namespace EZdb
{
    /// <summary>The messages (Msgs table) in the session's language.</summary>
    public class CMsgs
    {
        private readonly CMdb _mdb;
        private readonly eLang_t _eLang;

        public CMsgs(CMdb mdb, eLang_t eLang)
        {
            _mdb = mdb;
            _eLang = eLang;
        }
        public string Msg(int iMsgId)
        {
            return _mdb.Msg(iMsgId, _eLang);
        }
    }
}
