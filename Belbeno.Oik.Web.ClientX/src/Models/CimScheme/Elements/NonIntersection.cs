/*
 * Draws a mark for wire sections that do not cross: a vertical stroke from y = -8 to 8 with a
 * half-circle bump in its middle.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements;

/// <summary>
/// Неперекрещивающиеся участки разных проводов одной ВЛ до 1 кВ
/// </summary>
public class NonIntersection : Element, IXyElement, IDependableOnTopologyElement
{

	/// <inheritdoc />
	public override int Width => 16;
	/// <inheritdoc />
	public override int Height => 16;

	/// <inheritdoc />
	public override bool IsRotateEnabled => true;

	/// <inheritdoc />
	public override bool IsMirrorEnabled => true;

	/// <inheritdoc />
	public override void Paint(SKCanvas canvas)
	{

		using var paint = new SKPaint();

		paint.Color = Color;
		paint.IsStroke = true;
		UpdatePaintWeight(paint);
		
		using var path = new SKPath();
		path.MoveTo(0, -8);
		path.LineTo(0, -3);

		// With forceMoveTo false, ArcTo joins the current point (0,-3) to the start of the arc.
		// The +180 sweep from -90 degrees runs clockwise, and the next LineTo goes on from the end
		// of the arc to (0,8).
		path.ArcTo(Util.SquareInCenter(3), -90, 180, false);
		path.LineTo(0, 8);

		canvas.DrawPath(path, paint);
	}


}
