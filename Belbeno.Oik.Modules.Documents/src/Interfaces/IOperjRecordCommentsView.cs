using AppBaseNs.Interfaces;
using System.Runtime.CompilerServices;
using Tin.Core;
using AppBaseNs.DataPresentation;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.Documents.Interfaces {
    /* Начало DynVM-модели интерфейса "IOperjRecordCommentsView" */
    public interface IOperjRecordCommentsView {
    	/* Свойства и методы  */
       void SetFocusToNewCommentBox();

    }
    /* Конец модели интерфейса "IOperjRecordCommentsView" */
}
