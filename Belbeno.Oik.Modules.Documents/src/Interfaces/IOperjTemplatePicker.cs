using AppBaseNs.Interfaces;
using System.Runtime.CompilerServices;
using Tin.Core;
using AppBaseNs.DataPresentation;
using Telerik.Windows.Controls;
using Belbeno.Oik.Modules.Documents.Models;

namespace Belbeno.Oik.Modules.Documents.Interfaces {
    /* Начало DynVM-модели интерфейса "IOperjTemplatePicker" */
    public interface IOperjTemplatePicker : IDocument {
    	/* Свойства и методы  */
       OperjTemplate SelectedTemplate { get ; }

    }
    /* Конец модели интерфейса "IOperjTemplatePicker" */
}
