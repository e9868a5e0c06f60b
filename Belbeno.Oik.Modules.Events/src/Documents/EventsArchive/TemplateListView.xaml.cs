/*
 * Code-behind for a WPF user control; its constructor loads the XAML-defined content.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Events.Documents.EventsArchive
{
    public partial class TemplateListView : UserControl
    {
        public TemplateListView()
        {
            InitializeComponent();
        }
    }
}
