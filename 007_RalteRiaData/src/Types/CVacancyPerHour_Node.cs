/*
 * Holds one hour, as text, with an activity id and a vacancy count. As a struct it is copied by
 * value.
 */
namespace RalteRia.Data.Types
{
    public struct CVacancyPerHour_Node
    {
        public string Hour;
        public int iActivityId;
        public int iVacancy;

    }
}
