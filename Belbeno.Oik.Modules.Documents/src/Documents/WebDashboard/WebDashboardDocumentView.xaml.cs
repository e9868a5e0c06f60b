using System.IO;
using System.Threading.Tasks;
using System.Windows.Controls;
using Belbeno.Oik.Modules.Documents.Interfaces;

namespace Belbeno.Oik.Modules.Documents.Documents.WebDashboard
{
    /// <summary>
    /// Shows the page of a web dashboard; the page's scripts reach the document through the bridge
    /// given as the browser's scripting object.
    /// </summary>
    public partial class WebDashboardDocumentView : UserControl, IWebDashboardView
    {
        public WebDashboardDocumentView()
        {
            InitializeComponent();
        }

        public Task InitWebPage(Stream content, object javascriptBridge)
        {
            Browser.ObjectForScripting = javascriptBridge;
            content.Position = 0;
            Browser.NavigateToStream(content);
            return Task.CompletedTask;
        }

        public void NotifyOfActivated()
        {
        }

        public void NotifyOfDeactivated()
        {
        }
    }
}
