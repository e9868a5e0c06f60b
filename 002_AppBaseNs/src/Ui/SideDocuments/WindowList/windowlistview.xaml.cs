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
        /// <summary>
        /// InitializeComponent is not called, so the XAML RadListBox is never created here.
        /// </summary>
        public WindowListView()
        {
        }
    }
}
