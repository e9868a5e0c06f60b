/*
 * Renders a routed page that loads one map by id and shows it in a Telerik map with a tile layer,
 * one marker and one bubble. OnParametersSetAsync fetches the map and builds the marker and bubble
 * lists from its center, and BuildRenderTree reads that state on each render. The tree is nested
 * through delegates: the map gets BuildLayers, which passes on BuildLayerList, whose bubble layer
 * gets BuildBubbleSettings.
 */
using Belbeno.Oik.Web.ClientX.Components;
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Models.Maps;
using Belbeno.Oik.Web.ClientX.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Telerik.Blazor;
using Telerik.Blazor.Components;

namespace Belbeno.Oik.Web.ClientX.Pages.Maps
{
    /// <inheritdoc />
    [Authorize]
    [Route("/maps/{id:int}")]
    public class MapPage : OikPage
    {
        [Inject] private IOikHttpApi Api { get; set; }

        /// <summary>
        /// Id карты
        /// </summary>
        [Parameter]
        public int Id { get; set; }

        #region Standard properties

        /// <summary>
        /// Filled once a map is found and passed as the marker layer's data; each entry's position
        /// is read from its LatLng property.
        /// </summary>
        private List<MarkerModel> _markers;
        private List<BubbleModel> _bubbles;
        /// <summary>
        /// Map returned for Id; null before loading finishes or when none exists, which
        /// BuildRenderTree shows as a message.
        /// </summary>
        private MapEntity _map;

        // Map default tile url and available "subdomains"
        // Replace with your own tile service provider url and subdomains (if available)
        string UrlTemplate { get; set; } = "https://#= subdomain #.tile.openstreetmap.org/#= zoom #/#= x #/#= y #.png";
        string[] Subdomains { get; set; } = ["a", "b", "c"];

        /// <summary>
        /// Map center as a two-element array, latitude first, or null while _map is unset.
        /// </summary>
        private double[] Center
        {
            get
            {
                if (_map != null)
                {
                    return [_map.CenterLatitude, _map.CenterLongitude];
                }
                return null;
            }
        }

        #endregion

        /// <inheritdoc />
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Checked before any map state, so when the feature is off only the error message
            // appears, even if a map has loaded.
            if (Belbeno.Oik.Web.Shared.Feature.Maps.IsDisabled)
            {
                builder.OpenComponent<CenteredErrorMessage>(0);
                builder.AddAttribute(1, "ChildContent",
                    (RenderFragment)(content => content.AddMarkupContent(2, "Карты пока не поддерживаются")));
                builder.CloseComponent();
                return;
            }

            // Removes any max-width limit from images inside map layers so tiles are drawn at full
            // size.
            builder.AddMarkupContent(3, "<style>\r\n    .k-layer img{\r\n        max-width: none;\r\n    }\r\n</style>");

            // Also reached on the first render, before GetMap returns, so the not-found text can
            // show briefly while loading.
            if (_map == null)
            {
                builder.AddMarkupContent(4, "<div>Карта не найдена</div>");
                return;
            }

            builder.OpenComponent<TelerikMap>(5);
            // Each zoom value is cast to double? before boxing so it reaches the map as that type,
            // not as the model's own.
            builder.AddComponentParameter(6, "Zoom", (double?)_map.Zoom);
            builder.AddComponentParameter(7, "MinZoom", (double?)_map.ZoomMin);
            builder.AddComponentParameter(8, "MaxZoom", (double?)_map.ZoomMax);
            builder.AddComponentParameter(9, "Center", Center);
            builder.AddComponentParameter(10, "Width", "100%");
            builder.AddComponentParameter(11, "Height", "100%");
            builder.AddAttribute(12, "ChildContent", (RenderFragment)BuildLayers);
            builder.CloseComponent();
        }


        private void BuildLayers(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MapLayers>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)BuildLayerList);
            builder.CloseComponent();
        }


        /// <summary>
        /// Layers are declared in this order: tile, marker, then bubble.
        /// </summary>
        private void BuildLayerList(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MapLayer>(11);
            builder.AddComponentParameter(12, "Type", (MapLayersType?)MapLayersType.Tile);
            builder.AddComponentParameter(13, "UrlTemplate", UrlTemplate);
            builder.AddComponentParameter(14, "Subdomains", Subdomains);
            builder.CloseComponent();

            builder.OpenComponent<MapLayer>(0);
            builder.AddComponentParameter(1, "Type", (MapLayersType?)MapLayersType.Marker);
            builder.AddComponentParameter(2, "Data", _markers);
            // LocationField and TitleField are property names looked up on each MarkerModel, so
            // renaming those properties means changing these strings.
            builder.AddComponentParameter(3, "LocationField", "LatLng");
            builder.AddComponentParameter(4, "TitleField", "Title");
            builder.CloseComponent();

            builder.OpenComponent<MapLayer>(5);
            builder.AddComponentParameter(6, "Type", (MapLayersType?)MapLayersType.Bubble);
            builder.AddComponentParameter(7, "Data", _bubbles);
            builder.AddComponentParameter(8, "LocationField", "LatLng");
            // ValueField names the BubbleModel property read as each bubble's value; here one
            // bubble of value 200 sits at the center.
            builder.AddComponentParameter(9, "ValueField", "Value");
            builder.AddAttribute(10, "ChildContent", (RenderFragment)BuildBubbleSettings);
            builder.CloseComponent();
        }


        private static void BuildBubbleSettings(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MapLayerBubbleSettings>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(settings =>
            {
                settings.OpenComponent<MapLayerBubbleSettingsStyle>(0);
                settings.AddAttribute(1, "ChildContent", (RenderFragment)(style =>
                {
                    style.OpenComponent<MapLayerBubbleSettingsStyleFill>(0);
                    style.AddComponentParameter(1, "Color", "#c1be0d");
                    style.CloseComponent();
                    style.OpenComponent<MapLayerBubbleSettingsStyleStroke>(2);
                    style.AddComponentParameter(3, "Color", "#a1bf0d");
                    style.CloseComponent();
                }));
                settings.CloseComponent();
            }));
            builder.CloseComponent();
        }


        /// <inheritdoc />
        protected override async Task OnParametersSetAsync()
        {
            // Runs on every parameter change, so the map is fetched anew whenever Id changes.
            SetTitleAndIcon("Карта", PageIcon.Globe);

            try
            {
                _map = await Api.GetMap(Id);

                // The lists are left as they were; BuildRenderTree shows the not-found text
                // because _map is null.
                if (_map == null)
                {
                    return;
                }

                //for markers -->
                _markers =
                [
                    new MarkerModel
                    {
                        Title = "Test Title", LatLng = [_map.CenterLatitude, _map.CenterLongitude]
                    }
                ];

                _bubbles =
                [
                    new BubbleModel
                    {
                        LatLng = [_map.CenterLatitude, _map.CenterLongitude],
                        Value = 200
                    }
                ];
                //for markers <--
            }
            catch (Exception)
            {
                // Any API failure becomes a toast; _map keeps its previous value, null on first
                // load, so the page then shows the not-found text.
                ShowToastError("Ошибка зугрузки карты");
            }
        }
    }
}
