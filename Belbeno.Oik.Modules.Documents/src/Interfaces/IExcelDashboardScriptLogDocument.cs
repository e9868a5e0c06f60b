using AppBaseNs.Interfaces;
using System.Runtime.CompilerServices;
using Tin.Core;
using AppBaseNs.DataPresentation;
using Telerik.Windows.Controls;
using Belbeno.Oik.Modules.Documents.Documents.ExcelDashboardScriptLog;

namespace Belbeno.Oik.Modules.Documents.Interfaces {
    /* Начало DynVM-модели интерфейса "IExcelDashboardScriptLogDocument" */
    public interface IExcelDashboardScriptLogDocument : IDocument {
    	/* Свойства и методы  */
       void SetOwner(IExcelDashboardDocument owner);

    }
    /* Конец модели интерфейса "IExcelDashboardScriptLogDocument" */
}
