/*
 * Application timers: clock, blink and kick event collections, explicit Start and Stop, and
 * delayed work items. The WorkItem returned by AddDelayedWorkItem is the handle that
 * UpdateWorkitem and RemoveWorkItem take.
 */
using Belbeno.Oik.Tm.Infrastr;
using Belbeno.Oik.Utils.Services;
using System;
using System.Threading;

namespace AppBaseNs.Interfaces
{
    public interface IAppTimers : IDisposable
    {
        EventHandlerCollection ClockEvent { get; }
        EventHandlerCollection<bool> BlinkEvent { get; }
        EventHandlerCollection KickEvent { get; }

        void Start();
        void Stop();

        WorkItem AddDelayedWorkItem(WaitCallback callBack, int countdown = 2, object? state = null);
        void UpdateWorkitem(WorkItem item, Action<WorkItem> callback);
        void UpdateWorkitem(WorkItem item, int countdown);
        void RemoveWorkItem(WorkItem item);
    }
}
