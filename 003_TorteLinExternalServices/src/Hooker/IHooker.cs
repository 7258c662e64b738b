/*
 * Callback contract reporting whether posting a line succeeded or failed, with a notification on
 * failure.
 */
using RalteRia.Data.Entity;
using System;

namespace TorteLin.External.Services.Hooker
{
    public interface IHooker
    {
        void HookerPostSuccess(Int64 LineId);
    void HookerPostFail(Int64 LineId, SelfNotification Notification);
    }
}
