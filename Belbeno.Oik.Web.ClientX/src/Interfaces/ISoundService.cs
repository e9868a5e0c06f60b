/*
 * Contract for sound playback: a one-shot or started sound, stopping, and suspending or resuming,
 * with settable disabled, suspended and can-suspend flags.
 */
using Belbeno.Oik.Web.ClientX.Models;

namespace Belbeno.Oik.Web.ClientX.Interfaces;

public interface ISoundService
{
    bool IsDisabled { get; set; }
    bool IsSuspended { get; set; }
    void PlayOnce(SoundEntity entity, bool stopCurrentSound = true);
    Task StartAsync(SoundEntity entity, bool stopCurrentSound = true);
    Task StopAsync();
    void Suspend();
    void Resume();
    bool CanSuspend { get; set; }
    void Dispose();
}
