/*
 * Script binding editor. Name, function name and mode can be set, while the argument array can
 * only be read.
 */
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.Scheme.SchemeModel;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    public interface ISchemeScriptBindingEditor : IDocument
    {
        string Name { get; set; }
        string FunctionName { get; set; }
        string[] Arguments { get; }
        SchemeSpecialBindingEditorMode Mode { get; set; }
    }
}
