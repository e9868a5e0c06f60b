using System.Windows.Controls;
using AppBaseNs.ShellServices;

namespace Belbeno.Oik.Modules.TmBrowser.Documents.TmTagLists;

/// <summary>
/// Логика взаимодействия для TmTagListsToolsView.xaml
/// </summary>
internal partial class TmTagListsToolsView
{
    public TmTagListsToolsView()
    {
        InitializeComponent();
    }
}

/// <summary>
/// Tool panel that this document exports to the workspace bar: list choice and the list-wide actions.
/// </summary>
internal sealed class TmTagListsTools : CustomTools<TmTagListsDocumentViewModel, TmTagListsToolsView>
{
    internal TmTagListsTools(TmTagListsDocumentViewModel owner) : base(owner)
    {
    }
}
