/*
 * Lists client upsert error kinds with explicit values 1 to 10, leaving 0 unassigned. Confirmed
 * and not-confirmed variants sit in adjacent pairs.
 */
namespace RalteRia.Data.Response
{
    public enum UpsertClientErrorTypes
    {
        Unexpected = 1,
        ForeignItem = 2,
        FullnameRequired = 3,
        InvalidEmail = 4,
        NewOrUpdClient = 5,
        NewOrUpdClientNotConfirmed = 6,
        ContinueAnyway = 7,
        ContinueAnywayNotConfirmed = 8,
        InsertFailed = 9,
        NoActionTaken = 10
    }
}
