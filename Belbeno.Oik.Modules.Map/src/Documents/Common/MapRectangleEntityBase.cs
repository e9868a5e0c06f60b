/*
 * Base for rectangle-like shapes positioned by a Location corner plus Width and Height. Subclasses
 * decide where those values are stored. Centre reading and setting convert between that corner and
 * the middle. All three values are read from and written to root XML attributes.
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

public abstract class MapRectangleEntityBase : MapShapeEntity
{
    public abstract Location Location { get; set; }
    public abstract double Width { get; set; }
    public abstract double Height { get; set; }

    /// <summary>
    /// Location is the north-west corner: latitude drops and longitude grows towards the centre.
    /// For example, Location (50, 30), Width 4, Height 2 gives Center (49, 32).
    /// </summary>
    public virtual Location Center => new (Location.Latitude - Height / 2, Location.Longitude + Width / 2);

    protected MapRectangleEntityBase(ICustomization customization, SharedShapeData sharedData) : base(customization, sharedData)
    {
        
    }

    public void SetCenter(Location center)
    {
        // The inverse of Center: centre (49, 32) with Width 4 and Height 2 gives Location (50,
        // 30). Width and Height must be set first.
        Location = new Location(center.Latitude + Height / 2, center.Longitude - Width / 2);
    }

    #region Phased loading
    protected override void LoadRootAttribute(LoadingContext context, XAttribute attr)
    {
        switch(attr.Name.LocalName)
        {
            case "Location":
                Location = MapUtil.TryParseLocation(attr.Value);
                break;
            case "Width":
                // An unparseable size becomes NaN. On save the matching attribute is then left
                // out.
                Width = attr.Value.ParseDoubleEx(double.NaN);
                break;
            case "Height":
                Height = attr.Value.ParseDoubleEx(double.NaN);
                break;
            default:
                base.LoadRootAttribute(context, attr);
                break;
        }
    }

    protected override void SerializeToStage2XmlRootAttributes(XmlWriter writer)
    {
        base.SerializeToStage2XmlRootAttributes(writer);
        writer.WriteAttributeStringIf("Location", MapUtil.SerializeLocation(Location));
        writer.WriteAttributeIfNotNaN("Width", Width);
        writer.WriteAttributeIfNotNaN("Height", Height);
    }
    #endregion
}
