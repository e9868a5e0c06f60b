/*
 * Polls on a schedule by running MainIteration through a private AsyncLoopRunner whose loop is
 * replaced by this class's RunLoopAsync. Activate creates and starts that runner, and Deactivate
 * stops and drops it. The runner itself is passed to the loop as executorIdentity, so a loop whose
 * runner is no longer the current _executor stops at its next check. Each pass makes sure of the
 * connection, runs the job unless the UI is frozen, then waits the configured delay.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Utils;
using Serilog.Events;


namespace AppBaseNs.Threads;

public abstract class AsyncPollHelper<TOwner> : IPollHelper
	where TOwner : class
{
	private readonly ExecutionContextType _executionContextType;
	private int _sleepAfterJobInMilliseconds;
	private readonly bool _isOneTime;
	private InnerLoopRunner? _executor;
	private bool _stopRequested;
	private bool _inDisposing;

	public string Label { get; }

	public TOwner Owner { get; }

	public IHaveStates OwnerStates { get; }

	public IInfrastructure Infr { get; }

	public bool IsStarted => _executor is not null;

	protected AsyncPollHelper(
		string label,
		TOwner owner,
		IInfrastructure infr,
		ExecutionContextType executionContextType,
		int sleepAfterJobInMilliseconds)
		: this(label, owner, infr, executionContextType, false, sleepAfterJobInMilliseconds)
	{
	}

	protected AsyncPollHelper(
		string label,
		TOwner owner,
		IInfrastructure infr,
		ExecutionContextType executionContextType,
		bool isOneTime)
		: this(label, owner, infr, executionContextType, isOneTime, 1000)
	{
	}

	protected AsyncPollHelper(
		string label,
		TOwner owner,
		IInfrastructure infr,
		ExecutionContextType executionContextType,
		bool isOneTime,
		int sleepAfterJobInMilliseconds)
	{
		Label = label;
		Owner = owner;
		OwnerStates = owner as IHaveStates;
		Infr = infr;
		_executionContextType = executionContextType;
		_sleepAfterJobInMilliseconds = sleepAfterJobInMilliseconds;
		_isOneTime = isOneTime;
	}

	public AsyncPollHelper<TOwner> SetTimeout(int sleepAfterJobInMilliseconds)
	{
		_sleepAfterJobInMilliseconds = sleepAfterJobInMilliseconds;
		return this;
	}

	protected abstract Task MainIteration(object executorIdentity, CancellationToken stopToken);

	private bool OwnerInDisposing()
	{
		return OwnerStates is { InDisposing: true };
	}

	public void Activate(bool waitStart, ExceptionPolicy exceptionPolicy = ExceptionPolicy.SuppressExceptions)
	{
		if (_inDisposing)
			return;

		_stopRequested = false;

		if (_executor is not null)
			return;

		Exception exception = null;

		try
		{
			OnActivate();

			_executor = new InnerLoopRunner(this);

			var task = _executor.StartAsync();

			// динозавр!
			if (waitStart)
			{
				JoLog.Write(LogEventLevel.Debug, JoLogCategory.WaitEvents, Feature.AsyncPollHelper,
					() => $"_executor[{_executor.Id}].StartAsync() Wait BEG", null, true);

				task.Wait();

				JoLog.Write(LogEventLevel.Debug, JoLogCategory.WaitEvents, Feature.AsyncPollHelper,
					() => $"_executor[{_executor.Id}].StartAsync() Wait END", null, true);
			}

			// Only StartAsync's own result is seen here. It faults only when the runner was not in
			// RunnerStatus.None, so failures inside the loop never reach the exception policy.
			exception = task.Exception;
		}
		catch (Exception ex)
		{
			exception = ex;
		}

		if (exception is null)
			return;

		// SuppressExceptions, the default, matches no case and drops the exception.
		switch (exceptionPolicy)
		{
			case ExceptionPolicy.ThrowOriginalException:
				throw exception;

			case ExceptionPolicy.ThrowIgnoreException:
				throw new BelbenoIgnoreException(exception.Message, exception);
		}
	}

	public void Deactivate(bool dispose, bool waitStop)
	{
		if (dispose)
			_inDisposing = true;

		_stopRequested = true;

		if (_executor is null)
			return;

		OnDeactivatePreview(dispose);

		// динозавр!
		var task = _executor.StopAsync();

		// StopAsync has already cancelled the stop token; waiting only blocks until the loop has
		// left.
		if (waitStop)
			task.Wait();

		_executor = null;

		OnDeactivate(dispose);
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

	protected virtual bool UsesConnection => true;

	protected virtual int MaxAttemptForOneTime => 1;

	private async Task RunLoopAsync(object executorIdentity, CancellationToken stopToken)
	{
		int countdown = MaxAttemptForOneTime;
		// Never below 1 in one-time mode. Each pass spends one attempt, and the loop returns once
		// all attempts are spent.
		if (_isOneTime && countdown < 1)
			countdown = 1;

		while (!IsExecutorNeedStop(executorIdentity, stopToken))
		{
			try
			{
				if (_isOneTime)
				{
					countdown--;

					// Worked example: with MaxAttemptForOneTime 2, a failing job runs on the
					// passes where countdown becomes 1 and 0; the third pass makes it -1 and
					// returns.
					if (countdown < 0)
						return;
				}

				// поставщик
				if (UsesConnection)
					await Infr.ServerService.EnsureConnectedAsync();

				// проверка приоритетных флагов и установка invariant
				if (IsExecutorNeedStop(executorIdentity, stopToken))
					return;

				// главный
				if (_isOneTime)
				{
					// In one-time mode the job runs even when the UI is frozen, and the loop ends
					// once the job returns without throwing.
					await DoJobAsync(executorIdentity, stopToken);
					return;
				}

				// While the UI is frozen, the job is skipped but the delay still runs, so polling
				// resumes after the UI thaws.
				if (!Infr.IsUiFreezed)
				{
					await DoJobAsync(executorIdentity, stopToken);

					// проверка приоритетных флагов и установка invariant
					if (IsExecutorNeedStop(executorIdentity, stopToken))
						return;
				}

				await Task.Delay(_sleepAfterJobInMilliseconds, stopToken);
			}
			catch (TaskCanceledException)
			{
				// ignore
			}
			catch (Exception ex)
			{
				// A failed pass is logged and then waited out with the same delay before the next
				// attempt; a TaskCanceledException skips both and goes straight to the stop check.
				ProceedException(ex, stopToken);
				await Task.Delay(_sleepAfterJobInMilliseconds, stopToken);
			}
		}
	}

	private async Task DoJobAsync(object executorIdentity, CancellationToken stopToken)
	{
		// When the helper uses the connection and it is down, the pass counts as done without
		// calling MainIteration; in one-time mode this still ends the loop.
		if (UsesConnection && !Infr.ServerService.IsConnected)
			return;

		await MainIteration(executorIdentity, stopToken);
	}

	protected virtual void ProceedException(Exception exception, CancellationToken stopToken)
	{
		// строго диагностическое сообщение
		JoLog.Write(LogEventLevel.Error, exception, JoLogCategory.Running, Feature.AsyncPollHelper, Label ?? "");
	}

	protected bool IsExecutorNeedStop(object executorIdentity, CancellationToken stopToken)
	{
		if (_stopRequested || OwnerInDisposing())
			return true;

		// A runner replaced by Deactivate and a new Activate fails this check, so its loop exits
		// even if its token was never cancelled.
		if (!ReferenceEquals(executorIdentity, _executor))
			return true;

		if (stopToken.IsCancellationRequested)
			return true;

		return false;
	}

	/// <summary>
	/// Runs with zero base sleep and no awake. Overriding RunLoopAsync bypasses the base class's
	/// job-and-sleep cycle, and Id only tags log lines.
	/// </summary>
	private class InnerLoopRunner : AsyncLoopRunner
	{
		private readonly AsyncPollHelper<TOwner> _owner;

		public int Id { get; } = GlobalUtil.NextRuntimeId();

		public InnerLoopRunner(AsyncPollHelper<TOwner> owner)
			: base(owner.Label, owner.Infr, owner._executionContextType, 0, false)
		{
			_owner = owner;
		}

		protected override async Task RunLoopAsync(CancellationToken stopToken)
		{
			await _owner.RunLoopAsync(this, stopToken);
		}
	}
}
