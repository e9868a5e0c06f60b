/*
 * Root of the map entity editing models. A static factory picks the concrete editor for a
 * MapEntity subtype and configures it, and subclasses turn their edited state back into a new
 * entity through CreateResult.
 */
using System;
using AppBaseNs.DataPresentation;
using Belbeno.Oik.Modules.Map.Documents.Common;
using Belbeno.Oik.Modules.Map.Interfaces;
using Telerik.Windows.Controls.Map;

namespace Belbeno.Oik.Modules.Map.Editors
{
    abstract class EditableEntityBase : EditableModel
    {
        /// <summary>
        /// Passed to Configure. PrepareNewData selects filling defaults for a freshly placed entity
        /// instead of loading from the source, and Location is the anchor point those defaults may
        /// use.
        /// </summary>
        internal class CreationContext
        {
            public bool PrepareNewData;
            public Location Location;
        }

        #region Свойства
        /// <summary>
        /// Host map designer services, used for coordinate and zoom conversion, resource lists and
        /// tag creation.
        /// </summary>
        protected IMapDesignerInternal HostServices { get; private set; }
        #endregion

        #region Методы

        public abstract void Configure(CreationContext creationContext);

        /// <summary>
        /// Cases are tested in order, and MapPolygonEntity converts to MapPolylineEntity, so the
        /// polygon case must stay ahead of the polyline case or polygons would get the polyline
        /// editor. An unmatched type throws NotImplementedException, and creationContext is read by
        /// Configure, so it must not be null.
        /// </summary>
        public static EditableEntityBase Create(IMapDesignerInternal hostServices, MapEntity entity, CreationContext creationContext)
        {
            switch (entity)
            {
                case MapPointEntity pointEntity:
                    {
                        var editable = new EditableEntity4Point(hostServices, pointEntity);
                        editable.Configure(creationContext);
                        return editable;
                    }

                case MapEllipseEntity ellipseEntity:
                    {
                        var editable = new EditableEntity4Ellipse(hostServices, ellipseEntity);
                        editable.Configure(creationContext);
                        return editable;
                    }

                case MapRectangleEntity rectangleEntity:
                    {
                        var editable = new EditableEntity4Rectangle(hostServices, rectangleEntity);
                        editable.Configure(creationContext);
                        return editable;
                    }

                case MapLineEntity lineEntity:
                    {
                        var editable = new EditableEntity4Line(hostServices, lineEntity);
                        editable.Configure(creationContext);
                        return editable;
                    }

                case MapPolygonEntity polygonEntity:
                    {
                        var editable = new EditableEntity4Polygon(hostServices, polygonEntity);
                        editable.Configure(creationContext);
                        return editable;
                    }

                case MapPolylineEntity polylineEntity:
                    {
                        var editable = new EditableEntity4Polyline(hostServices, polylineEntity);
                        editable.Configure(creationContext);
                        return editable;
                    }
            }

            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns a newly built entity rather than updating the source.
        /// </summary>
        public abstract MapEntity CreateResult();

        #endregion

        protected EditableEntityBase(IMapDesignerInternal hostServices)
        {
            HostServices = hostServices;
        }
    }
}
