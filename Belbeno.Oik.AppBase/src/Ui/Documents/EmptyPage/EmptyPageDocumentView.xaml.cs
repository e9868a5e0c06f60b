/*
 * Code-behind for the empty tab's WPF view; it only calls InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace AppBaseNs.Ui.Documents.EmptyPage
{
    public partial class EmptyPageDocumentView : UserControl
    {
        public EmptyPageDocumentView()
        {
            InitializeComponent();
        }
    }
}
