/*
 * Mirrors the document factory contracts for plain objects: a service registers a factory under a
 * VarKey and a name, SetConf fills in its creator and processor, and AsFactory yields the
 * IObjFactory<T> whose MakeObject builds instances.
 */
using AppBaseNs.Interfaces;
using System;

namespace AppBaseNs.InfrastructureNs
{
    public interface IObjFactory
    {
        VarKey FactoryId { get; }
        string FactoryName { get; }

        void ClearCache();
        object MakeObject();
        /// <summary>
        /// TResult is chosen by the caller and is bound only by the class constraint, not by T.
        /// </summary>
        TResult MakeObject<TResult>() where TResult : class;
    }

    public interface IObjFactory<out T> : IObjFactory
        where T : class
    {
        /// <summary>
        /// This MakeObject differs from the base MakeObject only in its return type, so an
        /// implementing class must implement at least one of the two explicitly.
        /// </summary>
        T MakeObject();
    }

    public interface IObjFactoryConf<T> where T : class
    {
        IObjFactoryConf<T> SetCreator(Func<T> func);
        IObjFactoryConf<T> SetCreatorByIoC();
        IObjFactoryConf<T> SetCreatorByIoC<TIocType>() where TIocType : T;
        IObjFactoryConf<T> SetCreatorByIoC(Type iocType, string key = null);
        IObjFactoryConf<T> SetProcessor(Action<T> action);
    }

    public interface IObjFactoryDef<T> where T: class
    {
        IObjFactoryDef<T> SetConf(Action<IObjFactoryConf<T>> fillAction);

        IObjFactory<T> AsFactory();
    }


    public interface IObjFactoryService<TBase> where TBase: class
    {
        IObjFactoryDef<TBase> RegisterFactory(VarKey factoryId, string factoryName);
        IObjFactoryDef<T> RegisterFactory<T>(VarKey factoryId, string factoryName) where T : class, TBase;
        System.Collections.Generic.IEnumerable<IObjFactory<TBase>> GetFactories();
        IObjFactory<TBase> FindFactory(VarKey factoryId);

        void ClearCache();

        IObjFactoryDef<TBase> CreateFactoryDef();       // Вспомогательный метод для создания согласованных объектов
        IObjFactoryDef<T> CreateFactoryDef<T>() where T : class, TBase;
    }
}
