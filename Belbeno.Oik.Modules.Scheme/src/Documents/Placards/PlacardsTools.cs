/*
 * Pairs the placards document view model with its tools view through the CustomTools base, passing
 * the owner straight to the base constructor.
 */
using System.ComponentModel.Composition;
using AppBaseNs.ShellServices;
using Belbeno.Oik.Modules.Scheme.Interfaces;
using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.Documents.Placards
{
    internal sealed class PlacardsTools : CustomTools<PlacardsDocumentViewModel, PlacardsToolsView>
    {
        internal PlacardsTools(PlacardsDocumentViewModel owner)
            : base(owner)
        { }
    }
}
