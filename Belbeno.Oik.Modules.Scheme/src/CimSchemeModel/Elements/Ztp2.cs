/*
 * Draws a fixed 32-by-32 symbol as one stroked square from Draw.DrawSquareInCenter, in the element
 * colour with the line weight from UpdatePaintWeight; rotation is allowed, mirroring is not.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using static Belbeno.Oik.Modules.Scheme.Model.Util;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements
{

public class Ztp2 : Element, IXyElement, IDependableOnTopologyElement
{
	public override int Width => 32;
	public override int Height => 32;
	public override bool IsRotateEnabled => true;
	public override bool IsMirrorEnabled => false;

	public override void Paint(SKCanvas canvas)
	{
		using (var paint = new SKPaint())
		{
			paint.Color = Color;
			paint.IsStroke = true;
			UpdatePaintWeight(paint);
			Draw.DrawSquareInCenter(canvas, 16, paint);
		}
	}

}

}
