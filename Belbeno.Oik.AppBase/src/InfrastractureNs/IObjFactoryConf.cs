/*
 * Fluent creator setup for objects of type T: a delegate or an IoC lookup, plus a processor action
 * applied to T.
 */
using System;

namespace AppBaseNs.InfrastractureNs
{
    public interface IObjFactoryConf<T>
        where T : class
    {
        IObjFactoryConf<T> SetCreator(Func<T> func);

        IObjFactoryConf<T> SetCreatorByIoC();

        IObjFactoryConf<T> SetCreatorByIoC<TIocType>() where TIocType : T;

        IObjFactoryConf<T> SetCreatorByIoC(Type iocType, string key = null);

        IObjFactoryConf<T> SetProcessor(Action<T> action);
    }
}
