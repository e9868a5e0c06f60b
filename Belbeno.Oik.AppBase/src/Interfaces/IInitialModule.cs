/*
 * Module contract that supplies resource dictionaries, default tool types and IoC instances, and
 * declares three initialization stages.
 */
using System.Windows;

namespace AppBaseNs.Interfaces;

public interface IInitialModule
{
    IEnumerable<ResourceDictionary> GlobalResourceDictionaries { get; }
    IEnumerable<Type>               DefaultTools               { get; }

    IEnumerable<(Type TypeWithoutNs, object Instance)> GetInstancesForIoc(); // Для типов интерфейсов и СИНГЛТОНОВ (registerByInterface: .AsSelf().AsInterfaces().SingleInstance())

    void PreInitialize();
    void Initialize();
    void PostInitialize();
}
