using Belbeno.Oik.Utils.Services;

namespace AppBaseNs.Interfaces
{
    public partial interface IInfrastructure
    {
        /// <summary>Raised when a logout (or a re-login) begins, before the connections close.</summary>
        EventHandlerCollection<IInfrastructure, object> LogoutPhaseOfBeginEvent { get; }
    }
}
