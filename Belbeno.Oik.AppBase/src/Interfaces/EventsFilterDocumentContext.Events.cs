using Belbeno.Oik.Tm.Interfaces;

namespace AppBaseNs.Interfaces
{
    public partial class EventsFilterDocumentContext
    {
        /// <summary>An address the archive presets its filter to when no filter is given.</summary>
        public TmAddr Tma { get; set; }

        /// <summary>A filter as JSON, read when neither a filter nor an address is given.</summary>
        public string JsonString { get; set; }
    }
}
