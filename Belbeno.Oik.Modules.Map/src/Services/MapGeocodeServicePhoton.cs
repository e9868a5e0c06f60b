/*
 * Turns free-text queries and coordinates into geocoding results by calling an HTTP service whose
 * URL templates come from map settings. It parses the GeoJSON FeatureCollection reply and maps its
 * features to MapGeocodeResult. Prepare must run before either lookup: until then both templates
 * are empty. Both lookups log any failure and rethrow it to the caller.
 */
namespace Belbeno.Oik.Modules.Map.Services
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System;
    using System.Linq;
    using System.Net.Http;
    using System.Threading.Tasks;
    using GeoJSON.Net.Feature;
    using Newtonsoft.Json;
    using Serilog;
    using Telerik.Windows.Controls.Map;
    using Interfaces;
    using Util;
    using V2Model;

    // https://photon.komoot.io/
    [Export(typeof(IMapGeocodeService))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class MapGeocodeServicePhoton : IMapGeocodeService
    {
        /// <summary>
        /// Used twice: substituted into the {limit} placeholder and applied again with Take, so at
        /// most ten results come back even if the service ignores the limit.
        /// </summary>
        private const int ResultsLimit = 10;

        private IMapV2Document _owner;

        private string _geocodeUrlFormat = string.Empty;
        private string _reverseGeocodeUrlFormat = string.Empty;

        /// <summary>
        /// A reply slower than five seconds throws, and the lookups log that exception and rethrow
        /// it like any other failure.
        /// </summary>
        private readonly HttpClient _httpClient = new HttpClient {Timeout = TimeSpan.FromSeconds(5)};

        [ImportingConstructor]
        public MapGeocodeServicePhoton()
        {
        }

        public void SetOwner(IMapV2Document owner)
        {
            this._owner = owner;
        }

        public void Prepare(MapSettings mapSettings, MapInfo mapInfo)
        {
            // Fills everything but {query}, which is left in place for GetGeocodeResults to
            // substitute on each search.
            this._geocodeUrlFormat = mapSettings.GeocodeUrlFormat
                                                .Replace("{lat}", mapInfo.CenterLatitude.ToCoordString())
                                                .Replace("{lon}", mapInfo.CenterLongitude.ToCoordString())
                                                .Replace("{limit}", ResultsLimit.ToString());

            // Stored unfilled, because {lat} and {lon} differ on every reverse lookup.
            this._reverseGeocodeUrlFormat = mapSettings.ReverseGeocodeUrlFormat;
        }

        public async Task<List<MapGeocodeResult>> GetGeocodeResults(string queryText)
        {
            // Escaping keeps reserved characters from breaking the URL: a query of "a b" is sent
            // as "a%20b".
            var url = new Uri(this._geocodeUrlFormat.SetScheme().Replace("{query}", Uri.EscapeDataString(queryText)));

            Log.Debug("Геокодинг {Url}", url);

            try
            {
                var response = await this._httpClient.GetStringAsync(url);

                FeatureCollection collection = JsonConvert.DeserializeObject<FeatureCollection>(response);
                
                return collection.Features
                                 .Take(ResultsLimit)
                                 .Select(MapGeocodeResult.CreateFromFeature)
                                 .ToList();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Ошибка запроса геокодинга");
                throw;
            }
        }

        public async Task<MapGeocodeResult> GetReverseGeocodeResult(double latitude, double longitude)
        {
            var url = new Uri(this._reverseGeocodeUrlFormat.SetScheme()
                                  .Replace("{lat}", latitude.ToCoordString())
                                  .Replace("{lon}", longitude.ToCoordString()));

            Log.Debug("Обратный геокодинг {Url}", url);

            try
            {
                var response = await this._httpClient.GetStringAsync(url);

                FeatureCollection collection = JsonConvert.DeserializeObject<FeatureCollection>(response);

                // With an empty feature list, ElementAt(0) throws, so the caller gets that
                // exception after it is logged.
                return MapGeocodeResult.CreateFromFeature(collection.Features.ElementAt(0));
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Ошибка запроса обратного геокодинга");
                throw;
            }
        }
    }
}
