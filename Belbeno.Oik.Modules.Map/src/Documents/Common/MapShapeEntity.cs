/*
 * Base for map shapes drawn through Telerik shape data. Unless the subclass is a wrapper model,
 * the constructor asks it for a MapShapeData. That data is given an ExtendedData entry pointing
 * back to this entity, which is how item queries reach the entity's z-order and zoom range. Fill
 * resources come from persisted descriptors when set, otherwise from defaults, and are resolved
 * onto the data in phase 3. Shapes have no atoms, and their anchor is the north-west corner of the
 * data's bounds.
 */
using System.Xml;
using System.Xml.Linq;
using AppBaseNs.IO;
using AppBaseNs.Interfaces;
using AppBaseNs.Resources;
using Belbeno.Oik.Modules.Map.DataServices;
using Belbeno.Oik.Modules.Map.Misc;
using Telerik.Windows.Controls.Map;

namespace Belbeno.Oik.Modules.Map.Documents.Common;

public abstract class MapShapeEntity : MapEntity
{
    #region Extended data management

    /// <summary>
    /// Key under which the owning entity is stored in each shape data's ExtendedData.
    /// MapItemPropertyAccessor reads the entity back using this key.
    /// </summary>
    public static string ExtendedDataEntityFieldName = "Entity";

    #endregion

    public virtual bool IsModelForWrapper => false;
    public MapShapeData ShapeData { get; private set; }
    public override int DefaultZIndex => 10;
    public virtual ResourceDescriptor DefaultRegularShapeFill => ShapeFillDescriptors.Regular;
    public virtual ResourceDescriptor DefaultHighlightShapeFill => ShapeFillDescriptors.Highlight;
    /// <summary>
    /// A fill loaded from the document overrides the default.
    /// </summary>
    public ResourceDescriptor ShapeFill => PersistentRegularShapeFill ?? DefaultRegularShapeFill;

    public ResourceDescriptor HighlightShapeFill
        => PersistentHighlightShapeFill ?? DefaultHighlightShapeFill;

    public ResourceDescriptor PersistentRegularShapeFill { get; set; }
    public ResourceDescriptor PersistentHighlightShapeFill { get; set; }

    protected MapShapeEntity(ICustomization customization, SharedShapeData sharedData) : base(customization, sharedData)
    {
        // This runs a virtual call from the constructor, so subclass overrides of CreateShapeData
        // and IsModelForWrapper run before their own constructor bodies.
        OnCreated();
    }

    #region Shape data management

    protected virtual void OnCreated()
    {
        // Wrapper models get no shape data here. It arrives later through AssignShapeData.
        if (!IsModelForWrapper)
        {
            var shapeData = CreateShapeData();
            if (shapeData != null)
                AssignShapeDataCore(shapeData);
        }
    }

    #endregion

    protected virtual MapShapeData CreateShapeData() => null;

    #region Shape data management

    public void AssignShapeData(MapShapeData shapeData, IInfrastructure infr)
    {
        AssignShapeDataCore(shapeData);
        // Fills are resolved onto newly assigned data straight away, because the data was not
        // present when phase 3 last ran.
        CompletePhase3(infr);
    }

    private void AssignShapeDataCore(MapShapeData shapeData)
    {
        var propSet = new ExtendedPropertySet();
        // A property set with the single "Entity" property is registered so that the
        // back-reference can be stored and read by name.
        propSet.RegisterProperty(ExtendedDataEntityFieldName, ExtendedDataEntityFieldName, typeof(MapShapeEntity), null);
        var exData = new ExtendedData(propSet);
        exData.SetValue(ExtendedDataEntityFieldName, this, false);

        @shapeData.ExtendedData = exData;
        // The data's own z-order is pushed to the minimum. The effective z-order comes from the
        // entity through the back-reference.
        @shapeData.ZIndex = int.MinValue;
        
        ShapeData = shapeData;
    }
    #endregion

    #region Anchor position support

    public override bool CanGetAnchorCoordinates()
    {
        return true;
    }

    public override Location GetAnchorCoordinates()
    {
        var sd = ShapeData;
        // Without shape data there is no anchor, and Location.Empty is returned.
        return sd == null ? Location.Empty : sd.GeoBounds.Northwest;
    }

    public override bool CanAssignAnchorCoordinates()
    {
        return true;
    }

    public override void AssignAnchorCoordinates(Location location)
    {
        if (ShapeData == null)
            return;
        ShapeData.Location = location;
    }

    public override bool IntersectsWith(LocationRect geoRect)
    {
        if (ShapeData == null)
            return false;
        return ShapeData.GeoBounds.Intersect(geoRect);
    }
    #endregion

    #region Phased loading

    protected override void LoadRootAttribute(LoadingContext context, XAttribute attr)
    {
        switch (attr.Name.LocalName)
            {
            case "ShapeFill":
                PersistentRegularShapeFill = ResourceDescriptor.Parse(attr.Value);
                break;
            case "HighlightShapeFill":
                PersistentHighlightShapeFill = ResourceDescriptor.Parse(attr.Value);
                break;
            default:
                base.LoadRootAttribute(context, attr);
                break;
            }
    }

    protected override void SerializeToStage2XmlRootAttributes(XmlWriter writer)
        {
        base.SerializeToStage2XmlRootAttributes(writer);
        writer.WriteAttributeStringIf("ShapeFill", PersistentRegularShapeFill?.SerializeToString());
        writer.WriteAttributeStringIf("HighlightShapeFill", PersistentHighlightShapeFill?.SerializeToString());
        }

    /// <summary>
    /// Shapes never load atoms, so any atom elements in the XML are ignored.
    /// </summary>
    protected override void LoadAtoms(LoadingContext context)
    {
        // Atoms unavailable for shapes
    }


    #endregion

    #region Internal api for html widget

    public override void UnsafeCompletePhase3(IInfrastructure infr)
    {
        var data = ShapeData;
        if (data == null)
            return;
        // Each fill is resolved from the infrastructure. A resource that is not a MapShapeFill
        // yields null.
        data.ShapeFill = infr.TryGetResource(ShapeFill, true) as MapShapeFill;
        data.HighlightFill = infr.TryGetResource(HighlightShapeFill, true) as MapShapeFill;
    }
    #endregion

}
