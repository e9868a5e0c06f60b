/*
 * Inner screen that shows an EditableLocation through LocationScreenView. The location can be
 * given to the constructor or set later with Configure.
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
    internal class LocationScreen : InnerScreen
    {
        public EditableLocation Location { get; private set; }
        /// <summary>
        /// Reads through Location, so it throws NullReferenceException when no location has been
        /// supplied.
        /// </summary>
        public bool IsNullInputAllowed => Location.IsNullInputAllowed;
        public LocationScreen(EditableLocation location = null)
        {
            OverrideViewType(typeof(LocationScreenView));
            Location = location;
        }

        public void Configure(EditableLocation location)
        {
            Location = location;
        }
    }
}
