/*
 * Loads the what's-new view and opens its hyperlinks outside the app.
 */
namespace AppBaseNs.Ui.SideDocuments.WhatsNew
{
    public partial class WhatsNewDocumentView
    {
        public WhatsNewDocumentView()
        {
            InitializeComponent();
        }

        /// <summary>The release notes open in the system browser.</summary>
        private void Hyperlink_OnRequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // UseShellExecute lets the system choose the default handler for the URI.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            // Marking the event handled stops the hyperlink from also navigating inside the view.
            e.Handled = true;
        }
    }
}
