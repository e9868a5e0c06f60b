/*
 * MEF-exported module that keeps a static reference to itself and, once its imports are satisfied,
 * builds the module's DbService; an AutoMapper profile maps tag-list DTOs and editable tag lists
 * in both directions.
 */
using System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using AutoMapper;
using Belbeno.Oik.Modules.TmBrowser.Data;
using Belbeno.Oik.Modules.TmBrowser.DataPresentation;
using Belbeno.Oik.Modules.TmBrowser.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Modules.TmBrowser.Editors;
using Caliburn.Micro;
using AppBaseNs.InfrastructureNs;
using Belbeno.Oik.Utils;
using AppBaseNs.DataServices;
using DbService = Belbeno.Oik.Modules.TmBrowser.Data.DbService;

namespace Belbeno.Oik.Modules.TmBrowser
{
    [Export(typeof(IInitialModule))]
    [Export(typeof(IModule))]
    public class InitialModule : InitialModuleBase, IModule
    {
        /// <summary>
        /// Assigned in the constructor, so it holds the last InitialModule constructed.
        /// </summary>
        internal static InitialModule Instance { get; private set; }
        internal DbService DbService { get; private set; }

        [ImportingConstructor]
        public InitialModule()
        {
            Instance = this;
        }

        protected override void OnImportsSatisfied()
        {            
            base.OnImportsSatisfied();
            // Created only after the base has handled imports, so DbService stays null until then;
            // the service receives this module.
            DbService = new DbService(this);            
        }
    }

    public class ModuleMapProfile : Profile
    {
        public ModuleMapProfile()
        {
            CreateMap<TmTagListDto, EditableTagList>();
            CreateMap<EditableTagList, TmTagListDto>();
        }
    }
}
