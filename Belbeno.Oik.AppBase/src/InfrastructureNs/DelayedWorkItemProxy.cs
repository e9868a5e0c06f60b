using System.Threading;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Tm.Infrastr;

namespace AppBaseNs.InfrastructureNs
{
    /// <summary>
    /// A delayed work item of the application timers owned by one object: Initialize registers
    /// the callback (waiting), Update(n) runs it after n more ticks (0: the next tick), Dispose
    /// removes it.
    /// </summary>
    public sealed class DelayedWorkItemProxy : IDisposable
    {
        private WorkItem _item;

        private static IAppTimers AppTimers => Infrastructure.Instance.AppTimers;

        public void Initialize(WaitCallback callback, object state = null)
        {
            _item = AppTimers.AddDelayedWorkItem(callback, -1, state);
        }

        public void Update(int countdown)
        {
            if (_item != null)
                AppTimers.UpdateWorkitem(_item, countdown);
        }

        public void Dispose()
        {
            if (_item == null) return;
            AppTimers.RemoveWorkItem(_item);
            _item = null;
        }
    }
}
