/*
 * Translates words per language and caches the results in the base class's _Data under a
 * lower-cased "language number~word" key. A CCache_Locker taken from _Locker guards the cache. Get
 * first reads the cache under a read lock. On a miss it asks _DBInterface for the translation,
 * falling back to Esh, writes it under a write lock and reads it back. On a first miss against an
 * empty cache it also loads the whole table for that language. MarkDirty nulls one entry so the
 * next Get fetches it again, and Clear empties the cache. Each locked block stores any exception,
 * releases the lock and only then rethrows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EldeTro;
using EldeTro.Cache;
using System.Data;


namespace GalvaRix.Cache
{
    public class CCache_Dictionary : BCCache_Dictionary
    {
        BCDBInterface _DBInterface;
        short iItemId;
        private Dictionary<short, CCache_Locker> _Locker = new Dictionary<short, CCache_Locker>();

        public CCache_Dictionary(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }

        /// <summary>
        /// All of _Data is cleared whatever the id; the id only chooses which locker is taken.
        /// </summary>
        public override void Clear(short iItemId)
        {
            Exception _Exc = null;
            this.LockerAdd(iItemId, ref _Locker);
            _Locker[iItemId].Enter_Write();
            try
            {
                _Data.Clear();
            }
            catch (Exception err)
            {
                _Exc = err;
            }
            // The lock is released before any stored exception is rethrown, so a failure here
            // never leaves the write lock held.
            _Locker[iItemId].Exit_Write();
            if (_Exc != null)
                throw _Exc;
        }
        /// <summary>
        /// Returns the translation of sWord, or sWord itself when no non-empty translation is
        /// found. An entry holding null counts as missing, which is how MarkDirty marks it. An
        /// entry holding an empty string counts as found, skips the database and ends by returning
        /// sWord.
        /// </summary>
        public override string Get(eLang_t eLang, string sWord)
        {
            bool bIsOk = true;
            bool bFound = false;
            String sReturn = "";

            bool bIsEmpty = false;

            this.LockerAdd(iItemId, ref _Locker);

            if (_bTrustCache)
            {
                _Locker[iItemId].Enter_Read("Dictionary.1");
                try
                {
                    // bIsEmpty is set only here, so the full-table load below happens only when
                    // the cache is trusted and has no entries at all.
                    bIsEmpty = (_Data.Count <= 0);
                    bFound = _Data.ContainsKey(GetKey(eLang, sWord)) && _Data[GetKey(eLang, sWord)] != null;
                    if (bFound)
                        sReturn = _Data[GetKey(eLang, sWord)];
                }
                catch
                {
                    bIsOk = false;
                }
                _Locker[iItemId].Exit_Read();
                // If the read threw, bIsOk is false, so the database step and the read-back are
                // both skipped and the method returns sWord.
                if (bIsOk && !string.IsNullOrEmpty(sReturn))
                    return sReturn;
            }
            // Go to DB
            if (bIsOk && !bFound)
            {
                DataSet dsAll= null;

                if (bIsEmpty)
                {
                    dsAll = _DBInterface.dsTranslate((short)eLang);
                }
               

                // With caching off, bFound stays false and every call reaches this database
                // lookup.
                string sTranslated = _DBInterface.Translate(sWord, eLang);
                // A result equal to the input is taken as "no translation", so the word is looked
                // up again in Esh; for Esh itself no second lookup is made.
                if ((sTranslated == sWord) && (eLang != eLang_t.Esh))
                {
                    sTranslated = _DBInterface.Translate(sWord, eLang_t.Esh);
                }
                _Locker[iItemId].Enter_Write();
                try
                {
                    if (dsAll!=null)
                    {
                        foreach (DataRow dr in dsAll.Tables[0].Rows)
                        {
                            // Every row of the language table is stored, and a later row whose key
                            // lower-cases to the same value overwrites an earlier one.
                            Clean(eLang, dr["sKey"].ToString(), dr["sTranslation"].ToString());
                        }
                    }
                    // The requested word is written last, so its own lookup result wins over any
                    // table row with the same key.
                    Clean(eLang, sWord, sTranslated);
                    
                }
                catch
                {
                    bIsOk = false;
                }
                
                _Locker[iItemId].Exit_Write();
            }
            if (bIsOk)
            {
                _Locker[iItemId].Enter_Read("Dictionary.2");
                try
                {
                    // The value is read back from the cache rather than taken from sTranslated; a
                    // failure here is swallowed and leaves sReturn as it was.
                    sReturn = _Data[GetKey(eLang, sWord)];
                }
                catch (Exception)
                {
                }
                _Locker[iItemId].Exit_Read();
            }

            if (!string.IsNullOrEmpty(sReturn))
                return sReturn;

            return sWord;
        }

        /// <summary>
        /// Nulls the cached value for this word so that the next trusted Get treats it as missing
        /// and refetches it. Nothing changes when the cache is not trusted or the key is absent.
        /// </summary>
        public override void MarkDirty(eLang_t eLang, string sWord)
        {
            // ---------------------------------
            if (!_bTrustCache)
                return;
            // ---------------------------------
            bool bContains = false;
            Exception _Exc = null;
            this.LockerAdd(iItemId, ref _Locker);
            _Locker[iItemId].Enter_Read("Dictionary.MarkDirty.1");
            try
            {
                bContains = _Data.ContainsKey(GetKey(eLang, sWord));
            }
            catch (Exception err)
            {
                _Exc = err;
            }
            _Locker[iItemId].Exit_Read();
            if (_Exc != null)
                throw _Exc;

            if (bContains)
            {
                _Locker[iItemId].Enter_Write();
                try
                {
                    // The key is kept with a null value instead of being removed, and Get reads
                    // that null as "not found".
                    _Data[GetKey(eLang, sWord)] = null;
                }
                catch (Exception err)
                {
                    _Exc = err;
                }
                _Locker[iItemId].Exit_Write();
                if (_Exc != null)
                    throw _Exc;

            }
        }
        /// <summary>
        /// Adds the key, or overwrites its value if it is already there, so duplicate words are not
        /// an error.
        /// </summary>
        private void Clean(eLang_t eLang, string sWord , string sTranslated)
        {
            
            try
            {
                if (!(_Data.ContainsKey(GetKey(eLang, sWord))))
                {
                    _Data.Add(GetKey(eLang, sWord),  sTranslated);
                }
                else
                {
                    _Data[GetKey(eLang, sWord)] =  sTranslated;
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        /// <summary>
        /// The key is built from the language's integer value and the word, lower-cased, so lookups
        /// ignore case: a language with value 2 and the word "Hello" give "2~hello".
        /// </summary>
        private string GetKey(eLang_t eLang, string sWord)
        {
            return string.Format("{0}~{1}", (int)eLang, sWord).ToLower();
        }
    }//CCache_Dictionary
}
