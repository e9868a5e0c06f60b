/*
 * A map atom anchored to its owner's location that carries its placement, scaling and colour
 * settings. The constructor sets the defaults: NaN zoom and scale limits, ScaleMethod None, a font
 * size from the virtual DefaultFontSize, center/bottom alignment, and theme stroke and fill.
 * LoadRootAttribute parses the same properties from XML, falling back to those defaults, and
 * passes any other name to MapAtom. LocationChanged is raised through UiUtil.OnUIThread. Each
 * setter notifies only when the value actually changes.
 */
using AppBaseNs.Resources;
using System;
using System.Xml.Linq;
using Telerik.Windows.Controls.Map;
using JetBrains.Annotations;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Map.DataServices;
using System.Windows;
using Belbeno.Oik.Utils;
using Belbeno.Oik.Tm.Interfaces;
using AppBaseNs.IO;
using AppBaseNs.Interfaces;
using System.Diagnostics.CodeAnalysis;
using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;
using System.Windows.Media;

namespace Belbeno.Oik.Modules.Map.Documents.Map
{
    [PublicAPI]
    public abstract class MapPointAtom : MapAtom, INotifyLocationChanged
    {
        private double _baseZoomLevel;
        private double _minScale;
        private double _maxScale;
        private ScaleMethod _scaleMethod;
        private double _fontSize;
        private ResourceDescriptor _stroke;
        private ResourceDescriptor _fill;
        private HorizontalAlignment _horizontalAlignment;
        private VerticalAlignment _verticalAlignment;


        /// <summary>
        /// «Родительский» элемент карты, которому принадлежит данный атом.
        /// </summary>
        public new MapPointEntity Owner => (MapPointEntity) base.Owner;

        /// <summary>
        /// Физическое местоположение на карте.
        /// </summary>
        public Location Location => Owner.Location;

        /// <summary>
        /// NaN means there is no base zoom level, and ZoomLevelToFontSizeConverter then leaves
        /// FontSize unscaled. With a base zoom, the scale is the current zoom divided by this
        /// value.
        /// </summary>
        public double BaseZoomLevel
        {
            get => _baseZoomLevel;
            set
            {
                if (_baseZoomLevel == value)
                    return;
                _baseZoomLevel = value;
                NotifyOfPropertyChange(nameof(BaseZoomLevel));
            }
        }

        /// <summary>
        /// NaN disables the lower clamp on the zoom scale in ZoomLevelToFontSizeConverter.
        /// </summary>
        public double MinScale
        {
            get => _minScale;
            set
            {
                if (_minScale == value)
                    return;
                _minScale = value;
                NotifyOfPropertyChange(nameof(MinScale));
            }
        }

        /// <summary>
        /// NaN disables the upper clamp on the zoom scale in ZoomLevelToFontSizeConverter.
        /// </summary>
        public double MaxScale
        {
            get => _maxScale;
            set
            {
                if (_maxScale == value)
                    return;
                _maxScale = value;
                NotifyOfPropertyChange(nameof(MaxScale));
            }
        }

        /// <summary>
        /// ZoomLevelToFontSizeConverter scales the font only when this is FontSize. Text atoms set
        /// that value, while markers and widgets use ElementTransform.
        /// </summary>
        public ScaleMethod ScaleMethod
        {
            get => _scaleMethod;
            set
            {
                if (_scaleMethod == value)
                    return;
                _scaleMethod = value;
                NotifyOfPropertyChange(nameof(ScaleMethod));
            }
        }

        public double FontSize
        {
            get => _fontSize;
            set
            {
                if (_fontSize == value)
                    return;
                _fontSize = value;
                NotifyOfPropertyChange(nameof(FontSize));
            }
        }

        public ResourceDescriptor Stroke
        {
            get => _stroke;
            set
            {
                if (Equals(_stroke, value))
                    return;
                _stroke = value;
                NotifyOfPropertyChange(nameof(Stroke));
            }
        }

        public ResourceDescriptor Fill
        {
            get => _fill;
            set
            {
                if (Equals(_fill, value))
                    return;
                _fill = value;
                NotifyOfPropertyChange(nameof(Fill));
            }
        }

        /// <summary>
        /// This is read both in the constructor and as the fallback for a FontSize attribute.
        /// Subclasses override it, for example 32 for markers.
        /// </summary>
        public virtual double DefaultFontSize => 16.0;

        public HorizontalAlignment HorizontalAlignment
        {
            get => _horizontalAlignment;
            set
            {
                if (_horizontalAlignment == value)
                    return;
                _horizontalAlignment = value;
                NotifyOfPropertyChange(nameof(HorizontalAlignment));
            }
        }

        public VerticalAlignment VerticalAlignment
        {
            get => _verticalAlignment;
            set
            {
                if (_verticalAlignment == value)
                    return;
                _verticalAlignment = value;
                NotifyOfPropertyChange(nameof(VerticalAlignment));
            }
        }


        /// <summary>
        /// The virtual DefaultFontSize is called before any derived constructor body runs, so
        /// overrides must not depend on derived fields. Derived classes may replace Stroke, Fill
        /// and ScaleMethod after this constructor returns, as the tag atom does.
        /// </summary>
        [SuppressMessage("ReSharper", "ExplicitCallerInfoArgument")]
        protected MapPointAtom(MapPointEntity owner)
            : base(owner)
        {
            BaseZoomLevel = Double.NaN;
            MinScale = Double.NaN;
            MaxScale = Double.NaN;
            ScaleMethod = ScaleMethod.None;
            FontSize = DefaultFontSize;
            HorizontalAlignment = HorizontalAlignment.Center;
            VerticalAlignment = VerticalAlignment.Bottom;
            Stroke = ResourceDescriptor.Create(() => ArKeys.MapStrokeBrushDark1);
            Fill = ResourceDescriptor.CreateFromBrushes(() => Brushes.Transparent);
        }


        public event EventHandler<LocationChangedEventArgs> LocationChanged;

        /// <summary>
        /// The early null check avoids scheduling work on the UI thread when no handler is
        /// attached. The lambda checks again with ?., because handlers can detach before it runs.
        /// </summary>
        internal void OnLocationChanged([NotNull] LocationChangedEventArgs eventArgs)
        {
            if (LocationChanged == null)
                return;
            UiUtil.OnUIThread(new Action(() => LocationChanged?.Invoke(this, eventArgs)));
        }


        /// <summary>
        /// Each handled name returns true. Any other name falls through to MapAtom, which accepts
        /// it.
        /// </summary>
        protected override bool LoadRootAttribute(LoadingContext context, XAttribute attr)
        {
            switch (attr.Name.LocalName)
            {
                case nameof(BaseZoomLevel):
                    // NaN is passed as the parse default, so a BaseZoomLevel or scale limit that
                    // falls back stays unset and disables scaling or clamping.
                    BaseZoomLevel = attr.Value.ParseDoubleEx(double.NaN);
                    return true;
                case nameof(MinScale):
                    MinScale = attr.Value.ParseDoubleEx(double.NaN);
                    return true;
                case nameof(MaxScale):
                    MaxScale = attr.Value.ParseDoubleEx(double.NaN);
                    return true;
                case nameof(HorizontalAlignment):
                    // The alignment and scale-method fallbacks match the constructor defaults.
                    HorizontalAlignment = attr.Value.Parse(HorizontalAlignment.Center);
                    return true;
                case nameof(VerticalAlignment):
                    VerticalAlignment = attr.Value.Parse(VerticalAlignment.Bottom);
                    return true;
                case nameof(ScaleMethod):
                    ScaleMethod = attr.Value.Parse(ScaleMethod.None);
                    return true;
                case nameof(FontSize):
                    // The fallback is the type's own default, for example 32 for a marker or 16
                    // for a text atom.
                    FontSize = attr.Value.ParseDoubleEx(defValue: DefaultFontSize);
                    return true;
                case nameof(Stroke):
                    // A parsed descriptor replaces the constructor's default, including the tag
                    // atom's TLM-dependent fill.
                    Stroke = ResourceDescriptor.Parse(attr.Value);
                    return true;
                case nameof(Fill):
                    Fill = ResourceDescriptor.Parse(attr.Value);
                    return true;
            }

            return base.LoadRootAttribute(context, attr);
        }
    }
}
