using System.Windows.Controls;

namespace Belbeno.Oik.Modules.TmBrowser.Documents.TmTagsCompact;

public partial class TmTagsCompactView : UserControl
{
  /// <summary>
  /// Markup hosts the view model's TmTagsScreen.
  /// </summary>
  public TmTagsCompactView()
    {
    InitializeComponent();
    }
}
