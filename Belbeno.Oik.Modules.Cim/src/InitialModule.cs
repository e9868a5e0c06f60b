/*
 * Module entry point exported through MEF. The constructor publishes the single created instance
 * through the static Instance property. Once imports are satisfied, it creates a DbService bound
 * to this module, after the base import handling has run. Initialize does nothing.
 */
using System.ComponentModel.Composition;
using AppBaseNs.InfrastructureNs;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.Cim.Data;

namespace Belbeno.Oik.Modules.Cim
{
    /// <summary>
    /// Инициализирует модуль
    /// </summary>
    [Export(typeof(IInitialModule))]
    public class InitialModule : InitialModuleBase
    {
        #region ...DataConfigurationAwaitFlag...
        /// <summary>
        /// Starts as true.
        /// </summary>
        internal static bool DataConfigureAwait { get; set; } = true;
        #endregion

        #region ...properties...
        internal static InitialModule Instance { get; private set; }
        
        internal DbService DbService { get; private set; }
        #endregion

        [ImportingConstructor]
        public InitialModule()
        {
            Instance = this;
        }

        protected override void OnImportsSatisfied()
        {
            base.OnImportsSatisfied();
            DbService = new DbService(this);
        }

        public override void Initialize() { }
    }
}
