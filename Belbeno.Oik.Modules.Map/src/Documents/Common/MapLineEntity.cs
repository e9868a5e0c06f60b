/*
 * A straight map line defined by two endpoints held in a LineData object, which the base
 * constructor creates through CreateShapeData. Point1 and Point2 are read from and written to root
 * XML attributes of the same names. Every other attribute is left to the shape base class.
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

public class MapLineEntity : MapShapeEntity
    {
    public override MapEntityType EntityType => MapEntityType.Line;
    public new LineData ShapeData => (LineData) base.ShapeData;
    public override bool IsModelForWrapper => false;

    public Location Point1
        {
        get => ShapeData.Point1;
        set => ShapeData.Point1 = value;
        }
    public Location Point2
        {
        get => ShapeData.Point2;
        set => ShapeData.Point2 = value;
        }

    public override string GetTypeInfo()
        {
            return "Линия";
        }

    protected override MapShapeData CreateShapeData()
        {
        return new LineData();
        }

    public MapLineEntity(ICustomization customization, SharedShapeData sharedData = null) : base(customization, sharedData)
    {
    }

    /// <summary>
    /// Moves only Point1 to the anchor, leaving Point2 in place, instead of setting the shape's
    /// general Location as the base class does. Without shape data there is nothing to move.
    /// </summary>
    public override void AssignAnchorCoordinates(Location location)
        {
            if (ShapeData == null)
                return;
            ShapeData.Point1 = location;
        }

    #region Phased loading
    protected override void LoadRootAttribute(LoadingContext context, XAttribute attr)
    {
        // The endpoint attributes are handled here. Every other attribute, such as the fills, goes
        // to the base class, so its loading keeps working.
        switch(attr.Name.LocalName)
        {
            case "Point1":
                Point1 = MapUtil.TryParseLocation(attr.Value);
                break;
            case "Point2":
                Point2 = MapUtil.TryParseLocation(attr.Value);
                break;
            default:
                base.LoadRootAttribute(context, attr);
                break;
        }
    }

    protected override void SerializeToStage2XmlRootAttributes(XmlWriter writer)
    {
        // Base attributes are written first and the endpoints after them, mirroring the load side.
        base.SerializeToStage2XmlRootAttributes(writer);
        writer.WriteAttributeStringIf("Point1", MapUtil.SerializeLocation(Point1));
        writer.WriteAttributeStringIf("Point2", MapUtil.SerializeLocation(Point2));
    }
    #endregion
}
