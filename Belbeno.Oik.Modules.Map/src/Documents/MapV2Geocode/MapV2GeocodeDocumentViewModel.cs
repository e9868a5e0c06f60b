/*
 * View model for a geocoding document. The query text is sent to a geocode service, and the
 * returned results fill a bindable list. Choosing a result asks the owning map document to move to
 * and highlight its centre point. The service and owner come from the chainable SetOwner and
 * SetService calls, so both must be made before RequestGeocode or MoveToGeocodeResult runs. IsBusy
 * stays true for the whole request.
 */
using System;
using System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Map.Interfaces;
using Belbeno.Oik.Modules.Map.V2Model;

namespace Belbeno.Oik.Modules.Map.Documents.MapV2Geocode
{
    /// <summary>
    /// A non-shared MEF part, so each import gets a new instance with its own owner, service and
    /// result list.
    /// </summary>
    [RegularDocument(FactoryId = FactoryIds.MapV2GeocodeDocument, DocumentType = typeof(IMapV2GeocodeDocument),
        FactoryName = "Геододинг карты")]
    [Export(typeof(IMapV2GeocodeDocument))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class MapV2GeocodeDocumentViewModel : Document, IMapV2GeocodeDocument
    {
        private IMapGeocodeService _geocodeService;
        private IMapV2Document _owner;
        private string _QueryText;
        private bool _IsBusy;

        public string QueryText
        {
            get => _QueryText;
            set
            {
                if (string.Equals(_QueryText, value))
                {
                    return;
                }

                _QueryText = value;
                NotifyOfPropertyChange(() => QueryText);
            }
        }

        public bool IsBusy
        {
            get => _IsBusy;
            set
            {
                if (_IsBusy == value)
                {
                    return;
                }

                _IsBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }

        public IObservableCollection<MapGeocodeResult> GeocodeResults { get; } =
            new BindableCollection<MapGeocodeResult>();

        public MapV2GeocodeDocumentViewModel()
        {
            DisplayName = "Геокодинг карты";
        }

        public IMapV2GeocodeDocument SetOwner(IMapV2Document owner)
        {
            _owner = owner;
            return this;
        }

        public IMapV2GeocodeDocument SetService(IMapGeocodeService service)
        {
            _geocodeService = service;
            return this;
        }

        /// <summary>
        /// Old results are cleared before the service is awaited. If the service throws, the owner
        /// shows an error toast and the list stays empty. An empty list then also triggers the
        /// nothing-found toast, so a failure produces two toasts.
        /// </summary>
        public async void RequestGeocode()
        {
            IsBusy = true;

            GeocodeResults.Clear();

            try
            {
                GeocodeResults.AddRange(await _geocodeService.GetGeocodeResults(QueryText));
            }
            catch (Exception e)
            {
                _owner.ShowToastError("Ошибка запроса: " + e.Message);
            }

            if (GeocodeResults.Count == 0)
            {
                _owner.ShowToast("По запросу адреса ничего не найдено");
            }

            IsBusy = false;
        }

        /// <summary>
        /// Only the result's centre coordinates are used. A null result throws a
        /// NullReferenceException.
        /// </summary>
        public void MoveToGeocodeResult(MapGeocodeResult geocodeResult)
        {
            _owner.MoveToAndHighlight(geocodeResult.CenterLatitude, geocodeResult.CenterLongitude);
        }
    }
}
