using AppBaseNs.Interfaces;
using System.Runtime.CompilerServices;
using Tin.Core;
using System.Threading.Tasks;
using AppBaseNs.DataPresentation;
using Telerik.Windows.Controls;
using System.IO;

namespace Belbeno.Oik.Modules.Documents.Interfaces {
    /* Начало DynVM-модели интерфейса "IWebDashboardView" */
    public interface IWebDashboardView {
    	/* Свойства и методы  */
       Task InitWebPage(Stream content, object javascriptBridge);
       /// <summary>
       /// Activation and deactivation are passed on to the view separately from page loading.
       /// </summary>
       void NotifyOfActivated();
       void NotifyOfDeactivated();

    }
    /* Конец модели интерфейса "IWebDashboardView" */
}
