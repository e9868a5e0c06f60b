/*
 * Code-behind for the LN editor view. It loads the XAML and marks preview selection-change and
 * collapse events as handled, so later handlers don't see them.
 */
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows;

namespace Belbeno.Oik.Modules.Scheme.Documents.Scheme61850LnEditor;

public partial class Scheme61850LnEditorDocumentView
{
    public Scheme61850LnEditorDocumentView()
    {
        InitializeComponent();
    }

    private void OnPreviewSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        e.Handled = true;
    }

    private void OnPreviewCollapsed(object sender, RadRoutedEventArgs e)
    {
        e.Handled = true;
    }
}
