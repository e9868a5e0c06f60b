/*
 * Prompt dialog that returns a list of TmAddr values and is configured through its own options
 * object.
 */
using System.Collections.Generic;
using AppBaseNs.InfrastructureNs;
using Belbeno.Oik.Tm.Interfaces;

namespace AppBaseNs.Interfaces
{
    public interface IPromptTmAddrOrListDialog : IPromptDialog
    {
        List<TmAddr> Values { get; }
        IPromptTmAddrOrListDialog SetOptions(PromptTmAddrOrListDialogOptions options);
    }
}
