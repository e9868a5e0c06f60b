/*
 * Paints a rotary switch handle centred on its X, Y: a dark rounded plate with a grey gradient
 * face, a dark hub, and a lever turned to one of eight positions 45 degrees apart. The position
 * comes from a DeviceStatus built from the scene, the main status telemetry, the bindings and
 * DefaultState. When that status is unreliable, the lever is replaced by the unreliable mark. An
 * optional coloured flag dot and up to eight captions sit in the same eight directions. The device
 * marks are drawn last, outside the plate's face.
 */
using SkiaSharp;
using Belbeno.Oik.Modules.Scheme.Model;


namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements;

public class Handle : Element, IXyElement, IDeviceElement
{
    /// <summary>
    /// One caption per position index 0 to 7, all empty at first. Paint reads exactly these eight
    /// slots, and an empty or null entry draws nothing.
    /// </summary>
    public string[] PositionNames { get; } = [ "", "", "", "", "", "", "", "" ];
    public byte DefaultState { get; set; }
    public bool ArePositionNamesVisible { get; set; }
    public SKColor PositionNamesColor { get; set; }

    public int? PositionOn { get; set; }
    public int? PositionOff { get; set; }
    public int? FlagPosition { get; set; }
    public SKColor FlagColor { get; set; }

    /// <summary>
    /// Rotation in degrees for each position index, matching the flag and caption slots. Index 0
    /// points right, 2 up, 4 left and 6 down, since with Skia's y-down axis a negative angle turns
    /// counter-clockwise on screen.
    /// </summary>
    private readonly int[] _positionAngles = [0, -45, -90, -135, -180, -225, -270, -315];

    public override int Width => 120;
    public override int Height => 120;
    public override bool IsRotateEnabled => false;
    public override bool IsMirrorEnabled => false;

    public override void Paint(SKCanvas canvas)
    {
        var status = new DeviceStatus(Scene, MainTmStatus, Bindings, DefaultState, false);
        using (var paint = new SKPaint())
        {
            paint.Color = new SKColor(32,32,32);
            paint.Style = SKPaintStyle.Fill;
            // The dark square is drawn first and the gradient face 4 smaller on top of it, which
            // leaves a 4-unit dark rim. The gradient runs from light grey at the top-left to
            // darker grey at the bottom-right.
            canvas.DrawRoundRect(Util.SquareInCenter(60), 4, 4, paint);
            paint.Shader = SKShader.CreateLinearGradient(new SKPoint(-60 + 4, -60 + 4), new SKPoint(60 - 4, 60 - 4), new SKColor[] { new SKColor(210, 210, 210), new SKColor(160, 160, 160) }, new float[] { 0, 1 }, SKShaderTileMode.Repeat);
            canvas.DrawRoundRect(Util.SquareInCenter(60 - 4), 4, 4, paint);
        }

        using (var paint = new SKPaint())
        {
            paint.Color = new SKColor(32, 32, 32);
            canvas.DrawCircle(0, 0, 20, paint);

            if (status.IsUnreliable)
            {
                DrawUnreliableMark(canvas, status, 0, 0, 20, null, null);
            }
            else
            {
                canvas.Save();
                // PositionOn and PositionOff index the angle table, so they must lie in 0 to 7.
                // When unset, the on state uses index 1 (-45 degrees) and the off state index 0 (0
                // degrees).
                canvas.RotateDegrees(status.IsOn ? _positionAngles[PositionOn ?? 1] : _positionAngles[PositionOff ?? 0]);
                // Both bars are drawn in the rotated frame, so they turn with the lever. The light
                // stripe on the +X side shows which way it points. Restore removes the rotation
                // before the flag and captions are drawn.
                Draw.DrawRectWithCoords(canvas, -20 - 33, 10, 33, -10, paint);
                paint.Color = new SKColor(240,240,240);
                Draw.DrawRectWithCoords(canvas, 8, -2, 25, 2, paint);
                canvas.Restore();
            }

            // The flag is a 12-radius dot centred 44 from the middle along the chosen direction.
            // On the axes, its outer edge reaches 56, the edge of the gradient face. For example,
            // index 1 is centred at (44, -44). A value outside 0 to 7 draws no dot.
            if (FlagPosition != null)
            {
                paint.Color = FlagColor;
                paint.Style = SKPaintStyle.Fill;
                switch (FlagPosition)
                {
                    case 0:
                        canvas.DrawCircle(56 - 12, 0, 12, paint);
                        break;
                    case 1:
                        canvas.DrawCircle(56 - 12, -(56 - 12), 12, paint);
                        break;
                    case 2:
                        canvas.DrawCircle(0, -(56 - 12), 12, paint);
                        break;
                    case 3:
                        canvas.DrawCircle(-(56 - 12), -(56 - 12), 12, paint);
                        break;
                    case 4:
                        canvas.DrawCircle(-(56 - 12), 0, 12, paint);
                        break;
                    case 5:
                        canvas.DrawCircle(-(56 - 12), 56 - 12, 12, paint);
                        break;
                    case 6:
                        canvas.DrawCircle(0, 56 - 12, 12, paint);
                        break;
                    case 7:
                        canvas.DrawCircle(56 - 12, 56 - 12, 12, paint);
                        break;
                }
            }

            if (ArePositionNamesVisible)
            {
                var textSize = Util.FontPtToPx(20);
                paint.Color = PositionNamesColor;
                paint.IsStroke = false;
                paint.TextSize = Util.FontPtToPx(textSize);
                paint.IsAntialias = true;
                paint.Typeface = FontUtil.GetTypeface(false, false);

                // Captions are placed 65 out along each direction and aligned so the text grows
                // away from the plate. Right-hand slots are left-aligned, left-hand slots
                // right-aligned, and top and bottom middle slots centred. On the side slots the
                // baseline sits half a text height below the axis. On the bottom row it sits a
                // full text height below 65, so the text starts below the plate.
                if (!string.IsNullOrEmpty(PositionNames[0]))
                {
                    paint.TextAlign = SKTextAlign.Left;
                    canvas.DrawText(PositionNames[0], 32 + 33, (0 + textSize) / 2, paint);
                }
                if (!string.IsNullOrEmpty(PositionNames[1]))
                {
                    paint.TextAlign = SKTextAlign.Left;
                    canvas.DrawText(PositionNames[1], 65, -65, paint);
                }
                if (!string.IsNullOrEmpty(PositionNames[2]))
                {
                    paint.TextAlign = SKTextAlign.Center;
                    canvas.DrawText(PositionNames[2], 0, -65, paint);
                }
                if (!string.IsNullOrEmpty(PositionNames[3]))
                {
                    paint.TextAlign = SKTextAlign.Right;
                    canvas.DrawText(PositionNames[3], -65, -65, paint);
                }
                if (!string.IsNullOrEmpty(PositionNames[4]))
                {
                    paint.TextAlign = SKTextAlign.Right;
                    canvas.DrawText(PositionNames[4], -32 - 33, (0 + textSize) / 2, paint);
                }
                if (!string.IsNullOrEmpty(PositionNames[5]))
                {
                    paint.TextAlign = SKTextAlign.Right;
                    canvas.DrawText(PositionNames[5], -65, 65 + textSize, paint);
                }
                if (!string.IsNullOrEmpty(PositionNames[6]))
                {
                    paint.TextAlign = SKTextAlign.Center;
                    canvas.DrawText(PositionNames[6], 0, 65 + textSize, paint);
                }
                if (!string.IsNullOrEmpty(PositionNames[7]))
                {
                    paint.TextAlign = SKTextAlign.Left;
                    canvas.DrawText(PositionNames[7], 65, 65 + textSize, paint);
                }
            }
        }

        // The mark offsets are the face's 56 plus 4, so the marks sit just outside the gradient
        // face.
        DrawDeviceMarks(canvas, status, 56 + 4, 56 + 4, 56 + 4, -(56 + 4));
    }
}
