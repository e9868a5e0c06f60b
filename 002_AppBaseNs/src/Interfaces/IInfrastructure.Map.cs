using Belbeno.Oik.Utils.Services;

namespace AppBaseNs.Interfaces
{
    public partial interface IInfrastructure
    {
        /// <summary>The folder of the logged-in user's own files (made when missing).</summary>
        string UserDirPath { get; }

        /// <summary>Raised when a logout (or a re-login) begins, before the connections close.</summary>
        EventHandlerCollection<IInfrastructure, object> LogoutPhaseOfBeginEvent { get; }
    }
}
