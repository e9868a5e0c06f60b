/*
 * Fluent definition of an object factory. SetConf takes a filling callback, and AsFactory yields
 * the typed factory.
 */
using System;

namespace AppBaseNs.InfrastractureNs
{
    public interface IObjFactoryDef<T>
        where T : class
    {
        IObjFactoryDef<T> SetConf(Action<IObjFactoryConf<T>> fillAction);

        IObjFactory<T> AsFactory();
    }
}
