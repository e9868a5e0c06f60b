/*
 * Code-behind for a WPF user control whose constructor only loads the layout defined in XAML.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Documents.Documents.FrequencyControl
{
    public partial class FrequencyControlDocumentView : UserControl
    {
        public FrequencyControlDocumentView()
        {
            InitializeComponent();
        }
    }
}
