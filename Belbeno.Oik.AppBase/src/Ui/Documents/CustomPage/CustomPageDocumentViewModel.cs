/*
 * Defines the user page document as a MEF-exported view model with a SingletonDocument attribute
 * that sets its factory, interface type, name and lock severity. NonShared creation gives each MEF
 * import a fresh instance. The constructor keeps the shell and infrastructure services and sets
 * the tab title.
 */
using System.ComponentModel;
using System.ComponentModel.Composition;
using Caliburn.Micro;
using Tin.Core;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;

namespace AppBaseNs.Ui.Documents.CustomPage;

[SingletonDocument(FactoryId = FactoryIds.CustomPage, DocumentType = typeof(ICustomPageDocument), FactoryName = "Страница пользователя", LockSeverity = WorkspaceHolderLockSeverity.BedInstance)]
[Export(typeof(ICustomPageDocument))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public class CustomPageDocumentViewModel : Document, ICustomPageDocument
{
    private readonly IShell _shell;
    private readonly IInfrastructure _infr;

    [ImportingConstructor]
    public CustomPageDocumentViewModel(
        IShell shell, IInfrastructure infr)
    {
        _shell = shell;
        _infr = infr;

        // The title matches the FactoryName text given in the attribute above.
        DisplayName = "Страница пользователя";
    }
}
