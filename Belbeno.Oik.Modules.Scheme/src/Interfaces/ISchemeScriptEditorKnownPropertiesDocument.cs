using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    /// <summary>
    /// Document listing the known script Properties (the document generation of the same list).
    /// </summary>
    public interface ISchemeScriptEditorKnownPropertiesDocument :
        IDocument
    {
    }
}
