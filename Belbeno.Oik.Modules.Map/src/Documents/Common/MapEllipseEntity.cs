/*
 * An ellipse map shape whose position and size live in an EllipseData object rather than in fields
 * of its own. The base constructor calls CreateShapeData, so the EllipseData exists before this
 * constructor's body runs. After that, the overridden Location, Width and Height simply read and
 * write it.
 */
using System.Windows;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.Map.DataServices;
using Belbeno.Oik.Modules.Map.Misc;
using Belbeno.Oik.Utils;
using Telerik.Windows.Controls.Map;

namespace Belbeno.Oik.Modules.Map.Documents.Common;

public class MapEllipseEntity : MapRectangleEntityBase
    {
    public override MapEntityType EntityType => MapEntityType.Ellipse;
    /// <summary>
    /// The cast assumes the shape data is an EllipseData. That holds for the instance made by
    /// CreateShapeData, but a different type passed to AssignShapeData would throw here.
    /// </summary>
    public new EllipseData ShapeData => (EllipseData)base.ShapeData;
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
            // Returns a fixed label for the element type.
            return "Эллипс";
        }

    protected override MapShapeData CreateShapeData()
        {
        return new EllipseData();
        }

    public MapEllipseEntity(ICustomization customization, SharedShapeData sharedData = null) : base(customization, sharedData)
    {
    }
    }
