/*
 * Provides the ICustomPage document for the shell: MEF exports a new instance per import, the
 * attribute registers it as a singleton document with factory id 4, and once base creation
 * finishes it swaps its view to CustomPageView.
 */
using System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using System.Windows.Controls;

namespace AppBaseNs.Ui.Documents.CustomPage;

[SingletonDocument(
    DocumentType = typeof(ICustomPage),
    FactoryId = 4, //Нельзя менять, общий реестр
    FactoryName = "Страница пользователя",
    LockSeverity = WorkspaceHolderLockSeverity.BedInstance
)]
[Export(typeof(ICustomPage))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public class CustomPageViewModel : Document, ICustomPage
{
    private readonly IShell _shell;
    private readonly IInfrastructure _infr;

    [ImportingConstructor]
    public CustomPageViewModel(IShell shell, IInfrastructure infr)
    {
        _shell = shell;
        _infr = infr;

        DisplayName = "Страница пользователя";
    }

    protected override void OnBaseCreated()
    {
        base.OnBaseCreated();
        // Called after the base handler, so this view type is the last one set.
        OverrideViewType(typeof(CustomPageView));
    }

}

public partial class CustomPageView : UserControl
{
    public CustomPageView()
    {
    }
}
