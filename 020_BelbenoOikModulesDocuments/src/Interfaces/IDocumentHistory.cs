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
using Belbeno.Oik.Modules.Documents.Documents.DocumentHistory;
using Belbeno.Oik.Modules.Documents.Models;
using Belbeno.Oik.Models.Requests;
using Belbeno.Oik.Modules.Events;
using Belbeno.Oik.Models;

namespace Belbeno.Oik.Modules.Documents.Interfaces {
    /* Начало DynVM-модели интерфейса "IDocumentHistory" */
    internal interface IDocumentHistory : IDocument {
    	/* Свойства и методы  */
       IDocumentHistory SetInput(DocumentEntity document);

    }
    /* Конец модели интерфейса "IDocumentHistory" */
}
