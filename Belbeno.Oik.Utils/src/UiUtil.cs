using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Belbeno.Oik.Utils;

/// <summary>
/// On which thread an action runs (see <see cref="UiUtil.Execute"/>).
/// </summary>
public enum ActionExecuteType
{
    /// <summary>On the calling thread.</summary>
    Current,
    /// <summary>On the UI (view) thread, waiting for it to finish.</summary>
    View,
    /// <summary>Queued on the UI thread without waiting.</summary>
    BeginInvoke,
}

/// <summary>
/// Runs work on the application's UI thread. Without a WPF application (no dispatcher to hand
/// over to) the work runs on the calling thread.
/// </summary>
public static class UiUtil
{
    public static Dispatcher UiDispatcher => Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;

    public static bool CheckAccess()
    {
        return UiDispatcher.CheckAccess();
    }

    public static void ExecuteOnUIThread(Action action)
    {
        var dispatcher = UiDispatcher;
        if (dispatcher.CheckAccess())
        {
            action();
        }
        else
        {
            dispatcher.Invoke(action);
        }
    }

    public static void OnUIThread(Action action)
    {
        ExecuteOnUIThread(action);
    }

    public static void OnUIThread(Delegate method, params object[] args)
    {
        ExecuteOnUIThread(() => method.DynamicInvoke(args));
    }

    public static void BeginOnUIThread(Action action)
    {
        UiDispatcher.BeginInvoke(action);
    }

    /// <summary>
    /// Waits for the task; on the UI thread the dispatcher keeps running meanwhile, so work the
    /// task needs from the UI thread (a modal input, say) can still run.
    /// </summary>
    public static void WaitKeepingUiAlive(Task task)
    {
        if (UiDispatcher.CheckAccess() && !task.IsCompleted)
        {
            var frame = new DispatcherFrame();
            task.ContinueWith(_ => frame.Continue = false, TaskScheduler.Default);
            Dispatcher.PushFrame(frame);
        }
        task.Wait();
    }

    public static Task OnUIThreadAsync(Delegate method, params object[] args)
    {
        var dispatcher = UiDispatcher;
        if (dispatcher.CheckAccess())
        {
            method.DynamicInvoke(args);
            return Task.CompletedTask;
        }

        return dispatcher.InvokeAsync(() => method.DynamicInvoke(args)).Task;
    }

    public static void Execute(Action action, ActionExecuteType executeType)
    {
        switch (executeType)
        {
            case ActionExecuteType.View:
                ExecuteOnUIThread(action);
                break;
            case ActionExecuteType.BeginInvoke:
                BeginOnUIThread(action);
                break;
            default:
                action();
                break;
        }
    }
}
