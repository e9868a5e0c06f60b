/*
 * A polyline map shape whose vertices live in a PolylineData object created by the base
 * constructor. The vertex list is stored in a single "Points" root XML attribute. Anchor
 * assignment is disabled because the base version would move the shape by its Location.
 */
using System.Xml;
using System.Xml.Linq;
using AppBaseNs.IO;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.Map.DataServices;
using Belbeno.Oik.Modules.Map.Misc;
using Belbeno.Oik.Utils;
using Telerik.Windows.Controls.Map;

namespace Belbeno.Oik.Modules.Map.Documents.Common;

public class MapPolylineEntity : MapShapeEntity
    {
    public override MapEntityType EntityType => MapEntityType.Polyline;
    public new PolylineData ShapeData => (PolylineData)base.ShapeData;
    public override bool IsModelForWrapper => false;

    /// <summary>
    /// Replaces the whole vertex collection of the shape data. It does not edit the existing one.
    /// </summary>
    public LocationCollection Points
        {
        get => ShapeData.Points;
        set => ShapeData.Points = value;
        }

    public override string GetTypeInfo()
        {
            return "Ломаная линия";
        }

    protected override MapShapeData CreateShapeData()
        {
        return new PolylineData();
        }

    public MapPolylineEntity(ICustomization customization, SharedShapeData sharedData = null) : base(customization, sharedData)
    {
    }

    public override bool CanAssignAnchorCoordinates()
    {
        // This is reported as false, although the base class can still get anchor coordinates from
        // the northwest corner of the bounds.
        return false;
    }

    #region Phased loading
    protected override void LoadRootAttribute(LoadingContext context, XAttribute attr)
    {
        // Only "Points" is handled here. The base class receives all other attributes.
        if (attr.Name.LocalName == "Points")
            Points = MapUtil.TryParseLocationCollection(attr.Value);
        else
            base.LoadRootAttribute(context, attr);
    }

    protected override void SerializeToStage2XmlRootAttributes(XmlWriter writer)
    {
        base.SerializeToStage2XmlRootAttributes(writer);
        writer.WriteAttributeStringIf("Points", MapUtil.SerializeLocationCollection(Points));
    }

    #endregion
}
