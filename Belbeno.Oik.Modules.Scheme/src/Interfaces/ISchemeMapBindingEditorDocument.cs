/*
 * Editor contract that exposes a map binding's name, placemark id and Add or Update mode as
 * read-write properties.
 */
using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    public interface ISchemeMapBindingEditorDocument : IDocument
    {
        string Name { get; set; }

        string PlacemarkId { get; set; }

        SchemeSpecialBindingEditorMode Mode { get; set; }
    }
}
