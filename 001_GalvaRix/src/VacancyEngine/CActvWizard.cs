/*
 * Reserves resources for an activity line passed by reference: Block_Room picks an activity slot
 * with enough vacancy, and Block_Attendent fills in a treatment and a free, compatible worker.
 * Both methods share one vacancy engine, built on the first call of either and reused afterwards.
 * Each returns an eVacancyEngine_RetVal_t and writes the chosen ids straight into the caller's
 * line.
 */
using EldeTro;
using EldeTro.Cache;
using System;
using System.Collections.Generic;

namespace GalvaRix.VacancyEngine
{
    public class CActvWizard
    {
        private BCDBInterface _DBInterface;
        private CActvVacancyEngine _Engine;

        public CActvWizard(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }

        public eVacancyEngine_RetVal_t Block_Room(ref CActivityLine Actv)
        {
            if (_Engine == null)
                _Engine = new CActvVacancyEngine(_DBInterface);

            // The first entry whose vacancy covers iQty wins. For example, with vacancies 1 and 3
            // and iQty 2, the second entry's key becomes iActivityId. An empty list gives NO_ROOM.
            List<KeyVacancyPair> lstRes = _Engine.Get_BY_Extra(Actv.iItemId, Actv.iExtraId, Actv.dtStart, Actv.dtEnd, 0);

            bool bRes = false;
            foreach (KeyVacancyPair Obj in lstRes)
            {
                if (Obj.iVacancy >= Actv.iQty)
                {
                    Actv.iActivityId = (short)Obj.iPK;
                    bRes = true;
                    break;
                }
            }
            if (!bRes)
                return eVacancyEngine_RetVal_t.NO_ROOM;

            return eVacancyEngine_RetVal_t.OK;
        }

        public eVacancyEngine_RetVal_t Block_Attendent(ref CActivityLine Actv)
        {
            eVacancyEngine_RetVal_t iRes = eVacancyEngine_RetVal_t.OK;

            // A line that already has a worker is left untouched and reported as OK.
            if (Actv.iWorkerId == 0)
            {
                if (Actv.iTreatId == 0 && Actv.iExtraId > 0)
                {
                    // The treatment is inferred only when the extra maps to exactly one join. With
                    // none or several, iTreatId stays 0 and the method returns
                    // TREAT_WORKER_NOT_COMPITABLE.
                    List<bxtblJoins> lstTreats = _DBInterface.TblJoins(Actv.iItemId, eJoinType_t.Activity_Extras_Treatment, (int)Actv.iExtraId);
                    if (lstTreats.Count == 1)
                    {
                        long iTreatId = lstTreats[0].iRightId;
                        // A non-empty sText overrides iRightId and must parse as a long.
                        if (!String.IsNullOrEmpty(lstTreats[0].sText))
                            iTreatId = long.Parse(lstTreats[0].sText);

                        Actv.iTreatId = iTreatId;
                    }
                }

                if (Actv.iTreatId == 0)
                    iRes = eVacancyEngine_RetVal_t.TREAT_WORKER_NOT_COMPITABLE;
                else
                {
                    if (_Engine == null)
                        _Engine = new CActvVacancyEngine(_DBInterface);

                    List<KeyVacancyPair> lstRes = _Engine.Get_Workers(Actv.iItemId, eWorkerType_t.Individual, Actv.dtStart, Actv.dtEnd, 0);
                    foreach (KeyVacancyPair Obj in lstRes)
                    {
                        if (Obj.iVacancy > 0)
                        {
                            short iWorkerId = (short)Obj.iPK;
                            bxServiceWorkers bxSrvWorker = _DBInterface.ServiceWorkers(Actv.iItemId, iWorkerId);
                            // Gender 0 on the line accepts any worker; otherwise it must equal the
                            // worker's gender. Treatments are bit masks: iTreatId 4 matches
                            // iTreats 6 (4 & 6 = 4) but not iTreats 3. The first free worker
                            // passing both tests is taken.
                            if (Actv.iGender == 0 || (Actv.iGender > 0 && Actv.iGender == bxSrvWorker.iGender))
                                if ((Actv.iTreatId & bxSrvWorker.iTreats) > 0)
                                {
                                    Actv.iWorkerId = iWorkerId;
                                    break;
                                }
                        }
                    }

                    iRes = Actv.iWorkerId > 0 ? eVacancyEngine_RetVal_t.OK : eVacancyEngine_RetVal_t.WORKER_NOT_FREE;
                }
            }

            return iRes;
        }
    }
}
