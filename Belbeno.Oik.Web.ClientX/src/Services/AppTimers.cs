/*
 * One half-second timer drives both events, so the clock and the blink stay in step. Start
 * launches the loop once, and Dispose cancels it, which ends the loop quietly through the caught
 * cancellation.
 */
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models;

namespace Belbeno.Oik.Web.ClientX.Services;

/// <summary>
/// Publishes a ClockEvent every second and a BlinkEvent every half second with the blink phase
/// flipped each time.
/// </summary>
public class AppTimers(IEventBus eventBus) : IAppTimers
{
    private static readonly TimeSpan BlinkInterval = TimeSpan.FromMilliseconds(500);

    private CancellationTokenSource? _cts;
    private bool _isBlinkPhaseOn;

    public void Start()
    {
        // A second Start while the loop runs does nothing. After Dispose clears the source, Start
        // can begin again.
        if (_cts is not null)
        {
            return;
        }
        _cts = new CancellationTokenSource();
        _ = Run(_cts.Token);
    }

    private async Task Run(CancellationToken token)
    {
        using var timer = new PeriodicTimer(BlinkInterval);
        var ticks = 0;
        try
        {
            while (await timer.WaitForNextTickAsync(token))
            {
                _isBlinkPhaseOn = !_isBlinkPhaseOn;
                eventBus.Publish(new BlinkEvent(_isBlinkPhaseOn));
                // Ticks 2, 4, 6 and so on publish the clock, which gives one ClockEvent per 1000
                // ms.
                if (++ticks % 2 == 0)
                {
                    eventBus.Publish(new ClockEvent());
                }
            }
        }
        catch (OperationCanceledException)
        {
        }
    }

    public void Dispose()
    {
        _cts?.Cancel();
        _cts?.Dispose();
        _cts = null;
    }
}
