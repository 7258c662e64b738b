/*
 * Plain data holder for one selectable entry: item id, key, value, selected flag and sort
 * position.
 */
using System;

namespace GarbeZa.Forms
{
    public class CDlgSelectNode
    {
        public Int16 iItemId;
        public string sKey;
        public string sValue;
        public bool bValue;    //selected value/not selected
        public int iSort;

        public CDlgSelectNode()
        {
        }
    }
}
