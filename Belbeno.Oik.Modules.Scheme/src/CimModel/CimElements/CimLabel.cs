/*
 * Lays out and draws a text label with a RichTextKit TextBlock. SetSize stores the box. Resize
 * builds the text style, wraps the text at that width and updates the element's bounds. Paint
 * draws the prepared block. SetSize must come before Resize, and Resize before Paint, or the text
 * is laid out against a stale size or is missing.
 */
using SkiaSharp;
using Topten.RichTextKit;

namespace Belbeno.Oik.Modules.Scheme.CimModel.CimElements;

public class CimLabel : CimElement, IResizableElement
{
    private int _width;
    private int _height;
    private readonly TextBlock _textBlock = new();
    private Style
        _textBlockStyle;

    private const float TopPadding = 2f;
        
    public override Tm.Interfaces.CimClassId ClassId => Tm.Interfaces.CimClassId.CimText;

    public override int Width => _width;

    public override int Height => _height;
        
    public string Text { get; set; }

    public CimTextStyle TextStyle { get; set; }

    public void SetSize(int width, int height)
    {
        _width = width;
        _height = height;
    }
        
    public void Resize()
    {
        // Without a TextStyle, the label falls back to Arial at font size 14 in the default text
        // colour.
        if (TextStyle != null)
        {
            _textBlockStyle = new Style
            {
                FontFamily = TextStyle.FontFamily,
                FontSize = TextStyle.FontSize,
                TextColor = TextStyle.Color,
                FontWeight = TextStyle.FontWeight,
                LineHeight = TextStyle.LineHeight
            };
        }
        else
        {
            _textBlockStyle = new Style
            {
                FontFamily = "Arial",
                FontSize = 14,
                TextColor = Draw.DefaultTextColor
            };
        }

        _textBlock.MaxWidth = _width;
        // Clearing first means repeated Resize calls replace the text rather than append to it.
        _textBlock.Clear();
        _textBlock.AddText(Text, _textBlockStyle);

        X1 = X;
        Y1 = Y;
        // Example: X 100, Y 50 and a 200 by 30 box give bounds from (100,50) to (300,80).
        X2 = X1 + _width;
        Y2 = Y1 + _height;
            
        PrepareBound();
    }

    public override void Paint(SKCanvas canvas)
    {
        // TopPadding lifts the block 2 units above the origin.
        _textBlock.Paint(canvas, new SKPoint(0, -TopPadding));
    }
}
