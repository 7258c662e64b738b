/*
 * Gathers, in one holder, the values for a registration card: datasets and a header object
 * assigned from outside, caption strings, and list-shaped sections. The contact properties
 * (Address, Business, Fax, Tels, EMail, WebSite) read straight from ItemResFormHeader, and some of
 * them fall back to an alternate field when the main one is empty. Because those getters
 * dereference the header, ItemResFormHeader must be assigned before any of them is read. The other
 * properties only store what callers set.
 */
using GalvaRix;
using System;
using System.Collections.Generic;
using System.Data;

namespace GarbeZa
{
    public class GuestRegCardData
    {
        /// <summary>
        /// The language code is fixed here, and Lang exposes it without a setter, so it cannot
        /// change after construction.
        /// </summary>
        public GuestRegCardData(short Lang)
        {
            _Lang = Lang;
        }

        private short _Lang;
        /// <summary>
        /// The fields for the datasets, captions and lists start as null and stay that way until a
        /// caller assigns them.
        /// </summary>
        private DataSet _DsClientDetails;
        private CItemResFormHeader _ItemResFormHeader;
        private DataSet _DsSubItems;
        private DataSet _DsOrder;
        private string _FaxDesc;
        private string _Logo;
        private string _TelsDesc;
        private string _Re;
        private List<Tuple<string, List<string>>> _Client;
        private List<Tuple<string, string>> _Terms;
        private int _TermsTextLines;
        private string _Details;
        private List<List<string>> _Resevation;

        public DataSet DsClientDetails
        {
            get { return _DsClientDetails; }
            set { _DsClientDetails = value; }
        }

        public CItemResFormHeader ItemResFormHeader
        {
            get { return _ItemResFormHeader; }
            set { _ItemResFormHeader = value; }
        }

        public DataSet DsSubItems
        {
            get { return _DsSubItems; }
            set { _DsSubItems = value; }
        }

        public DataSet DsOrder
        {
            get { return _DsOrder; }
            set { _DsOrder = value; }
        }

        public short Lang
        {
            get { return _Lang;  }
        }

        /// <summary>
        /// Returns sCityName when it has text, otherwise sCityName_1, which may itself be null or
        /// empty; for example, sCityName "" and sCityName_1 "X" give "X".
        /// </summary>
        public string Address
        {
            get
            {
                if (!string.IsNullOrEmpty(ItemResFormHeader.sCityName))
                {
                    return ItemResFormHeader.sCityName;
                }
                return ItemResFormHeader.sCityName_1;
            }
        }

        /// <summary>
        /// Uses the same fallback as Address: sItemName when it is non-empty, otherwise
        /// sItemName_1.
        /// </summary>
        public string Business
        {
            get
            {

                if (!string.IsNullOrEmpty(ItemResFormHeader.sItemName))
                {
                    return ItemResFormHeader.sItemName;
                }
                return ItemResFormHeader.sItemName_1;
            }
        }

        /// <summary>
        /// Fax, EMail and WebSite pass the header fields through with no fallback, so they can be
        /// null or empty.
        /// </summary>
        public string Fax
        {
            get { return ItemResFormHeader.sFax; }
        }

        public string FaxDesc
        {
            get { return _FaxDesc; }
            set { _FaxDesc = value; }
        }

        public string Logo
        {
            get { return _Logo; }
            set { _Logo = value; }
        }


        /// <summary>
        /// A new list is built on each read, so changes made to the returned list are not kept. It
        /// holds 0 to 2 entries, with sTel1 before sTel2 and empty ones skipped; for example, sTel1
        /// null and sTel2 "5" give ["5"].
        /// </summary>
        public List<string> Tels
        {
            get
            {
                List<string> ans = new List<string>();
                if (!string.IsNullOrEmpty(ItemResFormHeader.sTel1))
                {
                    ans.Add(ItemResFormHeader.sTel1);
                }

                if (!string.IsNullOrEmpty(ItemResFormHeader.sTel2))
                {
                    ans.Add(ItemResFormHeader.sTel2);
                }

                return ans;
            }
        }

        public string TelsDesc
        {
            get { return _TelsDesc; }
            set { _TelsDesc = value; }
        }


        public string EMail
        {
            get { return ItemResFormHeader.sEmailAdd; }
        }

        public string WebSite
        {
            get { return ItemResFormHeader.sWebSite; }
        }


        public string Re
        {
            get { return _Re; }
            set { _Re = value; }
        }

        public List<Tuple<string, List<string>>> Client
        {
            get { return _Client; }
            set { _Client = value; }
        }

        public List<Tuple<string, string>> Terms
        {
            get { return _Terms; }
            set { _Terms = value; }
        }

        /// <summary>
        /// Stored as given; nothing in this class checks it against the size of Terms.
        /// </summary>
        public int TermsTextLines
        {
            get { return _TermsTextLines; }
            set { _TermsTextLines = value; }
        }

        public string Details
        {
            get { return _Details; }
            set { _Details = value; }
        }

        /// <summary>
        /// Each inner list is one row of strings, and the list is null until a caller assigns it.
        /// </summary>
        public List<List<string>> Resevation
        {
            get { return _Resevation; }
            set { _Resevation = value; }
        }


    }
}
