using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    /// <summary>
    /// Signal panel; the setters return the same instance, so configure it before awaiting Prepare.
    /// </summary>
    public interface ISchemeTmStatusDocument : IDocument
    {
        ISchemeTmStatusDocument SetOwner(ISchemeSvgDocument owner);

        ISchemeTmStatusDocument SetInput(TmStatus status);

        ISchemeTmStatusDocument SetTob(Tob tob);

        /// <summary>
        /// Tells the panel whether the device has placards.
        /// </summary>
        ISchemeTmStatusDocument SetHasPlacards(bool hasPlacards);

        Task Prepare();

        /// <summary>
        /// Устанавливает привязки для сигнала, соответствующего индикатору электронной схемы
        /// </summary>
        /// <param name="bindings"> Привязки </param>
        Task PrepareBindings(List<TobBinding> bindings);

        /// <summary>
        /// Same as the TobBinding overload, for CIM bindings.
        /// </summary>
        Task PrepareBindings(List<CimBinding> bindings);

        /// <summary>
        /// <para> Отобразить сообщение о возникшей ошибке воспроизведения видео </para>
        /// </summary>
        /// <param name="ex">Исключение</param>
        void NotifyOfVideoError(Exception ex);

        /// <summary>
        /// <para> Устанавливает размер области, достаточный для отображения видео </para>
        /// </summary>
        /// <param name="videoWidth"> Ширина видеоизображения </param>
        /// <param name="videoHeight">Высота видеоизображения</param>
        void NotifyOfVideoLoaded(int videoWidth, int videoHeight);
    }
}
