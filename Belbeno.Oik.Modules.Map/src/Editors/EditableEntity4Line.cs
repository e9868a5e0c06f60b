/*
 * Edits a map line entity as two editable endpoint locations, built on the shape editor base. A
 * new line is seeded from the creation location. Its second point is offset by a 40 by 40 pixel
 * size converted to geographic units. Existing entity data is copied into the points, and when a
 * result entity is built, the points are written back after the base processing.
 */
using System.Windows;
using Belbeno.Oik.Modules.Map.Documents.Common;
using Belbeno.Oik.Modules.Map.Interfaces;
using Telerik.Windows.Controls.Map;

namespace Belbeno.Oik.Modules.Map.Editors
{
    internal class EditableEntity4Line :EditableEntity4Shape
    {
        /// <summary>
        /// Hides the base property with a cast, which throws if the base holds an entity that is
        /// not a MapLineEntity.
        /// </summary>
        public new MapLineEntity SourceEntity => (MapLineEntity) base.SourceEntity;

        public override string EntityName => "Линия";

        protected override System.Type LocateEditorInterfaceType()
        {
            return typeof(IEntityEditor4Line);
        }

        public EditableLocation Point1 { get; } = new(false);

        public EditableLocation Point2 { get; } = new(false);

        public EditableEntity4Line(IMapDesignerInternal hostServices, MapLineEntity sourceEntity)
            :base(hostServices, sourceEntity)
        {

        }
        protected override void PrepareNewData(CreationContext creationContext)
        {
            Size size = HostServices.PixelToGeographicSize(40, 40);
            Location loc1 = creationContext.Location;
            // Subtracting the height lowers the latitude and adding the width raises the
            // longitude, so point 2 lies south-east of the creation point.
            Location loc2 = new(loc1.Latitude - size.Height, loc1.Longitude + size.Width);
            Point1.UnsafeSetData(loc1);
            Point2.UnsafeSetData(loc2);
        }

        protected override void WriteEditableDataVirtual(MapEntity sample)
        {
            base.WriteEditableDataVirtual(sample);
            // The base call runs first so the shared shape data is copied before the endpoints.
            WriteEditableDataSpecific((MapLineEntity)sample);
        }

        private void WriteEditableDataSpecific(MapLineEntity sample)
        {
            Point1.UnsafeSetData(sample.Point1);
            Point2.UnsafeSetData(sample.Point2);
        }

        public void WriteEditableData(MapLineEntity? sample)
        {
            // A null sample is ignored, so the current endpoints stay unchanged.
            if (sample is null) return;
            WriteEditableDataVirtual(sample);
        }

        protected override MapEntity CreateResultCore()
        {
            // The endpoints are not set here; ProceedResultBegin fills them in later.
            return new MapLineEntity(HostServices.EntityCustomization, null);
        }

        protected override void ProceedResultBegin(MapEntity baseEntity)
        {
            base.ProceedResultBegin(baseEntity);

            MapLineEntity resEntity = (MapLineEntity)baseEntity;
            resEntity.Point1 = Point1.GetData();
            resEntity.Point2 = Point2.GetData();
        }

    }
}
