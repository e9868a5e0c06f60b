using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    /// <summary>
    /// Dialog listing the known script Functions, opened from the calc-script editor.
    /// </summary>
    public interface ISchemeScriptEditorKnownFunctions :
        IDocument
    {
    }
}
