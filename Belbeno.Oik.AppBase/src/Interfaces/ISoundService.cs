/*
 * Sound runner with a status, pause and suspend flags, async activate and deactivate, a change
 * event, and playback of entries by integer id.
 */
using System.Threading.Tasks;
using System;

namespace AppBaseNs.Interfaces;

public interface ISoundService
{
    RunnerStatus RunnerStatus { get; }

    bool InPause { get; }

    bool CanSuspend { get; }
    
    event EventHandler StatusChanged;

    Task Activate();

    Task Deactivate();

    void Suspend();
    
    void Resume();

    void PlaySoundEntry(int entryId);
}
