/*
 * Condenses a TM status into the read-only flags a CIM device is drawn with, together with its
 * oper-lock and emergency-delock bindings. Without a status or a scene, the device has no
 * telemetry, and only IsOn and IsOff follow isOnByDefault. Otherwise the flags copy the status.
 * Unreliable, invalid and break are merged into one flag, and the drawout flags are kept only when
 * asked for. After that, each binding may raise IsOperLocked or IsEmergencyDelocked.
 */
using Belbeno.Oik.Web.ClientX.Models.Tm;


namespace Belbeno.Oik.Web.ClientX.Models.CimScheme
{
    /// <summary>
    /// Every property is get-only, so both branches of the constructor must assign all of them
    /// before it returns.
    /// </summary>
    public struct DeviceStatus
    {
        public DeviceStatus(
                Scene scene,
                TmStatus tmStatus,
                IEnumerable<CimBinding> bindings,
                bool isOnByDefault,
                bool isIncludeDrawout = false)
        {
            if (tmStatus is null || scene is null)  // Plugin device without telemetry?
            {
                HasTelemetry = false;
                // With no telemetry, IsOff is always the opposite of IsOn: isOnByDefault true
                // gives IsOn true and IsOff false.
                IsOn = isOnByDefault;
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
            else
            {
                HasTelemetry = true;
                // Both are copied separately from the status, not derived from each other as in
                // the branch above.
                IsOn = tmStatus.IsOn;
                IsOff = tmStatus.IsOff;
                // Any of the three status problems marks the device unreliable.
                IsUnreliable = tmStatus.IsUnreliable || tmStatus.IsInvalid || tmStatus.IsBreak;
                IsMalfunction = tmStatus.IsMalfunction;
                IsIntermediate = tmStatus.IsIntermediate;
                IsManuallySet = tmStatus.IsManuallySet;
                IsManuallyBlocked = tmStatus.IsManuallyBlocked;
                IsAbnormal = tmStatus.IsAbnormal;
                IsNormalStatusOff = tmStatus.IsNormalStatusOff;
                HasTmProvider = tmStatus.HasTmProvider;
                // Drawout states count only when the caller passes isIncludeDrawout, which
                // defaults to false.
                IsDrawoutUnderMaintenance = isIncludeDrawout && tmStatus.IsDrawoutUnderMaintenance;
                IsDrawoutUnderCheckup = isIncludeDrawout && tmStatus.IsDrawoutUnderCheckup;
                IsOperLocked = false;
                IsEmergencyDelocked = false;
            }

            // With no bindings, both lock flags stay false.
            if (bindings == null)
                return;

            // My Oper Lock/Delock
            foreach (var binding in bindings)
            {
                // Bindings whose tag is not a status are skipped; scene is non-null here because
                // the no-telemetry branch has already returned.
                if (binding.IsOperLock && binding.TmTag is TmStatus operLockStatus)
                {
                    // The scheme setting picks which state means locked. With the On setting, a
                    // lock status that is on locks the device; otherwise a lock status that is off
                    // does.
                    var isOn = scene.SchemeSettings.SchemeMarkOperLockStatus == SettingsSchemeMarkOperLockStatus.On;
                    if (isOn && operLockStatus.IsOn || !isOn && operLockStatus.IsOff)
                        IsOperLocked = true;
                }
                // The flags are only ever raised in this loop, so one matching binding among
                // several is enough.
                if (binding.IsEmergencyDelock && binding.TmTag is TmStatus emergencyDelockStatus && emergencyDelockStatus.IsOn)
                    IsEmergencyDelocked = true;
            }
        }

        public bool HasTelemetry { get; }
        public bool IsOn { get; }
        public bool IsOff { get; }
        public bool IsUnreliable { get; }
        public bool IsMalfunction { get; }
        public bool IsDrawoutUnderMaintenance { get; }
        public bool IsDrawoutUnderCheckup { get; }
        public bool IsManuallySet { get; }
        public bool IsManuallyBlocked { get; }
        public bool IsIntermediate { get; }
        public bool IsOperLocked { get; }                   // IsOn/IsOff related
        public bool IsEmergencyDelocked { get; }
        public bool IsAbnormal { get; }
        public bool IsNormalStatusOff { get; }
        public bool HasTmProvider { get; }
    }
}
