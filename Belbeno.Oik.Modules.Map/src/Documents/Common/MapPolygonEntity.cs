/*
 * A closed polygon map shape. It reuses everything from the polyline: loading and saving of
 * Points, and the refusal to assign anchor coordinates. Only the type, label and created
 * PolygonData differ.
 */
using System.Windows;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.Map.DataServices;
using Belbeno.Oik.Modules.Map.Misc;
using Telerik.Windows.Controls.Map;

namespace Belbeno.Oik.Modules.Map.Documents.Common;

public class MapPolygonEntity : MapPolylineEntity
{
    public override MapEntityType EntityType => MapEntityType.Polygon;
    public new PolygonData ShapeData => (PolygonData)base.ShapeData;
    public override bool IsModelForWrapper => false;

    public override string GetTypeInfo()
        {
            return "Многоугольник";
        }

    protected override MapShapeData CreateShapeData()
        {
        return new PolygonData();
        }

    public MapPolygonEntity(ICustomization customization, SharedShapeData sharedData = null) : base(customization, sharedData)
    {
    }
}
