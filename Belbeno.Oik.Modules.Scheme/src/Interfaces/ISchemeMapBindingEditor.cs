/*
 * Editor fields for a map binding: its name, placemark id and editor mode.
 */
using Belbeno.Oik.Modules.Scheme.SchemeModel;
using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    public interface ISchemeMapBindingEditor : IDocument
    {
        string Name { get; set; }
        string PlacemarkId { get; set; }
        SchemeSpecialBindingEditorMode Mode { get; set; }
    }
}
