using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using AppBaseNs.Interfaces;
using Caliburn.Micro;
using Belbeno.Oik.Utils;
using Tin.Core;
using Tin.Core.Commands;

namespace AppBaseNs.Ui.SingletonDocuments.BarsManager
{
    public partial class BarListView : UserControl
    {
        /// <summary>
        /// InitializeComponent is called, so the XAML content, including GridView, is
        /// built by this constructor.
        /// </summary>
        public BarListView()
        {
            InitializeComponent();
        }
    }
}
