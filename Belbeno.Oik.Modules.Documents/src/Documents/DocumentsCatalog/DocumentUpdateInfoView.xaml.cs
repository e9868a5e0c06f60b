/*
 * Code-behind for a dialog view: every time WPF renders it, it moves keyboard focus to the
 * document name box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Belbeno.Oik.Modules.Documents.Documents.DocumentsCatalog;

/// <summary>
///     Логика взаимодействия для DocumentUpdateInfoView.xaml
/// </summary>
public partial class DocumentUpdateInfoView : UserControl {
  public DocumentUpdateInfoView() => this.InitializeComponent();

  protected override void OnRender(DrawingContext drawingContext) {
    base.OnRender(drawingContext);
    this.DocumentName.Focus();
    // Putting the caret at the text length lets typing continue after the prefilled name.
    this.DocumentName.CaretIndex = this.DocumentName.Text.Length;
  }
}
