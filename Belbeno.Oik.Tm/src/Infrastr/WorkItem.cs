using System;
using System.Reflection;
using System.Threading;

namespace Belbeno.Oik.Tm.Infrastr
{
  /// <summary>On which thread a timer's work item runs.</summary>
  public enum WorkItemThread
  {
    Current,
    UIThreadBegin,
    UIThreadEnd,
  }

  /// <summary>When a timer runs a work item: once, every tick, or after a countdown.</summary>
  public enum WorkItemPolicy
  {
    ExecuteAndRemove,
    ExecuteEveryTick,
    DelayedExecute,
  }

  /// <summary>
  /// A callback a timer runs with its state. A weak item holds the callback's target weakly, so it
  /// does not keep its owner alive; once the owner is collected, Handler is null.
  /// Countdown: -1 waits, 0 runs on the next tick, N runs after N more ticks.
  /// </summary>
  public class WorkItem
  {
    private readonly WaitCallback _strongHandler;
    private readonly WeakReference _weakTarget;
    private readonly MethodInfo _method;

    public WorkItem(WaitCallback callBack, bool isWeak, WorkItemThread thread, WorkItemPolicy policy, object state)
    {
      if (isWeak && callBack?.Target != null)
      {
        _weakTarget = new WeakReference(callBack.Target);
        _method = callBack.Method;
      }
      else
      {
        _strongHandler = callBack;
      }
      Thread = thread;
      Policy = policy;
      State = state;
    }

    public WorkItemThread Thread { get; }
    public WorkItemPolicy Policy { get; }
    public object State { get; }
    public int Countdown { get; set; } = -1;

    public WaitCallback Handler
    {
      get
      {
        if (_weakTarget == null)
        {
          return _strongHandler;
        }
        var target = _weakTarget.Target;
        return target == null ? null : (WaitCallback)Delegate.CreateDelegate(typeof(WaitCallback), target, _method);
      }
    }
  }
}
