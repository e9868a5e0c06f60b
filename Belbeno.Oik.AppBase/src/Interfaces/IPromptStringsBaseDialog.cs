/*
 * Prompt dialog that returns an array of strings, configured by a strings options object.
 */
using AppBaseNs.InfrastructureNs;

namespace AppBaseNs.Interfaces
{
    public interface IPromptStringsBaseDialog : IPromptDialog
    {
        string[] Values { get; }
        IPromptStringsBaseDialog SetOptions(PromptStringsDialogOptions options);
    }
}
