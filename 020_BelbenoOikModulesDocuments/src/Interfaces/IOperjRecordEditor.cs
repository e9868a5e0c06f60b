using System;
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
using Belbeno.Oik.Modules.Documents.Models;
using Belbeno.Oik.Modules.Documents.Documents.Operj;

namespace Belbeno.Oik.Modules.Documents.Interfaces {
    /* Начало DynVM-модели интерфейса "IOperjRecordEditor" */
    public interface IOperjRecordEditor : IDocument {
    	/* Свойства и методы  */
       OperjRecord Record { get ; }
       /// <summary>
       /// The template id is optional and defaults to null; a record can be edited without one.
       /// </summary>
       IOperjRecordEditor SetInput(OperjRecord record, Guid? templateId = default(Guid?));

    }
    /* Конец модели интерфейса "IOperjRecordEditor" */
}
