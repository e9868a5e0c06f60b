/*
 * Holds the handlers for the begin phase of logout; the collection is created with the instance
 * and never replaced.
 */
using AppBaseNs.Interfaces;
using Belbeno.Oik.Utils.Services;

namespace AppBaseNs.InfrastructureNs
{
    public abstract partial class Infrastructure
    {
        public EventHandlerCollection<IInfrastructure, object> LogoutPhaseOfBeginEvent { get; } = new();
    }
}
