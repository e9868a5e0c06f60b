/*
 * Editor fields for a technical binding: name, value and editor mode.
 */
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.Scheme.SchemeModel;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    public interface ISchemeTechBindingEditor : IDocument
    {
        string Name { get; set; }
        string Value { get; set; }
        SchemeSpecialBindingEditorMode Mode { get; set; }
    }
}
