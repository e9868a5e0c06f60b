using Belbeno.Oik.Web.ClientX.Models.Tm;
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme;

/// <summary>An element a placard is drawn around (the mnemonic and the CIM scheme's elements).</summary>
public interface IPlacardHost
{
    SKRect Bound { get; }
}

/// <summary>
/// A placard (or a permitted ground) as drawn on an element: the icon of its type in a square at
/// its position around the element's bound (centre or one of the eight sides and corners), sized
/// by its scale. Its bound is what the cursor hits.
/// </summary>
public class ElementPlacard<TElement> where TElement : class, IPlacardHost
{
    /// <summary>
    /// Side of the placard square at scale 1.
    /// </summary>
    public const float Size = 24f;

    private SKRect _bound;

    public TmPlacard Placard { get; private set; }

    public TElement Element { get; private set; }

    private TmPlacardPosition _position;
    private float _scale;

    public TmPlacardType Type { get; private set; }

    public bool IsPermittedGround { get; private set; }

    public SKRect Bound => _bound;

    /// <summary>
    /// A placard whose type is unknown is not drawn (null).
    /// </summary>
    protected static TPlacard New<TPlacard>(TElement element, TmPlacard placard)
        where TPlacard : ElementPlacard<TElement>, new()
    {
        if (placard?.Type == null)
            return null;

        var result = new TPlacard
        {
            Placard = placard, Type = placard.Type, Element = element,
            _position = placard.Position, _scale = placard.Scale
        };
        result.PrepareBound();
        return result;
    }

    protected static TPlacard NewPermittedGround<TPlacard>(TElement element, TmPlacardType type,
        TmPlacardPosition position, float scale)
        where TPlacard : ElementPlacard<TElement>, new()
    {
        var result = new TPlacard
        {
            Type = type, IsPermittedGround = true, Element = element, _position = position, _scale = scale
        };
        result.PrepareBound();
        return result;
    }

    /// <summary>
    /// Places the square by the element's bound, its position and scale, shifted by the offset the
    /// user moved the placard by.
    /// </summary>
    public void PrepareBound()
    {
        var size = Size * (_scale > 0 ? _scale : 1f);
        var b = Element.Bound;
        var position = _position;
        // Sides and corners put the square outside the element's bound, the centre on it.
        var x = position switch
        {
            TmPlacardPosition.TopLeft or TmPlacardPosition.Left or TmPlacardPosition.BottomLeft => b.Left - size,
            TmPlacardPosition.TopRight or TmPlacardPosition.Right or TmPlacardPosition.BottomRight => b.Right,
            _ => b.MidX - size / 2
        };
        var y = position switch
        {
            TmPlacardPosition.TopLeft or TmPlacardPosition.Top or TmPlacardPosition.TopRight => b.Top - size,
            TmPlacardPosition.BottomLeft or TmPlacardPosition.Bottom or TmPlacardPosition.BottomRight => b.Bottom,
            _ => b.MidY - size / 2
        };
        _bound = SKRect.Create(x + (Placard?.OffsetX ?? 0), y + (Placard?.OffsetY ?? 0), size, size);
    }

    private global::Svg.Skia.SKSvg _svgIcon;
    private bool _isSvgIconRead;

    private SKPicture GetSvgIcon()
    {
        if (!_isSvgIconRead)
        {
            _isSvgIconRead = true;
            if (Type?.Icon is { Length: > 0 } icon)
            {
                try
                {
                    _svgIcon = new global::Svg.Skia.SKSvg();
                    using var stream = new MemoryStream(icon);
                    _svgIcon.Load(stream);
                }
                catch (Exception)
                {
                    _svgIcon = null;
                }
            }
        }

        return _svgIcon?.Picture;
    }

    /// <summary>
    /// The type's icon fills the square; a permitted ground is drawn on its own colour. A type
    /// without a readable icon is drawn as a framed square with its name's first letter.
    /// </summary>
    public void Paint(SKCanvas canvas)
    {
        using var paint = new SKPaint();
        paint.IsAntialias = true;

        if (IsPermittedGround)
        {
            paint.Color = Draw.ColorPermittedGround;
            canvas.DrawRect(_bound, paint);
        }

        using var data = Type?.Icon is { Length: > 0 } icon ? SKData.CreateCopy(icon) : null;
        using var codec = data != null ? SKCodec.Create(data) : null;
        using var bitmap = codec != null ? SKBitmap.Decode(codec) : null;
        if (bitmap != null)
        {
            canvas.DrawBitmap(bitmap, _bound, paint);
            return;
        }

        // Icons kept as SVG text are drawn as vector pictures, scaled into the square.
        if (GetSvgIcon() is { } picture && picture.CullRect.Width > 0 && picture.CullRect.Height > 0)
        {
            canvas.Save();
            canvas.Translate(_bound.Left, _bound.Top);
            canvas.Scale(_bound.Width / picture.CullRect.Width, _bound.Height / picture.CullRect.Height);
            canvas.Translate(-picture.CullRect.Left, -picture.CullRect.Top);
            canvas.DrawPicture(picture);
            canvas.Restore();
            return;
        }

        paint.Color = SKColors.White;
        canvas.DrawRect(_bound, paint);
        paint.Color = SKColors.Red;
        paint.IsStroke = true;
        paint.StrokeWidth = 2;
        canvas.DrawRect(_bound, paint);

        if (!string.IsNullOrEmpty(Type?.Name))
        {
            paint.IsStroke = false;
            paint.TextSize = _bound.Height * 0.7f;
            paint.TextAlign = SKTextAlign.Center;
            canvas.DrawText(Type.Name.Substring(0, 1), _bound.MidX, _bound.Bottom - _bound.Height * 0.22f, paint);
        }
    }
}

/// <summary>A placard on a mnemonic scheme element.</summary>
public class ElementPlacard : ElementPlacard<Element>
{
    public static ElementPlacard Create(Element element, TmPlacard placard) => New<ElementPlacard>(element, placard);

    public static ElementPlacard CreatePermittedGround(Element element, TmPlacardType type,
        TmPlacardPosition position, float scale) => NewPermittedGround<ElementPlacard>(element, type, position, scale);
}
