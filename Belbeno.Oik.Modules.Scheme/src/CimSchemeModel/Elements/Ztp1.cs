/*
 * Draws a fixed 32-by-32 symbol in the element colour: a centred square from
 * Draw.DrawSquareInCenter plus an open V. The V's ends sit at the top corners (-16, -16) and (16,
 * -16), and its point is at the bottom centre (0, 16).
 */
using Belbeno.Oik.Modules.Scheme.Model;
using static Belbeno.Oik.Modules.Scheme.Model.Util;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements
{

public class Ztp1 : Element, IXyElement, IDependableOnTopologyElement
{
	public override int Width => 32;
	public override int Height => 32;
	public override bool IsRotateEnabled => true;
	public override bool IsMirrorEnabled => false;

	public override void Paint(SKCanvas canvas)
	{
		using (var path = new SKPath())
		using (var paint = new SKPaint())
		{
			paint.Color = Color;
			paint.IsStroke = true;
			UpdatePaintWeight(paint);
			Draw.DrawSquareInCenter(canvas, 16, paint);
			path.MoveTo(-16, -16);
			path.LineTo(0, 16);
			path.LineTo(16, -16);
			canvas.DrawPath(path, paint);
		}
	}

}

}
