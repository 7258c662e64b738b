/*
 * Abstract rate table keyed by a short code and filled lazily by the subclass's Fill, which must
 * assign _dic. Reset clears the table so that the next indexer access refills it.
 */
using System;
using System.Collections.Generic;


namespace EldeTro
{
	public abstract class BCExchangeRates
	{
        protected DateTime dtDate = DateTime.Today;
        protected BCExchangeRates()
	    {
        }
		protected Dictionary<short, decimal> _dic;
		public abstract void Fill();

		public decimal this[short i]
		{
			get
			{
				// The get and set accessors both fill on first use. A code not yet in the table is
				// stored as 1, so a missing rate reads as 1.
				if (_dic == null)
				{
					Fill();
				}
				if (!_dic.ContainsKey(i))
				{
					_dic.Add(i, 1m);
				}
				return (_dic[i]);
			}
			set
			{
				if (_dic == null)
				{
					Fill();
				}
				if (!_dic.ContainsKey(i))
				{
					_dic.Add(i, 1m);
				}
				_dic[i] = value;
			}
		}
        public void Reset()
        {
			dtDate = System.DateTime.Today;
			_dic = null;
        }
	}
}
