/*
 * Pairs the switch form document view model, given as owner, with its tools view through the
 * custom tools base class.
 */
using AppBaseNs.ShellServices;
using System.Windows;
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Documents.Documents.SwitchForm
{
    internal sealed class SwitchFormTools : CustomTools<SwitchFormDocumentViewModel, SwitchFormToolsView>
    {
        internal SwitchFormTools(SwitchFormDocumentViewModel owner) : base(owner)
        {
        }
    }
}
