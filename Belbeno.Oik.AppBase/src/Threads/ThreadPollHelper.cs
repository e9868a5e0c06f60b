/*
 * Thread-based form of the poll helper. A ThreadLauncher runs this object as its payload, and
 * RunLoop repeats connect, job and sleep until the stop flag is set, the owner is disposing, or
 * the launcher is no longer the current _executor. Deactivate signals the stop through
 * _stopRequested, then stops the launcher either in place or on a thread-pool thread. The launcher
 * passed in as executorIdentity is compared by reference, so a loop started by an earlier Activate
 * exits once it is replaced.
 */
using System;
using System.Threading;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Utils;
using Serilog.Events;


#nullable enable


namespace AppBaseNs.Threads;

public abstract class ThreadPollHelper<TOwner> : IPollHelper, IThreadPayload
	where TOwner : class
{
	private readonly string _threadName;
	private int _sleepAfterJobInMilliseconds;
	private IThreadLauncher? _executor;
	private bool _stopRequested;
	private bool _inDisposing;
	private readonly object _runLoopSynchronizer = new();

	public TOwner Owner { get; }

	public IHaveStates OwnerStates { get; }

	public IInfrastructure Infr { get; }

	public bool IsStarted => _executor is not null;

	protected ThreadPollHelper(TOwner owner, IInfrastructure infr, string threadName, int sleepAfterJobInMilliseconds)
	{
		Owner = owner;
		OwnerStates = owner as IHaveStates;
		Infr = infr;
		_threadName = threadName;
		_sleepAfterJobInMilliseconds = sleepAfterJobInMilliseconds;
	}

	public ThreadPollHelper<TOwner> SetTimeout(int sleepAfterJobInMilliseconds)
	{
		_sleepAfterJobInMilliseconds = sleepAfterJobInMilliseconds;
		return this;
	}

	protected abstract void MainIteration(object executorIdentity);

	private bool OwnerInDisposing()
	{
		return OwnerStates is { InDisposing: true };
	}

	/// <summary>
	/// Left empty because the stop signal is _stopRequested, which Deactivate sets before the
	/// launcher's Stop runs.
	/// </summary>
	void IThreadPayload.OrderStop()
	{
	}

	void IThreadPayload.Execute(object executorIdentity)
	{
		RunLoop(executorIdentity);
	}

	public void Activate(bool waitStart, ExceptionPolicy exceptionPolicy = ExceptionPolicy.SuppressExceptions)
	{
		if (_inDisposing)
			return;

		_stopRequested = false;

		if (_executor is not null)
			return;

		OnActivate();

		_executor = new ThreadLauncher(this);
		_executor.Start(_threadName);
	}

	public void Deactivate(bool dispose, bool waitStop)
	{
		if (dispose)
			_inDisposing = true;

		_stopRequested = true;

		if (_executor is null)
			return;

		OnDeactivatePreview(dispose);

		// The launcher waits this long for the thread before joining it: 1000 ms when disposing,
		// otherwise 100 ms.
		_executor.StopTimeoutInMilliseconds = dispose ? 1000 : 100;
		if (waitStop)
		{
			StopHandler(_executor);
		}
		else
		{
			// Stopping, including the join, runs on a pool thread so the caller doesn't block.
			ThreadPool.QueueUserWorkItem(StopHandler, _executor);
		}

		_executor = null;

		OnDeactivate(dispose);
	}

	private static void StopHandler(object? state)
	{
		((ThreadLauncher)state!).Stop();
	}

	protected virtual void OnActivate()
	{
	}

	protected virtual void OnDeactivatePreview(bool dispose)
	{
	}

	protected virtual void OnDeactivate(bool dispose)
	{
	}

	protected virtual bool PollingUsesConnection => true;

	private void RunLoop(object executorIdentity)
	{
		// NOTE: Это соблюдение порядка доступа к Workspace. Non reentrant operations.
		lock (_runLoopSynchronizer)
		{
			while (true)
			{
				if (IsExecutorNeedStop(executorIdentity))
				{
					break;
				}

				try
				{
					if (PollingUsesConnection)
						Infr.ServerService.EnsureConnectedAsync().Wait();

					if (IsExecutorNeedStop(executorIdentity))
					{
						break;
					}

					if (!Infr.IsUiFreezed)
					{
						DoJob(executorIdentity);

						if (IsExecutorNeedStop(executorIdentity))
						{
							break;
						}
					}

					// Example: 1000 ms becomes 10 steps of 100 ms with _stopRequested as the
					// condition; 100 ms or less is one plain sleep.
					if (_sleepAfterJobInMilliseconds > 100)
					{
						var stepCount = _sleepAfterJobInMilliseconds / 100;
						CoreUtils.SplittedSleep(100, stepCount, () => _stopRequested);
					}
					else
					{
						Thread.Sleep(_sleepAfterJobInMilliseconds);
					}
				}
				catch (ThreadAbortException)
				{
					throw;
				}
				catch (Exception ex)
				{
					ProceedException(ex);

					// The delay after a failure is a plain sleep, not split by the stop flag.
					Thread.Sleep(_sleepAfterJobInMilliseconds);
				}
			}
		}
	}

	private void DoJob(object executorIdentity)
	{
		if (PollingUsesConnection && !Infr.ServerService.IsConnected)
			return;

		MainIteration(executorIdentity);
	}


	protected virtual void ProceedException(Exception exception)
	{
		// строго диагностическое сообщение
		JoLog.Write(LogEventLevel.Error, exception, JoLogCategory.Running, Feature.AsyncPollHelper, _threadName ?? "");
	}

	protected bool IsExecutorNeedStop(object executorIdentity)
	{
		if (_stopRequested || OwnerInDisposing())
			return true;

		if (!ReferenceEquals(executorIdentity, _executor))
			return true;

		return false;
	}
}
