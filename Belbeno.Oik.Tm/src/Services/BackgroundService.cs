using System;
using System.Threading;
using System.Threading.Tasks;

namespace Belbeno.Oik.Tm.Services
{
  /// <summary>
  /// A loop a view model runs in the background: StartAsync starts ExecuteAsync, StopAsync
  /// cancels it and waits for it to end. Started again after a stop, it runs anew.
  /// </summary>
  public abstract class BackgroundService : IDisposable
  {
    private CancellationTokenSource _cts;
    private Task _executeTask;

    protected abstract Task ExecuteAsync(CancellationToken stoppingToken);

    public bool IsRunning => _executeTask is { IsCompleted: false };

    public Task StartAsync(CancellationToken cancellationToken = default)
    {
      if (IsRunning)
      {
        return Task.CompletedTask;
      }
      _cts?.Dispose();
      _cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
      _executeTask = Task.Run(() => ExecuteAsync(_cts.Token));
      return _executeTask.IsCompleted ? _executeTask : Task.CompletedTask;
    }

    public async Task StopAsync(CancellationToken cancellationToken = default)
    {
      if (_executeTask == null)
      {
        return;
      }
      try
      {
        _cts?.Cancel();
      }
      finally
      {
        var ended = await Task.WhenAny(_executeTask, Task.Delay(Timeout.Infinite, cancellationToken)).ConfigureAwait(false);
        if (ended == _executeTask && _executeTask.IsFaulted && _executeTask.Exception?.InnerException is not OperationCanceledException)
        {
          await _executeTask.ConfigureAwait(false);
        }
      }
    }

    public virtual void Dispose()
    {
      _cts?.Cancel();
      _cts?.Dispose();
      _cts = null;
      GC.SuppressFinalize(this);
    }
  }
}
