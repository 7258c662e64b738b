/*
 * Declares a translation base whose one-argument Translate forwards to the abstract overload using
 * the protected _eLang, which defaults to Esh.
 */
namespace EldeTro
{
    public abstract class BCDictionary		
     {

		public abstract void ReInit();
		public abstract void Init();
		public abstract string Translate(string sKey, EldeTro.eLang_t eLang);
		public string Translate(string sKey) 
		{
			return Translate(sKey, _eLang);
		}
		protected eLang_t _eLang = eLang_t.Esh;
		protected EldeTro.BCDBInterface _Data;
	}
}
