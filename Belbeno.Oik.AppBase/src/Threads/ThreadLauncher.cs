/*
 * Runs a payload's Execute on a dedicated named thread, and stops it by asking the payload to
 * stop, waiting a bounded time, then joining. Start works once until a stop resets the launcher.
 * ProcessDone is raised on the worker thread after Execute ends, whether it returned or threw.
 */
#region references

using System;
using System.Threading;
using AppBaseNs.Interfaces;
using static AppBaseNs.Interfaces.CoreUtils;

#nullable enable

#endregion


namespace AppBaseNs.Threads;

public class ThreadLauncher : IThreadLauncher
{
	#region Fields

	private readonly IThreadPayload _payload;

	private Thread? _thread;
	private bool _isStarted;

	#endregion

	#region Ctor

	public ThreadLauncher(IThreadPayload payload)
	{
		_payload = payload;
		StopTimeoutInMilliseconds = 500;
	}

	#endregion

	#region Abstract/virtual members

	protected virtual void Execute()
	{
		_payload?.Execute(this);
	}

	protected virtual void OrderStop()
	{
		_payload?.OrderStop();
	}

	#endregion

	#region Public members

	public int StopTimeoutInMilliseconds { get; set; }

	public void Start(string threadName)
	{
		// StopCore resets _isStarted, so the launcher can be started again after stopping.
		if (_isStarted) throw new Exception("Wrong usage");
		_isStarted = true;

		_thread = new Thread(ThreadStartHandler) {Name = threadName};
		_thread.Start();
	}

	public event EventHandler<EventArgs>? ProcessDone;

	public void Stop()
	{
		// Suppressing finalization means an explicitly stopped launcher is never stopped a second
		// time by the finalizer.
		GC.SuppressFinalize(this);
		StopCore(StopTimeoutInMilliseconds);
	}

	public void Stop(int millisecondsTimeout)
	{
		GC.SuppressFinalize(this);
		StopCore(millisecondsTimeout);
	}

	#endregion

	#region Private members

	private void ThreadStartHandler()
	{
		try
		{
			Execute();
		}
		catch (ThreadAbortException)
		{
			Thread.ResetAbort();
		}
		catch (Exception)
		{
			// ignored
		}

		OnProcessDone();
	}

	private void StopCore(int millisecondsTimeout)
	{
		if (_thread != null)
		{
			if (_thread.IsAlive)
			{
				OrderStop();

				// Example: the default 500 ms gives 5 slices of 100 ms, with the thread's liveness
				// passed as the condition; Join then waits without any limit.
				if (millisecondsTimeout > 100)
				{
					var stepCount = millisecondsTimeout / 100;
					SplittedSleep(100, stepCount, () => !_thread.IsAlive);
				}
				else 
					Thread.Sleep(millisecondsTimeout);

				_thread.Join();
			}

			_thread = null;
			_isStarted = false;
		}
		// Handlers are dropped even when no thread ran.
		ProcessDone = null;
	}

	private void OnProcessDone()
	{
		ProcessDone?.Invoke(this, EventArgs.Empty);
	}

	~ThreadLauncher()
	{
		if (_isStarted)
			StopCore(10);
	}

	#endregion
}
