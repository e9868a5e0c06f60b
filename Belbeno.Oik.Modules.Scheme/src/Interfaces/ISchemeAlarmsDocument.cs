/*
 * Contract for an alarms document over one TmAnalog under an SVG scheme owner; the setters chain,
 * Update is awaitable, and HasAlarms is read-only.
 */
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.Scheme.SchemeModel;
using Belbeno.Oik.Tm.Interfaces;
using System.Threading.Tasks;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    public interface ISchemeAlarmsDocument : IDocument
    {
        bool HasAlarms { get; }

        ISchemeAlarmsDocument SetOwner(ISchemeSvgDocument document);

        ISchemeAlarmsDocument SetInput(TmAnalog analog);

        Task Update();
    }
}
