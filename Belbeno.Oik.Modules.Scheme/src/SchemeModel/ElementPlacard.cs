using System.IO;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using SkiaSharp;
using Svg.Skia;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel
{
	/// <summary>
	/// A placard hung on a scheme element: the icon of its type (SVG, fitted into
	/// PlacardType.MaxIconWidth by MaxIconHeight and scaled by the placard's scale) placed beside the
	/// element's bound at the placard's position, moved by its offsets. Bound is the icon's area, for
	/// hit testing. A permitted ground is a ground placard not set yet, framed in its colour.
	/// </summary>
	public class ElementPlacard
	{
		private const float Gap = 2f;

		private readonly SKPicture _picture;
		private readonly bool _isPermittedGround;

		public Element Element { get; }

		public Placard Placard { get; }

		public SKRect Bound { get; private set; }

		private ElementPlacard(Element element, Placard placard, SKPicture picture, bool isPermittedGround)
		{
			Element = element;
			Placard = placard;
			_picture = picture;
			_isPermittedGround = isPermittedGround;
			PrepareBound();
		}

		/// <summary>
		/// Null when the placard's type is unknown or has no icon to draw.
		/// </summary>
		public static ElementPlacard Create(Element element, Placard placard)
		{
			var picture = LoadPicture(placard?.Type);
			return picture == null ? null : new ElementPlacard(element, placard, picture, false);
		}

		public static ElementPlacard CreatePermittedGround(Element element, PlacardType type, PlacardPosition position, float scale)
		{
			var placard = new Placard
			{
				Type = type,
				TypeId = type?.Id ?? 0,
				Position = position,
				Scale = scale,
				Tob = element.TobOrPseudo
			};
			return new ElementPlacard(element, placard, LoadPicture(type), true);
		}

		public void PrepareBound()
		{
			var size = GetSize();
			var bound = Element.Bound;
			float left, top;
			switch (Placard.Position)
			{
				case PlacardPosition.TopLeft:
					left = bound.Left - size.Width - Gap;
					top = bound.Top - size.Height - Gap;
					break;
				case PlacardPosition.Top:
					left = bound.MidX - size.Width / 2;
					top = bound.Top - size.Height - Gap;
					break;
				case PlacardPosition.TopRight:
					left = bound.Right + Gap;
					top = bound.Top - size.Height - Gap;
					break;
				case PlacardPosition.Left:
					left = bound.Left - size.Width - Gap;
					top = bound.MidY - size.Height / 2;
					break;
				case PlacardPosition.Right:
					left = bound.Right + Gap;
					top = bound.MidY - size.Height / 2;
					break;
				case PlacardPosition.BottomLeft:
					left = bound.Left - size.Width - Gap;
					top = bound.Bottom + Gap;
					break;
				case PlacardPosition.Bottom:
					left = bound.MidX - size.Width / 2;
					top = bound.Bottom + Gap;
					break;
				case PlacardPosition.BottomRight:
					left = bound.Right + Gap;
					top = bound.Bottom + Gap;
					break;
				default:
					left = bound.MidX - size.Width / 2;
					top = bound.MidY - size.Height / 2;
					break;
			}

			left += Placard.OffsetX;
			top += Placard.OffsetY;
			Bound = SKRect.Create(left, top, size.Width, size.Height);
		}

		public void Paint(SKCanvas canvas)
		{
			PrepareBound();
			var bound = Bound;

			if (_picture != null)
			{
				var cull = _picture.CullRect;
				canvas.Save();
				canvas.Translate(bound.Left, bound.Top);
				if (cull.Width > 0 && cull.Height > 0)
					canvas.Scale(bound.Width / cull.Width, bound.Height / cull.Height);
				canvas.DrawPicture(_picture);
				canvas.Restore();
			}

			if (_isPermittedGround)
			{
				using var frame = new SKPaint { IsStroke = true, StrokeWidth = 2, Color = Draw.ColorPermittedGround };
				canvas.DrawRect(bound, frame);
				return;
			}

			// The number of a portable ground is written over its icon when the settings ask for it.
			if (Placard.Type?.IsGround == true && Placard.Index != null &&
			    Element.Scene?.SchemeSettings?.IsSchemeGroundIndexVisible == true)
			{
				using var text = new SKPaint
				{
					IsAntialias = true,
					Color = SKColors.Black,
					TextSize = bound.Height / 2,
					TextAlign = SKTextAlign.Center,
					Typeface = SKTypeface.FromFamilyName(Modus.DefaultFontFamily)
				};
				canvas.DrawText(Placard.Index.Value.ToString(), bound.MidX, bound.MidY + text.TextSize / 3, text);
			}
		}

		private SKSize GetSize()
		{
			var scale = Placard.Scale > 0 ? Placard.Scale : 1f;
			if (_picture == null || _picture.CullRect.Width <= 0 || _picture.CullRect.Height <= 0)
				return new SKSize(PlacardType.MaxIconHeight / 2 * scale, PlacardType.MaxIconHeight / 2 * scale);

			// Fitted into the icon box without enlarging: 400x100 gives 200x50, 100x40 stays.
			var cull = _picture.CullRect;
			var fit = System.Math.Min(1f, System.Math.Min(PlacardType.MaxIconWidth / cull.Width, PlacardType.MaxIconHeight / cull.Height));
			return new SKSize(cull.Width * fit * scale, cull.Height * fit * scale);
		}

		private static SKPicture LoadPicture(PlacardType type)
		{
			if (type == null || !type.HasIcon)
				return null;

			var svg = new SKSvg();
			using var stream = new MemoryStream(type.Icon);
			return svg.Load(stream);
		}
	}
}
