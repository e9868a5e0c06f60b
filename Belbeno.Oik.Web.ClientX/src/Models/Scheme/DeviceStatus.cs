/*
 * Builds a read-only set of display flags for a scheme device from a telemetry status and its
 * bindings. When there is no status or the scene is in edit mode, only on/off is set, taken from a
 * default state. Otherwise most flags are copied from the status. Unreliability merges three
 * source flags, the drawout flags depend on the drawout argument, and the two lock flags are
 * worked out from the bindings.
 */
using Belbeno.Oik.Web.ClientX.Models.Tm;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme;

public struct DeviceStatus
{
    public bool IsOn { get; }
    public bool IsOff { get; }
    public bool IsUnreliable { get; }
    public bool IsMalfunction { get; }
    public bool IsDrawoutUnderMaintenance { get; }
    public bool IsDrawoutUnderCheckup { get; }
    public bool IsManuallySet { get; }
    public bool IsManuallyBlocked { get; }
    public bool IsIntermediate { get; }
    public bool IsOperLocked { get; }
    public bool IsEmergencyDelocked { get; }
    public bool IsAbnormal { get; }
    public bool IsNormalStatusOff { get; }
    public bool HasTmProvider { get; }
    public DeviceStatus(Scene scene, TmStatus? tmStatus, IEnumerable<TobBinding> bindings, byte defaultState, bool isDrawout = false)
    {
        // Any nonzero defaultState counts as on, so 2 gives IsOn true and IsOff false; every other
        // flag stays false here.
        if (tmStatus == null || scene.IsEditMode)
        {
            IsOn = defaultState > 0;
            IsOff = !IsOn;
            IsUnreliable = false;
            IsMalfunction = false;
            IsIntermediate = false;
            IsManuallySet = false;
            IsManuallyBlocked = false;
            IsDrawoutUnderMaintenance = false;
            IsDrawoutUnderCheckup = false;
            IsOperLocked = false;
            IsEmergencyDelocked = false;
            IsAbnormal = false;
            IsNormalStatusOff = false;
            HasTmProvider = false;
            return;
        }
        IsOn = tmStatus.IsOn;
        IsOff = tmStatus.IsOff;
        IsUnreliable = tmStatus.IsUnreliable || tmStatus.IsInvalid || tmStatus.IsBreak;
        IsMalfunction = tmStatus.IsMalfunction;
        IsIntermediate = tmStatus.IsIntermediate;
        IsManuallySet = tmStatus.IsManuallySet;
        IsManuallyBlocked = tmStatus.IsManuallyBlocked;
        IsAbnormal = tmStatus.IsAbnormal;
        IsNormalStatusOff = tmStatus.IsNormalStatusOff;
        HasTmProvider = tmStatus.HasTmProvider;
        // The drawout flags are only passed through for drawout devices; for other devices they
        // stay false whatever the status says.
        IsDrawoutUnderMaintenance = isDrawout && tmStatus.IsDrawoutUnderMaintenance;
        IsDrawoutUnderCheckup = isDrawout && tmStatus.IsDrawoutUnderCheckup;
        // Lock flags start false and only the loop can raise them; a single matching binding is
        // enough.
        IsOperLocked = false;
        IsEmergencyDelocked = false;
        foreach (var b in bindings)
        {
            if (b.IsOperLock && b.TmTag is TmStatus ts)
            {
                // The scheme setting picks which binding state means locked: with the mark setting
                // On an on status locks, otherwise an off one does.
                var isOpened = scene.SchemeSettings.SchemeMarkOperLockStatus == SettingsSchemeMarkOperLockStatus.On;
                if (isOpened && ts.IsOn || !isOpened && ts.IsOff)
                    IsOperLocked = true;
            }
            if (b.IsEmergencyDelock && b.TmTag is TmStatus ts2 && ts2.IsOn)
                IsEmergencyDelocked = true;
        }
    }
}
