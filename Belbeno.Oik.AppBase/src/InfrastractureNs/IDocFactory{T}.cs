/*
 * Typed factory view. The out modifier lets IDocFactory<Derived> be used as IDocFactory<Base>.
 */
using AppBaseNs.Interfaces;

namespace AppBaseNs.InfrastractureNs
{
    public interface IDocFactory<out T> : IDocFactory where T : class, IDocumentBase
    {
        new T MakeDocument(VarKey docId = null, object documentContext = null, bool waitContent = false);
    }
}
