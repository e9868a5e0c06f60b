using Belbeno.Oik.Tm.Interfaces;

namespace AppBaseNs.Interfaces
{
    /// <summary>What a TmStatusLookup document is opened with and saves: its filter.</summary>
    public class TmStatusLookupContext
    {
        public TmStatusFilter Filter { get; set; }
    }
}
