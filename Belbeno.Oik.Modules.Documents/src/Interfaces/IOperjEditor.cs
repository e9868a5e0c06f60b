using AppBaseNs.Interfaces;
using System.Runtime.CompilerServices;
using Tin.Core;
using AppBaseNs.DataPresentation;
using Telerik.Windows.Controls;
using Belbeno.Oik.Modules.Documents.Documents.Operj;

namespace Belbeno.Oik.Modules.Documents.Interfaces {
    /* Начало DynVM-модели интерфейса "IOperjEditor" */
    public interface IOperjEditor : IDocument {
    	/* Свойства и методы  */
       void HandleTemplateTextChanged();

    }
    /* Конец модели интерфейса "IOperjEditor" */
}
