/*
 * Abstract list of activity lines for one adds line and extra; subclasses provide storage, vacancy
 * checks and string conversion, using the database interface handed in through the write-only
 * DBInterface property.
 */
using RalteRia.Data.Types;
using System.Collections.Generic;

namespace EldeTro
{
    public abstract class BClstActivities
    {
        protected BCDBInterface _DBInterface;

        public short iItemId;
        public int iAddsLineId;

        /// <summary>
        /// CAdd.bIsActivity looks only at the first entry of this list.
        /// </summary>
        public List<BCActivityLine> lst;
        public short iExtraId;
        public string sExtraDesc;
        public short iExtraDept;
        public short iDuration;

        public abstract bool InsUpd();
        public abstract override string ToString();
        public abstract bool bVacancy(out int iResult);

        public abstract bool FromString(string sLstActivities);
        public abstract bool LoadFromDB(short a_iItemId, int a_iAddsLineId);

        public BCDBInterface DBInterface
        {
            set { _DBInterface = value; }
        }
    }
}
