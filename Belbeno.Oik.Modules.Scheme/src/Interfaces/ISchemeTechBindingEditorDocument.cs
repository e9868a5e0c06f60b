/*
 * Editor contract for a tech binding's name and value strings plus its Add or Update mode.
 */
using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    public interface ISchemeTechBindingEditorDocument : IDocument
    {
        string Name { get; set; }

        string Value { get; set; }

        SchemeSpecialBindingEditorMode Mode { get; set; }
    }
}
