/*
 * Publishes shared services to the MEF container through exported properties. Both parts are
 * themselves exported with Shared creation policy, so the container holds one instance of each.
 * Every property is offered under the contract type named in its attribute. Because these are
 * property exports, the container takes whatever object the property holds when the export is
 * resolved.
 */
using System.ComponentModel.Composition;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.TmServices;
using Caliburn.Micro;
using Belbeno.Oik.Tm.Interfaces;

using IResourceManager   = Tin.Core.Services.IResourceManager;

namespace AppBaseNs.InfrastructureNs;

[Export]
[PartCreationPolicy(CreationPolicy.Shared)]
internal class ServicesPack1Registrator
{
    [Export(typeof(IWindowService))]
    internal IWindowService WindowService { get; set; }
    
    [Export(typeof(IGlobalModalService))]
    internal IGlobalModalService ModalService { get; set; }
    
    [Export(typeof(IToastService))]
    internal IToastService ToastService { get; set; }
    
    [Export(typeof(IEventAggregator))]
    internal IEventAggregator EventAggregator { get; set; }
    
    /// <summary>
    /// IResourceManager is the alias declared above, so the contract is the Tin.Core.Services
    /// interface.
    /// </summary>
    [Export(typeof(IResourceManager))]
    internal IResourceManager ResourceManager { get; set; }
        
}

[Export]
[PartCreationPolicy(CreationPolicy.Shared)]
internal class ServicesPack2Registrator
{
    /// <summary>
    /// One object is offered under three contracts, so importers of IInfrastructure,
    /// ICommonInfrastructure or IInfrastructureInternal all receive the same instance.
    /// </summary>
    [Export(typeof(IInfrastructure))]
    [Export(typeof(ICommonInfrastructure))]
    [Export(typeof(IInfrastructureInternal))]
    internal IInfrastructureInternal Infrastructure { get; set; }
        
    [Export(typeof(DbService))]
    internal DbService DbService { get; set; }

    [Export(typeof(IOikTmConnection))]
    internal IOikTmConnection MainTmConnection { get; set; }

    [Export(typeof(ITmsApi))]
    internal ITmsApi TmsApi { get; set; }
    
    [Export(typeof(IOikSqlApi))]
    internal IOikSqlApi OikSqlApi { get; set; }

    [Export(typeof(IOikDataApi))]
    internal IOikDataApi OikDataApi { get; set; }

    [Export(typeof(ITmEventBroker))]
    internal ITmEventBroker TmEventBrokerInternal { get; set; }
    
    [Export(typeof(IAppTimers))]
    internal IAppTimers AppTimers { get; set; }
    
    [Export(typeof(IMqService))]
    internal IMqService MqService { get; set; }
    
    [Export(typeof(IServerService))]
    internal IServerService ServerService { get; set; }

    [Export(typeof(ISoundService))]
    internal ISoundService SoundService { get; set; }
    
    [Export(typeof(IUserService))]
    internal IUserService UserService { get; set; }
    
    [Export(typeof(ITmTelecontrolService))]
    internal ITmTelecontrolService TmTelecontrolService { get; set; }
}
