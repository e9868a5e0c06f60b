/*
 * Sizes and draws a voltage transformer as two to four overlapping circles of radius 9 in the
 * element colour. Resize fixes the bounds for each WindingsCount, and Paint places the circles to
 * fit them.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using static Belbeno.Oik.Modules.Scheme.Model.Util;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements
{

public class VoltageTransformer : Element, IXyElement, IResizableElement, IDependableOnTopologyElement
{
	private int _width;
	public override int Width { get => _width; }
	private int _height;
	public override int Height { get => _height; }
	public override bool IsRotateEnabled { get => true; }
	public override bool IsMirrorEnabled { get => false; }
	public byte WindingsCount { get; set; }

	public void Resize()
	{
		// Other counts leave the previous size in place (zero before the first valid call), and
		// Paint draws no circles for them.
		switch (WindingsCount)
		{
			case 2:
				_width = 18;
				_height = 30;
				break;
			case 3:
				_width = 30;
				_height = 30;
				break;
			case 4:
				_width = 42;
				_height = 42;
				break;
		}
		PrepareBound();
	}

	public override void Paint(SKCanvas canvas)
	{
		using (var paint = new SKPaint())
		{
			paint.Color = Color;
			paint.IsStroke = true;
			UpdatePaintWeight(paint);
			switch (WindingsCount)
			{
				case 2:
					// Circles at y = ±6 with radius 9 span 30 vertically and 18 across, matching
					// the 18 × 30 that Resize sets.
					DrawWinding(0, -6);
					DrawWinding(0, 6);
					break;
				case 3:
					DrawWinding(0, -7);
					DrawWinding(6, 0);
					DrawWinding(-6, 0);
					break;
				case 4:
					DrawWinding(0, -7);
					DrawWinding(12, 0);
					DrawWinding(-12, 0);
					DrawWinding(0, 8);
					break;
			}

			void DrawWinding(float x, float y)
			{
				canvas.DrawCircle(x, y, 9, paint);
			}
		}
	}

}

}
