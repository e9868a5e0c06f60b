/*
 * Models a placemark whose position comes from two telemetry analog values and which raises change
 * notifications through Caliburn.Micro's PropertyChangedBase. Each setter returns early when the
 * new value equals the old one, so bound views only hear real changes. Both TmAnalog properties
 * must be assigned before SubscribeToTmChanges is called. After that, any property change on
 * either analog recomputes Location from their current Value fields through UpdateLocation.
 */
using System;
using System.Windows.Media;
using Caliburn.Micro;
using Belbeno.Oik.Tm.Interfaces;
using Telerik.Windows.Controls.Map;

namespace Belbeno.Oik.Modules.Map.V2Model
{
    public class MapDynamicPlacemark : PropertyChangedBase
    {
        /// <summary>
        /// Zoom level used when a source gives none. The mappers substitute it for a base zoom of 0
        /// or less.
        /// </summary>
        public const Int32 DefaultBaseZoomLevel = 14;

        private double _baseZoomLevel = DefaultBaseZoomLevel;
        private TmAnalog _tmAnalogLatitude;
        private TmAnalog _tmAnalogLongitude;
        private ZoomRange _zoomRange;
        private Int32 _zIndex;
        /// <summary>
        /// Same color as MapDefs.Colors[2].
        /// </summary>
        private Color _color = Color.FromRgb(0, 93, 93);
        private Location _location;
        private Boolean _isSelected;

        /// <summary>
        /// The constructor fixes Id and Name. Every other property starts at its field initializer
        /// or its type default.
        /// </summary>
        public Guid Id { get; }

        public String Name { get; }

        public TmAnalog TmAnalogLatitude
        {
            get => _tmAnalogLatitude;
            set
            {
                if (_tmAnalogLatitude == value)
                    return;
                _tmAnalogLatitude = value;
                NotifyOfPropertyChange(() => TmAnalogLatitude);
            }
        }

        public TmAnalog TmAnalogLongitude
        {
            get => _tmAnalogLongitude;
            set
            {
                if (_tmAnalogLongitude == value)
                    return;
                _tmAnalogLongitude = value;
                NotifyOfPropertyChange(() => TmAnalogLongitude);
            }
        }

        public ZoomRange ZoomRange
        {
            get => _zoomRange;
            set
            {
                // ZoomRange and Location are compared with Equals, so setting an equal range or
                // location raises no notification.
                if (_zoomRange.Equals(value))
                    return;
                _zoomRange = value;
                NotifyOfPropertyChange(() => ZoomRange);
            }
        }

        public Double BaseZoomLevel
        {
            get => _baseZoomLevel;
            set
            {
                if (_baseZoomLevel == value)
                    return;
                _baseZoomLevel = value;
                NotifyOfPropertyChange(() => BaseZoomLevel);
            }
        }

        public Int32 ZIndex
        {
            get => _zIndex;
            set
            {
                if (_zIndex == value)
                    return;
                _zIndex = value;
                NotifyOfPropertyChange(() => ZIndex);
            }
        }

        public Color Color
        {
            get => _color;
            set
            {
                if (_color.Equals(value))
                    return;
                _color = value;
                NotifyOfPropertyChange(() => Color);
            }
        }

        public Location Location
        {
            get => _location;
            // Private, so Location only changes through UpdateLocation.
            private set
            {
                if (_location.Equals(value))
                    return;
                _location = value;
                NotifyOfPropertyChange(() => Location);
            }
        }

        public Boolean IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                    return;
                _isSelected = value;
                NotifyOfPropertyChange(() => IsSelected);
            }
        }

        public MapDynamicPlacemark(Guid id, String name)
        {
            Id = id;
            Name = name;
        }



        /// <summary>
        /// Subscribes to the analog instances assigned at call time, so a TmAnalog assigned later
        /// is not watched. It throws NullReferenceException if either analog is still null. It does
        /// not compute Location itself, so call UpdateLocation to get the initial position.
        /// </summary>
        public void SubscribeToTmChanges()
        {
            TmAnalogLatitude.PropertyChanged += OnTmChanged;
            TmAnalogLongitude.PropertyChanged += OnTmChanged;
        }

        /// <summary>
        /// Reacts to a change of any property name, not only Value.
        /// </summary>
        private void OnTmChanged(Object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            UpdateLocation();
        }

        public void UpdateLocation()
        {
            // Latitude comes from TmAnalogLatitude.Value and longitude from
            // TmAnalogLongitude.Value. Location stays at its default until this first runs.
            Location = new Location(TmAnalogLatitude.Value, TmAnalogLongitude.Value);
        }
    }
}
