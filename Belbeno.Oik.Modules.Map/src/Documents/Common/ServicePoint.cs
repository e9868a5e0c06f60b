/*
 * Holds a map location that reports changes twice: a LocationChanged event carrying old and new
 * values, raised on the UI thread, and the base class's property-change notification. Assigning an
 * equal location does nothing.
 */
using System;
using Belbeno.Oik.Utils;
using Tin.Core;
using Telerik.Windows.Controls.Map;

namespace Belbeno.Oik.Modules.Map.Documents.Common {
	internal class ServicePoint : ModelBase, INotifyLocationChanged {
		private Location _location;

		public Location Location {
			get {
				return _location;
			}
			set {
				if (_location == value) {
					return;
				}
				var oldLocation = _location;
				_location = value;
				var eventArgs = new LocationChangedEventArgs(oldLocation, value);
				OnLocationChanged(eventArgs);
				NotifyOfPropertyChange();
			}
		}

		public event EventHandler<LocationChangedEventArgs> LocationChanged;

		private void OnLocationChanged(LocationChangedEventArgs eventArgs) {
			if (LocationChanged == null) {
				return;
			}
			// The event is read again inside the callback because handlers may detach before the
			// UI thread runs it.
			UiUtil.OnUIThread(() => LocationChanged?.Invoke(this, eventArgs));
		}
	}
}
