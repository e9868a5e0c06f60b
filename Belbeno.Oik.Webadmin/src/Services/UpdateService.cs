/*
 * Runs a caller-supplied async update repeatedly at a fixed period until stopped or disposed.
 * Start creates a fresh cancellation source and launches the loop. StopAsync cancels it and waits
 * for the loop to end, and both dispose paths stop the loop before releasing the timer and
 * cancellation source.
 */
using System.Diagnostics;

namespace Belbeno.Oik.Webadmin.Services;

public class UpdateService : IDisposable, IAsyncDisposable
{
	private readonly PeriodicTimer _timer;
	private CancellationTokenSource? _cts;
	private readonly Func<Task> _updateFunc;
	private Task? _timerTask;

	public UpdateService(TimeSpan timeSpan, Func<Task> updateFunc)
	{
		_timer = new PeriodicTimer(timeSpan);
		_updateFunc = updateFunc;
	}

	public void Start()
	{
		_cts?.Dispose();
		_cts = new CancellationTokenSource();
		_timerTask = DoWorkAsync();
	}

	/// <summary>
	/// The update runs once right away, then after each tick. A false tick result, which the timer
	/// gives once disposed, also ends the loop.
	/// </summary>
	private async Task DoWorkAsync()
	{
		try
		{
			// Cancellation makes WaitForNextTickAsync throw; the catch swallows it. An exception
			// from the update function is traced and the loop goes on to the next tick.
			while (_cts is {IsCancellationRequested: false})
			{
				try
				{
					await _updateFunc();
				}
				catch (Exception ex) when (ex is not OperationCanceledException)
				{
					Trace.TraceError($"Periodic update failed: {ex}");
				}

				var timerResult = await _timer.WaitForNextTickAsync(_cts.Token);

				if (!timerResult)
				{
					break;
				}
			}
		}
		catch
		{
			// Ignored
		}
	}

	/// <summary>
	/// Stops the periodic updates.
	/// </summary>
	public async Task StopAsync()
	{
		if (_timerTask == null)
		{
			return;
		}

		_cts?.Cancel();

		// Awaiting the loop means no update is still running once this returns.
		await _timerTask;
	}

	public void Dispose()
	{
		Dispose(disposing: true);
		GC.SuppressFinalize(this);
	}

	public async ValueTask DisposeAsync()
	{
		await DisposeAsyncCore().ConfigureAwait(false);

		Dispose(false);
		GC.SuppressFinalize(this);
	}

	private async void Dispose(bool disposing)
	{
		if (disposing)
		{
			await StopAsync();
		}

		_timer.Dispose();
		_cts?.Dispose();
	}

	private async ValueTask DisposeAsyncCore()
	{
		await StopAsync();
	}
}
