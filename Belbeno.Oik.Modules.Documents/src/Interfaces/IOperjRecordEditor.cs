/*
 * Declares a document for editing an OperjRecord. The record is passed in through SetInput and
 * read back through the read-only Record property.
 */
using System;
using AppBaseNs.Interfaces;
using System.Runtime.CompilerServices;
using Tin.Core;
using AppBaseNs.DataPresentation;
using Telerik.Windows.Controls;
using Belbeno.Oik.Modules.Documents.Models;
using Belbeno.Oik.Modules.Documents.Documents.Operj;

namespace Belbeno.Oik.Modules.Documents.Interfaces {
    /* Начало DynVM-модели интерфейса "IOperjRecordEditor" */
    public interface IOperjRecordEditor : IDocument {
    	/* Свойства и методы  */
       OperjRecord Record { get ; }
       /// <summary>
       /// templateId is optional and defaults to null. The return type lets the call be chained.
       /// </summary>
       IOperjRecordEditor SetInput(OperjRecord record, Guid? templateId = default(Guid?));

    }
    /* Конец модели интерфейса "IOperjRecordEditor" */
}
