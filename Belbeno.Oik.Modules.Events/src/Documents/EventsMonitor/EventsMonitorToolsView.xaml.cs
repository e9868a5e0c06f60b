namespace Belbeno.Oik.Modules.Events.Documents.EventsMonitor
{
    /// <summary>
    /// Interaction logic for EventsMonitorToolsView.xaml
    /// </summary>
    internal partial class EventsMonitorToolsView
    {
        public EventsMonitorToolsView()
        {
            InitializeComponent();
        }
    }
}
