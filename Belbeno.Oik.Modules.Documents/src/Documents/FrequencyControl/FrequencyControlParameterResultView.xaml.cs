/*
 * Code-behind for a user control whose layout and bindings come from its XAML.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Documents.Documents.FrequencyControl
{
    public partial class FrequencyControlParameterResultView : UserControl
    {
        public FrequencyControlParameterResultView()
        {
            // Loads the XAML-defined content.
            InitializeComponent();
        }

    }
}
