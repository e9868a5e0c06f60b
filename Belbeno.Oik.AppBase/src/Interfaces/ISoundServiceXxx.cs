/*
 * Service contract that plays a sound entry chosen by its integer identifier.
 */
using Caliburn.Micro;

namespace AppBaseNs.Interfaces;

public interface ISoundServiceXxx
{
    public void PlaySoundEntry(int entryId);
}
