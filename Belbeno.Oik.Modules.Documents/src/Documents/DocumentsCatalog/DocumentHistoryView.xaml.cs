using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Documents.Documents.DocumentsCatalog;

/// <summary>
///     Логика взаимодействия для DocumentHistoryView.xaml
/// </summary>
public partial class DocumentHistoryView : UserControl {
  /// <summary>
  /// Builds the history view.
  /// </summary>
  public DocumentHistoryView() {
  }
}
