/*
 * Gives the order form typed access to the controls in the page shown in its embedded WebBrowser.
 * CGui_FrmOrder builds one collection each for rooms, group rooms, room extras and group extras,
 * and adds up guests and rooms over them. Each collection has an indexer that builds a
 * semicolon-separated element id from its keys. It creates and caches a wrapper only when the page
 * has an element with that id, and returns null otherwise. Totals count only wrappers already
 * cached through these indexers or setters; they never scan the page.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using forms = global::System.Windows.Forms;

namespace GarbeZa
{
    public class CGui_FrmOrder
    {
        /// <summary>
        /// Form whose _Params.frmResMode chooses between room and group-room collections, and whose
        /// browser every collection queries.
        /// </summary>
        private frmOrder _frmOrder;
        /// <summary>
        /// Taken once from the form at construction, so a browser assigned to the form later is not
        /// seen here.
        /// </summary>
        private forms.WebBrowser _webBrowser;

        public CGui_Rooms Rooms;
        public CGui_GroupRooms GroupRooms;

        /// <summary>
        /// Extras and GroupExtras differ only in extra type, which adds "_Group" to the id prefix;
        /// neither has a parent room or reservation line.
        /// </summary>
        public CGui_Extras Extras;
        public CGui_Extras GroupExtras;

        public CGui_FrmOrder(frmOrder a_frmOrder)
        {
            _frmOrder = a_frmOrder;
            _webBrowser = _frmOrder._webBrowser;

            Rooms = new CGui_Rooms(_frmOrder);
            GroupRooms = new CGui_GroupRooms(_frmOrder);
            Extras = new CGui_Extras(MyClasses.eGuiExtraType_t.ResExtra, _frmOrder);
            GroupExtras = new CGui_Extras(MyClasses.eGuiExtraType_t.GroupExtra, _frmOrder);
        }

        /// <summary>
        /// Sums adults over the cached group rooms in QuickComplex mode, otherwise over the cached
        /// rooms. Entries with iSubItemId of zero or below are skipped. Each addition is narrowed
        /// back to short.
        /// </summary>
        public short iAdults_Rooms
        {
            get
            {
                short iRetVal = 0;
                if (_frmOrder._Params.frmResMode == EldeTro.FormResMode_t.QuickComplex)
                {
                    foreach (MyClasses.CGui_GroupRoom Room in GroupRooms.lst.Values)
                    {
                        if (Room.iSubItemId > 0)//כולל השורות שנמחקו
                        {
                            iRetVal += Room.iAdults;
                        }
                    }
                }
                else
                {
                    foreach (MyClasses.CGui_Room Room in Rooms.lst.Values)
                    {
                        if (Room.iSubItemId > 0)//כולל השורות שנמחקו
                        {
                            iRetVal += Room.iAdults;
                        }
                    }
                }
                return iRetVal;
            }
        }

        /// <summary>
        /// Same selection and filter as iAdults_Rooms, summing children instead of adults.
        /// </summary>
        public short iChilds_Rooms
        {
            get
            {
                short iRetVal = 0;
                if (_frmOrder._Params.frmResMode == EldeTro.FormResMode_t.QuickComplex)
                {
                    foreach (MyClasses.CGui_GroupRoom Room in GroupRooms.lst.Values)
                    {
                        if (Room.iSubItemId > 0)//כולל השורות שנמחקו
                        {
                            iRetVal += Room.iChilds;
                        }
                    }
                }
                else
                {
                    foreach (MyClasses.CGui_Room Room in Rooms.lst.Values)
                    {
                        if (Room.iSubItemId > 0)//כולל השורות שנמחקו
                        {
                            iRetVal += Room.iChilds;
                        }
                    }
                }
                return iRetVal;
            }
        }

        /// <summary>
        /// Same selection and filter as iAdults_Rooms, summing each entry's room count, so one
        /// entry can stand for several rooms.
        /// </summary>
        public short iRooms
        {
            get
            {
                short iRetVal = 0;
                if (_frmOrder._Params.frmResMode == EldeTro.FormResMode_t.QuickComplex)
                {
                    foreach (MyClasses.CGui_GroupRoom Room in GroupRooms.lst.Values)
                    {
                        if (Room.iSubItemId > 0)//כולל השורות שנמחקו
                        {
                            iRetVal += Room.iRooms;
                        }
                    }
                }
                else
                {
                    foreach (MyClasses.CGui_Room Room in Rooms.lst.Values)
                    {
                        if (Room.iSubItemId > 0)//כולל השורות שנמחקו
                        {
                            iRetVal += Room.iRooms;
                        }
                    }
                }
                return iRetVal;
            }
        }


    }

    /// <summary>
    /// Cache of group-room wrappers keyed by a pair of ints that form the last two parts of the
    /// control id.
    /// </summary>
    public class CGui_GroupRooms
    {
        private frmOrder _frmOrder;
        private forms.WebBrowser _webBrowser;

        /// <summary>
        /// Public and also filled by the setter, so it may hold entries whose controls are not on
        /// the page; the totals in CGui_FrmOrder iterate it directly.
        /// </summary>
        public Dictionary<Tuple<int, int>, MyClasses.CGui_GroupRoom> lst = new Dictionary<Tuple<int, int>, MyClasses.CGui_GroupRoom>();

        public CGui_GroupRooms(frmOrder a_frmOrder)
        {
            _frmOrder = a_frmOrder;
            _webBrowser = _frmOrder._webBrowser;
        }

        /// <summary>
        /// Lazy lookup: a cached entry is returned without checking the page again; a missing one
        /// is created only if the control exists.
        /// </summary>
        public MyClasses.CGui_GroupRoom this[Tuple<int, int> iIndex]
        {
            get
            {
                if (!lst.ContainsKey(iIndex))
                {
                    // Key (2,5) in QuickComplex mode gives "ddlSubItems_QuickComplex;2;5",
                    // otherwise "ddlSubItems;2;5".
                    string sControlPrefix = "ddlSubItems" + (_frmOrder._Params.frmResMode == EldeTro.FormResMode_t.QuickComplex ? "_QuickComplex" : "") + ";"; //הרכבת שם השדה

                    //מעבר על כל הערכים המוגדרים. אם קיים שם שדה, נוסיף קבוצה לרשימה. אחרת, החזרת נל
                    if (_webBrowser.Document.GetElementById(sControlPrefix + iIndex.Item1.ToString() + ";" + iIndex.Item2.ToString()) != null)
                    {
                        MyClasses.CGui_GroupRoom oRoom = new MyClasses.CGui_GroupRoom(_frmOrder, iIndex.Item1, iIndex.Item2);
                        lst.Add(iIndex, oRoom);
                    }
                    else
                    {
                        // Nothing is cached for a missing control, so a later call checks the page
                        // again and can succeed once the control appears.
                        return null;
                    }
                }
                return (lst[iIndex]);

            }
            // Inserts or replaces without checking the page. A stored null makes the getter return
            // null without a page lookup.
            set
            {
                if (lst.ContainsKey(iIndex))
                {
                    lst[iIndex] = value;
                }
                else
                {
                    lst.Add(iIndex, value);
                }
            }
        }
    }

    /// <summary>
    /// Cache of single-room wrappers keyed by one int, the last part of the control id.
    /// </summary>
    public class CGui_Rooms
    {
        private frmOrder _frmOrder;
        private forms.WebBrowser _webBrowser;

        public Dictionary<int, MyClasses.CGui_Room> lst = new Dictionary<int, MyClasses.CGui_Room>();

        public CGui_Rooms(frmOrder a_frmOrder)
        {
            _frmOrder = a_frmOrder;
            _webBrowser = _frmOrder._webBrowser;
        }

        public MyClasses.CGui_Room this[int iIndex]
        {
            get
            {
                if (!lst.ContainsKey(iIndex))
                {
                    // Index 3 gives "ddlSubItems;3", or "ddlSubItems_QuickComplex;3" in
                    // QuickComplex mode; the id has no second number, unlike group rooms.
                    string sControlPrefix = "ddlSubItems" + (_frmOrder._Params.frmResMode == EldeTro.FormResMode_t.QuickComplex ? "_QuickComplex" : "") + ";"; //הרכבת שם השדה

                    //מעבר על כל הערכים המוגדרים. אם קיים שם שדה, נוסיף קבוצה לרשימה. אחרת, החזרת נל
                    if (_webBrowser.Document.GetElementById(sControlPrefix + iIndex.ToString()) != null)
                    {
                        MyClasses.CGui_Room oRoom = new MyClasses.CGui_Room(_frmOrder, iIndex);
                        lst.Add(iIndex, oRoom);
                    }
                    else
                    {
                        // A missing control returns null and is not cached, so the next call looks
                        // it up again.
                        return null;
                    }
                }
                return (lst[iIndex]);

            }
            // Writes straight to the cache, so a value set here is returned even if no matching
            // control exists.
            set
            {
                if (lst.ContainsKey(iIndex))
                {
                    lst[iIndex] = value;
                }
                else
                {
                    lst.Add(iIndex, value);
                }
            }
        }
    }

    /// <summary>
    /// Cache of extra wrappers for one extra type, either for the whole form or under one room's
    /// reservation line.
    /// </summary>
    public class CGui_Extras
    {
        private MyClasses.eGuiExtraType_t _eGuiExtraType;
        private frmOrder _frmOrder;
        /// <summary>
        /// Stays null when the two-argument constructor is used; it is passed to each created extra
        /// as its parent.
        /// </summary>
        private MyClasses.CGui_Room _ParentRoom;
        private forms.WebBrowser _webBrowser;
        public Dictionary<int, MyClasses.CGui_Extra> lst = new Dictionary<int, MyClasses.CGui_Extra>();
        /// <summary>
        /// -1 means no reservation line, so no line segment goes into the control id; any value of
        /// 0 or more adds one.
        /// </summary>
        private int iResLineId = -1;
        public CGui_Extras(MyClasses.eGuiExtraType_t a_eGuiExtraType, frmOrder a_frmOrder)
        {
            _eGuiExtraType = a_eGuiExtraType;
            _frmOrder = a_frmOrder;
            _webBrowser = _frmOrder._webBrowser;
        }
        /// <summary>
        /// Used for extras under a room: the parent room and its line id are stored and passed to
        /// every extra this collection creates.
        /// </summary>
        public CGui_Extras(MyClasses.eGuiExtraType_t a_eGuiExtraType, frmOrder a_frmOrder, MyClasses.CGui_Room a_ParentRoom, int a_iResLineId)
        {
            _eGuiExtraType = a_eGuiExtraType;
            _frmOrder = a_frmOrder;
            _ParentRoom = a_ParentRoom;
            _webBrowser = _frmOrder._webBrowser;
            iResLineId = a_iResLineId;
        }

        /// <summary>
        /// Lazy lookup as in the room collections. The id is built from the type, the optional line
        /// and the index.
        /// </summary>
        public MyClasses.CGui_Extra this[int iIndex]
        {
            get
            {
                if (!lst.ContainsKey(iIndex))
                {
                    string sControlPrefix = "ddlsAdds";
                    if (_eGuiExtraType == MyClasses.eGuiExtraType_t.GroupExtra)
                    {
                        sControlPrefix += "_Group";
                    }
                    sControlPrefix += ";"; //הרכבת שם השדה
                    if (iResLineId >= 0)
                    {
                        sControlPrefix += iResLineId.ToString() + ";";
                    }
                    sControlPrefix += iIndex.ToString();

                    //מעבר על כל הערכים המוגדרים. אם קיים שם שדה, נוסיף קבוצה לרשימה. אחרת, החזרת נל
                    if (_webBrowser.Document.GetElementById(sControlPrefix) != null)
                    {
                        // The new extra gets the same type, parent room and line id as the
                        // collection, so its own ids match the one just found.
                        MyClasses.CGui_Extra oExtra = new MyClasses.CGui_Extra(_eGuiExtraType, _frmOrder, _ParentRoom, iResLineId, iIndex);
                        lst.Add(iIndex, oExtra);
                    }
                    else
                    {
                        return null;
                    }
                }
                return (lst[iIndex]);

            }
            // Inserts or replaces without checking the page.
            set
            {
                if (lst.ContainsKey(iIndex))
                {
                    lst[iIndex] = value;
                }
                else
                {
                    lst.Add(iIndex, value);
                }
            }
        }
    }

    /// <summary>
    /// Cache of package-line wrappers under one extra, keyed by line index.
    /// </summary>
    public class CGui_PackageLines
    {

        private MyClasses.CGui_Extra _ParentExtra;
        private forms.WebBrowser _webBrowser;
        private frmOrder _frmOrder;
        public Dictionary<int, MyClasses.CGui_PackageLine> lst = new Dictionary<int, MyClasses.CGui_PackageLine>();
        /// <summary>
        /// The browser is passed in rather than read from the form, and that instance is given to
        /// every package line created.
        /// </summary>
        public CGui_PackageLines(frmOrder a_frmOrder, MyClasses.CGui_Extra a_Parent, forms.WebBrowser a_webBrowser)
        {
            _ParentExtra = a_Parent;
            _webBrowser = a_webBrowser;
            _frmOrder = a_frmOrder;
        }

        public MyClasses.CGui_PackageLine this[int iIndex]
        {
            get
            {
                if (!lst.ContainsKey(iIndex))
                {
                    string sControlPrefix = "ddlsAdds_PackageLine" + ";"; //הרכבת שם השדה
                    // Same line rule as CGui_Extras: a line id of 0 or more adds a segment, -1
                    // leaves it out.
                    if (_ParentExtra.iResLineId >= 0)
                    {
                        sControlPrefix += _ParentExtra.iResLineId.ToString() + ";";
                    }
                    sControlPrefix += _ParentExtra.iAdds.ToString() + ";" + iIndex.ToString();

                    //מעבר על כל הערכים המוגדרים. אם קיים שם שדה, נוסיף קבוצה לרשימה. אחרת, החזרת נל
                    if (_webBrowser.Document.GetElementById(sControlPrefix) != null)
                    {
                        // Created with extra type None whatever the parent's type, and linked back
                        // to the parent extra.
                        MyClasses.CGui_PackageLine PackageLine = new MyClasses.CGui_PackageLine(MyClasses.eGuiExtraType_t.None, _frmOrder, _webBrowser, _ParentExtra, iIndex);
                        lst.Add(iIndex, PackageLine);
                    }
                    else
                    {
                        return null;
                    }
                }
                return (lst[iIndex]);
            }
            // Inserts or replaces in the cache without checking the page.
            set
            {
                if (lst.ContainsKey(iIndex))
                {
                    lst[iIndex] = value;
                }
                else
                {
                    lst.Add(iIndex, value);
                }
            }
        }
    }
}
