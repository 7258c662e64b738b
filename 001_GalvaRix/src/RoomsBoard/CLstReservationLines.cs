/*
 * Keeps an ordered list of reservation line ids and round-trips it through a "~"-joined string.
 * Add and FromString fill lst, IsInList and Count read it, and ToString writes it back, so
 * FromString(x.ToString()) restores the same ids in the same order. Duplicates are kept, and every
 * member copes with a caller setting lst to null.
 */
using System;
using System.Collections.Generic;

namespace GalvaRix.RoomsBoard
{
    public class CLstReservationLines
    {
        public void Add(int iReservationsLineId)
        {
            if (lst == null)
            {
                lst = new List<int>();
            }
            lst.Add(iReservationsLineId);
        }

        public bool IsInList(int iReservationsLineId)
        {
            if (lst == null) return false;
            return lst.Contains(iReservationsLineId);
        }

        public override string ToString()
        {
            String str = "";
            if (lst != null)
            {
                for (int i = 0; i < lst.Count; i++)
                {
                    if (i > 0)
                    {
                        str += "~";
                    }
                    str += lst[i].ToString();
                }
            }
            return str;
        }

        /// <summary>
        /// Any previous content is cleared first, so a null or empty value leaves an empty list.
        /// "12~7" yields 12 then 7; a part that isn't an integer makes Convert.ToInt32 throw after
        /// the earlier parts were already added.
        /// </summary>
        public void FromString(string sValue)
        {
            if (lst == null)
            {
                lst = new List<int>();
            }
            else
            {
                lst.Clear();
            }
            if (string.IsNullOrEmpty(sValue)) return;
            string[] arr = sValue.Split(Convert.ToChar("~"));
            for (int i = 0; i < arr.Length; i++)
            {
                lst.Add(Convert.ToInt32(arr[i]));
            }
        }

        public List<int> lst = new List<int>();

        public int Count
        {
            get
            {
                if (lst == null) return 0;
                return lst.Count;
            }
        }
    }
}
