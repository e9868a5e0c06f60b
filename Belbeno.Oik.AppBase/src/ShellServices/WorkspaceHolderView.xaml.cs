/*
 * WPF user control that implements IWorkspaceHolderView; it ignores the loaded view model and
 * reports the control's own loaded state.
 */
using System.Windows.Controls;
using AppBaseNs.Interfaces;

namespace AppBaseNs.ShellServices
{
  /// <summary>
  /// Interaction logic for WorkspaceHolderView.xaml
  /// </summary>
  public partial class WorkspaceHolderView : UserControl, IWorkspaceHolderView
  {
    public WorkspaceHolderView() {
      InitializeComponent();
    }
    void IWorkspaceHolderView.OnModelLoaded(IWorkspaceHolder viewModel) {
    }

    /// <summary>
    /// Forwards to the IsLoaded property inherited from the WPF control, so the interface member
    /// reports whether the control is loaded.
    /// </summary>
    bool IWorkspaceHolderView.IsLoaded => IsLoaded;
  }
}
