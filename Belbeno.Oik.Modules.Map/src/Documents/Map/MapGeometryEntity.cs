/*
 * Map entity for a shape whose geometry text lives in SharedGeometryData. It reads the fill and
 * highlight fill resources from root attributes and loads no atoms from XML. Its shape atoms are
 * added later by MapItemsReader from the parsed geometry.
 */
using System.Linq.Expressions;
using System.Windows;
using System.Xml.Linq;
using AppBaseNs.Resources;
using Belbeno.Oik.Modules.Map.DataServices;
using Belbeno.Oik.Utils;

namespace Belbeno.Oik.Modules.Map.Documents.Map
{
    public class MapGeometryEntity : MapEntity
    {
        private ResourceDescriptor _highlightShapeFill;
        private ResourceDescriptor _shapeFill;

        /// <inheritdoc />
        public override MapEntityType EntityType => MapEntityType.Geometry;

        /// <summary>
        /// The cast holds because the constructor accepts only SharedGeometryData.
        /// </summary>
        public new SharedGeometryData SharedData => (SharedGeometryData) base.SharedData;

        public ResourceDescriptor ShapeFill
        {
            get => _shapeFill;
            set
            {
                if (Equals(_shapeFill, value)) return;
                _shapeFill = value;
                NotifyOfPropertyChange(nameof(ShapeFill));
            }
        }

        public ResourceDescriptor HighlightShapeFill
        {
            get => _highlightShapeFill;
            set
            {
                if (Equals(_highlightShapeFill, value)) return;
                _highlightShapeFill = value;
                NotifyOfPropertyChange(nameof(HighlightShapeFill));
            }
        }

        public MapGeometryEntity(SharedGeometryData sharedData) : base(sharedData)
        {
            // Default fills are set before loading, so a description without ShapeFill or
            // HighlightShapeFill attributes still gets resources.
            ShapeFill = ResourceDescriptor.Create<ResourceKey>(() => ArKeys.MapShapeFill1);
            HighlightShapeFill = ResourceDescriptor.Create<ResourceKey>(() => ArKeys.MapHighlightShapeFill);
        }

        /// <inheritdoc />
        protected override void LoadRootAttribute(LoadingContext context, XAttribute attr)
        {
            switch (attr.Name.LocalName)
            {
                // Matched attributes return without calling the base, so they go no further down
                // the chain.
                case "ShapeFill":
                    ShapeFill = ResourceDescriptor.Parse(attr.Value);
                    return;

                case "HighlightShapeFill":
                    HighlightShapeFill = ResourceDescriptor.Parse(attr.Value);
                    return;
            }

            base.LoadRootAttribute(context, attr);
        }

        /// <inheritdoc />
        protected override void LoadAtoms(LoadingContext context)
        {
        }
    }
}
