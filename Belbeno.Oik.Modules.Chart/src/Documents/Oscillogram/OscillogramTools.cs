/*
 * Links the oscillogram view model to its tools view for the workspace bar; all of its behaviour
 * comes from the CustomTools base class.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using AppBaseNs.ShellServices;

namespace Belbeno.Oik.Modules.Chart.Documents.Oscillogram
{
    sealed class OscillogramTools : CustomTools<OscillogramDocumentViewModel, OscillogramToolsView>
    {
        internal OscillogramTools(OscillogramDocumentViewModel owner) : base(owner)
        {
        }
    }
}
