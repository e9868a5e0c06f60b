/*
 * Declares a dialog document that reports a selected value through an identifier and a binding
 * type, and takes options through SetOptions.
 */
using Belbeno.Oik.Tm.Interfaces;
using System;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.InfrastructureNs;

namespace AppBaseNs.Interfaces
{
    public interface ISelectDocument : IDialogDocument
    {
        Guid ValueId { get; }
        /// <summary>
        /// Binding type that goes with ValueId.
        /// </summary>
        TobBindingType ValueBindingType { get; }
        /// <summary>
        /// Returns an ISelectDocument, so a caller can set options and keep using the result in the
        /// same expression.
        /// </summary>
        ISelectDocument SetOptions(SelectDocumentOptions options);
    }
}
