/*
 * Holds a list of integers and converts it to a string as a count followed by each value, written
 * with CStringFactory and read back in the same order with CStringReader.
 */
using RalteRia.Data.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GalvaRix
{
    public class CIntList
    {
        public List<int> lst = new List<int>();

        public void FromString(string sValue)
        {
            CStringReader sInput = new CStringReader(sValue);
            lst = new List<int>();
            // Null or empty input leaves the list empty.
            if (!string.IsNullOrEmpty(sValue))
            {
                int iCount = sInput.Pop_Int();
                for (int i = 0; i < iCount; i++)
                {
                    lst.Add(sInput.Pop_Int());
                }
            }

        }

        public override string ToString()
        {
            CStringFactory sOut = new CStringFactory();
            sOut.Push(lst.Count);
            foreach (int i in lst)
            {
                sOut.Push(i);
            }
            return sOut.GetString();
        }

    }
}
