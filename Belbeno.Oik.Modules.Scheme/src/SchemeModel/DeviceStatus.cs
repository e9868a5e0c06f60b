/*
 * Builds a read-only snapshot of the flags used to display a device from a telemetry status and
 * its bindings. With no status, no scene, or a scene in edit mode, only IsOn and IsOff are set,
 * from the default state, and every other flag is false. Otherwise most flags are copied from the
 * status, and the drawout flags are kept only when isDrawout is true. The bindings are scanned
 * last and can only turn IsOperLocked and IsEmergencyDelocked on.
 */
using AppBaseNs.DataPresentation;
using Belbeno.Oik.Tm.Interfaces;
using System.Collections.Generic;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel
{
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

		public DeviceStatus(Scene scene, TmStatus tmStatus, IEnumerable<TobBinding> bindings, byte defaultState, bool isDrawout = false)
		{
			if (tmStatus == null || scene == null || scene.IsEditMode)
			{
				// Any nonzero default state, such as 1 or 2, counts as on, and here IsOff is
				// always the opposite of IsOn; in the live branch below, the two are read from the
				// status separately.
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
			// Invalid and break states are merged into IsUnreliable, so there is no separate flag
			// for them.
			IsUnreliable = tmStatus.IsUnreliable || tmStatus.IsInvalid || tmStatus.IsBreak;
			IsMalfunction = tmStatus.IsMalfunction;
			IsIntermediate = tmStatus.IsIntermediate;
			IsManuallySet = tmStatus.IsManuallySet;
			IsManuallyBlocked = tmStatus.IsManuallyBlocked;
			IsAbnormal = tmStatus.IsAbnormal;
			IsNormalStatusOff = tmStatus.IsNormalStatusOff;
			HasTmProvider = tmStatus.HasTmProvider;
			IsDrawoutUnderMaintenance = isDrawout && tmStatus.IsDrawoutUnderMaintenance;
			IsDrawoutUnderCheckup = isDrawout && tmStatus.IsDrawoutUnderCheckup;
			IsOperLocked = false;
			IsEmergencyDelocked = false;

			if (bindings == null)
			{
				return;
			}

			// A single matching binding is enough to set a flag, and a binding marked both oper
			// lock and emergency delock is checked for both.
			foreach (TobBinding b in bindings)
			{
				if (b.IsOperLock)
				{
					if (b.TmTag is TmStatus s)
					{
						// The scheme setting decides which state means locked: with WhenOn an on
						// status sets IsOperLocked, and with any other setting value an off status
						// does.
						bool mark = scene.SchemeSettings.SchemeMarkOperLockStatus
							== SettingsSchemeMarkOperLockStatus.WhenOn;
						if (mark && s.IsOn || !mark && s.IsOff)
						{
							IsOperLocked = true;
						}
					}
				}
				if (b.IsEmergencyDelock)
				{
					if (b.TmTag is TmStatus s && s.IsOn)
					{
						IsEmergencyDelocked = true;
					}
				}
			}
		}
	}
}
