/*
 * Provides the IEmptyPage document: MEF exports a new instance per import, the attribute registers
 * it as a regular document with factory id 3, and after base creation its view is replaced with
 * EmptyPageView.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;

namespace AppBaseNs.Ui.Documents.EmptyPage;

[RegularDocument(
    DocumentType = typeof(IEmptyPage),
    FactoryId = 3, //Нельзя менять, общий реестр
    FactoryName = "Пустая вкладка",
    IsEmptyClass = true
)]
[Export(typeof(IEmptyPage))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public class EmptyPageViewModel : Document, IEmptyPage
{
    private readonly IShell _shell;
    private readonly IInfrastructure _infr;

    /// <summary>
    /// Always true, matching the IsEmptyClass value given in the attribute above.
    /// </summary>
    public override bool IsEmptyClass => true;

    [ImportingConstructor]
    public EmptyPageViewModel(IShell shell, IInfrastructure infr)
    {
        _shell = shell;
        _infr = infr;

        DisplayName = "Пустая вкладка";
    }

    protected override void OnBaseCreated()
    {
        base.OnBaseCreated();
        // Set after the base handler runs, so it is the last view choice.
        OverrideViewType(typeof(EmptyPageView));
    }
}

public partial class EmptyPageView : UserControl
{
    public EmptyPageView()
    {
    }
}
