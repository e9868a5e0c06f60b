/*
 * Declares fluent configuration builders, where each setter returns the builder so calls chain.
 * The untyped form sets only the document id. The typed form also sets a group and a view context,
 * and picks the creator in one of three ways: a delegate, the IoC container by T, by a subtype or
 * by a runtime Type with an optional key. SetProcessor adds an action applied to a T.
 */
using AppBaseNs.Interfaces;
using System;

namespace AppBaseNs.InfrastractureNs
{
    public interface IDocFactoryConf
    {
        IDocFactoryConf SetDocId(VarKey docId);
    }

    public interface IDocFactoryConf<T> where T : class, IDocumentBase
    {
        IDocFactoryConf<T> SetDocId(VarKey docId);

        IDocFactoryConf<T> SetDocGroup(string docGroup);

        IDocFactoryConf<T> SetViewContext(string context);

        IDocFactoryConf<T> SetCreator(Func<T> func);

        IDocFactoryConf<T> SetCreatorByIoC();

        /// <summary>
        /// The TIocType : T constraint makes the resolved type assignable to T at compile time.
        /// </summary>
        IDocFactoryConf<T> SetCreatorByIoC<TIocType>() where TIocType : T;

        IDocFactoryConf<T> SetCreatorByIoC(Type iocType, string key = null);

        IDocFactoryConf<T> SetProcessor(Action<T> action);
    }
}
