/*
 * Polygon editing model that reuses the polyline editor's point list, shape fields and tag
 * handling. It changes only which editor interface is located and which entity type the result is
 * built as.
 */
using System;
using Belbeno.Oik.Modules.Map.Documents.Common;
using Belbeno.Oik.Modules.Map.Interfaces;
using Telerik.Windows.Controls.Map;

namespace Belbeno.Oik.Modules.Map.Editors
{
    class EditableEntity4Polygon : EditableEntity4Polyline
    {
        #region Свойства

        /// <summary>
        /// The cast holds because the constructor accepts only a MapPolygonEntity as the source.
        /// </summary>
        public new MapPolygonEntity SourceEntity
        {
            get { return (MapPolygonEntity)base.SourceEntity; }
        }

        public override string EntityName
        {
            get { return "Многоугольник"; }
        }

        #endregion

        #region Методы

        protected override Type LocateEditorInterfaceType()
        {
            return typeof(IEntityEditor4Polygon);
        }

        protected override MapEntity CreateResultCore()
        {
            return new MapPolygonEntity(HostServices.EntityCustomization, null);
        }

        #endregion

        public EditableEntity4Polygon(IMapDesignerInternal hostServices, MapPolygonEntity sourceEntity)
            : base(hostServices, sourceEntity)
        {
        }
    }
}
