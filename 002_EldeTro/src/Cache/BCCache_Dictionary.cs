/*
 * Declares an abstract cache that maps a language and a word to a string, keeping its entries in a
 * protected string-to-string map.
 */
using System.Collections.Generic;

namespace EldeTro.Cache
{
    public abstract class BCCache_Dictionary : BCCache_Table
    {
        protected Dictionary<string, string> _Data = new Dictionary<string, string>();

        public abstract string Get(eLang_t eLang, string sWord);
        public abstract void MarkDirty(eLang_t eLang, string sWord);
    }
}
