/*
 * Cache node holding a value and key through its base class, plus a DateTime set by the
 * constructor.
 */
using System;

namespace EldeTro.Cache
{
    /// <summary>
    /// תלות
    /// </summary>
    /// <typeparam name="T">ValueType</typeparam>
    /// <typeparam name="TKey">KeyType</typeparam>
    public class DataNode_Ix<T, TKey> : BCDataNode<T, TKey>
    {
        public DateTime dtDate;

        public DataNode_Ix(T V, TKey Key, DateTime a_dtDate)
        {
            _Value = V;
            _Key = Key;
            dtDate = a_dtDate;
        }
    }
}
