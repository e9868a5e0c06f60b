/*
 * Declares an internal document contract that extends IDocument and takes its input from either of
 * two entity types.
 */
using AppBaseNs.Interfaces;
using System.Runtime.CompilerServices;
using Tin.Core;
using AppBaseNs.DataPresentation;
using Telerik.Windows.Controls;
using Belbeno.Oik.Modules.Documents.Documents.DocumentHistory;
using Belbeno.Oik.Modules.Documents.Models;
using Belbeno.Oik.Modules.Documents.Data;

namespace Belbeno.Oik.Modules.Documents.Interfaces {
    /* Начало DynVM-модели интерфейса "IDocumentHistory" */
    internal interface IDocumentHistory : IDocument {
    	/* Свойства и методы  */
       IDocumentHistory SetInput(DocumentEntity document);
       /// <summary>
       /// This overload takes a Doc. Both overloads return the interface, so the call can be
       /// chained.
       /// </summary>
       IDocumentHistory SetInput(Doc document);

    }
    /* Конец модели интерфейса "IDocumentHistory" */
}
