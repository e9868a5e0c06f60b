/*
 * Describes a map layer: identity, ordering, visibility, zoom limits, label settings, z-order and
 * colors. Each of these is a property that raises PropertyChanged only when its value actually
 * changes, while the layer's placemarks live in a plain list. New layers come from the constructor
 * or from Create, which swaps an empty name for the default layer. MapLayerMapperExtensions fills
 * the remaining properties from a stored DTO.
 */
#region

using System;
using System.Collections.Generic;
using System.Windows.Media;
using Caliburn.Micro;

#endregion

namespace Belbeno.Oik.Modules.Map.V2Model
{
    public class MapLayer : PropertyChangedBase
    {
        private Guid _id;
        private String _name;
        private Int32 _orderIx;
        /// <summary>
        /// Layers start visible. Every other field starts at its type default.
        /// </summary>
        private Boolean _isVisible = true;
        private Int32 _minZoomLevel;
        private Boolean _isLabelVisible;
        private Int32 _labelBaseZoomLevel;
        private Int32 _labelMinZoomLevel;
        private Int32 _zIndex;
        /// <summary>
        /// Until assigned, both colors are default(Color), with every channel including alpha at
        /// zero, so an unassigned layer color is fully transparent.
        /// </summary>
        private Color _color;
        private Color _hoverColor;

        #region Properties

        /// <summary>
        /// A plain List, so adding or removing placemarks raises no change notification and views
        /// bound to the layer are not told.
        /// </summary>
        public List<MapPlacemark> Placemarks { get; } = new List<MapPlacemark>();

        public Guid Id
        {
            get => _id;
            set
            {
                if (_id == value)
                    return;
                _id = value;
                NotifyOfPropertyChange(() => Id);
            }
        }

        public String Name
        {
            get => _name;
            set
            {
                // Ordinal comparison, so names that differ only in case count as different and do
                // raise a notification.
                if (String.Equals(_name, value, StringComparison.Ordinal))
                    return;
                _name = value;
                NotifyOfPropertyChange(() => Name);
            }
        }

        public Int32 OrderIx
        {
            get => _orderIx;
            set
            {
                if (_orderIx == value)
                    return;
                _orderIx = value;
                NotifyOfPropertyChange(() => OrderIx);
            }
        }

        public Boolean IsVisible
        {
            get => _isVisible;
            set
            {
                if (_isVisible == value)
                    return;
                _isVisible = value;
                NotifyOfPropertyChange(() => IsVisible);
            }
        }

        public Int32 MinZoomLevel
        {
            get => _minZoomLevel;
            set
            {
                if (_minZoomLevel == value)
                    return;
                _minZoomLevel = value;
                NotifyOfPropertyChange(() => MinZoomLevel);
            }
        }

        public Boolean IsLabelVisible
        {
            get => _isLabelVisible;
            set
            {
                if (_isLabelVisible == value)
                    return;
                _isLabelVisible = value;
                NotifyOfPropertyChange(() => IsLabelVisible);
            }
        }

        /// <summary>
        /// The mapper fills LabelBaseZoomLevel with MapDynamicPlacemark.DefaultBaseZoomLevel (14)
        /// when the stored value is 0 or less. A layer built with the constructor keeps 0.
        /// </summary>
        public Int32 LabelBaseZoomLevel
        {
            get => _labelBaseZoomLevel;
            set
            {
                if (_labelBaseZoomLevel == value)
                    return;
                _labelBaseZoomLevel = value;
                NotifyOfPropertyChange(() => LabelBaseZoomLevel);
            }
        }

        public Int32 LabelMinZoomLevel
        {
            get => _labelMinZoomLevel;
            set
            {
                if (_labelMinZoomLevel == value)
                    return;
                _labelMinZoomLevel = value;
                NotifyOfPropertyChange(() => LabelMinZoomLevel);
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
                // Color and HoverColor compare with Color.Equals, which includes alpha, so
                // changing only the transparency still notifies.
                if (_color.Equals(value))
                    return;
                _color = value;
                NotifyOfPropertyChange(() => Color);
            }
        }

        public Color HoverColor
        {
            get => _hoverColor;
            set
            {
                if (_hoverColor.Equals(value))
                    return;
                _hoverColor = value;
                NotifyOfPropertyChange(() => HoverColor);
            }
        }

        #endregion

        /// <summary>
        /// The orderIx argument is stored in OrderIx.
        /// </summary>
        public MapLayer(Guid? id, String name, Int32 orderIx = 0)
        {
            // These assignments go through the properties, so each raises PropertyChanged, though
            // nothing can be subscribed yet. A null id gets a fresh Guid.
            Id = id ?? Guid.NewGuid();
            Name = name;
            OrderIx = orderIx;
        }

        /// <summary>
        /// A null or empty name gives the default layer "По умолчанию"; the -1 order it passes
        /// sorts it after the other layers in the default OrderIx-descending order.
        /// </summary>
        public static MapLayer Create(String name)
        {
            if (String.IsNullOrEmpty(name))
                return new MapLayer(null, "По умолчанию", orderIx: -1);

            // Any other name gets OrderIx 0.
            return new MapLayer(null, name);
        }
    }
}
