/*
 * Defines the empty tab document, a MEF-exported view model registered through RegularDocument
 * with the empty-class flag set. NonShared policy gives each import its own instance, which stores
 * the shell and infrastructure services and takes its tab title.
 */
using System.ComponentModel;
using System.ComponentModel.Composition;
using Caliburn.Micro;
using Tin.Core;
using Tin.Core.Commands;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;

namespace AppBaseNs.Ui.Documents.EmptyPage
{
    [RegularDocument(FactoryId = FactoryIds.EmptyPage, DocumentType = typeof(IEmptyPageDocument), IsEmptyClass = true, FactoryName = "Пустая вкладка")]
    [Export(typeof(IEmptyPageDocument))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class EmptyPageDocumentViewModel : Document, IEmptyPageDocument
    {
        private readonly IShell _shell;
        private readonly IInfrastructure _infr;

        /// <summary>
        /// Repeats at instance level the IsEmptyClass = true given to the RegularDocument
        /// attribute.
        /// </summary>
        public override bool IsEmptyClass => true;

        [ImportingConstructor]
        public EmptyPageDocumentViewModel(
            IShell shell, IInfrastructure infr)
        {
            _shell = shell;
            _infr = infr;

            DisplayName = "Пустая вкладка";
        }
    }
}
