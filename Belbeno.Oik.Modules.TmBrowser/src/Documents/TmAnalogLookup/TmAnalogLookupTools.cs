/*
 * Pairs the lookup document's view model with TmAnalogLookupToolsView as the custom tool panel
 * that the view model supplies to the workspace bar.
 */
using System.Windows;
using Caliburn.Micro;
using AppBaseNs.ShellServices;
using Belbeno.Oik.Modules.TmBrowser.Model;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;

namespace Belbeno.Oik.Modules.TmBrowser.Documents.TmAnalogLookup
{
    internal sealed class TmAnalogLookupTools
        : CustomTools<TmAnalogLookupDocumentViewModel, TmAnalogLookupToolsView>
    {
        internal TmAnalogLookupTools(TmAnalogLookupDocumentViewModel owner)
            : base(owner)
        {
        }
    }
}
