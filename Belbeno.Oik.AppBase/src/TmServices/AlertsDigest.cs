/*
 * Two value types summarize alert presence. AlertsSubDigest holds the HasStatus and HasAnalog
 * flags. AlertsDigest pairs one sub-digest for Active with one for ActiveUnacked. Both compare and
 * hash by value over those flags.
 */
using AppBaseNs.Interfaces;
using System;
using System.ComponentModel.Design;


namespace AppBaseNs.TmServices
{
    public struct AlertsSubDigest
    {
	    public bool HasStatus { get; }


	    public bool HasAnalog { get; }


        public AlertsSubDigest(bool hasStatus, bool hasAnalog)
        {
	        HasStatus = hasStatus;
	        HasAnalog = hasAnalog;
        }

        /// <summary>
        /// Packs the flags as two bits, status worth 2 and analog worth 1, so each of the four
        /// combinations hashes to a distinct value from 0 to 3. For example, status without analog
        /// gives 2.
        /// </summary>
        public override int GetHashCode()
        {
	        if (HasStatus)
	        {
		        if (!HasAnalog)
			        return 2;
		        return 3;
        	}
	        return HasAnalog ? 1 : 0;
        }


        public override bool Equals(object value)
        {
	        if (value is AlertsSubDigest o) return Equals(o);
	        return false;
        }

        public bool Equals(AlertsSubDigest other)
        {
	        if (!HasStatus.Equals(other.HasStatus)) return false;
	        return HasAnalog.Equals(other.HasAnalog);
        }
    }


    // АВАРИИ ----------------------------------------------------------------

    public struct AlertsDigest
    {
        /// <summary>
        /// Only IsEmpty is set here; both sub-digests stay default with every flag false. Equals
        /// and GetHashCode never read IsEmpty, so Empty compares equal to a digest built from two
        /// default sub-digests.
        /// </summary>
        public static AlertsDigest Empty => new AlertsDigest { IsEmpty = true };


        public bool IsEmpty { get; private set; }


        public AlertsSubDigest Active { get; }
        public AlertsSubDigest ActiveUnacked { get; set; }


        public AlertsDigest(
	        AlertsSubDigest active,
	        AlertsSubDigest activeUnacked
	        )
        {
            Active = active;
            ActiveUnacked = activeUnacked;
            IsEmpty = false;
        }

        public override int GetHashCode()
        {
	        // The tuple hash combines both sub-digest hashes.
	        return (Active, ActiveUnacked).GetHashCode();
        }


        public override bool Equals(object value)
        {
	        if (value is AlertsDigest o) return Equals(o);
	        return false;
        }

        public bool Equals(AlertsDigest other)
        {
	        if (!ActiveUnacked.Equals(other.ActiveUnacked)) return false;
	        return Active.Equals(other.Active);
        }
    }
}
