/*
 * Hosts the hot-key list; the view-model constructor sets the data context and, once loaded,
 * focuses DummyElement so key presses go to the popup content.
 */
using System.Windows;
using System.Windows.Controls;

namespace AppBaseNs.UiBlocks.HotKeys;

/// <summary>
///     Interaction logic for HotKeysView.xaml
/// </summary>
public partial class HotKeysView : UserControl
{
    public HotKeysView()
    {
        InitializeComponent();
    }

    public HotKeysView( HotKeysViewModel viewModel ) : this()
    {
        DataContext = viewModel;
        Loaded += ( s, a ) =>
        {
            DummyElement.Focus();
        };
    }
}
