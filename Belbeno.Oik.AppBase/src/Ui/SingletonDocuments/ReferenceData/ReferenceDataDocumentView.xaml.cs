/*
 * Code-behind for a WPF user control; its only work is to load its XAML layout when it is
 * constructed.
 */
using System.Windows.Controls;

namespace AppBaseNs.Ui.SingletonDocuments.ReferenceData
{
    /// <summary>
    /// Взаимодействия с представлением ReferenceDataDocumentView.
    /// </summary>
    public partial class ReferenceDataDocumentView : UserControl
    {
        public ReferenceDataDocumentView()
        {
            InitializeComponent();
        }
    }
}
