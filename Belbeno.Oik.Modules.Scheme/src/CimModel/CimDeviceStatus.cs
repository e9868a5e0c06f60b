/*
 * Builds a read-only snapshot of a device's switching state from a TmStatus, falling back to the
 * device's normal position when no status is supplied.
 */
namespace Belbeno.Oik.Modules.Scheme.CimModel
{
    using Belbeno.Oik.Tm.Interfaces;

    public class CimDeviceStatus
    {
        public bool IsOn { get; }
        public bool IsOff { get; }
        public bool IsUnreliable { get; }
        public bool IsIntermediate { get; }
        public bool IsManuallySet { get; }
        public bool IsOperLocked { get; }
        public bool IsEmergencyDelocked { get; }
        public bool IsAbnormal { get; }
        public bool HasTmProvider { get; }

        public CimDeviceStatus(TmStatus tmStatus, bool isNormalOpen, bool isDrawout = default)
        {
            if (tmStatus == null)
            {
                // Without telemetry, a normally open device (isNormalOpen true) reads as off and
                // any other device as on, with every quality flag cleared.
                IsOn = !isNormalOpen;
                IsOff = !IsOn;
                IsUnreliable = false;
                IsIntermediate = false;
                IsManuallySet = false;
                IsOperLocked = false;
                IsEmergencyDelocked = false;
                IsAbnormal = false;
                HasTmProvider = false;
            }
            else
            {
                // Here on and off are copied as two independent values, unlike the fallback
                // branch, where IsOff is just the negation of IsOn.
                IsOn = tmStatus.IsOn;
                IsOff = tmStatus.IsOff;
                // An invalid, broken or malfunctioning status all count as unreliable.
                IsUnreliable = tmStatus.IsUnreliable || tmStatus.IsInvalid || tmStatus.IsBreak || tmStatus.IsMalfunction;
                IsIntermediate = tmStatus.IsIntermediate;
                IsManuallySet = tmStatus.IsManuallySet;
                IsAbnormal = tmStatus.IsAbnormal;
                HasTmProvider = tmStatus.HasTmProvider;
                IsOperLocked = false;
                IsEmergencyDelocked = false;
            }
        }
    }
}
