/*
 * Holds two TmEventImportances flag sets, one for unacknowledged events and one for actual events.
 * Both compare and hash by value. IsUnacked and IsActual test importances against them with a
 * bitwise AND.
 */
using AppBaseNs.Interfaces;
using Belbeno.Oik.Tm.Interfaces;


namespace AppBaseNs.TmServices
{
    public struct EventsDigest
    {
        /// <summary>
        /// Both sets are zero here, so IsEmpty() is true for Empty and for any digest built from
        /// two default values.
        /// </summary>
        public static EventsDigest Empty => default;


        /// <summary>
        /// The setters is public for profiling only. Don't use it.
        /// </summary>
        public TmEventImportances Unacked { get; set; }
        public TmEventImportances Actual { get; }


        public EventsDigest(TmEventImportances unacked, TmEventImportances actual)
        {
            Unacked = unacked;
            Actual = actual;
        }


        public bool IsEmpty()
        {
            return Unacked == default && Actual == default;
        }


        public override int GetHashCode()
        {
            return (Unacked, Actual).GetHashCode();
        }

        public override bool Equals(object value)
        {
            if (value is EventsDigest o) return Equals(o);
            return false;
        }

        public bool Equals(EventsDigest other)
        {
            if (!Unacked.Equals(other.Unacked)) return false;
            return Actual.Equals(other.Actual);
        }


        /// <summary>
        /// True if any of the given bits is set. Passing several combined importances asks whether
        /// any one is unacked, not whether all are.
        /// </summary>
        public bool IsUnacked(TmEventImportances importance)
        {
            return (Unacked & importance) != 0;
        }

        public bool IsActual(TmEventImportances importance)
        {
            return (Actual & importance) != 0;
        }
    }
}
