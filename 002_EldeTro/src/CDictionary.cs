/*
 * Translates a key through the data interface, first in the requested language, then in Esh. It
 * returns the caller's original key when neither lookup gives different text.
 */
using System.Net.Sockets;

namespace EldeTro
{
	public class CDictionary : BCDictionary
	{
		public CDictionary(BCDBInterface Data, eLang_t eLang)
		{
			_Data = Data;
			_eLang = eLang;
		}
		public override void ReInit()
		{
		}
		public override void Init()
		{
		}
		public override string Translate(string a_sKey, eLang_t eLang)
		{
			string sKey = a_sKey;
			sKey = sKey.Trim().ToLower();

			string sRet = sKey;
			try
			{
				sRet = _Data.Translate(sKey, eLang);
				// A result equal to the key, ignoring case, counts as untranslated. Only languages
				// ordered after Esh retry in Esh, and any exception also returns the original key.
				if ( sRet.ToLower() == a_sKey.ToLower() )
				{
					if (eLang > eLang_t.Esh)
					{
						sRet = _Data.Translate(sKey, eLang_t.Esh);
					}

                    if (sRet.ToLower() == a_sKey.ToLower())
					{
						return a_sKey;
					}
				}
			}
			catch
			{
				return a_sKey;
			}
			
			return sRet;
		}

	}
}
