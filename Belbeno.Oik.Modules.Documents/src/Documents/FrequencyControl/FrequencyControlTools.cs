/*
 * Connects the frequency-control document view model to its tools view through the generic
 * CustomTools base, passing only the owner.
 */
using AppBaseNs.ShellServices;

namespace Belbeno.Oik.Modules.Documents.Documents.FrequencyControl
{
    internal sealed class FrequencyControlTools : CustomTools<FrequencyControlDocumentViewModel, FrequencyControlToolsView>
    {
        internal FrequencyControlTools(FrequencyControlDocumentViewModel owner)
            : base(owner)
        {
        }
    }
}
