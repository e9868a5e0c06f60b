/*
 * Editing model for a polyline that keeps the entity's vertices in Points, on top of the shape
 * settings. Points are filled either with a default square around the placed location for a new
 * entity, or copied from an existing entity through the WriteEditableDataVirtual chain.
 * CreateResult later builds a fresh MapPolylineEntity, and Points is written into it after the
 * base classes have set their fields.
 */
using System;
using System.Windows;
using Belbeno.Oik.Modules.Map.Documents.Common;
using Belbeno.Oik.Modules.Map.Interfaces;
using Belbeno.Oik.Utils;
using Telerik.Windows.Controls.Map;

namespace Belbeno.Oik.Modules.Map.Editors
{
    class EditableEntity4Polyline : EditableEntity4Shape
    {
        #region Свойства

        public new MapPolylineEntity SourceEntity
        {
            get { return (MapPolylineEntity)base.SourceEntity; }
        }

        public override string EntityName
        {
            get { return "Ломаная линия"; }
        }

        public EditableLocationCollection Points { get; } = new EditableLocationCollection(false);

        #endregion

        #region Методы

        protected override Type LocateEditorInterfaceType()
        {
            return typeof(IEntityEditor4Polyline);
        }

        /// <summary>
        /// Seeds four vertices offset by a 40-pixel step converted to geographic units. For
        /// example, start (10, 20) with an indent 0.5 wide and 0.3 high gives (10, 20), (10, 20.5),
        /// (9.7, 20.5) and (9.7, 20).
        /// </summary>
        protected override void PrepareNewData(EditableEntityBase.CreationContext creationContext)
        {
            Size indent = HostServices.PixelToGeographicSize(40, 40);
            Location initialPoint = creationContext.Location;
            Location westPoint = new(initialPoint.Latitude, initialPoint.Longitude + indent.Width);
            Location northwestPoint = new(initialPoint.Latitude - indent.Height, initialPoint.Longitude + indent.Width);
            Location northPoint = new(initialPoint.Latitude - indent.Height, initialPoint.Longitude);
            LocationCollection points = [initialPoint, westPoint, northwestPoint, northPoint];
            Points.UnsafeSetData(points);
        }

        protected override void WriteEditableDataVirtual(MapEntity sample)
        {
            base.WriteEditableDataVirtual(sample);

            WriteEditableDataSpecific((MapPolylineEntity)sample);
        }

        private void WriteEditableDataSpecific(MapPolylineEntity sample)
        {
            // Builds a new list so the editor does not hold the sample's collection object. A null
            // Points on the sample leaves an empty list.
            var newCollection = new LocationCollection();
            sample.Points?.ForEach(point => newCollection.Add(point));
            Points.UnsafeSetData(newCollection);
        }

        /// <summary>
        /// A null sample is ignored. Otherwise the whole override chain runs and also refills the
        /// base and shape fields, with change notifications left on.
        /// </summary>
        public void WriteEditableData(MapPolylineEntity sample)
        {
            if (sample == null)
                return;

            WriteEditableDataVirtual(sample);
        }

        protected override MapEntity CreateResultCore()
        {
            return new MapPolylineEntity(HostServices.EntityCustomization, null);
        }

        protected override void ProceedResultBegin(MapEntity baseEntity)
        {
            base.ProceedResultBegin(baseEntity);
            ((MapPolylineEntity)baseEntity).Points = Points.GetData();
        }

        #endregion

        public EditableEntity4Polyline(IMapDesignerInternal hostServices, MapPolylineEntity sourceEntity)
            : base(hostServices, sourceEntity)
        {
        }
    }
}
