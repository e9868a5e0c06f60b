/*
 * Base for a loop that calls DoJobAsync, then sleeps, until a stop token is cancelled. StartAsync
 * creates the stop CancellationTokenSource and the loop task. StopAsync cancels that source,
 * awaits the task and releases everything, putting RunnerStatus back to None so the runner can
 * start again. RunnerStatus is the lifecycle that callers see, while _loopStatus tracks whether
 * the loop body is running. With UseAwake set, Awake can cut a sleep short by cancelling a
 * per-sleep token under the shared lock.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Utils;
using Serilog.Events;
using Exception = System.Exception;
using TaskStatus = System.Threading.Tasks.TaskStatus;


#nullable enable

namespace AppBaseNs.Threads;

public abstract class AsyncLoopRunner : IDisposable
{
	private readonly ExecutionContextType _executionContextType;

	/// <summary>
	/// Shared lock behind ExecuteSynchronizedAction; it guards _awakeCts between the sleeping loop
	/// and Awake callers.
	/// </summary>
	private readonly object _customDataSynchronizer = new();

	private Task? _executingTask;
	private CancellationTokenSource? _stopCts;
	private CancellationTokenSource? _awakeCts;
	private RunnerStatus _loopStatus;


	public string Label { get; }

	public bool UseAwake { get; }

	public IInfrastructure Infr { get; }

	public RunnerStatus RunnerStatus { get; private set; }

	public LoopPoint LoopPoint { get; private set; }

	public bool InSleep { get; private set; }

	protected int SleepAfterJobInMilliseconds { get; set; }

	public TaskStatus? ExecutingTaskStatus => _executingTask?.Status;

	protected AsyncLoopRunner(
		string label,
		IInfrastructure infr,
		ExecutionContextType executionContextType,
		int sleepAfterJobInMilliseconds,
		bool useAwake = false)
	{
		Label = label;
		UseAwake = useAwake;
		Infr = infr;

		SleepAfterJobInMilliseconds = sleepAfterJobInMilliseconds;
		_executionContextType = executionContextType;
	}

	public void Awake()
	{
		if (!UseAwake || !InSleep)
			return;

		// Cancel runs under the same lock that disposes and clears _awakeCts after each sleep, so
		// it never meets a disposed source.
		ExecuteSynchronizedAction(AwakeUnsafe);
	}

	protected void AwakeUnsafe()
	{
		if (!UseAwake || !InSleep)
			return;

		_awakeCts?.Cancel();
	}

	public virtual Task StartAsync()
	{
		if (RunnerStatus is not RunnerStatus.None)
			return Task.FromException(new BelbenoException("RunnerStatus != RunnerStatus.None", null));

		_loopStatus = RunnerStatus.Starting;
		RunnerStatus = RunnerStatus.Starting;
		_stopCts = new CancellationTokenSource();
		_executingTask = StartAsyncCore(_stopCts.Token);

		// A task already complete here means the loop ended or failed before StartAsync got this
		// far, for instance when it ran on the caller's thread; both branches reset to None and
		// report success.
		if (_executingTask.IsCompleted)
		{
			JoLog.Write(LogEventLevel.Information, JoLogCategory.Running, Feature.AsyncPoll,
				() => $"{Label}: Start is failed. _loopStatus:{_loopStatus} _stopCts.IsCancellationRequested:{_stopCts.IsCancellationRequested}");

			if (_loopStatus is RunnerStatus.None)
			{
				ResetToInitial();
				return Task.CompletedTask;
			}

			JoLog.Write(LogEventLevel.Information, JoLogCategory.Running, Feature.AsyncPoll,
				() => $"{Label}: Task.Run(Func<Task> function) IsCompleted First!");

			ResetToInitial();
			return Task.CompletedTask;
		}

		RunnerStatus = RunnerStatus.Started;

		return Task.CompletedTask;
	}

	protected virtual Task StartAsyncCore(CancellationToken stopToken)
	{
		// Outside ThreadPool mode, RunLoopAsync runs on the caller's thread and context up to its
		// first incomplete await.
		return _executionContextType == ExecutionContextType.ThreadPool
			? Task.Run(async () => { await RunLoopAsync(stopToken); }, stopToken)
			: RunLoopAsync(stopToken);
	}

	/// <summary>
	/// Stop execution asynchronous. If execution was not started, returns Task.CompletedTask.
	/// </summary>
	public virtual async Task StopAsync()
	{
		if (JoFeature.LoopLifecycleLog.IsEnabled)
			JoLog.Write(LogEventLevel.Information, JoLogCategory.Running, Feature.LoopLifecycleLog, () => $"{Label}: StopAsync 0");

		// Если не был запущен - ничего не делаем.
		if (RunnerStatus is RunnerStatus.None)
			return;

		// Если уже остановлен - ничего не делаем.
		if (_executingTask is null || _stopCts is null)
			return;

		try
		{
			// Сигнализируем, что пора прекратить.
			_stopCts.Cancel();
		}
		finally
		{
			try
			{
				// Дожидаемся завершения.
				await _executingTask;
			}
			finally
			{
				// Runs even when the loop task faults, so the runner is back at None while the
				// exception still reaches the caller.
				ResetToInitial();
			}

			if (JoFeature.LoopLifecycleLog.IsEnabled)
				JoLog.Write(LogEventLevel.Information, JoLogCategory.Running, Feature.LoopLifecycleLog, () => $"{Label}: StopAsync 100");
		}
	}

	private void ResetToInitial()
	{
		ReleaseManagedResources();
		RunnerStatus = RunnerStatus.None;
	}

	protected virtual async Task RunLoopAsync(CancellationToken stopToken)
	{
		_loopStatus = RunnerStatus.Started;

		try
		{
			await RunLoopAsyncCore(stopToken);
		}
		finally
		{
			_loopStatus = RunnerStatus.None;
		}
	}

	private async Task RunLoopAsyncCore(CancellationToken stopToken)
	{
		// OnLoopBegin runs outside the try, so if it throws, neither the loop nor OnLoopEnd runs.
		await OnLoopBegin(stopToken);

		try
		{
			while (!IsNeedStop(stopToken))
			{
				try
				{
					JoLog.Write(LogEventLevel.Information, JoLogCategory.MethodEntry, Feature.AsyncPollCorner, () => $"{Label}: Loop Iteration Begin");

					LoopPoint = LoopPoint.InJob;

					await DoJobAsync(stopToken);

					// Not reached when the job throws, so after a failure LoopPoint stays InJob
					// until the sleep step sets InSleep.
					LoopPoint = LoopPoint.Undefined;
				}
				catch (TaskCanceledException)
				{
					// ignore
				}
				catch (Exception ex)
				{
					try
					{
						// A TaskCanceledException from the job is dropped silently. Any other
						// exception goes to ProceedException, and an exception from that handler
						// goes to ProceedExceptionException, so the loop keeps running either way.
						ProceedException(ex, stopToken);
					}
					catch (Exception ex2)
					{
						ProceedExceptionException(ex2);
					}
				}

				try
				{
					// Checked again after the job, so a stop requested during the job skips the
					// sleep.
					if (IsNeedStop(stopToken))
						break;

					LoopPoint = LoopPoint.InSleep;

					await SleepAfterJobAsync(stopToken);

					LoopPoint = LoopPoint.Undefined;
				}
				catch (Exception)
				{
					// ignore
				}
			}
		}
		finally
		{
			await OnLoopEnd(stopToken);
		}
	}

	protected virtual Task OnLoopBegin(CancellationToken stopToken)
	{
		return Task.CompletedTask;
	}

	protected virtual Task OnLoopEnd(CancellationToken stopToken)
	{
		return Task.CompletedTask;
	}

	protected virtual Task DoJobAsync(CancellationToken stopToken)
	{
		return Task.CompletedTask;
	}

	private async Task SleepAfterJobAsync(CancellationToken stopToken)
	{
		if (UseAwake)
			await SleepAfterJobAsyncWithAwake(stopToken);
		else
			await SleepAfterJobAsyncWithoutAwake(stopToken);
	}

	protected virtual async Task SleepAfterJobAsyncWithAwake(CancellationToken stopToken)
	{
		// Create awake-CTS and store it outside.
		CancellationTokenSource? awakeCts = null;
		// Published under the lock so that Awake can cancel this sleep's source.
		ExecuteSynchronizedAction(() =>
		{
			awakeCts = new CancellationTokenSource();
			_awakeCts = awakeCts;
		});

		if (awakeCts is null)
			return;

		// Gather stop- and awake-CTS
		CancellationTokenSource compositeCts = CancellationTokenSource.CreateLinkedTokenSource(stopToken, awakeCts.Token);

		InSleep = true;

		try
		{
			// The delay ends at the timeout or when stop or Awake cancels the linked token; the
			// resulting cancellation exception is swallowed.
			await Task.Delay(GetSleepAfterJobInMilliseconds(), compositeCts.Token);
		}
		catch (Exception)
		{
			// ignore
		}
		finally
		{
			InSleep = false;

			compositeCts.Dispose();
			// Disposed and cleared under the lock, so a concurrent Awake finds either a live
			// source or null.
			ExecuteSynchronizedAction(() =>
			{
				_awakeCts?.Dispose();
				_awakeCts = null;
			});
		}
	}

	protected virtual async Task SleepAfterJobAsyncWithoutAwake(CancellationToken stopToken)
	{
		InSleep = true;

		try
		{
			await Task.Delay(GetSleepAfterJobInMilliseconds(), stopToken);
		}
		catch (Exception)
		{
			// ignore
		}
		finally
		{
			InSleep = false;
		}
	}

	protected virtual int GetSleepAfterJobInMilliseconds()
	{
		return SleepAfterJobInMilliseconds;
	}

	protected virtual void ProceedException(Exception exception, CancellationToken stopToken)
	{
	}

	protected virtual void ProceedExceptionException(Exception exception)
	{
		JoLog.Write(LogEventLevel.Error, exception, "AsyncLoopRunner: " + GetType().Name);
	}

	protected bool IsNeedStop(CancellationToken stopToken)
	{
		return stopToken.IsCancellationRequested;
	}

	protected void ExecuteSynchronizedAction<TContext>(Action<TContext> action, TContext? data = default)
	{
		lock (_customDataSynchronizer)
			action(data);
	}

	protected void ExecuteSynchronizedAction(Action action)
	{
		lock (_customDataSynchronizer)
			action();
	}

	#region Dispose pattern

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	~AsyncLoopRunner()
	{
		Dispose(false);
	}

	/// <summary>
	/// On the finalizer path (disposing false), only ReleaseUnmanagedResources is called; the
	/// managed sources and the task are released only from Dispose().
	/// </summary>
	private void Dispose(bool disposing)
	{
		ReleaseUnmanagedResources();

		if (disposing)
			try
			{
				ReleaseManagedResources();
			}
			catch (ObjectDisposedException)
			{
				// ignore
			}
	}

	protected virtual void ReleaseUnmanagedResources()
	{
	}

	/// <summary>
	/// Also used by ResetToInitial on each start failure and stop. Task.Dispose is only allowed on
	/// a completed task, hence the check. The fields are nulled so a later StopAsync returns early.
	/// </summary>
	protected virtual void ReleaseManagedResources()
	{
		_stopCts?.Cancel();
		_awakeCts?.Dispose();
		_stopCts?.Dispose();
		if (_executingTask is { IsCompleted: true })
			_executingTask.Dispose();

		_awakeCts = null;
		_stopCts = null;
		_executingTask = null;
	}

	#endregion
}
