/*
 * Shared editing model for shapes that adds zoom range, z-order and the two fill resources to the
 * base title, tag and document fields. PreConfigure sets defaults silently through the backing
 * fields, and WriteEditableDataVirtual then overwrites them from an existing entity.
 * ProceedResultBegin converts them back onto the resulting MapShapeEntity. The fill choices
 * offered come from the host's resource lists for the ShapeFill and HighlightShapeFill purposes.
 */
using System.Collections.Generic;
using AppBaseNs.Resources;
using Belbeno.Oik.Modules.Map.Documents.Common;
using Belbeno.Oik.Modules.Map.Interfaces;
using Belbeno.Oik.Modules.Map.Model;
using Belbeno.Oik.Utils;
using Telerik.Windows.Controls.Map;

namespace Belbeno.Oik.Modules.Map.Editors
{
    abstract class EditableEntity4Shape : EditableEntityBaseEh, IZScreenData, IShapeGeneralScreenData
    {
        #region Поля

        private int _zoomMin;
        private int _zoomMax;
        private int _zIndex;
        private ResourceDescriptor _shapeFill;
        private ResourceDescriptor _highlightShapeFill;

        #endregion

        #region Свойства

        public new MapShapeEntity SourceEntity
        {
            get { return (MapShapeEntity)base.SourceEntity; }
        }

        /// <summary>
        /// Zoom bounds are held in the host's zoom scale. They are set through ToItemZoomMin and
        /// ToItemZoomMax when loading and converted back by ToItemZoomRange when saving.
        /// </summary>
        public int ZoomMin
        {
            get { return _zoomMin; }
            set { this.SetPropertyValue(ref _zoomMin, value); }
        }

        public int ZoomMax
        {
            get { return _zoomMax; }
            set { this.SetPropertyValue(ref _zoomMax, value); }
        }

        public int ZIndex
        {
            get { return _zIndex; }
            set { this.SetPropertyValue(ref _zIndex, value); }
        }

        public ResourceDescriptor ShapeFill
        {
            get { return _shapeFill; }
            set { this.SetPropertyValue(ref _shapeFill, value); }
        }

        public ResourceDescriptor HighlightShapeFill
        {
            get { return _highlightShapeFill; }
            set { this.SetPropertyValue(ref _highlightShapeFill, value); }
        }

        /// <summary>
        /// Queried from the host on every read, not cached.
        /// </summary>
        public IEnumerable<ResourceDescriptorEx> RegularFillCollection
        {
            get { return HostServices.GetResourceDescriptorCollection(typeof(MapShapeFill), MapResourcePurpose.ShapeFill); }
        }

        public IEnumerable<ResourceDescriptorEx> HighlightFillCollection
        {
            get { return HostServices.GetResourceDescriptorCollection(typeof(MapShapeFill), MapResourcePurpose.HighlightShapeFill); }
        }

        /// <summary>
        /// The host's zoom limits, which PreConfigure uses as the starting zoom range.
        /// </summary>
        public int HostZoomMin
        {
            get { return HostServices.MinZoomLevel; }
        }

        public int HostZoomMax
        {
            get { return HostServices.MaxZoomLevel; }
        }

        #endregion

        #region Методы

        /// <summary>
        /// Writes the backing fields directly so no change notifications fire. A new entity keeps
        /// the full host zoom range and z-index 10 unless a later step replaces them.
        /// </summary>
        protected override void PreConfigure()
        {
            _zoomMin = HostZoomMin;
            _zoomMax = HostZoomMax;
            _zIndex = 10;
        }

        protected override void WriteEditableDataVirtual(MapEntity sample)
        {
            base.WriteEditableDataVirtual(sample);

            WriteEditableDataSpecific((MapShapeEntity)sample);
        }

        private void WriteEditableDataSpecific(MapShapeEntity sample)
        {
            ZoomMin = HostServices.ToItemZoomMin(sample.ZoomRange.Min);
            ZoomMax = HostServices.ToItemZoomMax(sample.ZoomRange.Max);
            ZIndex = sample.ZIndex;
            ShapeFill = sample.PersistentRegularShapeFill;
            HighlightShapeFill = sample.PersistentHighlightShapeFill;
        }

        /// <summary>
        /// Runs after the base has set identity, title, document link and tags, and reads the
        /// backing fields, which hold the same values as the properties.
        /// </summary>
        protected override void ProceedResultBegin(MapEntity baseEntity)
        {
            base.ProceedResultBegin(baseEntity);

            var shapeEntity = (MapShapeEntity)baseEntity;
            shapeEntity.ZoomRange = HostServices.ToItemZoomRange(_zoomMin, _zoomMax);
            shapeEntity.ZIndex = _zIndex;
            shapeEntity.PersistentRegularShapeFill = ShapeFill;
            shapeEntity.PersistentHighlightShapeFill = HighlightShapeFill;
        }

        #endregion

        protected EditableEntity4Shape(IMapDesignerInternal hostServices, MapShapeEntity sourceEntity)
            : base(hostServices, sourceEntity)
        {
        }
    }
}
