using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Documents.Documents.DocumentsCatalog;

/// <summary>
/// Логика взаимодействия для ToolsView.xaml
/// </summary>
internal partial class ToolsView : UserControl {
  /// <summary>
  /// Builds the catalog toolbar view.
  /// </summary>
  public ToolsView() {
    InitializeComponent();
  }
}
