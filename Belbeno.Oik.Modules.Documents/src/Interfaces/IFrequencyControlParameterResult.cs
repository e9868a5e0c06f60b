using AppBaseNs.Interfaces;
using System.Runtime.CompilerServices;
using Tin.Core;
using AppBaseNs.DataPresentation;
using Telerik.Windows.Controls;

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
