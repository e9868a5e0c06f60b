/*
 * Wraps one Tob value in a single object.
 */
namespace AppBaseNs.DataServices
{
    public class EventAggregatorTob
    {
        public Belbeno.Oik.Tm.Interfaces.Tob Tob { get; set; }
    }
}
