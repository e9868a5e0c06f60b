/*
 * Editor fields for a binding that starts a process: name, file name, argument string and editor
 * mode.
 */
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.Scheme.SchemeModel;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    public interface ISchemeProcessBindingEditor : IDocument
    {
        string Name { get; set; }
        string ProcessFilename { get; set; }
        string ProcessArguments { get; set; }
        SchemeSpecialBindingEditorMode Mode { get; set; }
    }
}
