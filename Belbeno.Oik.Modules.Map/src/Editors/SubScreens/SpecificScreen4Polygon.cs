/*
 * Reuses the polyline point editor for polygons, exposing Data typed as EditableEntity4Polygon
 * over the same stored value.
 */
namespace Belbeno.Oik.Modules.Map.Editors.SubScreens
{
    internal class SpecificScreen4Polygon : SpecificScreen4Polyline
    {
        public new EditableEntity4Polygon Data
        {
            get => (EditableEntity4Polygon)base.Data;
            set => base.Data = value;
        }
    }
}
