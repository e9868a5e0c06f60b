/*
 * Holds the TM server's feature flags, which are None until the class itself sets them.
 */
using AppBaseNs.Interfaces;

namespace AppBaseNs.InfrastructureNs
{
    public abstract partial class Infrastructure
    {
        public TmServerFeatures TmServerFeatures { get; private set; } = TmServerFeatures.None;
    }
}
