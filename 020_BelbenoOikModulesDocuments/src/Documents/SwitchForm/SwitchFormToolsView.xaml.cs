using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Documents.Documents.SwitchForm
{
    internal partial class SwitchFormToolsView : UserControl
    {
        /// <summary>
        /// The constructor does not call InitializeComponent, so the XAML content is never loaded.
        /// </summary>
        public SwitchFormToolsView()
        {
        }
    }
}
