/*
 * Prompt dialog that returns a DateTime value and is configured through its options object.
 */
using System;
using AppBaseNs.InfrastructureNs;

namespace AppBaseNs.Interfaces
{
    public interface IPromptDateTimeDialog : IPromptDialog
    {
        DateTime Value { get; }
        IPromptDateTimeDialog SetOptions(PromptDateTimeDialogOptions options);
    }
}
