/*
 * Script binding editor contract: the name, function name and mode can be set, while Arguments is
 * an array with only a getter.
 */
using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    public interface ISchemeScriptBindingEditorDocument : IDocument
    {
        string Name { get; set; }

        string FunctionName { get; set; }

        string[] Arguments { get; }

        SchemeSpecialBindingEditorMode Mode { get; set; }
    }
}
