/*
 * Rectangle map shapes. The plain rectangle keeps its position and size in a RectangleData object.
 * The templated variant is a wrapper model, so the base constructor creates no shape data for it,
 * and it keeps Location, Width and Height in its own auto-properties instead. Loading, saving and
 * the centre calculations come from MapRectangleEntityBase.
 */
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.Map.DataServices;
using Telerik.Windows.Controls.Map;

namespace Belbeno.Oik.Modules.Map.Documents.Common;

public class MapRectangleEntity : MapRectangleEntityBase
    {
    public override MapEntityType EntityType => MapEntityType.Rectangle;
    public new RectangleData ShapeData => (RectangleData)base.ShapeData;
    public override bool IsModelForWrapper => false;

    public override Location Location
        {
        get => ShapeData.Location;
        set => ShapeData.Location = value;
        }
    public override double Width
        {
        get => ShapeData.Width;
        set => ShapeData.Width = value;
        }
    public override double Height
        {
        get => ShapeData.Height;
        set => ShapeData.Height = value;
        }

    public override string GetTypeInfo()
        {
            return "Прямоугольник";
        }

    protected override MapShapeData CreateShapeData()
        {
        return new RectangleData();
        }

    public MapRectangleEntity(ICustomization customization, SharedShapeData sharedData = null) : base(customization, sharedData)
    {
    }
    }



/// <summary>
/// Until AssignShapeData is called, ShapeData is null for this type because IsModelForWrapper is
/// true. Code that reaches the inherited typed ShapeData must allow for that.
/// </summary>
public class MapTemplatedRectangleEntity : MapRectangleEntity
    {
    
    public override MapEntityType EntityType => MapEntityType.TemplatedRectangle;
    public override bool IsModelForWrapper => true;

    /// <summary>
    /// These auto-properties replace the shape-data-backed ones, so position and size work even
    /// without shape data.
    /// </summary>
    public override Location Location { get; set; }
    public override double Width { get; set; }
    public override double Height { get; set; }


    public MapTemplatedRectangleEntity(ICustomization customization, SharedShapeData sharedData = null) : base(customization, sharedData)
        {
        }
    }
