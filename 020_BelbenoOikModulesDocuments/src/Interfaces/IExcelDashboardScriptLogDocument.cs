using Belbeno.CoreWpf;
using AppBaseNs.Interfaces;
using System.Runtime.CompilerServices;
using Belbeno.Utils;
using Tin.Core;
using AppBaseNs.DataPresentation;
using AppBaseNs.Models.Events;
using Belbeno.Oik.Models.Events;
using Belbeno.Oik.Modules.Base.Models.Events;
using Telerik.Windows.Controls;
using Belbeno.Oik.Modules.Tm.Models.Events;
using Belbeno.Oik.Modules.Documents.Documents.ExcelDashboardScriptLog;

namespace Belbeno.Oik.Modules.Documents.Interfaces {
    /* Начало DynVM-модели интерфейса "IExcelDashboardScriptLogDocument" */
    public interface IExcelDashboardScriptLogDocument : IDocument {
    	/* Свойства и методы  */
       void SetOwner(IExcelDashboardDocument owner);

    }
    /* Конец модели интерфейса "IExcelDashboardScriptLogDocument" */
}
