using AppBaseNs.Interfaces;
using System.Runtime.CompilerServices;
using Tin.Core;
using AppBaseNs.DataPresentation;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.Documents.Interfaces {
    /* Начало DynVM-модели интерфейса "IReportView" */
    public interface IReportView {
    	/* Свойства и методы  */
       void ReleaseManagedResources();

    }
    /* Конец модели интерфейса "IReportView" */
}
