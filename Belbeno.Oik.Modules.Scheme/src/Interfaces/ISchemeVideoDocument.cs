using AppBaseNs.Interfaces;
using System;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    /// <summary>
    /// Video panel; the playing view reports back through the two notify methods.
    /// </summary>
    public interface ISchemeVideoDocument : IDocument
    {
        ISchemeVideoDocument SetOwner(ISchemeSvgDocument owner);

        ISchemeVideoDocument SetInput(string name, string uri);

        /// <summary>
        /// <para> Отобразить сообщение о возникшей ошибке воспроизведения видео </para>
        /// </summary>
        /// <param name="ex"> Исключение </param>
        void NotifyOfVideoError(Exception ex);

        /// <summary>
        /// <para> Устанавливает размер области, достаточный для отображения видео </para>
        /// </summary>
        /// <param name="videoWidth"> Ширина видеоизображения </param>
        /// <param name="videoHeight"> Высота видеоизображения </param>
        void NotifyOfVideoLoaded(int videoWidth, int videoHeight);
    }
}
