/*
 * Type resolver that also resolves a document id as a VarKey.
 */
namespace AppBaseNs.Interfaces
{
    public interface IDocParamsResolver : ITypeResolver
    {
        VarKey ResolveDocId();
    }
}
