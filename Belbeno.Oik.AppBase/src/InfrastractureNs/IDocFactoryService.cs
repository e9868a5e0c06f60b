/*
 * Registry of document factories keyed by VarKey. The untyped service only looks factories up. The
 * typed service also registers factories, as TBase or as a subtype, and hands back a definition to
 * configure. It can remove factories, list them, clear caches and create unregistered definitions.
 */
using AppBaseNs.Interfaces;
using System.Collections.Generic;

namespace AppBaseNs.InfrastractureNs
{
    public interface IDocFactoryService
    {
        IDocFactory FindFactory(VarKey factoryId);
    }

    public interface IDocFactoryService<TBase> : IDocFactoryService
        where TBase : class, IDocumentBase
    {
        DocumentRoles DocumentRoles { get; }

        IDocFactoryDef<TBase> RegisterFactory(VarKey factoryId, string factoryName);

        /// <summary>
        /// T is constrained to TBase, so every registered factory fits the service's base type.
        /// </summary>
        IDocFactoryDef<T> RegisterFactory<T>(VarKey factoryId, string factoryName)
            where T : class, TBase;

        void RemoveFactory(VarKey factoryId);

        IEnumerable<IDocFactory<TBase>> GetFactories();

        /// <summary>
        /// Hides the base FindFactory with a typed result. Calls made through an IDocFactoryService
        /// reference bind to the untyped member.
        /// </summary>
        new IDocFactory<TBase> FindFactory(VarKey factoryId);

        void ClearCache();

        IDocFactoryDef<TBase> CreateFactoryDef();

        IDocFactoryDef<T> CreateFactoryDef<T>() where T : class, TBase;
    }
}
