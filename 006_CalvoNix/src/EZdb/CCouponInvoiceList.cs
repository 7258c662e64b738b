using System;
using System.Collections;
using EZMisc;

namespace EZdb
{
    /// <summary>The coupons (internal keys) chosen on the coupons report to be invoiced together.</summary>
    public class CCouponInvoiceList
    {
        private readonly CInfoToken _Token;
        private readonly CMdb _mdb;
        private readonly CWebService _Service;
        public ArrayList lst = new ArrayList();

        public CCouponInvoiceList(CInfoToken Token, CMdb mdb, CWebService Service)
        {
            _Token = Token;
            _mdb = mdb;
            _Service = Service;
        }
        /// <summary>The keys as the page sends them, separated by ";" or ",".</summary>
        public void FromString(string s)
        {
            foreach (string sKey in (s ?? "").Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int iKey;
                if (int.TryParse(sKey.Trim(), out iKey)) lst.Add(iKey);
            }
        }
    }
}
