/*
 * Holds the per-night prices of one reservation line and moves them between the database, a
 * "~"-joined text form and summary queries. LoadFromDB and FromString fill lst, reusing the
 * existing list object when there is one, and UpdateDB sends the current nights back through the
 * shared BCDBInterface. bAllSamePersons, bAllSameBoardBase and cPrice only read the list. The
 * constructor loads nothing, so lst stays null until a fill method runs or a caller assigns it.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace EldeTro
{
    public class CResNightPriceList
    {
        private BCDBInterface _DBInterface;
        public List<CResNightPrice> lst;

        public CResNightPriceList(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }

        /// <summary>
        /// Takes the first night's adult, child and infant counts as the reference and stops at the
        /// first night that differs. An empty list returns true.
        /// </summary>
        public bool bAllSamePersons
        {
            get
            {
                int iAdults = 0;
                int iChilds = 0;
                int iInfants = 0;

                bool bAllSamePersons = true;
                for (int i = 0; bAllSamePersons && i < lst.Count; i++)
                {
                    CResNightPrice n = lst[i];
                    if (i == 0)
                    {
                        iAdults = n.iAdults;
                        iChilds = n.iChilds;
                        iInfants = n.iInfants;
                    }

                    if (iAdults != n.iAdults || iChilds != n.iChilds || iInfants != n.iInfants)
                        bAllSamePersons = false;
                }
                return bAllSamePersons;
            }
        }


        public bool bAllSameBoardBase
        {
            get
            {
                // RoomOnly is only a placeholder here: the first night's board base replaces it
                // before any comparison is made. An empty list returns true.
                eBoardBase_t eBoardBase = eBoardBase_t.RoomOnly;

                bool bAllSameBoardBase = true;
                for (int i = 0; bAllSameBoardBase && i < lst.Count; i++)
                {
                    CResNightPrice n = lst[i];
                    if (i == 0)
                        eBoardBase = n.eBoardBase;

                    if (eBoardBase != n.eBoardBase)
                        bAllSameBoardBase = false;
                }
                return bAllSameBoardBase;
            }
        }


        /// <summary>
        /// Always returns true. A non-null lst is cleared rather than replaced, so references held
        /// elsewhere see the refreshed contents.
        /// </summary>
        public bool LoadFromDB(short iItemId, int iReservationsLineId)
        {
            bool b = true;

            DataRowView drv;

            CResNightPrice rnp = null;
            if (lst == null)
                lst = new List<CResNightPrice>();
            else
                lst.Clear();

            DataView dv = _DBInterface.dvResNightPrice(iItemId, iReservationsLineId);

            for (int i = 0; i < dv.Count; i++)
            {
                drv = dv[i];
                rnp = new CResNightPrice();

                rnp.iItemId = iItemId;
                rnp.iReservationsLineId = iReservationsLineId;

                rnp.iIndex = Convert.ToInt16(drv["iIndex"]);
                rnp.iAdults = Convert.ToInt16(drv["iAdults"]);
                rnp.iChilds = Convert.ToInt16(drv["iChilds"]);
                rnp.iInfants = Convert.ToInt16(drv["iInfants"]);

                try
                {
                    // A board-base value that cannot be converted, such as a database null, falls
                    // back to NotSet_ByPriceLevel so the load carries on.
                    rnp.eBoardBase = (eBoardBase_t)Convert.ToInt32(drv["iBoardBase"]);
                }
                catch
                {
                    rnp.eBoardBase = eBoardBase_t.NotSet_ByPriceLevel;
                }

                rnp.cPrice = Convert.ToDecimal(drv["cPrice"]);
                // Every loaded night is marked active.
                rnp.bActive = true;

                try
                {
                    // If the sChnlRate column is absent or reading it throws, the channel rate
                    // becomes empty. A database null also gives an empty string through ToString.
                    rnp.sChnlRate = drv["sChnlRate"].ToString();
                }
                catch
                {
                    rnp.sChnlRate = "";
                }

                lst.Add(rnp);
            }

            return b;
        }

        /// <summary>
        /// Copies the nights into an ArrayList, the collection the interface call is given, and
        /// returns that call's result unchanged.
        /// </summary>
        public bool UpdateDB(short iItemId, int iReservationsLineId, int iOrderId, short iResLineId)
        {
            System.Collections.ArrayList lstNightPrices = new System.Collections.ArrayList();
            foreach (CResNightPrice np in lst)
                lstNightPrices.Add(np);

            return _DBInterface.InsUpd_ResNightPrice(iItemId, iReservationsLineId, iOrderId, iResLineId, lstNightPrices);
        }

        public override string ToString()
        {
            string sRv = "";

            CResNightPrice n = null;
            // A null list gives an empty string. Nights are joined with "~", the separator
            // FromString splits on.
            for (int i = 0; lst!= null && i < lst.Count; i++)
            {
                n = lst[i];
                if (sRv.Length > 0) sRv += "~";
                sRv += n.ToString();
            }

            return sRv;
        }

        /// <summary>
        /// Rebuilds the list from ToString output. An empty string, as an empty list's ToString
        /// gives, yields no nights. Always returns true.
        /// </summary>
        public bool FromString(string s)
        {
            bool b = true;
            string[] sA = s.Split(Convert.ToChar("~"));

            if (lst == null)
                lst = new List<CResNightPrice>();
            else
                lst.Clear();

            for (int i = 0; s.Length > 0 && i < sA.Length; i++)
            {
                CResNightPrice npNew = new CResNightPrice();
                npNew.FromString(sA[i]);

                lst.Add(npNew);
            }

            return b;
        }

        public decimal cPrice
        {
            get
            {
                CResNightPrice n = null;
                decimal cRv = 0;
                // Sums the nights' prices, so a null or empty list gives 0 and nights priced 100,
                // 120 and 100 give 320.
                for (int i = 0; lst != null && i < lst.Count; i++)
                {
                    n = lst[i];
                    cRv += n.cPrice;
                }

                return cRv;
            }
        }
    }
}
