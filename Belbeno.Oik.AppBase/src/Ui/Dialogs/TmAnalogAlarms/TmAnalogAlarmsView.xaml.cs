/*
 * Code-behind for the alarm list view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace AppBaseNs.Ui.Dialogs.TmAnalogAlarms
{
    public partial class TmAnalogAlarmsView : UserControl
    {
        public TmAnalogAlarmsView()
        {
            InitializeComponent();
        }
    }
}
