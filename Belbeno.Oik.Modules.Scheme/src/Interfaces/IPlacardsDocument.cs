using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    /// <summary>
    /// List of all active placards (opened by VarKeys.Placards from the main menu, the start page and the
    /// placards tile).
    /// </summary>
    public interface IPlacardsDocument : IDocument
    {
    }
}
