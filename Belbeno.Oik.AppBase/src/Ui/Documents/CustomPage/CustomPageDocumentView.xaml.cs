/*
 * Code-behind for the user page document's WPF view; its constructor only loads the XAML content
 * via InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace AppBaseNs.Ui.Documents.CustomPage
{
    /// <summary>
    /// Логика взаимодействия для CustomPageDocumentView.xaml
    /// </summary>
    public partial class CustomPageDocumentView : UserControl
    {
        public CustomPageDocumentView()
        {
            InitializeComponent();
        }
    }
}
