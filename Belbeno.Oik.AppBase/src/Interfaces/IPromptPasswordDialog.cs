/*
 * Prompt dialog that returns a password string, configured by an options object.
 */
using AppBaseNs.InfrastructureNs;

namespace AppBaseNs.Interfaces
{
    public interface IPromptPasswordDialog : IPromptDialog
    {
        string Value { get; }
        IPromptPasswordDialog SetOptions(PromptPasswordDialogOptions options);
    }
}
