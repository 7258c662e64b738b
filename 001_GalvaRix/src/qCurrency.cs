/*
 * Provides two lazily loaded lookups. CCurrencyList builds a dictionary on the first indexer
 * access: ids 0 to 3 with symbols from .NET culture data, then rows from dsCurrency. An unknown id
 * gets a new entry with exchange rate 1 and empty texts. CDeptsRelations loads department rows
 * into three parallel lists on first use and answers parent, ancestor, first-level-child and name
 * queries by walking those lists upward. Clear drops the lists so the next call reloads them.
 */
using System;
using System.Collections.Generic;
using EldeTro;

namespace GalvaRix
{
    public class CCurrencyList
    {
        /// <summary>
        /// Null until the first indexer call runs Fill.
        /// </summary>
        private Dictionary<short, CCurrencyInfo> _lst;
        private BCDBInterface _DBInterface;
        private short _iItemId;

        public CCurrencyList(BCDBInterface a_DBInterface, short a_iItemId)
        {
            _DBInterface = a_DBInterface;
            _iItemId = a_iItemId;
        }

        public CCurrencyInfo this[short iCurrencyId]
        {
            get
            {
                if (_lst == null)
                    Fill();
                // The default entry is stored, so later lookups of the same id return that same
                // object.
                if (!_lst.ContainsKey(iCurrencyId))
                {
                    CCurrencyInfo i = new CCurrencyInfo();
                    i.cExchangeRate = 1;
                    i.sCurrencySymbol = "";
                    i.sShortDesc = "";
                    _lst.Add(iCurrencyId, i);
                }
                return _lst[iCurrencyId];
            }
        }

        private void Fill()
        {
            _lst = new Dictionary<short, CCurrencyInfo>();
            CCurrencyInfo b;
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            // The built-in entries set no exchange rate, leaving whatever CCurrencyInfo defaults
            // to.
            culture = new System.Globalization.CultureInfo("he-IL");
            b = new CCurrencyInfo();
            b.iCurrency = 0;
            b.sCurrencySymbol = culture.NumberFormat.CurrencySymbol;
            b.sShortDesc = "NIS";
            _lst.Add(b.iCurrency, b);
            culture = new System.Globalization.CultureInfo("en-US");
            b = new CCurrencyInfo();
            b.iCurrency = 1;
            b.sCurrencySymbol = culture.NumberFormat.CurrencySymbol;
            b.sShortDesc = "USD";
            _lst.Add(b.iCurrency, b);
            culture = new System.Globalization.CultureInfo("fr-FR");
            b = new CCurrencyInfo();
            b.iCurrency = 2;
            b.sCurrencySymbol = culture.NumberFormat.CurrencySymbol;
            b.sShortDesc = "EURO";
            _lst.Add(b.iCurrency, b);
            culture = new System.Globalization.CultureInfo("en-GB");
            b = new CCurrencyInfo();
            b.iCurrency = 3;
            b.sCurrencySymbol = culture.NumberFormat.CurrencySymbol;
            b.sShortDesc = "GBP";
            _lst.Add(b.iCurrency, b);


            var ds = _DBInterface.dsCurrency(_iItemId);
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                var row = ds.Tables[0].Rows[i];
                short iId = 0;
                string sShortName = "";
                string sCurrencySymbol = "";
                // The empty catch skips a bad row. Add also throws on an id already present, so
                // database rows cannot replace ids 0 to 3, and only the first row for each id is
                // kept.
                try
                {
                    iId = Convert.ToInt16(row["iCurrencyId"]);
                    sShortName = row["sShortDesc"].ToString();
                    if (sShortName == null)
                        sShortName = "xxx";
                    sCurrencySymbol = row["sCurrencySymbol"].ToString();
                    if (sCurrencySymbol == null)
                        sCurrencySymbol = "x";
                    b = new CCurrencyInfo();
                    b.iCurrency = iId;
                    b.sCurrencySymbol = sCurrencySymbol;
                    b.sShortDesc = sShortName;
                    _lst.Add(b.iCurrency,b);
                }
                catch
                {

                }

            }
        }
	}

    public class CDeptsRelations
    {
        private Int16 _iParentItemId;
        /// <summary>
        /// lstParents, lstSons and lstSonsNames are parallel: index k holds the parent, the
        /// department id and the name from the same row, and lookups search lstSons.
        /// </summary>
        private System.Collections.ArrayList lstParents;
        private System.Collections.ArrayList lstSons;
        private System.Collections.ArrayList lstSonsNames;
        private BCDBInterface _DBInterface;
        private eLang_t _eLang = eLang_t.Esh;

        /// <summary>
        /// Caches the translated fallback department names by id; Clear does not empty it.
        /// </summary>
        Dictionary<short, string> lDoctionary = new Dictionary<short, string>();

        public CDeptsRelations(BCDBInterface a_DBInterface, Int16 iParentItemId, eLang_t eLang)
        {
            _iParentItemId = iParentItemId;
            _eLang = eLang;
            _DBInterface = a_DBInterface;
        }

        private void Init()
        {
            var ds = _DBInterface.dsExtrasDepartments_2(_iParentItemId);
            lstParents = new System.Collections.ArrayList();
            lstSons = new System.Collections.ArrayList();
            lstSonsNames = new System.Collections.ArrayList();
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                lstParents.Add(Convert.ToInt32(ds.Tables[0].Rows[i]["iParentDeptId"]));
                lstSons.Add(Convert.ToInt32(ds.Tables[0].Rows[i]["iDeptId"]));
                lstSonsNames.Add(ds.Tables[0].Rows[i]["sDesc"].ToString());
            }
        }

        public short GetParent(short iDeptId)
        {
            // -99 is returned for a department not found in lstSons.
            short iParent = -99;
            if (lstParents == null)
                Init();
            int i = -1;
            i = lstSons.IndexOf(Convert.ToInt32(iDeptId));
            if (i > -1)
                iParent = Convert.ToInt16(lstParents[i]);
            return iParent;
        }

        public void Clear()
        {
            lstParents = null;
            lstSons = null;
            lstSonsNames = null;
        }

        /// <summary>
        /// Walks up the parent chain from iDeptId and returns the department whose parent equals
        /// iTopLevelDeptId. Example with rows 12 under 5 and 5 under 0: GetFirstLevelSon(0, 12)
        /// moves from 12 to 5, then from 5 to 0, which matches, and returns 5. If iDeptId already
        /// equals the top id or has no row, the result is -99.
        /// </summary>
        public short GetFirstLevelSon(short iTopLevelDeptId, short iDeptId)
        {
            var iCurrent = Convert.ToInt16(iDeptId);
            short iFound = -99;

            if (lstParents == null)
                Init();

            int j = -1;
            j = lstSons.IndexOf(Convert.ToInt32(iCurrent));

            // The loop stops when the current id has no row, when it reaches the top id, or after
            // 100 steps, which bounds a cyclic parent chain. j is looked up again on each pass for
            // the new iCurrent.
            for (int i = 0; j > -1 && iCurrent != iTopLevelDeptId && i < 100; i++)
            {
                j = lstSons.IndexOf(Convert.ToInt32(iCurrent));
                if (j > -1)
                {
                    // With top id 0, iFound keeps the latest non-negative id seen. With top id -1,
                    // it keeps the last ancestor between 0 and 7. Either is returned if the chain
                    // ends before reaching the top; other top ids give -99 in that case.
                    if (iCurrent > -1 && iTopLevelDeptId == 0)
                        iFound = iCurrent;

                    iCurrent = Convert.ToInt16(lstParents[j]);
                    if (iCurrent > -1 && iTopLevelDeptId == 0)
                        iFound = iCurrent;
                    if (iCurrent == iTopLevelDeptId)
                    {
                        iFound = Convert.ToInt16(lstSons[j]);
                        return iFound;
                    }
                    else if (iTopLevelDeptId == -1 && iCurrent > -1 && iCurrent <= 7)
                        iFound = iCurrent;
                }
            }

            return iFound;
        }

        /// <summary>
        /// True when the ids are equal or when iParentDeptId appears on the parent chain of
        /// iSonDeptId. Example with rows 12 under 5 and 5 under 0: IsSonOf(0, 12) checks 5, then 0,
        /// and returns true.
        /// </summary>
        public bool IsSonOf(short iParentDeptId, short iSonDeptId)
        {
            int j = -1;
            var iChecked = iSonDeptId;
            short x;
            bool b = false;
            if (iParentDeptId == iSonDeptId)
                b = true;
            else
            {
                if (lstParents == null)
                    Init();
                j = lstSons.IndexOf(Convert.ToInt32(iChecked));

                // The walk stops if the chain leads back to iSonDeptId, and it is capped at one
                // step per row, so a cycle cannot loop forever.
                for (int i = 0; j > -1 && !b && i < lstParents.Count; i++)
                {
                    x = Convert.ToInt16(lstParents[j]);
                    if (x == iSonDeptId)
                        break;
                    if (x == iParentDeptId)
                        b = true;
                    else
                        j = lstSons.IndexOf(Convert.ToInt32(x));
                }

            }
            return b;
        }

        public string GetDeptName(short iDeptId)
        {
            string s = "";
            int j = -1;
            if (lstParents == null)
                Init();
            // Names from the department rows take priority; the fixed table below is used only for
            // ids without a row.
            j = lstSons.IndexOf(Convert.ToInt32(iDeptId));
            if (j > -1)
                s = lstSonsNames[j].ToString();
            else
            {
                switch (iDeptId)
                {
                    case 0:
                    case 98:
                        s = "General";
                        break;
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                        s = "Meals";
                        break;
                    case 5:
                        s = "Spa";
                        break;
                    case 7:
                        s = "Restaurant";
                        break;
                    case 97:
                        s = "Rooms";
                        break;
                    case 96:
                        s = "Other Extras";
                        break;
                }

                // Translation happens once per id, into the language given to the constructor; if
                // Translate throws, the English name is cached instead.
                if (!lDoctionary.ContainsKey(iDeptId))
                {
                    try
                    {
                        s = _DBInterface.Translate(s, Convert.ToInt16(_eLang));
                    }
                    catch { }

                    lDoctionary.Add(iDeptId, s);
                }
                s = lDoctionary[iDeptId];
            }
            return s;
        }


    }
}
