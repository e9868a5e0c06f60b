using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    /// <summary>
    /// Dialog listing the known script Properties, opened from the calc-script editor.
    /// </summary>
    public interface ISchemeScriptEditorKnownProperties :
        IDocument
    {
    }
}
