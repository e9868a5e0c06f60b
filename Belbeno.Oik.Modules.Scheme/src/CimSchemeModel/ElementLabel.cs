using Belbeno.Oik.Modules.Scheme.Model;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel
{
    /// <summary>
    /// The caption of a CIM scheme element: its text is placed with the TextPosition point of its box
    /// on the Position point of the owner's bound, moved by OffsetX, OffsetY, and turned by
    /// RotateAngle around that point. Bound is the caption's box, for hit testing and the highlight.
    /// </summary>
    public class ElementLabel
    {
        public Element Owner { get; set; }

        public string Text { get; set; }

        public float FontSize { get; set; } = Draw.DefaultFontSize;

        public short RotateAngle { get; set; }

        public SKColor Color { get; set; }

        public SKColor BgColor { get; set; }

        public LabelPosition Position { get; set; } = LabelPosition.TopRight;

        public LabelPosition TextPosition { get; set; } = LabelPosition.TopLeft;

        public float OffsetX { get; set; }

        public float OffsetY { get; set; }

        public Draw.TextStyles Style { get; set; }

        private SKRect _bound;
        private SKPoint _anchor;
        private SKRect _textBox;

        public SKRect Bound => _bound;

        public void PrepareBound()
        {
            using var paint = CreatePaint();
            var width = paint.MeasureText(Text ?? string.Empty);
            var height = paint.FontSpacing;

            _anchor = PointOf(Owner.Bound, Position);
            _anchor.Offset(OffsetX, OffsetY);

            // The text box is laid so that its TextPosition point falls on the anchor.
            var box = SKRect.Create(0, 0, width, height);
            var inBox = PointOf(box, TextPosition);
            _textBox = SKRect.Create(_anchor.X - inBox.X, _anchor.Y - inBox.Y, width, height);

            if (RotateAngle == 0)
            {
                _bound = _textBox;
                return;
            }

            // A turned caption is bounded by its turned corners.
            var matrix = SKMatrix.CreateRotationDegrees(RotateAngle, _anchor.X, _anchor.Y);
            _bound = matrix.MapRect(_textBox);
        }

        public void Paint(SKCanvas canvas)
        {
            if (string.IsNullOrEmpty(Text))
                return;

            PrepareBound();
            using var paint = CreatePaint();

            canvas.Save();
            if (RotateAngle != 0)
                canvas.RotateDegrees(RotateAngle, _anchor.X, _anchor.Y);

            if (BgColor != SKColor.Empty)
            {
                using var bg = new SKPaint { Color = BgColor, IsStroke = false };
                canvas.DrawRect(_textBox, bg);
            }

            var baseline = _textBox.Top - paint.FontMetrics.Ascent;
            canvas.DrawText(Text, _textBox.Left, baseline, paint);
            // SkiaSharp 2 paints no underline or strike-out itself: both are drawn as lines.
            if (Style.HasFlag(Draw.TextStyles.Underline))
                canvas.DrawLine(_textBox.Left, baseline + (paint.FontMetrics.UnderlinePosition ?? 1), _textBox.Right, baseline + (paint.FontMetrics.UnderlinePosition ?? 1), paint);
            if (Style.HasFlag(Draw.TextStyles.StrikeOut))
                canvas.DrawLine(_textBox.Left, baseline + (paint.FontMetrics.StrikeoutPosition ?? paint.FontMetrics.XHeight / -2), _textBox.Right, baseline + (paint.FontMetrics.StrikeoutPosition ?? paint.FontMetrics.XHeight / -2), paint);
            canvas.Restore();
        }

        private SKPaint CreatePaint()
        {
            return new SKPaint
            {
                IsAntialias = true,
                Color = Color,
                TextSize = Util.FontPtToPx(FontSize),
                Typeface = FontUtil.GetTypeface(Style.HasFlag(Draw.TextStyles.Bold), Style.HasFlag(Draw.TextStyles.Italic))
            };
        }

        private static SKPoint PointOf(SKRect rect, LabelPosition position)
        {
            return position switch
            {
                LabelPosition.TopLeft => new SKPoint(rect.Left, rect.Top),
                LabelPosition.TopCenter => new SKPoint(rect.MidX, rect.Top),
                LabelPosition.TopRight => new SKPoint(rect.Right, rect.Top),
                LabelPosition.MiddleLeft => new SKPoint(rect.Left, rect.MidY),
                LabelPosition.MiddleRight => new SKPoint(rect.Right, rect.MidY),
                LabelPosition.BottomLeft => new SKPoint(rect.Left, rect.Bottom),
                LabelPosition.BottomCenter => new SKPoint(rect.MidX, rect.Bottom),
                LabelPosition.BottomRight => new SKPoint(rect.Right, rect.Bottom),
                _ => new SKPoint(rect.MidX, rect.MidY)
            };
        }
    }
}
