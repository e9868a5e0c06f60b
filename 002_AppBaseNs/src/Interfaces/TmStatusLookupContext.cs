using Belbeno.Oik.Tm.Interfaces;

namespace AppBaseNs.Interfaces
{
    /// <summary>What the status lookup document opens with and saves: its filter.</summary>
    public class TmStatusLookupContext
    {
        public TmStatusFilter Filter { get; set; }
    }
}
