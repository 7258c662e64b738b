/*
 * Pairs a worker id with the start and end of one span.
 */
using System;
using System.Web;
using RalteRia.Data.Cache;

namespace GalvaRix.ActivitiesBoard
{
    public struct WorkerScheduleNode
    {
        public int iWorkerId;
        public DateTime dtStart;
        public DateTime dtEnd;
    }
}
