using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AppBaseNs.InfrastructureNs;

namespace AppBaseNs.Ui.SideDocuments.WidgetList
{
    public partial class WidgetListView : UserControl
    {
        public WidgetListView()
        {
            InitializeComponent();
        }

        /// <summary>A move with the left button held over an item drags that widget out of the list.</summary>
        private void List_OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed) return;
            if ((e.OriginalSource as FrameworkElement)?.DataContext is not IDocFactory factory) return;
            if (DataContext is not WidgetListDocumentBase list) return;
            var data = list.CreateDragData(factory);
            if (data != null) DragDrop.DoDragDrop(List, data, DragDropEffects.Copy | DragDropEffects.Move);
        }
    }
}
