using Belbeno.Oik.Tm.Interfaces;

namespace AppBaseNs.Interfaces
{
    /// <summary>What the analog lookup document opens with and saves: its filter.</summary>
    public class TmAnalogLookupContext
    {
        public TmAnalogFilter Filter { get; set; }
    }
}
