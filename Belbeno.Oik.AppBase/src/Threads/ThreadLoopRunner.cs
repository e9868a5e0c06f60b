/*
 * Runs DoJob again and again on a dedicated thread, with a pause between passes, through a private
 * ThreadLauncher whose Execute and OrderStop call back into this class. Stopping is cooperative:
 * OrderStop sets StopRequested, which is checked before and after each job and passed to the split
 * sleep.
 */
using System;
using System.Threading;


using AppBaseNs.Interfaces;
using Serilog.Events;
using static AppBaseNs.Interfaces.CoreUtils;


namespace AppBaseNs.Threads;

public abstract class ThreadLoopRunner
{
	private readonly string _threadName;
	private InnerThreadLauncher? _threadLauncher;

	public IInfrastructure Infr { get; }

	protected int SleepAfterJobInMilliseconds { get; set; }

	protected int SleepStepInMilliseconds { get; }

	public bool IsStarted => _threadLauncher is not null;

	protected ThreadLoopRunner(IInfrastructure infr, string threadName, int sleepAfterJobInMilliseconds, int sleepStepInMilliseconds = 500)
	{
		Infr = infr;
		_threadName = threadName;
		SleepAfterJobInMilliseconds = sleepAfterJobInMilliseconds;
		SleepStepInMilliseconds = sleepStepInMilliseconds;
	}

	public void EnsureStarted()
	{
		if (_threadLauncher is not null)
			return;

		OnStartBegin();

		// Cleared before the thread starts, so a runner that was stopped can be started again and a
		// stop ordered before the thread runs is kept.
		StopRequested = false;

		_threadLauncher = new InnerThreadLauncher(this);
		_threadLauncher.Start(_threadName);

		OnStartEnd();
	}

	protected virtual void OnStartBegin()
	{
	}

	protected virtual void OnStartEnd()
	{
	}

	public void EnsureStopped()
	{
		if (_threadLauncher is null)
			return;

		OnStopBegin();

		// Orders the stop, waits up to the launcher's default 500 ms, then joins the thread.
		_threadLauncher.Stop();
		_threadLauncher = null;
	}

	protected virtual void OnStopBegin()
	{
	}

	private void OrderStop()
	{
		StopRequested = true;
	}

	private void RunLoop()
	{
		while (!StopRequested)
		{
			try
			{
				RunInnerLoop();
			}
			catch (ThreadAbortException)
			{
				// Rethrown so that ThreadLauncher's handler can reset the abort.
				throw;
			}
			catch (Exception ex)
			{
				try
				{
					// After a handled exception, the inner loop restarts right away with the next
					// DoJob, without the usual sleep.
					ProceedException(ex);
				}
				catch (Exception ex2)
				{
					ProceedExceptionException(ex2);
				}
			}
		}
	}

	protected virtual void ProceedException(Exception exception)
	{
	}

	protected virtual void ProceedExceptionException(Exception exception)
	{
		JoLog.Write(LogEventLevel.Error, exception, "ThreadLoopRunner: " + _threadName);
	}

	private void RunInnerLoop()
	{
		while (true)
		{
			if (StopRequested)
				break;

			DoJob();

			if (StopRequested)
				break;

			SleepAfterJob();
		}
	}

	protected virtual void SleepAfterJob()
	{
		// Integer division sets the step count: 2000 / 500 gives 4 steps, while 1200 / 500 gives
		// 2, about 1000 ms. SleepStepInMilliseconds must not be zero.
		SplittedSleep(SleepStepInMilliseconds, SleepAfterJobInMilliseconds / SleepStepInMilliseconds, () => StopRequested);
	}

	protected bool StopRequested { get; private set; }

	protected abstract void DoJob();

	private class InnerThreadLauncher : ThreadLauncher
	{
		private readonly ThreadLoopRunner _owner;

		/// <summary>
		/// The null payload is never used, since both of its callers are overridden here.
		/// </summary>
		public InnerThreadLauncher(ThreadLoopRunner owner)
			: base(null)
		{
			_owner = owner;
		}

		protected override void OrderStop()
		{
			_owner.OrderStop();
		}

		protected override void Execute()
		{
			_owner.RunLoop();
		}
	}
}
