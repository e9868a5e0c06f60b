/*
 * A legacy charts document that is registered with the shell's document factories and exported
 * through MEF. It keeps the injected infrastructure so that GoToNew can reach the shell and switch
 * this tab over to the newer chart document.
 */
using System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Belbeno.Oik.Modules.Chart.Interfaces;

namespace Belbeno.Oik.Modules.Chart.Documents.GraphX
{
    [RegularDocument(FactoryId = FactoryIds.GraphX, DocumentType = typeof(IGraphX), FactoryName = @"Графики (устаревшие)", IconKey = "|TabChart")]
    [Export(typeof(IGraphX))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class GraphXViewModel : Document, IGraphX
    {
        private readonly IInfrastructure _infr;

        [ImportingConstructor]
        public GraphXViewModel(IInfrastructure infr)
        {
            _infr = infr;
            DisplayName = @"Графики (устаревшие)";
        }

        public void GoToNew()
        {
            // Replaces this tab's content with the newer charts document rather than opening a new
            // tab.
            _infr.Shell.OpenDocumentInThisTab(TryGetWorkspaceHolder(), VarKeys.SimpleGraph);
        }
    }
}
