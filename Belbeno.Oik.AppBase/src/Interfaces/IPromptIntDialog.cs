/*
 * Prompt dialog that returns an integer value, configured by an options object.
 */
using AppBaseNs.InfrastructureNs;

namespace AppBaseNs.Interfaces
{
    public interface IPromptIntDialog : IPromptDialog
    {
        int Value { get; }
        IPromptIntDialog SetOptions(PromptIntDialogOptions options);
    }
}
