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

namespace Belbeno.Oik.Modules.Documents.Interfaces {
    /* Начало DynVM-модели интерфейса "IOperjRecordCommentsView" */
    public interface IOperjRecordCommentsView {
    	/* Свойства и методы  */
       void SetFocusToNewCommentBox();

    }
    /* Конец модели интерфейса "IOperjRecordCommentsView" */
}
