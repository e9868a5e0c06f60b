using Belbeno.Oik.Tm.Interfaces;

namespace AppBaseNs.Interfaces
{
    /// <summary>What a TmAnalogLookup document is opened with and saves: its filter.</summary>
    public class TmAnalogLookupContext
    {
        public TmAnalogFilter Filter { get; set; }
    }
}
