/*
 * Ties a WPF tools view to the simple graph document: SimpleGraphTools hands its
 * SimpleGraphDocumentViewModel owner to the CustomTools base, typed with SimpleGraphToolsView.
 */
using System.Windows;
using System.Windows.Controls;
using AppBaseNs.ShellServices;

namespace Belbeno.Oik.Modules.Chart.Documents.SimpleGraph;

internal sealed class SimpleGraphTools : CustomTools<SimpleGraphDocumentViewModel, SimpleGraphToolsView>
{
    internal SimpleGraphTools(SimpleGraphDocumentViewModel owner) : base(owner)
    {
    }
}

/// <summary>
/// Interaction logic for SimpleGraphToolsView.xaml
/// </summary>
internal partial class SimpleGraphToolsView
{
    public SimpleGraphToolsView()
    {
        // Builds the content declared in the XAML, so the view's named elements exist only after
        // this call.
        InitializeComponent();
    }

    private void ShowTimePicker_Click(object sender, RoutedEventArgs e)
    {
    }

    private void TimePickerStart_DropDownClosed(object sender, RoutedEventArgs e)
    {
    }

    private void TimePickerEnd_DropDownClosed(object sender, RoutedEventArgs e)
    {
    }

    private void RadListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
    }
}
