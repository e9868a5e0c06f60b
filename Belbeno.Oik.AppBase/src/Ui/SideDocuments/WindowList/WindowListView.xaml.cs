/*
 * WPF view that WindowListViewModel names through ViewType and OverrideViewType; the only logic
 * here loads its XAML-declared content.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using AppBaseNs.Interfaces;
using Caliburn.Micro;
using Belbeno.Oik.Utils;

namespace AppBaseNs.Ui.SideDocuments.WindowList
{
    public partial class WindowListView : UserControl
    {
        public WindowListView()
        {
            // Without this call the control would stay empty.
            InitializeComponent();
        }
    }
}
