/*
 * Code-behind for the TmaEditor dialog view: once loaded, it moves focus into the editor's
 * TmaScreen with its text selected, and it answers the dialog host with fixed values.
 */
using System;
using System.Windows.Controls;
using AppBaseNs.Interfaces;

namespace AppBaseNs.Ui.Editors;

public partial class TmaEditorView : UserControl, IDialogSupport
{
  public TmaEditorView()
  {
    InitializeComponent();
    Loaded += TmaEditorView_Loaded;
  }

  private void TmaEditorView_Loaded(object sender, System.Windows.RoutedEventArgs e)
  {
    // A DataContext other than a TmaEditor leaves focus untouched.
    if (DataContext is not TmaEditor vm)
      return;
    vm.TmaScreen.SetFocus(TextBoxState.SelectAll);
  }

  protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
  {
    base.OnRender(drawingContext);
  }

  #region Implementation: IDialogSupport
  public bool IsNoExitByOk => false;

  public void OnOkBegin()
  {
  }

  public bool HasErrors() => false;

  public bool ShowException(Exception exception) => false;
  #endregion Implementation: IDialogSupport
}
