/*
 * Factory of plain objects, identified by a VarKey and a name, with untyped and generic creation
 * and a cache reset.
 */
using AppBaseNs.Interfaces;

namespace AppBaseNs.InfrastractureNs
{
    public interface IObjFactory
    {
        VarKey FactoryId { get; }

        string FactoryName { get; }

        void ClearCache();

        object MakeObject();

        TResult MakeObject<TResult>()
            where TResult : class;
    }
}
