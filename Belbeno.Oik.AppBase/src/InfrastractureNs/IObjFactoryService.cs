/*
 * Registry of object factories for TBase keyed by VarKey. It registers factories for TBase or a
 * subtype and returns definitions to configure. It lists factories, finds one by id, clears caches
 * and creates unregistered definitions.
 */
using AppBaseNs.Interfaces;
using System.Collections.Generic;

namespace AppBaseNs.InfrastractureNs
{
    public interface IObjFactoryService<TBase>
        where TBase : class
    {
        IObjFactoryDef<TBase> RegisterFactory(VarKey factoryId, string factoryName);

        IObjFactoryDef<T> RegisterFactory<T>(VarKey factoryId, string factoryName)
            where T : class, TBase;

        IEnumerable<IObjFactory<TBase>> GetFactories();

        IObjFactory<TBase> FindFactory(VarKey factoryId);

        void ClearCache();

        IObjFactoryDef<TBase> CreateFactoryDef();

        IObjFactoryDef<T> CreateFactoryDef<T>() where T : class, TBase;
    }
}
