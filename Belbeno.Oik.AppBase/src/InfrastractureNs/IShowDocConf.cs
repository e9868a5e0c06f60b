/*
 * Holds the singleton service and id that a document factory uses when showing documents.
 */
using AppBaseNs.Interfaces;

namespace AppBaseNs.InfrastractureNs
{
    public interface IShowDocConf
    {
        ISingletonService SingletonService { get; }

        string SingletonId { get; }
    }
}
