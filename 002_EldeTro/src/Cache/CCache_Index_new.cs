/*
 * Generic containers that pair a clean flag with a collection. CCache_Index holds a list, while
 * CCache_dicIndex and CCache_Node each hold a dictionary. Every one starts with bClean false and
 * an empty collection, and nothing here changes the flag afterwards.
 */
using System.Collections.Generic;

namespace EldeTro.Cache
{
    public class CCache_Index< T>
    {
        #region Fields
        public bool bClean;
        public List< T> LinePoiters;
        #endregion  //- Fields
        #region Constructors

        public CCache_Index()
        {
            bClean = false;
            LinePoiters = new List<T>();
        }
        #endregion  // Constructors

    }

    public class CCache_dicIndex<TKey,T>
    {
        #region Fields
         public bool bClean;
         public Dictionary <TKey, T> LinePoiters;
        #endregion  //- Fields
        #region Constructors

        public CCache_dicIndex()
        {
            bClean = false;
            LinePoiters = new Dictionary< TKey,  T> ();
        }
        #endregion  // Constructors

    }

    public class CCache_Node<TKey, T>
    {

        public bool bClean;
        public Dictionary<TKey, T> lst;



        public CCache_Node()
        {
            bClean = false;
            lst = new Dictionary<TKey, T>();
        }
    }

}
