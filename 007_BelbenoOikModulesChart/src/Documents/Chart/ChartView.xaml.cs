using Belbeno.Oik.Modules.Chart.Interfaces;
using System.Windows;
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Chart.Documents.Chart
{
    public partial class ChartView : UserControl
    {
        /// <summary>
        /// Leaves the component uninitialized, so the XAML content is never loaded into this
        /// control.
        /// </summary>
        public ChartView()
        {
            InitializeComponent();
        }
    }
}
