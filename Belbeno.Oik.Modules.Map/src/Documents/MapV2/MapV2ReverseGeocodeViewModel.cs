/*
 * Shows one reverse-geocoding result in an overlay dialog that closes on an outside click. The
 * owner, a custom header and the result are set through chained calls that each return this. The
 * owner must be set before the address is copied, because the copy shows a toast through it.
 */
using System.ComponentModel.Composition;
using System.Windows;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Belbeno.Oik.Modules.Map.Interfaces;
using Belbeno.Oik.Modules.Map.V2Model;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.Map.Documents.MapV2
{
	[Export(typeof(IMapV2ReverseGeocode))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public sealed class MapV2ReverseGeocodeViewModel : Document, IMapV2ReverseGeocode
	{
		private IMapV2Document _owner;

		public override DialogOptions GetDialogOptions()
		{
			return new DialogOptions(DialogHeaderType.Overlay)
			{
				CloseWhenClickOutside = true
			};
		}

		private MapGeocodeResult geocodeResult;
		public MapGeocodeResult GeocodeResult
		{
			get => geocodeResult;
			private set
			{
				if (Equals(geocodeResult, value))
					return;

				geocodeResult = value;
				OnPropertyChanged(nameof(GeocodeResult));
			}
		}

		[ImportingConstructor]
		public MapV2ReverseGeocodeViewModel()
		{
			DisplayName = "Поиск адреса на карте";
		}

		public IMapV2ReverseGeocode SetOwner(IMapV2Document owner)
		{
			_owner = owner;
			return this;
		}

		public IMapV2ReverseGeocode SetCustomHeader(string customHeader)
		{
			// Only null falls back to the default title. An empty string is kept as it is.
			DisplayName = customHeader ?? "Поиск адреса на карте";
			return this;
		}

		public IMapV2ReverseGeocode SetInput(MapGeocodeResult geocodeResult)
		{
			GeocodeResult = geocodeResult;
			return this;
		}

		public void CopyAddressToClipboard()
		{
			// GeocodeResult must be set through SetInput before this call, because its Address is
			// read directly.
			Clipboard.SetText(GeocodeResult.Address);
			_owner.ShowToast($"Адрес \"{GeocodeResult.Address}\" скопирован в буфер обмена");
		}
	}
}
