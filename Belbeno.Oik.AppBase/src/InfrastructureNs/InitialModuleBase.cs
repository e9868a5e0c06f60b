using System.ComponentModel.Composition;
using System.Windows;
using AppBaseNs.Interfaces;

namespace AppBaseNs.InfrastructureNs;

/// <summary>
/// Base of a module's startup class (exported as IInitialModule): the infrastructure comes by
/// import; each phase does nothing unless the module overrides it.
/// </summary>
public abstract class InitialModuleBase : IInitialModule, IPartImportsSatisfiedNotification
{
    [Import]
    public IInfrastructure Infr { get; private set; }

    public virtual IEnumerable<ResourceDictionary> GlobalResourceDictionaries => [];
    public virtual IEnumerable<Type>               DefaultTools               => [];

    public virtual IEnumerable<(Type TypeWithoutNs, object Instance)> GetInstancesForIoc() => [];

    public virtual void PreInitialize() { }
    public virtual void Initialize() { }
    public virtual void PostInitialize() { }

    void IPartImportsSatisfiedNotification.OnImportsSatisfied() => OnImportsSatisfied();

    protected virtual void OnImportsSatisfied() { }
}
