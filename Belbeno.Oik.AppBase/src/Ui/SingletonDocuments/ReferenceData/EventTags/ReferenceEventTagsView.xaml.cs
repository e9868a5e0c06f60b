using System.Windows.Controls;

namespace AppBaseNs.Ui.SingletonDocuments.ReferenceData.EventTags
{
    public partial class ReferenceEventTagsView : UserControl
    {
        /// <summary>
        /// The view is bound to the tag list by its XAML.
        /// </summary>
        public ReferenceEventTagsView()
        {
            InitializeComponent();
        }
    }
}
