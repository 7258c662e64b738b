/*
 * Holds one error kind, Unexpected, valued 1 so that 0 names no member.
 */
namespace RalteRia.Data.Response
{
    public enum QueryClientErrorTypes
    {
        Unexpected = 1
    }
}
