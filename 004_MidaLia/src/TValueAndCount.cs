/*
 * Pairs an integer value with a count; the parameterless constructor leaves the count at 1, and
 * the other constructor sets both.
 */
using System.Windows.Forms;

using GalvaRix;
using EldeTro;
using EZdb;
using EZMisc;
using GarbeZa;
using EldeTro.Cache;

using static EZdb.CMdb;

namespace MidaLia
{
    public class TValueAndCount
    {
        public int iValue;
        public int iCount = 1;
        public TValueAndCount() { }
        public TValueAndCount(int a_iValue, int a_iCount)
        {
            iValue = a_iValue;
            iCount = a_iCount;
        }
    }
}
