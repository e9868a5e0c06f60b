using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme;

/// <summary>
/// An element drawn through its points (links, lines, buses, containers). It is placed at its
/// first corner X1, Y1 and its corners span its points.
/// </summary>
public abstract class XyComplexElement : Element, IXyComplexElement, IResizableElement
{
    public List<Util.Xy> Xy { get; set; } = new();

    /// <summary>
    /// A polyline needs at least two points.
    /// </summary>
    protected bool IsValid => Xy?.Count >= 2;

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
    /// The polyline through the points; without X1, Y1 the points are taken relative to that
    /// corner (element-local, as the canvas is moved there), with it as they are.
    /// </summary>
    protected void PrepareRelativePath(SKPath path, bool includeX1Y1)
    {
        var dx = includeX1Y1 ? 0 : X1;
        var dy = includeX1Y1 ? 0 : Y1;
        for (var i = 0; i < Xy.Count; i++)
        {
            if (i == 0)
                path.MoveTo(Xy[i].X - dx, Xy[i].Y - dy);
            else
                path.LineTo(Xy[i].X - dx, Xy[i].Y - dy);
        }
    }
}
