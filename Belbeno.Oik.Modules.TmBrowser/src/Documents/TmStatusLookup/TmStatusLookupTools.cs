/*
 * Pairs the status lookup view model with its tools view for the workspace bar; the view model
 * creates it, passing itself as owner.
 */
using Belbeno.Oik.Modules.TmBrowser;
using Belbeno.Oik.Modules.TmBrowser.Interfaces;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.TmBrowser.Documents.TmStatusLookup;

internal sealed class TmStatusLookupTools: AppBaseNs.ShellServices.CustomTools<TmStatusLookupDocumentViewModel, TmStatusLookupToolsView>
{
    internal TmStatusLookupTools(TmStatusLookupDocumentViewModel owner) : base(owner) { }

}
