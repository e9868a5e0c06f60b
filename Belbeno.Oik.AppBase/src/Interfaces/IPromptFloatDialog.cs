/*
 * Prompt dialog that returns a float value plus an extra toggle state, configured by options.
 */
using AppBaseNs.InfrastructureNs;

namespace AppBaseNs.Interfaces
{
    public interface IPromptFloatDialog : IPromptDialog
    {
        float Value { get; }
        bool ExtraToggleValue { get; }
        IPromptFloatDialog SetOptions(PromptFloatDialogOptions options);
    }
}
