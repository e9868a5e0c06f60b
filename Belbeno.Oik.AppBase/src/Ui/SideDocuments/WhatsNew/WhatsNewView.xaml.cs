using System.Windows.Controls;

namespace AppBaseNs.Ui.SideDocuments.WhatsNew
{
    /// <summary>
    /// Логика взаимодействия для WhatsNewView.xaml
    /// </summary>
    public partial class WhatsNewView : UserControl
    {
        /// <summary>
        /// Generated view initialisation only.
        /// </summary>
        public WhatsNewView()
        {
            InitializeComponent();
        }
    }
}
