/*
 * Keeps a list of reservation line ids and converts it to and from a '~'-separated string. Add
 * stores boxed ints while FromString stores the split strings, so the list can hold both kinds and
 * IsInList checks for either form.
 */
using System;
using System.Collections;

namespace GarbeZa
{
	//Utilizado en el traspaso de una o varias reservaciones a otra
	public class CLstReservationLines
	{        
        public ArrayList lst = new ArrayList();

        public void Add(int iReservationsLineId)
        {
            // Recreates the list if a caller has set the public field to null.
            if (lst == null)
            {
                lst = new ArrayList();
            }

            lst.Add(iReservationsLineId);
        }

        /// <summary>
        /// FromString stores ids as strings and Add stores them as boxed ints; this lookup
        /// matches entries stored either way.
        /// </summary>
        public bool IsInList(int iReservationsLineId)
        {
            if (lst == null)
            {
                return false;
            }

            return lst.IndexOf(iReservationsLineId.ToString()) >= 0 || lst.IndexOf(iReservationsLineId) >= 0;
        }

        public override string ToString()
        {
            string sRes = "";

            if (lst != null)
            {
                for (int i = 0; i < lst.Count; i++)
                {
                    if (i > 0) { sRes += "~"; }

                    // Ints and strings print the same, so the output does not depend on how an id
                    // was stored.
                    sRes += (lst[i]).ToString();
                }
            }

            return sRes;
        }

        /// <summary>
        /// Replaces the current contents. An empty string still yields one empty entry, so Count
        /// becomes 1; a null argument throws from Split.
        /// </summary>
        public void FromString(string sValue)
        {
            if (lst == null)
            {
                lst = new ArrayList();
            }
            else
            {
                lst.Clear();
            }

            string[] arIds = sValue.Split(Convert.ToChar("~"));

            for (int i = 0; i < arIds.Length; i++)
            {
                lst.Add(arIds[i]);
            }
        }

        public int Count
        {
            get
            {
                if (lst == null)
                {
                    return 0;
                }
                else
                {
                    return lst.Count;
                }
            }
        }
    }
}
