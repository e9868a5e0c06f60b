/*
 * Code-behind for the frequency control view; its constructor only loads the XAML-defined content
 * through InitializeComponent.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Documents.Documents.FrequencyControl
{
    /// <summary>
    /// Логика взаимодействия для FrequencyControlView.xaml
    /// </summary>
    public partial class FrequencyControlView : UserControl
    {
        public FrequencyControlView()
        {
            InitializeComponent();
        }
    }
}
