/*
 * Draws the scheme's elements with SkiaSharp, either on a live canvas with overlays, into a PNG
 * stream, or as red marks on a separate unacknowledged-status canvas. All three paint methods walk
 * SortedElements in Z order and skip hidden, off-screen and detail-hidden elements. Each drawn
 * element gets its own translate/rotate/mirror/scale inside a Save/Restore pair. Placards,
 * permitted grounds, selection and status highlights are collected during the walk and drawn
 * afterwards, so they sit above every element. SetBound has to run after the elements exist,
 * because it derives Bound and possibly SizeX/SizeY from their bounds, and the toggles only change
 * flags that the next Paint reads.
 */
using Belbeno.Oik.Web.ClientX.Util;
using SkiaSharp;

using Belbeno.Oik.Web.ClientX.Models.Scheme;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme;

public partial class Scene
{
    #region Свойства

    /// <summary>
    /// Ширина схемы
    /// </summary>
    public int SizeX { get; private set; }

    /// <summary>
    /// Высота схемы
    /// </summary>
    public int SizeY { get; private set; }

    /// <summary>
    /// Цвет фона схемы
    /// </summary>
    public SKColor BgColor { get; private set; }

    /// <summary>
    /// Set by SetSizeAndColors as the inverse of BgColor. FillElement uses it as the fallback color
    /// of transformer windings that have no voltage level.
    /// </summary>
    public SKColor InvertedBgColor { get; private set; }

    /// <summary>
    /// Same color as InvertedBgColor, with alpha set to 80 out of 255.
    /// </summary>
    public SKColor InvertedBgColorTransparent { get; private set; }

    /// <summary>
    /// Минимальная область, которая включает все элементы схемы
    /// </summary>
    public SKRect Bound { get; private set; }

    /// <summary>
    /// SetBound applies this inward: it is added to the left and top edges and subtracted from the
    /// right and bottom edges of the element extent.
    /// </summary>
    public const float BoundMargin = 50f;

    /// <summary>
    /// Цвет линий, к которым подключено заземление в портативном режиме
    /// </summary>
    public SKColor ColorIsGrounded { get; private set; }

    /// <summary>
    /// Цвет линий без напряжения
    /// </summary>
    public SKColor ColorIsNotVoltaged { get; private set; }

    /// <summary>
    /// When set, Paint draws an abnormal-status marker over each drawn element whose MainTmStatus
    /// reports IsAbnormal. ToggleHighlightAbnormalStatusesActive flips it.
    /// </summary>
    public bool IsHighlightAbnormalStatusesActive { get; private set; }

    /// <summary>
    /// When set, Paint marks elements that do not implement IGroundingDeviceElement and whose
    /// MainTmStatus has IsNormalStatusOff.
    /// </summary>
    public bool IsHighlightNormalOffForNonGroundingStatusesActive { get; private set; }

    /// <summary>
    /// When set, Paint times the frame and draws a red text block in screen pixels at the top left.
    /// </summary>
    public bool IsOutputDebugInformationActive { get; private set; }

    /// <summary>
    /// True between SetTopologyTraceElementsToHighlight and ClearTopologyTraceElementsToHighlight.
    /// </summary>
    public bool IsSpecificHighlightActive { get; private set; }

    /// <summary>
    /// Paint draws the selection marker only for this element; null means nothing is drawn.
    /// </summary>
    private Element _elementToHighlight;
    /// <summary>
    /// Permitted-ground placards are painted and hit-tested only in the PortableGround bindings
    /// mode.
    /// </summary>
    private bool ShowPermittedGrounds => BindingsMode == SchemeBindingsMode.PortableGround;

    #endregion

    #region Методы рисования

    /// <summary>
    /// x and y are the pan offset in screen pixels and scale is the zoom. The canvas is translated
    /// and then scaled, so a scene point p lands at p * scale + (x, y).
    /// </summary>
    public void Paint(SKCanvas canvas, float x, float y, float scale, int canvasWidth, int canvasHeight)
    {
        // Stored so that other code reading SchemeCurrentScale sees the zoom of the frame being
        // drawn.
        SchemeCurrentScale = scale;
        // The stopwatch exists only in debug mode, and the return check after the overlays relies
        // on it being null otherwise.
        var stopwatch = IsOutputDebugInformationActive ? System.Diagnostics.Stopwatch.StartNew() : null;
        canvas.Clear(BgColor);
        canvas.Translate(x, y);
        canvas.Scale(scale);
        // These lists defer placards and status overlays until every element has been drawn, so no
        // later element in Z order can cover them.
        List<Element> elementsWithPlacards = [];
        List<Element> elementsWithGrounds = [];
        List<Element> elementsWithAbnormalStatus = [];
        List<Element> elementsWithOffNonGroundStatus = [];
        var cnt = 0;
        foreach (Element element in SortedElements)
        {
            // GetCanvasScreen gives the visible area in scene coordinates, which IsVisibleOnScreen
            // tests against.
            if (element.IsHidden || !element.IsVisibleOnScreen(GetCanvasScreen(x, y, scale, canvasWidth, canvasHeight))
                                 || !element.IsDetailLevelVisibleNow(scale)) continue;
            // Counts every element that passes the filter, dummies included; the debug overlay
            // shows this number.
            cnt++;
            // Dummy elements draw themselves without the per-element transform and are never
            // queued for placards.
            if (element.IsDummy)
            {
                element.PaintDummy(canvas);
            }
            else
            {
                // Save and Restore keep the element's transform from leaking into the next
                // element. The label is painted after Restore, in plain scene coordinates.
                canvas.Save();
                TransformForElement(canvas, element);
                element.Paint(canvas);
                canvas.Restore();
                element.PaintLabel(canvas);

                if (element.HasPlacards) elementsWithPlacards.Add(element);
            }

            // Elements that allow a ground but carry no ground placard yet are queued for a
            // permitted-ground marker. Dummies can qualify too.
            if (ShowPermittedGrounds && element.IsGroundPermitted && !element.HasGroundPlacard) elementsWithGrounds.Add(element);
            // Grounding devices are excluded from the normal-off highlight, even when their status
            // is normally off.
            if (IsHighlightNormalOffForNonGroundingStatusesActive && element is not IGroundingDeviceElement
                                                                  && element.MainTmStatus is not null
                                                                  && element.MainTmStatus.IsNormalStatusOff)
                elementsWithOffNonGroundStatus.Add(element);
            if (IsHighlightAbnormalStatusesActive && element.MainTmStatus is not null && element.MainTmStatus.IsAbnormal)
                elementsWithAbnormalStatus.Add(element);
        }

        // Placards go after all elements so they cover whatever lies underneath them.
        foreach (Element el in elementsWithPlacards) el.PaintPlacards(canvas);

        // Overlay order is selection, then permitted grounds, then abnormal statuses, then
        // normal-off statuses; each later group paints over the earlier ones.
        _elementToHighlight?.PaintIsSelected(canvas);
        elementsWithGrounds.ForEach(el => el.PermittedGround?.Paint(canvas));
        elementsWithAbnormalStatus.ForEach(el => el.PaintHasAbnormalStatus(canvas));
        elementsWithOffNonGroundStatus.ForEach(el => el.PaintHasNormalOffStatus(canvas));
        if (!IsOutputDebugInformationActive || stopwatch is null) return;
        long elapsed = stopwatch.ElapsedMilliseconds;
        // ResetMatrix drops the pan and zoom, so the debug text stays at fixed pixel positions.
        canvas.ResetMatrix();
        using var paint = new SKPaint();
        paint.Typeface = FontUtil.GetTypeface(true, false);
        paint.TextSize = 16f;
        paint.Color = SKColors.Red;
        // Shows the pan offset truncated to integers and the scale with two decimals, for example
        // "120:-40     1.50".
        canvas.DrawText($"{(int)x}:{(int)y}     {scale:0.00}", new SKPoint(20, 30), paint);
        canvas.DrawText($"{Level}", new SKPoint(20, 55), paint);
        // Shows the number of elements drawn this frame and the sizes of the status and analog tag
        // indexes.
        canvas.DrawText($"Элем.: {cnt}     ТС: {IndexedTmStatuses.Count}     ТИ: {IndexedTmAnalogs.Count}",
            new SKPoint(20, 80), paint);
        canvas.DrawText($"Время:  {elapsed} мс", new SKPoint(20, 105), paint);
    }

    // Версия Paint, которая рисует все на картинку, а не на полотно.
    public void PaintToStream(Stream outputStream, float x = 0f, float y = 0f, float scale = 1f, int canvasWidth = -1, int canvasHeight = -1)
    {
        // Unlike Paint, the surface size here comes from the arguments rather than from an
        // existing canvas.
        SchemeCurrentScale = scale;
        // The value -1 selects the scheme size. For example, SizeX 1920 with the default x = 0 and
        // scale = 1 yields a 1920-pixel-wide image that starts at the scene origin.
        canvasWidth = canvasWidth == -1 ? SizeX : canvasWidth;
        canvasHeight = canvasHeight == -1 ? SizeY : canvasHeight;
        var imageInfo = new SKImageInfo(canvasWidth, canvasHeight);
        // The surface is disposed at the end of the method, after its snapshot has been encoded.
        using var surface = SKSurface.Create(imageInfo);
        SKCanvas canvas = surface.Canvas;
        canvas.Clear(BgColor);
        canvas.Translate(x, y);
        canvas.Scale(scale);
        // Сначала обычная отрисовка, элементы с плашками запоминаются
        List<Element> elementsWithPlacards = [];
        foreach (Element element in SortedElements)
        {
            if (element.IsHidden || !element.IsVisibleOnScreen(GetCanvasScreen(x, y, scale, canvasWidth, canvasHeight))
                                 || !element.IsDetailLevelVisibleNow(scale)) continue;
            if (element.IsDummy)
            {
                element.PaintDummy(canvas);
                // Dummies skip the transform and are never queued for placards, just as in Paint.
                continue;
            }

            canvas.Save();
            TransformForElement(canvas, element);
            element.Paint(canvas);
            canvas.Restore();
            element.PaintLabel(canvas);
            if (element.HasPlacards) elementsWithPlacards.Add(element);
        }

        // Затем отрисовка плашек (для того, чтобы плашки накрыли все, что может быть под ними)
        foreach (Element element in elementsWithPlacards) element.PaintPlacards(canvas);

        // The timestamp is drawn in screen pixels using local time, after the matrix has been
        // reset.
        if (SchemeSettings.SchemeAddTimestampToStream)
        {
            canvas.ResetMatrix();
            using var paint = new SKPaint();
            paint.Typeface = FontUtil.GetTypeface(false, false);
            paint.TextSize = 12f;
            paint.Color = Draw.ColorDateTime;
            canvas.DrawText(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"), new SKPoint(10, 20), paint);
        }

        // Сохраняем сразу в PNG
        using SKImage image = surface.Snapshot();
        using SKData data = image.Encode(SKEncodedImageFormat.Png, 100);
        // Writes the PNG bytes to the caller's stream. The method does not dispose outputStream.
        data.SaveTo(outputStream);
    }

    // Версия Paint для рисования неквитированых элементов на отдельном полотне
    public void PaintUnacked(SKCanvas canvas, float x, float y, float scale, int canvasWidth, int canvasHeight)
    {
        // With the None style the overlay canvas is left exactly as it was, not even cleared.
        if (SchemeSettings.SchemeUnackedStyle == SettingsSchemeUnackedStyle.None) return;
        // Clear without a color makes the canvas transparent, so only the red marks show when it
        // is layered over the scheme.
        canvas.Clear();
        canvas.Translate(x, y);
        canvas.Scale(scale);

        using var paint = new SKPaint();
        // The blinking and constant border styles produce the same stroke here; only the
        // background style fills the rectangle.
        switch (SchemeSettings.SchemeUnackedStyle)
        {
            case SettingsSchemeUnackedStyle.BlinkingRedBackground:
                paint.IsStroke = false;
                paint.Color = SKColors.Red;
                break;
            case SettingsSchemeUnackedStyle.BlinkingRedBorder:
            case SettingsSchemeUnackedStyle.ConstantRedBorder:
                paint.IsStroke = true;
                paint.StrokeWidth = 3f;
                paint.Color = SKColors.Red;
                break;
        }

        foreach (Element element in SortedElements)
        {
            // Only non-dummy, visible elements whose main status is unacknowledged get a mark.
            if (element.IsDummy || element.MainTmStatus is null || !element.MainTmStatus.IsUnacked || element.IsHidden 
                || !element.IsVisibleOnScreen(GetCanvasScreen(x, y, scale, canvasWidth, canvasHeight))
                || !element.IsDetailLevelVisibleNow(scale)) continue;
            // SKRect is a struct, so Inflate changes a local copy. For example, a bound from 10 to
            // 20 becomes 8 to 22, and element.Bound is left untouched.
            SKRect bounds = element.Bound;
            bounds.Inflate(2f, 2f);
            canvas.DrawRect(bounds, paint);
        }
    }

    /// <summary>
    /// The maxima start at 0, so the right and bottom edges never fall below 0. For elements
    /// spanning x 100 to 900, Bound runs from 150 to 850. SizeX and SizeY are taken from the maxima
    /// only while both are still 0, which happens when no sheet size was parsed.
    /// </summary>
    public void SetBound()
    {
        float minX = float.MaxValue, minY = float.MaxValue, maxX = 0, maxY = 0;
        foreach (Element element in SortedElements)
        {
            if (element.Bound.Left < minX)
                minX = element.Bound.Left;
            if (element.Bound.Top < minY)
                minY = element.Bound.Top;
            if (element.Bound.Right > maxX)
                maxX = element.Bound.Right;
            if (element.Bound.Bottom > maxY)
                maxY = element.Bound.Bottom;
        }

        Bound = new SKRect(minX + BoundMargin, minY + BoundMargin, maxX - BoundMargin, maxY - BoundMargin);
        if (SizeX == 0 && SizeY == 0)
        {
            SizeX = (int)maxX;
            SizeY = (int)maxY;
        }
    }

    /// <summary>
    /// Tests whether the visible area, in scene coordinates, overlaps Bound.
    /// </summary>
    public bool IsAnythingVisibleOnCanvasScreen(float x, float y, float scale, int canvasWidth, int canvasHeight)
    {
        return GetCanvasScreen(x, y, scale, canvasWidth, canvasHeight).IntersectsWith(Bound);
    }

    /// <summary>
    /// Undoes the translate-then-scale mapping. For example, x = -200, scale 2 and width 800 give
    /// left 100 and right 500.
    /// </summary>
    private static SKRect GetCanvasScreen(float x, float y, float scale, int canvasWidth, int canvasHeight)
    {
        return new SKRect(
            -x / scale,
            -y / scale,
            -x / scale + canvasWidth / scale,
            -y / scale + canvasHeight / scale);
    }

    /// <summary>
    /// Skia applies these calls to the geometry in reverse order, so the element is scaled, then
    /// mirrored, then rotated about its anchor, and finally moved to that anchor.
    /// </summary>
    private static void TransformForElement(SKCanvas canvas, Element element)
    {
        TranslateForElement(canvas, element);
        RotateForElement(canvas, element);
        MirrorForElement(canvas, element);
        ScaleForElement(canvas, element);
    }

    /// <summary>
    /// IXyElement elements are anchored at X and Y; all others are anchored at their first point,
    /// X1 and Y1.
    /// </summary>
    private static void TranslateForElement(SKCanvas canvas, Element element)
    {
        if (element is IXyElement)
            canvas.Translate(element.X, element.Y);
        else
            canvas.Translate(element.X1, element.Y1);
    }

    private static void RotateForElement(SKCanvas canvas, Element element)
    {
        // Rotation happens only when it is enabled and the angle is non-zero, and it turns about
        // the anchor because translation came first.
        if (element.IsRotateEnabled && element.RotateAngle != 0)
            canvas.RotateDegrees(element.RotateAngle);
    }

    private static void MirrorForElement(SKCanvas canvas, Element element)
    {
        // Scale(-1, 1) flips the element horizontally about its anchor.
        if (element.IsMirrorEnabled && element.IsMirrored)
            canvas.Scale(-1, 1);

    }

    private static void ScaleForElement(SKCanvas canvas, Element element)
    {
        // An exact factor of 1 is skipped; any other value scales both axes equally.
        if (!element.Scale.Equals(1))
            canvas.Scale(element.Scale);
    }

    public void ToggleOutputDebugInformation()
    {
        IsOutputDebugInformationActive = !IsOutputDebugInformationActive;
    }

    public void ToggleHighlightAbnormalStatusesActive()
    {
        IsHighlightAbnormalStatusesActive = !IsHighlightAbnormalStatusesActive;
    }

    public void ToggleHighlightNormalOffForNonGroundingStatusesActive()
    {
        IsHighlightNormalOffForNonGroundingStatusesActive = !IsHighlightNormalOffForNonGroundingStatusesActive;
    }

    /// <summary>
    /// Passing null clears the selection marker on the next Paint.
    /// </summary>
    public void SetElementToHighlight(Element element)
    {
        _elementToHighlight = element;
    }

    /// <summary>
    /// The previous trace is cleared first, so only the given ids end up marked. Ids with no
    /// element produce an empty list and are ignored.
    /// </summary>
    public void SetTopologyTraceElementsToHighlight(List<Guid> elementIds)
    {
        ClearTopologyTraceElementsToHighlight();
        foreach (var id in elementIds)
        {
            foreach (var element in FindAllElementsById(id))
            {
                element.IsSpecificHighlighted = true;
            }
        }

        IsSpecificHighlightActive = true;
    }

    public void ClearTopologyTraceElementsToHighlight()
    {
        IsSpecificHighlightActive = false;
        foreach (var element in SortedElements)
        {
            element.IsSpecificHighlighted = false;
        }
    }

    /// <summary>
    /// Uses the first "DocumentBounds" auto entry that parses. SKRect.Create treats its third and
    /// fourth arguments as width and height, so the parsed x2 and y2 become the size of the
    /// rectangle.
    /// </summary>
    private bool TryGetDocumentBounds(XmlCimSchemeNode xmlNode, out SKRect bounds)
    {
        bounds = SKRect.Empty;
        if (xmlNode.AutoGroup == null || xmlNode.AutoGroup.Auto.Count == 0) return false;
        foreach (var a in xmlNode.AutoGroup.Auto.Where(a => a.Key == "DocumentBounds"))
        {
            if (!Util.TryParseComplexLocation(a.Value, out var x1, out var y1, out var x2, out var y2)) continue;
            bounds = SKRect.Create(x1, y1, x2, y2);
            return true;
        }

        return false;
    }

    /// <summary>
    /// The string is first read as a literal color. If that gives Empty and the string is not null,
    /// it is looked up as a voltage-level key. A null string returns the Util result directly, and
    /// an unknown key stays Empty.
    /// </summary>
    private SKColor GetColor(string s)
    {
        SKColor color = Util.GetSkColor(s);
        if (color != SKColors.Empty || s is null) return color;
        VoltageLevel voltageLevel = VoltageLevels.GetValOrDef(s);
        if (voltageLevel != null) color = voltageLevel.Color;
        return color;
    }

    /// <summary>
    /// Returns two named style documents, each giving a page background, voltage colors by
    /// StyleKey, node styles and link widths or dash patterns. A new dictionary is built on every
    /// call, and some voltage entries carry no Color attribute.
    /// </summary>
    private Dictionary<string, string> GetBuiltinStyles()
    {
        return new Dictionary<string, string>
        {
            {
                "Builtin1", """

                                      <root PageBackground="#505050">
                                      <voltages>
                                      <v StyleKey="500" Color="#A50F0A" />
                                      <v StyleKey="220" Color="#C8C800" />
                                      <v StyleKey="110" Color="#00B4C8" />
                                      <v StyleKey="35" Color="#826432" />
                                      <v StyleKey="10" Color="#640064" />
                                      <v StyleKey="6" Color="#C89664" />
                                      <v StyleKey="0.4" Color="#BEBEBE" />
                                      <v StyleKey="0" Color="#FFFFFF" />
                                      <v StyleKey="Ген" Color="#E646E6" />
                                      </voltages>
                                      <nodes>
                                      <n StyleId="1" StrokeColor="#C4C4C4" LabelStrokeColor="#FFBE00" />
                                      <n StyleId="101" />
                                      <n StyleId="102" />
                                      <n StyleId="103" />
                                      </nodes>
                                      <links>
                                      <l StyleId="1" Width="1.5" />
                                      <l StyleId="2" Width="2" DashArray="6 3" />
                                      <l StyleId="3" Width="2" DashArray="2 3" />
                                      <l StyleId="101" Width="1" />
                                      <l StyleId="102" Width="1" />
                                      <l StyleId="103" Width="1" />
                                      </links>
                                      </root>
                            """
            },
            {
                "Builtin2", """

                                      <root PageBackground="#000000">
                                      <voltages>
                                      <v StyleKey="500" />
                                      <v StyleKey="220" Color="#0099FF" />
                                      <v StyleKey="110" Color="#FF0000" />
                                      <v StyleKey="35" Color="#00AA00" />
                                      <v StyleKey="10" Color="#FF8000" />
                                      <v StyleKey="6" Color="#0000FF" />
                                      <v StyleKey="0.4" Color="#CC64CC" />
                                      <v StyleKey="0" Color="#FFFFFF" />
                                      <v StyleKey="Ген" />
                                      </voltages>
                                      <nodes>
                                      <n StyleId="1" StrokeColor="#C4C4C4" LabelStrokeColor="#F3F3EA" />
                                      <n StyleId="101" />
                                      <n StyleId="102" />
                                      <n StyleId="103" />
                                      </nodes>
                                      <links>
                                      <l StyleId="1" Width="1.5" />
                                      <l StyleId="2" Width="2" DashArray="6 3" />
                                      <l StyleId="3" Width="2" DashArray="2 3" />
                                      <l StyleId="101" Width="1" />
                                      <l StyleId="102" Width="1" />
                                      <l StyleId="103" Width="1" />
                                      </links>
                                      </root>
                            """
            }
        };
    }

    #endregion

    /// <summary>
    /// The mapping is deterministic and keeps distinct integers distinct. For example, 5 becomes
    /// 00000005-0000-0000-0000-000000000000.
    /// </summary>
    private static Guid GenerateGuidFromInt(int id)
    {
        // Создаем Guid, используя массив байтов и другие компоненты, которые должны быть равны нулю
        return new Guid(id, 0, 0, new byte[8]);
    }
}
