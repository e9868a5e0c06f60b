/*
 * Read-only contract for a permit-ground placard document, exposing an address string and the
 * selected scale and position; it declares no setters or input methods.
 */
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.Scheme.SchemeModel;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    public interface ISchemePlacardPermitGroundDocument : IDocument
    {
        /// <summary>
        /// Адрес
        /// </summary>
        string TmAddrString { get; }

        /// <summary>
        /// Масштаб
        /// </summary>
        SchemePlacardScale PlacardScaleSelected { get; }

        /// <summary>
        /// Положение
        /// </summary>
        SchemePlacardPosition PlacardPositionSelected { get; }
    }
}
