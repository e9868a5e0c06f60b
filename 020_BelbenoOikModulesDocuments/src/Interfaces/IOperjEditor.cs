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
using Belbeno.Oik.Modules.Documents.Documents.Operj;

namespace Belbeno.Oik.Modules.Documents.Interfaces {
    /* Начало DynVM-модели интерфейса "IOperjEditor" */
    public interface IOperjEditor : IDocument {
    	/* Свойства и методы  */
       void HandleTemplateTextChanged();

    }
    /* Конец модели интерфейса "IOperjEditor" */
}
