/*
 * Gives activity vacancy engines two shorter Get overloads that pass 0 as iAddsLineId_ToIgnore.
 * They forward to the abstract overloads that subclasses implement, one returning a single
 * activity's vacancy and one returning a list for the item.
 */
using System;
using System.Collections.Generic;
using EldeTro;
using RalteRia.Data.Entity;

namespace GalvaRix.VacancyEngine
{
    public abstract class BCActvVacancyEngine : BBCVacancyEngine
    {
        public KeyVacancyPair Get(short iItemId, int iActivityId, DateTime dtStart, DateTime dtCheckOut)
        {
            int iAddsLineId_ToIgnore = 0;
            return Get(iItemId, iActivityId, dtStart, dtCheckOut, iAddsLineId_ToIgnore);
        }
        public List<KeyVacancyPair> Get(short iItemId, DateTime dtStart, DateTime dtCheckOut)
        {
            int iAddsLineId_ToIgnore = 0;
            return Get(iItemId, dtStart, dtCheckOut, iAddsLineId_ToIgnore);
        }

        /// <summary>
        /// Subclasses receive 0 here whenever a caller uses one of the shorter overloads above.
        /// </summary>
        public abstract KeyVacancyPair Get(short iItemId, int iActivityId, DateTime dtStart, DateTime dtCheckOut, int iAddsLineId_ToIgnore);
        public abstract List<KeyVacancyPair> Get(short iItemId, DateTime dtStart, DateTime dtCheckOut, int iAddsLineId_ToIgnore);
    }
}
