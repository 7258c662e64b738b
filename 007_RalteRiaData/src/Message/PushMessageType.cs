/*
 * Lists push message kinds, numbered 0 to 4 in declaration order from Connected to DataChange.
 */
namespace RalteRia.Data.Message
{
    public enum PushMessageType
    {
        Connected, Subscribe, SubscribeSuccess, SubscribeFailure, DataChange
    }
}
