using AppBaseNs.ShellServices;
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Documents.Documents.Word
{
    internal partial class WordDashboardToolsView : UserControl
    {
        /// <summary>
        /// The constructor body is empty, so the XAML content is never loaded and the control stays
        /// empty.
        /// </summary>
        public WordDashboardToolsView()
        {
            InitializeComponent();
        }
    }
}
