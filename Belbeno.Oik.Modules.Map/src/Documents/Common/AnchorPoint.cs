/*
 * Holds one draggable location handle of an entity proxy, identified by its index in that proxy's
 * anchor list. Assigning a new Location notifies in two steps: LocationChanged carries the old and
 * new values to the UI thread, then a property change notification follows.
 */
using System;
using Belbeno.Oik.Utils;
using Telerik.Windows.Controls.Map;
using Tin.Core;

namespace Belbeno.Oik.Modules.Map.Documents.Common;

/// <summary>
/// Представляет точку привязки.
/// </summary>
internal class AnchorPoint(EntityProxy owner, int index) : ModelBase, INotifyLocationChanged
{
	#region Fields

	private Location? _location;

	#endregion

	#region Public properties

	/// <summary>
	/// Сущность-владелец.
	/// </summary>
	public EntityProxy Owner { get; } = owner;

	/// <summary>
	/// Индекс.
	/// </summary>
	public int Index { get; } = index;

	/// <summary>
	/// Вовлечён в операцию.
	/// </summary>
	public bool IsSelected { get; set; }

	#endregion

	#region Public methods

	/// <inheritdoc/>
	public override int GetHashCode()
	{
		// Only Index feeds the hash, so anchors of different owners with equal indexes share a
		// hash code.
		return Index;
	}

	#endregion

	#region INotifyLocationChanged

	/// <summary>
	/// Позиция.
	/// </summary>
	public Location? Location
	{
		get => _location;
		set
		{
			if (_location == value)
				return;
			// The previous value is captured before assignment so handlers receive both.
			var old = _location;
			_location = value;
			var eventArgs = new LocationChangedEventArgs(old, value);
			OnLocationChanged(eventArgs);
			this.NotifyOfPropertyChange();
		}
	}

	/// <inheritdoc cref="INotifyLocationChanged.LocationChanged"/>
	public event EventHandler<LocationChangedEventArgs>? LocationChanged;

	private void OnLocationChanged(LocationChangedEventArgs eventArgs)
	{
		// Without subscribers no UI-thread dispatch is queued.
		if (LocationChanged == null)
			return;
		UiUtil.OnUIThread(() => LocationChanged?.Invoke(this, eventArgs));
	}

	#endregion
}
