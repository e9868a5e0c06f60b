/*
 * Keeps a local list of alert digest entries in step with the server, matched by importance, and
 * drives the alarm sound from it. Start subscribes to alerts changes and runs a first update
 * without waiting for it. Each update merges the fetched digest, publishes a digest-changed event
 * when anything differed, and then recomputes the sound. The sound is started or stopped only when
 * the top active unacknowledged importance changes.
 */
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Serilog;

namespace Belbeno.Oik.Web.ClientX.Services;

/// <summary>
/// Reads the alerts digest at start and on every alerts change, publishes AlertsDigestChangedEvent
/// when it differs, and keeps the alarm of the most important active unacknowledged alert sounding
/// (importance 0-3 is sound Event0-Event3) until none is left.
/// </summary>
public class AlertsBroker(IOikHttpApi api, IEventBus eventBus, ISoundService soundService) : IAlertsBroker
{
    /// <summary>
    /// Known entries are kept and changed through TryChangeState, so Digest readers see the same
    /// objects across updates.
    /// </summary>
    private readonly List<TmAlertDigest> _digest = new();
    private bool _isStarted;
    /// <summary>
    /// The importance currently sounding, or null when silent. Comparing against it means the sound
    /// changes only when this value changes.
    /// </summary>
    private int? _soundingImportance;

    public IReadOnlyList<TmAlertDigest> Digest => _digest;

    public void Start()
    {
        // A second Start does nothing, so the handler is subscribed only once.
        if (_isStarted)
        {
            return;
        }
        _isStarted = true;
        eventBus.Subscribe<AlertsChangedEvent>(HandleAlertsChanged);
        _ = Update();
    }

    private Task HandleAlertsChanged(AlertsChangedEvent _) => Update();

    private async Task Update()
    {
        try
        {
            var digest = await api.GetAlertsDigest();
            // A different count alone counts as a change, which also catches removals.
            var isChanged = digest.Count != _digest.Count;
            foreach (var item in digest)
            {
                // Entries are matched by importance: a new importance is added, and a known one
                // updates its state.
                var known = _digest.FirstOrDefault(d => d.Importance == item.Importance);
                if (known is null)
                {
                    _digest.Add(item);
                    isChanged = true;
                }
                else if (known.TryChangeState(item.IsActive, item.IsActiveUnacked))
                {
                    isChanged = true;
                }
            }
            // Drops the entries whose importance is no longer in the fetched digest.
            _digest.RemoveAll(d => digest.All(i => i.Importance != d.Importance));

            if (isChanged)
            {
                eventBus.Publish(new AlertsDigestChangedEvent());
            }
            await UpdateSound();
        }
        catch (Exception ex)
        {
            // Any failure is logged, and the list keeps whatever it held or merged before the
            // failure.
            Log.Error(ex, "Alerts digest update failed");
        }
    }

    private async Task UpdateSound()
    {
        // The smallest importance number among the active unacknowledged entries, or null if there
        // are none. For example, active unacknowledged entries at 1 and 3 give 1.
        var top = _digest.Where(d => d.IsActiveUnacked)
            .Select(d => (int?)d.Importance)
            .Min();
        if (top == _soundingImportance)
        {
            return;
        }
        _soundingImportance = top;
        if (top is null)
        {
            await soundService.StopAsync();
        }
        else
        {
            // The importance is clamped to 0-3 before it is cast to a sound, so 5 plays as 3.
            await soundService.StartAsync((SoundEntity)Math.Clamp(top.Value, 0, 3));
        }
    }

    public void Dispose()
    {
        // Unsubscribes only after a Start, after which Start can subscribe again.
        if (_isStarted)
        {
            eventBus.Unsubscribe<AlertsChangedEvent>(HandleAlertsChanged);
            _isStarted = false;
        }
    }
}
