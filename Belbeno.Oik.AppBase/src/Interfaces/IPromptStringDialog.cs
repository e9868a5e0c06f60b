/*
 * Prompt dialog that returns a string and a settable extra toggle, configured by options.
 */
using AppBaseNs.InfrastructureNs;

namespace AppBaseNs.Interfaces
{
    public interface IPromptStringDialog : IPromptDialog
    {
        string Value { get; }
        bool ExtraToggleValue { get; set; }
        IPromptStringDialog SetOptions(PromptStringDialogOptions options);
    }
}
