/*
 * Code-behind for the manager panel. It keeps the view model handed over when the view loads and
 * lets that view model put focus on the new-name text box.
 */
using System.Windows.Controls;
using AppBaseNs.Interfaces;
using Caliburn.Micro;
using Belbeno.Oik.Modules.TmBrowser.Interfaces;

namespace Belbeno.Oik.Modules.TmBrowser.Documents.TmTagListsManager
{
  /// <summary>
  /// Interaction logic for TmTagListsManagerView.xaml
  /// </summary>
  public partial class TmTagListsManagerView : UserControl, ITmTagListsManagerView
  {
    private readonly IInfrastructure _infr;
    
    public TmTagListsManagerView()
    {
      InitializeComponent();
      _infr = IoC.Get<IInfrastructure>();
    }


    private ITmTagListsManager _viewModel;
    public void OnModelLoaded(ITmTagListsManager viewModel)
    {
      _viewModel = viewModel;
    }


    public void SetFocusToNewNameTextBox()
    {
      // Selecting all text before focusing lets typing replace any name left over from the
      // previous add.
      NewNameTextBox.SelectAll();
      NewNameTextBox.Focus();
    }
    
  }
}
