using System.ComponentModel.Composition;
using System.Windows;
using AppBaseNs.Interfaces;

namespace AppBaseNs.InfrastructureNs;

/// <summary>
/// The base of the modules' start classes (exported as IInitialModule): the infrastructure comes
/// by MEF import, OnImportsSatisfied runs once it is set; every step is empty until a module
/// overrides it.
/// </summary>
public abstract class InitialModuleBase : IInitialModule, IPartImportsSatisfiedNotification
{
    [Import]
    public IInfrastructure Infr { get; set; }

    public virtual IEnumerable<ResourceDictionary> GlobalResourceDictionaries => [];
    public virtual IEnumerable<Type> DefaultTools => [];

    public virtual IEnumerable<(Type TypeWithoutNs, object Instance)> GetInstancesForIoc() => [];

    public virtual void PreInitialize() { }
    public virtual void Initialize() { }
    public virtual void PostInitialize() { }

    void IPartImportsSatisfiedNotification.OnImportsSatisfied() => OnImportsSatisfied();

    protected virtual void OnImportsSatisfied() { }
}
