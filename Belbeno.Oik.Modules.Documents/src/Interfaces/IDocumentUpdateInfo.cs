/*
 * Declares a document contract with a read-only name and ownership value. Its setup methods take
 * default values and a button caption, and they return the interface so the calls can be chained.
 */
using AppBaseNs.Interfaces;
using System.Runtime.CompilerServices;
using Tin.Core;
using AppBaseNs.DataPresentation;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.Documents.Interfaces {
    /* Начало DynVM-модели интерфейса "IDocumentUpdateInfo" */
    public interface IDocumentUpdateInfo : IDocument {
    	/* Свойства и методы  */
       string DocumentName { get ; }
       DocumentOwnership DocumentOwnership { get ; }
       IDocumentUpdateInfo SetInput(string defaultName, DocumentOwnership defaultOwnership, string okButtonContent);
       IDocumentUpdateInfo SetNoNameQuery();

    }
    /* Конец модели интерфейса "IDocumentUpdateInfo" */
}
