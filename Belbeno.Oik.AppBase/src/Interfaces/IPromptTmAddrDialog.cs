/*
 * Prompt dialog that returns a single TmAddr value and is configured through its own options
 * object.
 */
using AppBaseNs.InfrastructureNs;
using Belbeno.Oik.Tm.Interfaces;

namespace AppBaseNs.Interfaces
{
    public interface IPromptTmAddrDialog : IPromptDialog
    {
        TmAddr Value { get; }
        IPromptTmAddrDialog SetOptions(PromptTmAddrDialogOptions options);
    }
}
