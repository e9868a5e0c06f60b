/*
 * Code-behind for the frequency-control tools panel; it only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Documents.Documents.FrequencyControl
{
    internal partial class FrequencyControlToolsView : UserControl
    {
        public FrequencyControlToolsView()
        {
            InitializeComponent();
        }
    }
}
