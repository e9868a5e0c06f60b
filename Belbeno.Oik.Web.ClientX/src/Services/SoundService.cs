/*
 * Plays sounds chosen by a SoundEntity value through JS interop, either once or repeatedly every
 * 10 seconds. StartAsync stores the repeating task, and StopAsync disposes the shared timer so the
 * loop ends, awaits the task, then rethrows any disposal error. Suspension skips plays without
 * ending the loop, and Suspend only takes effect when CanSuspend is set. IsDisabled blocks both
 * PlayOnce and StartAsync.
 */
using System.Runtime.ExceptionServices;
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models;

namespace Belbeno.Oik.Web.ClientX.Services;

public class SoundService(
    IJsInterop js)
    : ISoundService
{
    private static readonly TimeSpan PlayInterval = TimeSpan.FromSeconds(10);

    private readonly IJsInterop _js = js;
    private PeriodicTimer? _timer;
    private Task? _executingTask;

    public bool IsDisabled { get; set; }
    public bool CanSuspend { get; set; }
    public bool IsSuspended { get; set; }

    /// <summary>
    /// Returns early while suspended, unlike StartAsync, which still starts a loop that stays
    /// silent until Resume.
    /// </summary>
    public async void PlayOnce(SoundEntity entity, bool stopCurrentSound = true)
    {
        if (IsDisabled || IsSuspended)
        {
            return;
        }

        if (stopCurrentSound)
        {
            await StopAsync();
        }

        // Values outside the enum, such as a cast integer, are rejected only after any current
        // sound has been stopped.
        if (!Enum.IsDefined(typeof(SoundEntity), entity))
        {
            return;
        }

        ExecutePlay(entity);
    }

    public async Task StartAsync(SoundEntity entity, bool stopCurrentSound = true)
    {
        if (IsDisabled)
        {
            return;
        }

        if (stopCurrentSound)
        {
            await StopAsync();
        }

        if (!Enum.IsDefined(typeof(SoundEntity), entity))
        {
            return;
        }

        // Not awaited, so the loop keeps running until StopAsync disposes _timer.
        _executingTask = ExecuteSoundTimerTask(entity);
    }

    private async Task ExecuteSoundTimerTask(SoundEntity entity)
    {
        _timer = new (PlayInterval);

        try
        {
            // The do-while plays once before the first wait, so a start at 0 s plays at 0, 10 and
            // 20 s.
            do
            {
                if (!IsSuspended)
                {
                    // Checked before each play, so Suspend and Resume take effect at the next
                    // tick.
                    ExecutePlay(entity);
                }
            }
            while (await _timer.WaitForNextTickAsync());
        }
        catch (OperationCanceledException)
        {
        }
    }

    private async void ExecutePlay(SoundEntity entity)
    {
        await _js.PlayAudioFile(GetSoundName(entity));
    }

    private static string GetSoundName(SoundEntity entity)
    {
        // Any unmatched value maps to an empty string.
        return entity switch
        {
            SoundEntity.Event0 => nameof(SoundEntity.Event0),
            SoundEntity.Event1 => nameof(SoundEntity.Event1),
            SoundEntity.Event2 => nameof(SoundEntity.Event2),
            SoundEntity.Event3 => nameof(SoundEntity.Event3),
            _ => string.Empty,
        };
    }

    public void Suspend()
    {
        if (!CanSuspend)
        {
            return;
        }

        IsSuspended = true;
    }

    public void Resume()
    {
        IsSuspended = false;
    }

    public async Task StopAsync()
    {
        if (_executingTask is not null &&
            !_executingTask.IsCompleted)
        {
            // Kept rather than thrown so the loop task is still awaited and disposed before the
            // error propagates.
            Exception? exception = null;

            try
            {
                _timer?.Dispose();
            }
            catch (Exception e)
            {
                exception = e;
            }

            // After disposal WaitForNextTickAsync returns false, so the loop exits and this await
            // completes.
            await _executingTask;

            _executingTask.Dispose();

            if (exception is not null)
            {
                ExceptionDispatchInfo.Capture(exception).Throw();
            }
        }
    }

    public void Dispose()
    {
        // Only the timer is disposed; the loop task is not awaited here.
        _timer?.Dispose();
    }
}
