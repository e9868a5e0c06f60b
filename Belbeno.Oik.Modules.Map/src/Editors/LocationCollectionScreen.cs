/*
 * Inner screen that shows an EditableLocationCollection through LocationCollectionScreenView.
 * Points stays null until Configure is called.
 */
using AppBaseNs.Ui.Editors;
using AppBaseNs.UiServices;
using Belbeno.Oik.Modules.Map.Interfaces;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Utils;
using Serilog;
using Telerik.Windows.Controls.Map;

namespace Belbeno.Oik.Modules.Map.Editors
{
    internal class LocationCollectionScreen : InnerScreen
    {
        public EditableLocationCollection Points { get; private set; }

        /// <summary>
        /// Reads through Points, so it throws NullReferenceException if read before Configure.
        /// </summary>
        public bool IsNullInputAllowed => Points.IsNullInputAllowed;
        public LocationCollectionScreen()
        {
            OverrideViewType(typeof(LocationCollectionScreenView));
        }

        public void Configure(EditableLocationCollection points)
        {
            Points = points;
        }
    }
}
