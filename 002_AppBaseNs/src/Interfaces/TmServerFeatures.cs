namespace AppBaseNs.Interfaces
{
    /// <summary>What the connected TM server offers beyond retrospectives: the impulse archive and analog micro-series.</summary>
    public class TmServerFeatures
    {
        public bool IsImpulseArchiveEnabled { get; set; }
        public bool AreMicroSeriesEnabled { get; set; }
    }
}
