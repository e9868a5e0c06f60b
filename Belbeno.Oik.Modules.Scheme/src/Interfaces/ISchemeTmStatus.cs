/*
 * Status window whose chained setters pass the owner, status, Tob and whether placards exist;
 * Prepare and PrepareBindings are asynchronous. Video callbacks report an error or the loaded
 * frame size.
 */
using System;
using System.Threading.Tasks;
using AppBaseNs.Interfaces;
using System.Collections.Generic;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    public interface ISchemeTmStatus :
        IDocument
    {
        ISchemeTmStatus SetOwner(ISchemeSvgCimDocument owner);
        ISchemeTmStatus SetInput(TmStatus status);
        ISchemeTmStatus SetTob(Tob tob);
        ISchemeTmStatus SetHasPlacards(bool hasPlacards);
        Task Prepare();
        Task PrepareBindings(List<TobBinding> bindings);
        /// <summary>
        /// Overload for CIM bindings, alongside the Tob binding list.
        /// </summary>
        Task PrepareBindings(List<CimBinding> bindings);
        void NotifyOfVideoError(Exception ex);
        void NotifyOfVideoLoaded(int videoWidth, int videoHeight);
    }
}
