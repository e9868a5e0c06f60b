/*
 * Code-behind for the search document's WPF view; the constructor only runs InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace AppBaseNs.Ui.Documents.Search
{
    /// <summary>
    /// Interaction logic for SearchDocumentView.xaml
    /// </summary>
    public partial class SearchDocumentView : UserControl
    {
        public SearchDocumentView()
        {
            InitializeComponent();
        }
    }
}
