/*
 * Generic nodes that carry a value with one or two keys and a clean flag. Keys are set only
 * through the DataNode and DataNode2Keys constructors and are read-only afterwards. The one-key
 * node lets its value be replaced; the two-key node does not.
 */
using RalteRia.Data;

namespace EldeTro.Cache
{
    public abstract class BCDataNode<T, TKey>
    {
        protected TKey _Key;
        protected T _Value;
        /// <summary>
        /// Public and false by default; nothing in these classes sets it.
        /// </summary>
        public bool bClean;

        public T Value
        {
            get { return _Value; }
            set { _Value = value; }
        }

        public TKey Key
        {
            get { return _Key; }
        }

    }

    public class DataNode<T,TKey> : BCDataNode<T,TKey>
    {
        public DataNode(T e, TKey Key)
        {
            _Value = e;
            _Key = Key;
        }

    }

    public abstract class BCDataNode2Keys<T, TKey,TKey2>
    {
        protected TKey _Key;
        protected TKey2 _Key2;
        protected T _Value;
        public bool bClean;

        public T Value
        {
            get { return _Value; }
        }

        public TKey Key
        {
            get { return _Key; }
        }

        public TKey2 Key2
        {
            get { return _Key2; }
        }
    }

    public class DataNode2Keys<T, TKey, TKey2> : BCDataNode2Keys<T, TKey, TKey2>
    {
        public DataNode2Keys(T e, TKey Key, TKey2 Key2)
        {
            _Value = e;
            _Key = Key;
            _Key2 = Key2;
        }

    }
}
