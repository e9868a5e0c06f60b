using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    /// <summary>
    /// Document listing the known script Functions (the document generation of the same list).
    /// </summary>
    public interface ISchemeScriptEditorKnownFunctionsDocument :
        IDocument
    {
    }
}
