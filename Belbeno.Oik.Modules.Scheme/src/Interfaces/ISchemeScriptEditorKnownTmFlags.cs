using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    /// <summary>
    /// Dialog listing the known script TmFlags, opened from the calc-script editor.
    /// </summary>
    public interface ISchemeScriptEditorKnownTmFlags :
        IDocument
    {
    }
}
