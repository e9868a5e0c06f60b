/*
 * A label view model for a placemark on the Telerik map. It raises change notifications through
 * Caliburn.Micro's PropertyChangedBase for Placemark, Text and IsSelected, while Location, ZIndex
 * and BaseZoomLevel stay fixed after construction. Instances come only from Create, which decides
 * from the placemark's layer whether a label exists at all.
 */
using System;
using System.ComponentModel;
using Caliburn.Micro;
using Telerik.Windows.Controls.Map;

#nullable enable

namespace Belbeno.Oik.Modules.Map.V2Model;

    public class MapPlacemarkLabel : PropertyChangedBase
    {
        public const int DefaultBaseZoomLevel = 14;
        private MapPlacemark? _placemark;

        public MapPlacemark? Placemark
        {
            get => _placemark;

            set
            {
                // The equality check stops repeated assignments of the same placemark from raising
                // notifications.
                if (Equals(_placemark, value))
                    return;

                _placemark = value;

                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Placemark)));
            }
        }

        public string? Text
        {
            get => _text;

            set
            {
                // An ordinal comparison means a change in letter case alone still counts as a new
                // value and notifies.
                if (string.Equals(_text, value, StringComparison.Ordinal))
                    return;

                _text = value;

                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Text)));
            }
        }

        public Location Location { get; }

        public int ZIndex { get; }

        public double BaseZoomLevel { get; }

        public bool IsSelected
        {
            get => _isSelected;

            set

            {
                if (_isSelected == value)
                    return;

                _isSelected = value;

                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }

        private string? _text;
        private bool _isSelected;

        /// <summary>
        /// Text goes through its setter, so construction raises a Text notification; the integer
        /// zoom level is widened to double.
        /// </summary>
        private MapPlacemarkLabel(string? text, Location location, int zIndex, int baseZoomLevel)
        {
            Text = text;
            Location = location;
            ZIndex = zIndex;
            BaseZoomLevel = baseZoomLevel;
        }

        /// <summary>
        /// Returns null when the placemark has no layer, its layer hides labels, or its name is
        /// empty. Otherwise it anchors the label at the north-east corner of the shape's geographic
        /// bounds and takes the z-order and base zoom from the layer, leaving Placemark unset.
        /// </summary>
        public static MapPlacemarkLabel? Create(MapPlacemark placemark, MapShapeData visualPlacemark)
        {
            if (placemark.Layer == null
                || !placemark.Layer.IsLabelVisible
                || string.IsNullOrEmpty(placemark.Name))
            {
                return null;
            }

            return new MapPlacemarkLabel(
                placemark.Name,
                visualPlacemark.GeoBounds.Northeast,
                placemark.Layer.ZIndex,
                placemark.Layer.LabelBaseZoomLevel);
        }
    }
