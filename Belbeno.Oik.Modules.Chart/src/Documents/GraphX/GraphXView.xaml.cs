/*
 * WPF user control behind GraphXView.xaml that implements IGraphXView, so callers can drive the
 * view through the interface instead of the concrete control.
 */
using System.Windows.Controls;
using Belbeno.Oik.Modules.Chart.Interfaces;

namespace Belbeno.Oik.Modules.Chart.Documents.GraphX
{
    /// <summary>
    /// Логика взаимодействия для GraphXView.xaml
    /// </summary>
    public partial class GraphXView : UserControl, IGraphXView
    {
        public GraphXView()
        {
            // Builds the elements declared in the XAML markup; any named element stays null until
            // this has run.
            InitializeComponent();
        }

        public void SetCidAndConnectionIsActive(int cid)
        {
        }

        public void Print()
        {
        }

        public void SetDarkMode(bool value)
        {
        }

        public void AddSeries(string title, int ch, int rtu, int point, bool isStatus)
        {
        }
    }
}
