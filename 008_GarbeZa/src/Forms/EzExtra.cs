/*
 * Holds read-only data for one item: an id, a description, an optional name, an item id and a
 * solid flag, plus a right id and join type when the longer constructor is used. Desc joins the
 * description and name into one display string.
 */
using System;

namespace GarbeZa.Forms
{
    internal class EzExtra
    {
        private readonly bool _bSolid;
        private readonly int _iLeftId;
        private readonly short _iItemId;
        private readonly int _iRightId;
        private readonly short _iJoinType;
        private readonly string _sDesc;
        private readonly string _sName;

        ///<param name="iId">Id</param>
        ///<param name="sDesc">desc</param>
        ///<param name="iItemId">option item id</param>
        ///<param name="sName">name</param>
        public EzExtra(int iId, string sDesc, short iItemId, string sName, bool bSolid)
        {
            // The single id is stored as the left id, so Id and LeftId always return the same
            // value.
            _iLeftId = iId;
            _sDesc = sDesc;
            _iItemId = iItemId;
            _sName = sName;
            _bSolid = bSolid;
        }

        ///<param name="iId">Id</param>
        ///<param name="sDesc">desc</param>
        ///<param name="sName">optional name of this item</param>
        ///<param name="iJoinType">connection type</param>
        public EzExtra(int iId, string sDesc, bool bSolid, short iItemId, string sName, int iRightId, short iJoinType) :
            this(iId, sDesc, iItemId, sName, bSolid)
        {
            // Only this constructor sets these two fields; objects built with the shorter one keep
            // 0 for both.
            _iRightId = iRightId;
            _iJoinType = iJoinType;
        }

        public string Desc
        {
            // For example, description "Door" with name "Main" gives "Door (Main)"; a null or
            // empty name gives the description alone.
            get { return String.IsNullOrEmpty(_sName) ? _sDesc : String.Format("{0} ({1})", _sDesc, _sName); }
        }

        public int Id
        {
            get { return _iLeftId; }
        }

        public bool Solid
        {
            get { return _bSolid; }
        }

        public short ItemId
        {
            get { return _iItemId; }
        }

        public int LeftId
        {
            get { return _iLeftId; }
        }

        public short JoinType
        {
            get { return _iJoinType; }
        }

        public int RightId
        {
            get { return _iRightId; }
        }
    }
}
