/*
 * A WPF user control whose constructor only builds the controls declared in its XAML.
 */
using Belbeno.Oik.Modules.Chart.Interfaces;
using System.Windows;
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Chart.Documents.Chart
{
    public partial class ChartView : UserControl
    {
        public ChartView()
        {
            InitializeComponent();
        }
    }
}
