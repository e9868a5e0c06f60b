using System.Windows.Controls;

namespace Belbeno.Oik.Modules.TmBrowser.Documents.TmTagsCompact;

public partial class TmTagsCompactView : UserControl
{
  /// <summary>
  /// Markup has no content; the view stays empty.
  /// </summary>
  public TmTagsCompactView()
    {
    InitializeComponent();
    }
}
