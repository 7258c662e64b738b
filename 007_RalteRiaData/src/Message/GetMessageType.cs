/*
 * Lists two message kinds: Subscribe is 0 and Unsubscribe is 1.
 */
namespace RalteRia.Data.Message
{
    public enum GetMessageType
    {
        Subscribe, Unsubscribe
    }
}
