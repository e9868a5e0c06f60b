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
using Belbeno.Oik.Modules.Documents.Documents.FrequencyControlParamResult;

namespace Belbeno.Oik.Modules.Documents.Interfaces {
    /* Начало DynVM-модели интерфейса "IFrequencyControlParameterResult" */
    public interface IFrequencyControlParameterResult : IDocument {
    	/* Свойства и методы  */
       IFrequencyControlParameterResult SetOwner(IFrequencyControlDocument owner);
       /// <summary>
       /// Returns the same instance, so SetOwner and SetContent can be chained in one expression.
       /// </summary>
       IFrequencyControlParameterResult SetContent(string content);

    }
    /* Конец модели интерфейса "IFrequencyControlParameterResult" */
}
