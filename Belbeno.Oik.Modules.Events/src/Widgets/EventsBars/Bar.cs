/*
 * Holds the indicator for one importance level. Update sets HasUnacked from the digest for that
 * level's flag, and OnBlink makes IsGlow follow the blink phase only while unacked events remain.
 * Both setters notify only on a real change, so repeated blink ticks with the same value raise
 * nothing.
 */
using System.ComponentModel;
using AppBaseNs.TmServices;
using Caliburn.Micro;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.Events.Widgets.EventsBars;

public class Bar
    : PropertyChangedBase
{
    private bool _isGlow;
    private bool _hasUnacked;

    public int Importance { get; }
    public TmEventImportances ImportanceAsFlag => TmEvent.ImportanceToFlag(Importance);
    public bool IsGlow
    {
        get => _isGlow;
        set
        {
            if (_isGlow == value)
                return;
            _isGlow = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsGlow)));
        }
    }

    public bool HasUnacked
    {
        get => _hasUnacked;
        set
        {
            if (_hasUnacked == value)
                return;
            _hasUnacked = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(HasUnacked)));
        }
    }


    public Bar(int importance)
    {
        Importance = importance;
    }

    public void Update(EventsDigest digest)
    {
        var flag = ImportanceAsFlag;
        HasUnacked = digest.IsUnacked(flag);
    }

    public void OnBlink(bool isPhaseOn)
    {
        // Without unacked events the bar stays dark whatever the phase.
        if (HasUnacked)
        {
            IsGlow = isPhaseOn;
            return;
        }

        IsGlow = false;
    }
}
