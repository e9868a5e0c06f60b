using Belbeno.Oik.Tm.Helpers;

namespace AppBaseNs.Interfaces
{
    /// <summary>
    /// What the TM server of this session offers, asked of it once at login (TmcGetServerFeature):
    /// the analogs' micro series beside alerts, and the impulse archive for charts.
    /// </summary>
    public class TmServerFeatures
    {
        private const uint FeatureMicroSeries = 15;
        private const uint FeatureImpulseArchive = 16;

        public static readonly TmServerFeatures None = new();

        public bool AreMicroSeriesEnabled { get; private init; }
        public bool IsImpulseArchiveEnabled { get; private init; }

        public static TmServerFeatures Read(int tmCid) => new()
        {
            AreMicroSeriesEnabled = Tms.Native.TmcGetServerFeature(tmCid, FeatureMicroSeries) > 0,
            IsImpulseArchiveEnabled = Tms.Native.TmcGetServerFeature(tmCid, FeatureImpulseArchive) > 0,
        };
    }
}
