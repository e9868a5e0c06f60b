/*
 * Exported through MEF as the module's IInitialModule, it stores itself in a static Instance when
 * constructed. Initialize then builds the module's DataContext from Infr, creates four fixed
 * HotSpot anchors and hooks logout so that the context is cleared. DataContext and the hotspots
 * stay null until Initialize has run.
 */
#region

using System.ComponentModel.Composition;
using AppBaseNs;
using AppBaseNs.InfrastructureNs;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.Map.DataServices;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Navigation;

#endregion

namespace Belbeno.Oik.Modules.Map
{
    [Export(typeof (IInitialModule))]
    public class InitialModule : InitialModuleBase
    {
        #region Constructors and Destructors

        [ImportingConstructor]
        public InitialModule()
        {
            // Each construction overwrites Instance, so other code reaches the last instance
            // built.
            Instance = this;
        }

        #endregion

        #region Properties

        internal static InitialModule Instance { get; private set; }

        internal DataContext DataContext { get; private set; }

        public HotSpot CenterBottomHotSpot { get; private set; }

        public HotSpot CenterTopHotSpot { get; private set; }

        public HotSpot CenterCenterHotSpot { get; private set; }

        public HotSpot LeftTopHotSpot { get; private set; }

        #endregion

        #region Methods

        protected override void OnImportsSatisfied()
        {
            base.OnImportsSatisfied();
        }

        public override void Initialize()
        {
            DataContext = new DataContext(Infr);
            CenterBottomHotSpot = new HotSpot() {X = 0.5, Y = 1.0};
            CenterTopHotSpot = new HotSpot() {X = 0.5, Y = 0.0};
            CenterCenterHotSpot = new HotSpot() {X = 0.5, Y = 0.5};
            LeftTopHotSpot = new HotSpot() {X = 0.0, Y = 0.0};

            // The lambda reads the DataContext property when logout begins, so it clears whichever
            // context Initialize last created.
            Infr.LogoutPhaseOfBeginEvent.AddHandler(
                (_, _) => { DataContext.ClearAll(); });
        }

        #endregion
    }
}
