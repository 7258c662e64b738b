/*
 * Gives No the value 0 and Yes the value 1, so default(ReplyType) is No.
 */
namespace RalteRia.Data.Request
{
    public enum ReplyType { No, Yes}
}
