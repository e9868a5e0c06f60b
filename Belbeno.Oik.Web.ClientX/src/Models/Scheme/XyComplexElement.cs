using SkiaSharp;
using static Belbeno.Oik.Web.ClientX.Models.Scheme.Util;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme;

/// <summary>
/// An element drawn through its points (lines, buses, arrows, containers...). It is placed at its
/// first corner X1, Y1, so its paths are built relative to that corner, and its corners span all
/// its points.
/// </summary>
public abstract class XyComplexElement : Element, IXyComplexElement, IResizableElement
{
    public List<Xy> Xy { get; set; } = new();

    /// <summary>
    /// A polyline needs at least two points.
    /// </summary>
    protected virtual bool IsValid => Xy?.Count >= 2;

    /// <summary>
    /// The corners span the points, so the bound covers the whole polyline.
    /// </summary>
    public virtual void Resize()
    {
        if (Xy == null || Xy.Count == 0)
            return;

        X1 = Xy.Min(p => p.X);
        Y1 = Xy.Min(p => p.Y);
        X2 = Xy.Max(p => p.X);
        Y2 = Xy.Max(p => p.Y);
        PrepareBound();
    }

    /// <summary>
    /// The polyline through the points, relative to X1, Y1. With forceSlaveAreCoords the last
    /// point is left out: the caller draws the last segment itself (up to an arrow tip).
    /// </summary>
    protected void PrepareRelativePath(SKPath path, bool forceSlaveAreCoords = false)
    {
        var count = forceSlaveAreCoords ? Xy.Count - 1 : Xy.Count;
        for (var i = 0; i < count; i++)
        {
            if (i == 0)
                path.MoveTo(Xy[i].X - X1, Xy[i].Y - Y1);
            else
                path.LineTo(Xy[i].X - X1, Xy[i].Y - Y1);
        }
    }

    /// <summary>
    /// The last segment of the polyline (its last two points), relative to X1, Y1.
    /// </summary>
    protected (float x1, float y1, float x2, float y2) GetLastLineRelativeCoords()
    {
        var first = Xy[^2];
        var last = Xy[^1];
        return (first.X - X1, first.Y - Y1, last.X - X1, last.Y - Y1);
    }
}
