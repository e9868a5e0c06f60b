/*
 * Holds the state and behavior shared by scheme elements in a Scene: geometry with a cached
 * bounding rectangle, telemetry tags, placards and bindings, highlight and status-mark painting,
 * and a per-element Jint script. After geometry changes PrepareBound must run, since hit tests,
 * visibility checks and highlight outlines all read the cached rectangle. Most methods dereference
 * Scene with the null-forgiving operator, so Scene must be assigned first. InitScriptEngine runs a
 * script once, and InvokeScriptUpdate then calls its update function. The script reads and writes
 * properties through GetProperty and SetProperty, and each change is reported to the Scene.
 */
using SkiaSharp;
using System.ComponentModel;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Belbeno.Oik.Web.ClientX.Util;
using Jint;
using Jint.Native;
using Jint.Parser;
using System.Text.RegularExpressions;
using Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements;

using Belbeno.Oik.Web.ClientX.Models.Scheme;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme;

public abstract class Element : Scheme.IPlacardHost
{
    /// <summary>
    /// Padding added on every side of an element's geometry when PrepareBound builds the bound. It
    /// is added again around the bound when a highlight outline is drawn.
    /// </summary>
    public const float BoundMargin = 2f;

    /// <summary>
    /// Cached rectangle filled only by PrepareBound. Until that runs it stays the default empty
    /// rectangle, so hit tests and visibility checks do not match the element body.
    /// </summary>
    private SKRect _bound;
    /// <summary>
    /// Jint engine, created by InitScriptEngine only when Script is non-empty. Otherwise it stays
    /// null, and InvokeScriptUpdate checks for that.
    /// </summary>
    private Engine? _scriptEngine;

    // Another elements
    public List<ElementPlacard> Placards { get; } = new();
    /// <summary>
    /// TmPlacards keeps every placard passed to AddPlacard. Placards only gets those for which
    /// ElementPlacard.Create returns a wrapper, so the two lists can differ in length. Painting and
    /// the placard checks below read Placards only.
    /// </summary>
    public List<TmPlacard> TmPlacards { get; } = new();
    /// <summary>
    /// Raw binding list. The lookup properties below scan it on every read and return the first
    /// binding of the wanted type, so a later binding of the same type is never returned by them.
    /// </summary>
    public List<CimBinding> Bindings { get; } = new();

    // Main properties
    public Scene? Scene { get; set; }
    /// <summary>
    /// Read-only view of the cached rectangle. It goes stale after X, Y, the corner coordinates,
    /// Scale or RotateAngle change, until PrepareBound is called again.
    /// </summary>
    public SKRect Bound => _bound;
    /// <summary>
    /// Changed only by the script property setter in this type.
    /// </summary>
    public bool IsHidden { get; private set; }
    public Guid Id { get; set; }
    public NodeClassId ClassId { get; set; }
    public ushort Z { get; set; }
    public VoltageLevel VoltageLevel { get; set; }
    public string Name { get; set; } = null!;
    /// <summary>
    /// X and Y are the center of elements implementing IXyElement. Other elements are placed by the
    /// corner pairs X1,Y1 and X2,Y2; see PrepareBound.
    /// </summary>
    public float X { get; set; }
    public float Y { get; set; }
    public float X1 { get; set; }
    public float Y1 { get; set; }
    public float X2 { get; set; }
    public float Y2 { get; set; }
    public bool IsMirrored { get; set; }
    /// <summary>
    /// Angle in degrees. PrepareBound handles 0, 90, 180 and 270 itself and passes other values to
    /// Util helpers. Each status mark rotates the canvas back by this amount.
    /// </summary>
    public short RotateAngle { get; set; }
    /// <summary>
    /// Multiplies the half-sizes of IXyElement bounds. The default value 1 skips the
    /// multiplication.
    /// </summary>
    public float Scale { get; set; } = 1;
    /// <summary>
    /// Lowest scene scale at which IsDetailLevelVisibleNow reports the element as visible. The
    /// default 0 lets it show at any non-negative scale.
    /// </summary>
    public float MinScaleFromDetailLevel { get; set; }
    /// <summary>
    /// ColorDefault is the base color that scripts set and read. Color is what is currently
    /// painted: UpdateForHighlightMode swaps it to a translucent color and later back to
    /// ColorDefault.
    /// </summary>
    public SKColor ColorDefault { get; set; }
    public SKColor Color { get; set; }
    public SKColor BgColor { get; set; }
    public SKColor BorderColor { get; set; }
    public ElementLabel? Label { get; set; }
    public bool ArePointerEventsDisabled { get; set; }
    public TmStatus? MainTmStatus { get; set; }
    public TmAnalog? MainTmAnalog { get; set; }
    public TmAccum? MainTmAccum { get; set; }
    /// <summary>
    /// Script source. InitScriptEngine clears it after one run, whether or not the run succeeded.
    /// </summary>
    public string? Script { get; set; } = string.Empty;
    public bool HasMainTmStatus => MainTmStatus != null;
    public bool HasMainTmAnalog => MainTmAnalog != null;
    public bool HasMainTmAccum => MainTmAccum != null;
    public bool HasMainTmTag => HasMainTmStatus || HasMainTmAnalog || HasMainTmAccum;
    /// <summary>
    /// When more than one tag is set, a status wins over an analog and an analog wins over an
    /// accumulator. MainTmAddr follows the same order.
    /// </summary>
    public TmTag? MainTmTag => MainTmStatus ?? (TmTag?)MainTmAnalog ?? MainTmAccum;
    public TmAddr? MainTmAddr => MainTmStatus?.TmAddr ?? MainTmAnalog?.TmAddr ?? MainTmAccum?.TmAddr;

    public CimBinding? HyperlinkBinding => Bindings.FirstOrDefault(b => b.BindingType == CimBindingType.Hyperlink);
    /// <summary>
    /// Any of four click binding types counts here, and the first one found in Bindings wins.
    /// </summary>
    public CimBinding? DocumentForClickBinding => Bindings.FirstOrDefault(b => b.BindingType is CimBindingType.DocumentForClickThisTab or CimBindingType.DocumentForClickNewTab or CimBindingType.FileDownload or CimBindingType.DocumentForClickUniqueTab);
    public CimBinding? ProcessForClickBinding => Bindings.FirstOrDefault(b => b.BindingType == CimBindingType.ProcessForClick);
    public CimBinding? ScriptForClickBinding => Bindings.FirstOrDefault(b => b.BindingType == CimBindingType.CalcScriptForClick);
    /// <summary>
    /// Builds a new list on each read, so every read allocates.
    /// </summary>
    public List<CimBinding> TechParamBindings => Bindings.Where(b => b.BindingType == CimBindingType.TechParam).ToList();

    /// <summary>
    /// Set by AddPermittedGround and cleared by ClearPermittedGround. Its presence alone decides
    /// IsGroundPermitted.
    /// </summary>
    public ElementPlacard? PermittedGround { get; set; }

    /// <summary>
    /// True for any angle that is a multiple of 180, including 0, 180, -180 and 360. Angles of 90
    /// or 270 give false.
    /// </summary>
    protected bool IsNotPerpendicular => RotateAngle % 180 == 0;

    public bool HasPlacards => Placards.Any();
    public bool HasGroundPlacard => Placards.Any(pl => pl.Placard.IsGround);
    public bool HasGapPlacard => Placards.Any(pl => pl.Placard.IsGap);
    public bool HasDocumentForClickBinding => DocumentForClickBinding != null;
    public bool HasHyperlinkBinding => HyperlinkBinding != null;
    public bool IsGroundPermitted => PermittedGround != null;

    public string DisplayName
    {
        get
        {
            // Falls back from the element's own name to the main tag's name and finally to an
            // empty string, so the result is never null.
            if (!String.IsNullOrEmpty(Name))
                return Name;
            if (!String.IsNullOrEmpty(MainTmTag?.Name))
                return MainTmTag.Name;
            return string.Empty;
        }
    }


    // Topology mode
    public CimTopologyStatus TopologyStatus { get; set; }
    /// <summary>
    /// Marks this element as part of the current specific highlight. While the Scene has such a
    /// highlight active, every non-analog element without this flag counts as IsDummy.
    /// </summary>
    public bool IsSpecificHighlighted { get; set; }

    // Dynamic state
    public bool IsDummy => this is not AnalogElement && Scene!.IsSpecificHighlightActive && !IsSpecificHighlighted;

    /// <summary>
    /// Draws only a filled rectangle over the bound, in the Scene's translucent inverted background
    /// color, instead of the real symbol.
    /// </summary>
    public virtual void PaintDummy(SKCanvas c)
    {
        using var paint = new SKPaint();
        paint.IsStroke = false;
        paint.Color = Scene!.InvertedBgColorTransparent;
        c.DrawRect(Bound, paint);
    }

    public virtual void PaintForNavigator(SKCanvas canvas)
    {
        using var paint = new SKPaint();
        paint.IsStroke = false;
        // An SKColor that converts to 0 is SKColor.Empty (transparent black). An element with no
        // background therefore fills with its stroke color instead.
        paint.Color = BgColor != 0 ? BgColor : Color;
        canvas.DrawRect(Bound, paint);
    }

    public void PaintLabel(SKCanvas canvas)
    {
        Label?.Paint(canvas);
    }

    public void PaintPlacards(SKCanvas canvas)
    {
        // Placards are painted in list order, so later ones cover earlier ones where they overlap.
        Placards.ForEach(pl => pl.Paint(canvas));
    }

    // View
    public abstract int Width { get; }
    public abstract int Height { get; }

    public abstract bool IsRotateEnabled { get; }

    public abstract bool IsMirrorEnabled { get; }

    public abstract void Paint(SKCanvas c);

    public bool IsVisibleOnScreen(SKRect screen)
    {
        // The element counts as visible when its body bound intersects the screen, or when a label
        // exists and the label bound intersects it.
        return screen.IntersectsWith(_bound) || Label != null && screen.IntersectsWith(Label.Bound);
    }

    public bool IsDetailLevelVisibleNow(float sceneScale)
    {
        // For example, with MinScaleFromDetailLevel 0.5, a scene scale of 0.5 shows the element
        // and 0.49 hides it.
        return (sceneScale >= MinScaleFromDetailLevel);
    }

    // Other public methods
    public void AddBinding(CimBinding binding)
    {
        // Appended without a duplicate check. The lookup properties above return only the first
        // binding of each type.
        Bindings.Add(binding);
    }

    public void ClearPlacards()
    {
        TmPlacards.Clear();
        Placards.Clear();
    }

    public void AddPlacard(TmPlacard tmPlacard)
    {
        TmPlacards.Add(tmPlacard);
        // Create may return null. The placard then stays in TmPlacards, but nothing is drawn for
        // it.
        var elementPlacard = ElementPlacard.Create(this, tmPlacard);
        if (elementPlacard != null)
            Placards.Add(elementPlacard);
    }

    public void ClearBindings()
    {
        Bindings.Clear();
    }

    protected void UpdatePaintWeight(SKPaint paint)
    {
        // Arms are tried in order, so a type matching several arms gets the first one. Types that
        // are not listed and do not implement IDeviceElement use the equipment weight.
        var weight = this switch
        {
            Transformer => Scene!.SchemeSettings.SchemeTransformerWeight,
            BusBar => Scene!.SchemeSettings.SchemeBusBarWeight,
            Junction or NonIntersection or ForkBus or ForkSection or ForkCablePack or Link => Scene!.SchemeSettings.SchemeJunctionWeight,
            CableLine => Scene!.SchemeSettings.SchemeCableLineWeight,
            AirLine => Scene!.SchemeSettings.SchemeAirLineWeight,
            CommunicationLine => Scene!.SchemeSettings.SchemeCommunicationLineWeight,
            PipeLine or PipePlug or PipePlugFlanged or PipePlugThreaded or PipeConnector or PipeConnectorFlanged or PipeConnectorUnion or PipeConnectorMuft => Scene!.SchemeSettings.SchemePipeLineWeight,
            IDeviceElement => Scene!.SchemeSettings.SchemeDeviceWeight,
            _ => Scene!.SchemeSettings.SchemeEquipmentWeight,
        };
        // Passes both the configured weight and that weight times the current scheme scale; for
        // example, weight 2 at scale 1.5 gives 3.
        Draw.SetStrokeWidth(paint, weight, weight * Scene!.SchemeCurrentScale);
    }

    protected void UpdatePaintStyle(SKPaint paint)
    {
        // Only the three line kinds get a path effect from settings, sized by their own weight
        // times the current scale. Every other element leaves the paint's path effect as it was.
        switch (this)
        {
            case CableLine:
                Draw.SetPathEffect(paint, Scene!.SchemeSettings.SchemeCableLineStyle, Scene.SchemeSettings.SchemeCableLineWeight *
                                                          Scene.SchemeCurrentScale);
                break;
            case AirLine:
                Draw.SetPathEffect(paint, Scene!.SchemeSettings.SchemeAirLineStyle, Scene.SchemeSettings.SchemeAirLineWeight *
                                                          Scene.SchemeCurrentScale);
                break;
            case CommunicationLine:
                Draw.SetPathEffect(paint, Scene!.SchemeSettings.SchemeCommunicationLineStyle, Scene.SchemeSettings.SchemeCommunicationLineWeight *
                                                          Scene.SchemeCurrentScale);
                break;
        }
    }
    public void PaintHasAbnormalStatus(SKCanvas canvas)
    {
        // The four public highlight painters differ only in color and all go through the virtual
        // PaintHighlight. A subclass that overrides it therefore changes all four at once.
        PaintHighlight(canvas, Draw.ColorHasAbnormalStatus);
    }

    public void PaintHasNormalOffStatus(SKCanvas canvas)
    {
        PaintHighlight(canvas, Draw.ColorHasNormalOffStatus);
    }

    public void PaintIsInTopologyTrace(SKCanvas canvas)
    {
        PaintHighlight(canvas, Draw.ColorIsInTopologyTrace);
    }

    public void PaintIsSelected(SKCanvas canvas)
    {
        PaintHighlight(canvas, Scene!.InvertedBgColor);
    }

    protected void BasePaintHighlight(SKCanvas canvas, SKColor color)
    {
        using var paint = new SKPaint();
        paint.IsStroke = true;
        paint.Color = color;
        paint.StrokeWidth = 3;
        // The outline is drawn on an inflated copy, so the stored bound is unchanged. Because the
        // bound already includes BoundMargin, the 3-wide outline sits another 2 units outside it.
        var bound = Util.CopyRect(Bound);
        bound.Inflate(BoundMargin, BoundMargin);
        canvas.DrawRect(bound, paint);
        // The label gets its own separate outline rather than one rectangle spanning both.
        if (Label != null)
        {
            var labelBound = Util.CopyRect(Label.Bound);
            labelBound.Inflate(BoundMargin, BoundMargin);
            canvas.DrawRect(labelBound, paint);
        }
    }

    protected virtual void PaintHighlight(SKCanvas canvas, SKColor color)
    {
        BasePaintHighlight(canvas, color);
    }

    /// <summary>
    /// Does nothing in the base type. Overrides supply topology behavior.
    /// </summary>
    public virtual void UpdateTopology() { }

    public virtual void UpdateForHighlightMode(bool isHighlightActive)
    {
        // Entering highlight mode replaces the painted color with the translucent inverted
        // background. Leaving it restores ColorDefault, so any value written directly to Color in
        // between is lost.
        Color = isHighlightActive ? Scene!.InvertedBgColorTransparent : ColorDefault;
    }

    public void ClearPermittedGround()
    {
        PermittedGround = null;
    }

    public void AddPermittedGround(TmPlacardType type, TmPlacardPosition position, float scale)
    {
        // Replaces any previously permitted ground for this element.
        PermittedGround = ElementPlacard.CreatePermittedGround(this, type, position, scale);
    }

    public bool CanPortableGroundBeAdded()
    {
        // The check continues only if grounds are allowed for custom elements in settings, or this
        // element has a PermittedGround. Without either, a ground can never be added.
        if (!Scene!.SchemeSettings.IsSchemeGroundAllowedForCustomElements && !IsGroundPermitted)
            return false;
        // Only the first binding that is a ground operational lock and carries a TmStatus decides
        // the result. Later ones are never examined, and with none the answer is true.
        foreach (var binding in Bindings)
        {
            if (!binding.IsGroundOperLock)
                continue;
            if (binding.TmTag is not TmStatus bindingTmStatus)
                continue;
            var operLockMarkType = Scene.SchemeSettings.SchemeMarkOperLockStatus;
            // With the mark setting On, the result is true when that status reports IsOff. With
            // any other setting, the result is true when the status reports IsOn.
            var isOperLockMarkShownAsOff = operLockMarkType == SettingsSchemeMarkOperLockStatus.On;
            return !isOperLockMarkShownAsOff && bindingTmStatus.IsOn ||
                   isOperLockMarkShownAsOff && bindingTmStatus.IsOff;
        }
        return true;
    }

    public void PrepareBound()
    {
        if (this is IXyElement)
        {
            // The half-sizes include the margin before scaling, so the margin grows with Scale.
            // Example: Width 20, Height 10, Scale 2, RotateAngle 90 at X 100, Y 50. Then dx 12 and
            // dy 7 become 24 and 14, are swapped to 14 and 24, and give a bound from (86, 26) to
            // (114, 74).
            var dx = (Width / 2f) + BoundMargin;
            var dy = (Height / 2f) + BoundMargin;
            if (!Scale.Equals(1))
            {
                dx *= Scale;
                dy *= Scale;
            }
            // At 0 and 180 the box keeps its shape, and 90 and 270 only swap the half-sizes. Any
            // other angle gets new half-sizes from Util.GetUpdatedSizesAfterRotation.
            if (RotateAngle is not 0 and not 180)
            {
                if (RotateAngle is 90 or 270)
                {
                    (dx, dy) = (dy, dx);
                }
                else
                {
                    (dx, dy) = Util.GetUpdatedSizesAfterRotation(dx, dy, RotateAngle);
                }
            }
            _bound = new SKRect(X - dx, Y - dy, X + dx, Y + dy);
        }
        else
        {
            // Corner-based elements keep X1,Y1 as the anchor and pass the extents X2-X1 and Y2-Y1
            // through Util.GetUpdatedCoordsAfterRotation. Standardized then reorders the edges so
            // Left is at most Right and Top at most Bottom, even when the extents are negative.
            if (RotateAngle != 0)
            {
                var (newWidth, newHeight) = Util.GetUpdatedCoordsAfterRotation(X2 - X1, Y2 - Y1, RotateAngle);
                _bound = new SKRect(X1, Y1, X1 + newWidth, Y1 + newHeight).Standardized;
            }
            else
            {
                _bound = new SKRect(X1, Y1, X2, Y2).Standardized;
            }
            // Here the margin is added after standardizing and is not multiplied by Scale, unlike
            // the IXyElement branch.
            _bound.Inflate(BoundMargin, BoundMargin);
        }
        // The label's bound is recomputed together with the element's, so callers need only this
        // one call.
        Label?.PrepareBound();
    }

    protected bool BaseContainsPoint(float x, float y)
    {
        // A point inside the label bound also counts as a hit on the element.
        if (_bound.Contains(x, y))
            return true;
        return Label != null && Label.Bound.Contains(x, y);
    }

    public virtual bool ContainsPoint(float x, float y)
    {
        return BaseContainsPoint(x, y);
    }

    protected void DrawAnalogMarks(SKCanvas canvas, float bottomX, float bottomY)
    {
        // Analog and accumulator flags are combined, so either tag raising the flag is enough.
        // Both marks use the same anchor, so the manually set mark is drawn over the provider
        // mark.
        if ((MainTmAnalog?.HasTmProvider ?? false) || (MainTmAccum?.HasTmProvider ?? false))
        {
            if (Scene!.SchemeSettings.SchemeMarkAnalogHasTmProviderIsVisible)
            {
                DrawHasTmProviderMark(canvas, bottomX, bottomY);
            }
        }
        if ((MainTmAnalog?.IsManuallySet ?? false) || (MainTmAccum?.IsManuallySet ?? false))
        {
            if (Scene!.SchemeSettings.SchemeMarkAnalogManuallySetIsVisible)
            {
                DrawManuallySetMark(canvas, bottomX, bottomY);
            }
        }
    }

    protected void DrawDeviceMarks(SKCanvas canvas, DeviceStatus deviceStatus, float bottomX, float bottomY, float topX, float topY)
    {
        // нижний правый угол символа (снизу - в доп. опциях)
        if (deviceStatus.HasTmProvider && Scene!.SchemeSettings.SchemeMarkHasTmProviderIsVisible)
        {
            // All bottom marks share one anchor and are drawn in this order. A later mark
            // (manually blocked, then emergency delock or oper lock) covers an earlier one.
            DrawHasTmProviderMark(canvas, bottomX, bottomY);
        }
        if (deviceStatus.IsManuallySet && Scene!.SchemeSettings.SchemeMarkManuallySetIsVisible)
        {
            DrawManuallySetMark(canvas, bottomX, bottomY);
        }

        if (deviceStatus.IsManuallyBlocked && Scene!.SchemeSettings.SchemeMarkManuallyBlockedIsVisible)
        {
            DrawManuallyBlockedMark(canvas, bottomX, bottomY);
        }
        // When the status is emergency-delocked and that mark is enabled, the oper lock mark is
        // skipped. If the delock mark is disabled in settings, an oper-locked status still shows
        // its own mark.
        if (deviceStatus.IsEmergencyDelocked && Scene!.SchemeSettings.SchemeMarkEmergencyDelockIsVisible)
        {
            DrawEmergencyDelockMark(canvas, bottomX, bottomY);
        }
        else if (deviceStatus.IsOperLocked && Scene!.SchemeSettings.SchemeMarkOperLockIsVisible)
        {
            DrawOperLockMark(canvas, bottomX, bottomY);
        }

        // верхний левый угол символа
        if (deviceStatus.IsNormalStatusOff)
        {
            // Grounding and non-grounding devices each have their own visibility setting for the
            // normal-off mark.
            if ((this is IGroundingDeviceElement && Scene!.SchemeSettings.SchemeMarkNormalOffForGroundingIsVisible)
                || (this is not IGroundingDeviceElement && Scene!.SchemeSettings.SchemeMarkNormalOffForNonGroundingIsVisible))
                DrawNormalOffMark(canvas, topX, topY);
        }
        // Drawn at the same top anchor after the normal-off mark, so it covers that mark when both
        // apply.
        if (deviceStatus.IsAbnormal && Scene!.SchemeSettings.SchemeMarkAbnormalIsVisible)
        {
            DrawAbnormalMark(canvas, topX, topY);
        }
    }

    private void DrawManuallySetMark(SKCanvas canvas, float x, float y)
    {
        // Rotates by the negative of RotateAngle about the current canvas origin. The matching
        // Restore is at the end of the method.
        if (RotateAngle != 0)
        {
            canvas.Save();
            canvas.RotateDegrees(-RotateAngle);
        }

       const int radius = 6;
       // Scales around the anchor: after Scale(s) and Translate(x(1/s-1), y(1/s-1)), the anchor
       // maps to itself. Example with s 2 and x 10: the translation is -5, so x 10 lands at
       // (10-5)*2 = 10 and x 12 at 14, doubling the mark about the anchor. A scale of 0 or below
       // leaves the canvas unscaled.
       var scale = Scene!.SchemeSettings.SchemeMarksScale.GetScale();
       if (scale > 0)
       {
           canvas.Save();
           canvas.Scale(scale);
           canvas.Translate((x * ((1 / scale) - 1)), y * ((1 / scale) - 1));
       }

       using var symbol = new SKPath();
       using var paint = new SKPaint();
       // The outline is laid out from a corner 6 left of and 6 below the anchor. It spans x-6 to
       // x+4 and y-5 to y+6.
       var x1 = x - radius;
       var y1 = y + radius;
       symbol.MoveTo(x1 +  2, y1 - 0);
       symbol.LineTo(x1 +  2, y1 - 1);
       symbol.LineTo(x1 +  1, y1 - 1);
       symbol.LineTo(x1 +  1, y1 - 2);
       symbol.LineTo(x1 +  0, y1 - 2);
       symbol.LineTo(x1 +  0, y1 - 8);
       symbol.LineTo(x1 +  1, y1 - 8);
       symbol.LineTo(x1 +  1, y1 - 9);
       symbol.LineTo(x1 +  2, y1 - 9);
       symbol.LineTo(x1 +  2, y1 - 10);
       symbol.LineTo(x1 +  4, y1 - 10);
       symbol.LineTo(x1 +  4, y1 - 11);
       symbol.LineTo(x1 +  6, y1 - 11);
       symbol.LineTo(x1 +  6, y1 - 10);
       symbol.LineTo(x1 +  8, y1 - 10);
       symbol.LineTo(x1 +  8, y1 - 9);
       symbol.LineTo(x1 + 10, y1 - 9);
       symbol.LineTo(x1 + 10, y1 - 2);
       symbol.LineTo(x1 +  9, y1 - 2);
       symbol.LineTo(x1 +  9, y1 - 0);
       symbol.Close();
       // The same path is filled first and then outlined with a white stroke 1 wide, followed by
       // four short white strokes inside.
       paint.Color = Draw.ColorManuallySet;
       paint.IsStroke = false;
       canvas.DrawPath(symbol, paint);
       paint.Color = SKColors.White;
       paint.IsStroke = true;
       paint.StrokeWidth = 1;
       canvas.DrawPath(symbol, paint);
       canvas.DrawLine(x1 +  2, y1 - 10, x1 +  2, y1 -  6, paint);
       canvas.DrawLine(x1 +  4, y1 - 11, x1 +  4, y1 -  7, paint);
       canvas.DrawLine(x1 +  6, y1 - 11, x1 +  6, y1 -  7, paint);
       canvas.DrawLine(x1 +  8, y1 - 10, x1 +  8, y1 -  8, paint);

       // Up to two Save calls may have been made above, so both conditions are checked again and
       // each pops one level. The canvas leaves in the state it came in.
       if (RotateAngle != 0)
            canvas.Restore();
        if (scale > 0)
            canvas.Restore();
    }

     private void DrawManuallyBlockedMark(SKCanvas canvas, float x, float y)
    {
        // Reuses the manually set picture, so a manually blocked element looks the same as a
        // manually set one.
        DrawManuallySetMark(canvas, x, y);
    }

    /// <summary>
    /// Public, unlike the other mark painters, with the same counter-rotation and anchor scaling.
    /// Its body rectangle spans x-6 to x+4 and y-1 to y+6, with detail strokes drawn above it in
    /// fixed colors.
    /// </summary>
    public void DrawOperLockMark(SKCanvas canvas, float x, float y)
    {
        if (RotateAngle != 0)
        {
            canvas.Save();
            canvas.RotateDegrees(-RotateAngle);
        }

       const int radius = 6;
       var scale = Scene!.SchemeSettings.SchemeMarksScale.GetScale();
       if (scale > 0)
       {
           canvas.Save();
           canvas.Scale(scale);
           canvas.Translate((x * ((1 / scale) - 1)), y * ((1 / scale) - 1));
       }

       using var symbol = new SKPath();
       using var paint = new SKPaint();
       var x1 = x - radius;
       var y1 = y + radius;
       symbol.MoveTo(x1 + 0, y1 - 0);
       symbol.LineTo(x1 + 10, y1);
       symbol.LineTo(x1 + 10, y1 -  7);
       symbol.LineTo(x1 +  0, y1 -  7);
       symbol.Close();
       paint.Color = new SKColor(0xF9, 0xE4, 0x96);
       paint.IsStroke = false;
       canvas.DrawPath(symbol, paint);
       paint.Color = new SKColor(0xDC, 0x86, 0x2F);
       paint.IsStroke = true;
       paint.StrokeWidth = 1;
       canvas.DrawPath(symbol, paint);
       paint.Color = new SKColor(0xDC, 0x86, 0x2F);
       canvas.DrawLine(x1 + 2, y1 -  2, x1 + 3, y1 - 2, paint);
       canvas.DrawLine(x1 + 2, y1 -  5, x1 + 3, y1 - 5, paint);
       canvas.DrawLine(x1 + 7, y1 -  2, x1 + 8, y1 - 2, paint);
       canvas.DrawLine(x1 + 7, y1 -  5, x1 + 8, y1 - 5, paint);
       canvas.DrawLine(x1 + 5, y1 -  2, x1 + 5, y1 - 5, paint);
       paint.Color = new SKColor(0xD2, 0xD2, 0xD2);
       canvas.DrawLine(x1 + 1, y1 -  8, x1 + 3, y1 -  8, paint);
       canvas.DrawLine(x1 + 1, y1 -  9, x1 + 3, y1 -  9, paint);
       canvas.DrawLine(x1 + 7, y1 -  8, x1 + 9, y1 -  8, paint);
       canvas.DrawLine(x1 + 7, y1 -  9, x1 + 9, y1 -  9, paint);
       canvas.DrawLine(x1 + 1, y1 - 10, x1 + 9, y1 - 10, paint);
       canvas.DrawLine(x1 + 2, y1 - 11, x1 + 8, y1 - 11, paint);

        if (RotateAngle != 0)
            canvas.Restore();
        if (scale > 0)
            canvas.Restore();
    }

    /// <summary>
    /// Same body rectangle as the oper lock mark, but in the manually set color, with white and
    /// gray strokes instead.
    /// </summary>
    private void DrawEmergencyDelockMark(SKCanvas canvas, float x, float y)
    {
        if (RotateAngle != 0)
        {
            canvas.Save();
            canvas.RotateDegrees(-RotateAngle);
        }

       const int radius = 6;
       var scale = Scene!.SchemeSettings.SchemeMarksScale.GetScale();
       if (scale > 0)
       {
           canvas.Save();
           canvas.Scale(scale);
           canvas.Translate((x * ((1 / scale) - 1)), y * ((1 / scale) - 1));
       }

       using var symbol = new SKPath();
       using var paint = new SKPaint();
       var x1 = x - radius;
       var y1 = y + radius;
       symbol.MoveTo(x1 + 0, y1 - 0);
       symbol.LineTo(x1 + 10, y1);
       symbol.LineTo(x1 + 10, y1 -  7);
       symbol.LineTo(x1 +  0, y1 -  7);
       symbol.Close();
       paint.Color = Draw.ColorManuallySet;
       paint.IsStroke = false;
       canvas.DrawPath(symbol, paint);
       paint.Color = SKColors.White;
       paint.IsStroke = true;
       paint.StrokeWidth = 1;
       canvas.DrawPath(symbol, paint);
       paint.Color = SKColors.White;
       canvas.DrawLine(x1 + 3, y1 -  3, x1 + 4, y1 - 2, paint);
       canvas.DrawLine(x1 + 4, y1 -  2, x1 + 7, y1 - 5, paint);
       paint.Color = new SKColor(0xD2, 0xD2, 0xD2);
       canvas.DrawLine(x1 + 7, y1 -  8, x1 + 9, y1 -  8, paint);
       canvas.DrawLine(x1 + 7, y1 -  9, x1 + 9, y1 -  9, paint);
       canvas.DrawLine(x1 + 1, y1 - 10, x1 + 9, y1 - 10, paint);
       canvas.DrawLine(x1 + 2, y1 - 11, x1 + 8, y1 - 11, paint);

        if (RotateAngle != 0)
            canvas.Restore();
        if (scale > 0)
            canvas.Restore();
    }

    /// <summary>
    /// Draws a square from x-5 to x+5 on both axes in the abnormal color, with two white rectangles
    /// inside. Its radius is 5, while the manually set and normal-off marks use 6.
    /// </summary>
    private void DrawAbnormalMark(SKCanvas canvas, float x, float y)
    {
        if (RotateAngle != 0)
        {
            canvas.Save();
            canvas.RotateDegrees(-RotateAngle);
        }

        const int radius = 5;
        var scale = Scene!.SchemeSettings.SchemeMarksScale.GetScale();
        if (scale > 0)
        {
            canvas.Save();
            canvas.Scale(scale);
            canvas.Translate((x * ((1 / scale) - 1)), y * ((1 / scale) - 1));
        }
        using var paint = new SKPaint();

        paint.Color = Draw.ColorAbnormalStatus;
        paint.IsStroke = false;
        Draw.DrawRectWithCoords(canvas, x - radius, y  - radius, x + radius, y + radius, paint);
        paint.Color = SKColors.White;
        Draw.DrawRectWithCoords(canvas, x - 1, y + 4, x + 1, y + 2, paint);
        Draw.DrawRectWithCoords(canvas, x - 1, y + 1, x + 1, y - 4, paint);

        if (RotateAngle != 0)
            canvas.Restore();
        if (scale > 0)
            canvas.Restore();
    }

    /// <summary>
    /// Draws a 12-unit square with one white bar, 6 wide and 2 high, across its middle.
    /// </summary>
    private void DrawNormalOffMark(SKCanvas canvas, float x, float y)
    {
        if (RotateAngle != 0)
        {
            canvas.Save();
            canvas.RotateDegrees(-RotateAngle);
        }

        const int radius = 6;
        var scale = Scene!.SchemeSettings.SchemeMarksScale.GetScale();
        if (scale > 0)
        {
            canvas.Save();
            canvas.Scale(scale);
            canvas.Translate((x * ((1 / scale) - 1)), y * ((1 / scale) - 1));
        }
        using var paint = new SKPaint();
        paint.Color = Draw.ColorNormalStatusOff;
        paint.IsStroke = false;
        Draw.DrawRectWithCoords(canvas, x - radius, y - radius, x + radius, y + radius, paint);
        paint.Color = SKColors.White;
        Draw.DrawRectWithCoords(canvas, x - 3, y - 1, x + 3, y + 1, paint);

        if (RotateAngle != 0)
            canvas.Restore();
        if (scale > 0)
            canvas.Restore();
    }

    /// <summary>
    /// Draws a 10-unit square with white rectangles and a filled white triangle. The path shares
    /// these coordinates, so the rotation and scale above apply to it as well.
    /// </summary>
    private void DrawHasTmProviderMark(SKCanvas canvas, float x, float y)
    {
        if (RotateAngle != 0)
        {
            canvas.Save();
            canvas.RotateDegrees(-RotateAngle);
        }
        const int radius = 5;
        var scale = Scene!.SchemeSettings.SchemeMarksScale.GetScale();
        if (scale > 0)
        {
            canvas.Save();
            canvas.Scale(scale);
            canvas.Translate((x * ((1 / scale) - 1)), y * ((1 / scale) - 1));
        }
        using var path = new SKPath();
        using var paint = new SKPaint();
        paint.Color = Draw.ColorHasTmProvider;
        paint.IsStroke = false;
        Draw.DrawRectWithCoords(canvas, x - radius, y - radius, x + radius, y + radius, paint);
        paint.Color = SKColors.White;
        Draw.DrawRectWithCoords(canvas, x - 3, y - 2, x - 1, y + 3, paint);
        Draw.DrawRectWithCoords(canvas, x - 3, y - 2, x + 3, y + 0, paint);
        path.MoveTo(x + radius - 1, y - 1);
        path.LineTo(x + 1, y - radius + 1);
        path.LineTo(x + 1, y + 2);
        path.Close();
        canvas.DrawPath(path, paint);

        if (RotateAngle != 0)
            canvas.Restore();
        if (scale > 0)
            canvas.Restore();
    }

    /// <summary>
    /// Unlike the other marks, this one ignores the marks scale, so radius alone sets its size;
    /// only the rotation is undone. The background is a circle for Pump, Blinker and Lamp, nothing
    /// for Valve, and a square for the rest, each one unit smaller than radius.
    /// </summary>
    protected void DrawUnreliableMark(SKCanvas canvas, DeviceStatus deviceStatus,
        float x, float y, float radius,
        SKColor? fillColor = default, SKColor? questionMarkColor = default)
    {
        if (RotateAngle != 0)
        {
            canvas.Save();
            canvas.RotateDegrees(-RotateAngle);
        }

        using (var paint = new SKPaint())
        {
            paint.Color = fillColor ?? Draw.ColorUnreliable;
            switch (this)
            {
                case Pump:
                case Blinker:
                case Lamp:
                    canvas.DrawCircle(x, y, radius - 1, paint);
                    break;
                case Valve:
                    break;
                default:
                    Draw.DrawSquare(canvas, x, y, radius - 1, paint);
                    break;
            }
        }

        using (var paint = new SKPaint())
        {
            switch (this)
            {
                case Pump:
                    paint.Color = questionMarkColor ?? Draw.ColorProcessDevice;
                    // Halving changes only the local parameter, so pump text shrinks while the
                    // background above keeps the full radius.
                    radius /= 2;
                    break;
                case Valve:
                    paint.Color = questionMarkColor ?? Draw.ColorProcessDevice;
                    break;
                case Blinker or Lamp:
                    paint.Color = questionMarkColor ?? SKColors.Black;
                    break;
                default:
                    paint.Color = questionMarkColor ?? ColorDefault;
                    break;
            }
            paint.IsAntialias = true;
            paint.Typeface = FontUtil.GetTypeface(bold: true);
            paint.TextAlign = SKTextAlign.Center;
            paint.IsStroke = false;
            // Text size and baseline both follow radius. Example with radius 10: the two-character
            // text uses FontPtToPx(14) at baseline y+7, and the lone question mark uses
            // FontPtToPx(16) at y+8. For a pump, the halved radius 5 gives FontPtToPx(4) at y+2.
            if (Scene!.SchemeSettings.SchemeMarkUnreliableStatusIsVisible)
            {
                paint.TextSize = Util.FontPtToPx(radius * 2f - 6);
                // The first character is chosen by deviceStatus.IsOn.
                canvas.DrawText((deviceStatus.IsOn ? "В" : "О") + "?", x, y + radius - 3, paint);
            }
            else 
            {
                paint.TextSize = Util.FontPtToPx(radius * 2f - 4);
                canvas.DrawText("?", x, y + radius - 2, paint);
            }
        }

        if (RotateAngle != 0)
            canvas.Restore();
    }

    /// <summary>
    /// Draws one line, 2 wide, in the failure color between the given points on the counter-rotated
    /// canvas.
    /// </summary>
    protected void DrawFailureMark(SKCanvas canvas, float x1, float y1, float x2, float y2)
    {
        if (RotateAngle != 0)
        {
            canvas.Save();
            canvas.RotateDegrees(-RotateAngle);
        }

        using (var paint = new SKPaint())
        {
            paint.Color = Draw.ColorFailure;
            paint.IsStroke = true;
            paint.StrokeWidth = 2;
            canvas.DrawLine(x1, y1, x2, y2, paint);
        }

        if (RotateAngle != 0)
            canvas.Restore();
    }

    // Other
    public override string ToString()
    {
        // Tm uses the tag's own ToString and is blank when no main tag is set.
        return $"Element={GetType().Name}, ClassId={ClassId}, ID={Id}, " +
               $"Bound=[{Bound.Left}:{Bound.Top}]-[{Bound.Right},{Bound.Bottom}], Tm={MainTmTag}";
    }

    /// <summary>
    /// Set only after the script executed without throwing. InvokeScriptUpdate checks both this
    /// flag and the next.
    /// </summary>
    public bool IsScriptInit { get; private set; }
    public bool IsScriptUpdatable { get; private set; }

    public void InitScriptEngine()
    {
        // Script is cleared in the finally block below, so a second call returns here unless a new
        // script has been assigned.
        if (String.IsNullOrEmpty(Script))
            return;

        _scriptEngine = new Engine();
        // Each host function is exposed under its SchemeScriptFn name with the first letter
        // lower-cased. Through these callbacks the script can register and query telemetry in the
        // Scene's indexes and get or set this element's properties.
        _scriptEngine
            .SetValue(SchemeScriptFn.LogDebug.ToLowerFirstChar(), new Action<string>(LogMessage))
            .SetValue(SchemeScriptFn.InitTmStatus.ToLowerFirstChar(), new Func<int, int, int, int>(InitTmStatus))
            .SetValue(SchemeScriptFn.InitTmStatusMain.ToLowerFirstChar(), new Func<int>(InitMainTmStatus))
            .SetValue(SchemeScriptFn.InitTmAnalog.ToLowerFirstChar(), new Func<int, int, int, int>(InitTmAnalog))
            .SetValue(SchemeScriptFn.IsTmStatusOn.ToLowerFirstChar(), new Func<int, bool>(IsTmStatusOn))
            .SetValue(SchemeScriptFn.IsTmStatusFlagRaised.ToLowerFirstChar(), new Func<int, TmFlags, bool>(IsTmStatusFlagRaised))
            .SetValue(SchemeScriptFn.SetProperty.ToLowerFirstChar(), new Action<string, string>(SetProperty))
            .SetValue(SchemeScriptFn.GetProperty.ToLowerFirstChar(), new Func<string, object>(GetProperty));

        // Each known flag becomes a script global holding the flag's integer value as a number, so
        // scripts can pass it to the flag query.
        foreach (var flagInfo in SchemeScriptTmFlags.KnownFlags)
        {
            _scriptEngine.SetValue(flagInfo.Name, (double)(int)flagInfo.TmFlag);
        }

        try
        {
            // Macro expansion runs first, then tolerant parsing and the top-level code. The script
            // counts as updatable only when it has defined a global named update.
            _scriptEngine.Execute(PrepareScriptWithMacros(), new ParserOptions {Tolerant = true});
            IsScriptInit = true;
            IsScriptUpdatable = _scriptEngine.Global.HasProperty("update");
        }
        catch (Exception ex)
        {
            // Errors from parsing or top-level execution, including exceptions thrown by host
            // callbacks, are logged through the Scene and not rethrown. IsScriptInit stays false,
            // so update is never called.
            LogMessage(string.Format(L.Scheme__CalcScript_InitError, ex.Message));
        }
        finally
        {
            Script = string.Empty;
        }
    }

    private string PrepareScriptWithMacros()
    {
        var rv = new System.Text.StringBuilder();
        // Lines are split on Environment.NewLine, trimmed, and blank ones dropped, so the rebuilt
        // script has no empty lines or leading indentation.
        var lines = Script!.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries|StringSplitOptions.TrimEntries);
        foreach (var line in lines)
        {
            var isMacroFound = false;
            foreach (var macro in Scene!.ScriptMacros)
            {
                // A macro call is recognized only when NAME(...) ends the trimmed line. The first
                // macro in Scene.ScriptMacros that matches is used, and the rest are skipped. The
                // greedy capture runs up to the last closing parenthesis.
                var match = Regex.Match(line, @"\b" + macro.Name + @"\((.*)\)$");
                if (match.Success)
                {
                    isMacroFound = true;
                    // Arguments split on commas, except that a piece containing parentheses is
                    // kept whole up to its first closing parenthesis. Example: the line x = m(a,
                    // f(b)), with macro m taking p and q and content p+q, captures a, f(b). This
                    // splits into a and " f(b)" with its leading space, so the line becomes x = a+
                    // f(b).
                    var replacements = Regex.Matches(match.Groups[1].Value, @"([^,]+\(.+?\))|([^,]+)");
                    var macroContent = macro.Content;
                    for (int i = 0; i < macro.Args.Count; i++)
                    {
                        // An empty piece leaves that parameter name in the content. Otherwise
                        // every occurrence of the parameter name in the content is replaced by
                        // plain text substitution, one argument after another.
                        if (!String.IsNullOrEmpty(replacements[i].Value))
                        {
                            macroContent = macroContent.Replace(macro.Args[i], replacements[i].Value);
                        }
                    }
                    // Only the matched call text is replaced, so anything before it on the line,
                    // such as an assignment, is kept.
                    rv.AppendLine(line.Replace(match.Groups[0].Value, macroContent));
                    break;
                }
            }
            if (!isMacroFound)
            {
                rv.AppendLine(line);
            }
        }

        return rv.ToString();
    }

    public void InvokeScriptUpdate()
    {
        // Does nothing unless the engine exists, top-level execution succeeded, and update was
        // defined.
        if (_scriptEngine == null || !IsScriptInit || !IsScriptUpdatable)
            return;
        try
        {
            _scriptEngine.Invoke("update");
        }
        catch (Exception ex)
        {
            // Errors raised while update runs are logged and swallowed. A failing script does not
            // stop the caller, and the next call tries again.
            LogMessage(string.Format(L.Scheme__CalcScript_UpdateFunctionError, ex.Message));
        }
    }

    private void LogMessage(string message)
    {
        // All script log output and error text goes out through the Scene's script message event.
        Scene!.InvokeScriptMessageLogged(message);
    }

    private int InitTmStatus(int ch, int rtu, int point)
    {
        // Encodes channel, RTU and point into one integer key. An existing entry for that key is
        // kept, so repeated calls reuse the same status object. The key goes back to the script
        // for later status queries.
        var tma = TmAddr.EncodeTma(ch, rtu, point);
        if (!Scene!.IndexedTmStatuses.ContainsKey(tma))
        {
            Scene.IndexedTmStatuses.Add(tma, new TmStatus(ch, rtu, point));
        }
        return tma;
    }

    private int InitMainTmStatus()
    {
        // Throws when no main status is bound, which fails the script call that asked for it.
        // Otherwise it returns the encoded address of the main status and adds nothing to the
        // scene index.
        const string message = "Не привязан основной сигнал";
        if (MainTmStatus == null)
            throw new Exception(message);
        return MainTmStatus.TmAddr.ToTma();
    }

    private int InitTmAnalog(int ch, int rtu, int point)
    {
        // Same keying and reuse rule as InitTmStatus, but for the analog index.
        var tma = TmAddr.EncodeTma(ch, rtu, point);
        if (!Scene!.IndexedTmAnalogs.ContainsKey(tma))
        {
            Scene.IndexedTmAnalogs.Add(tma, new TmAnalog(ch, rtu, point));
        }
        return tma;
    }

    private bool IsTmStatusOn(int idx)
    {
        // An unknown key throws instead of returning false, so the script call fails and the error
        // is logged by whichever method ran the script.
        if (!Scene!.IndexedTmStatuses.TryGetValue(idx, out var tmStatus))
        {
            throw new Exception($"Не найден запрошенный сигнал: {idx}");
        }
        return tmStatus.IsOn;
    }

    private bool IsTmStatusFlagRaised(int idx, TmFlags flag)
    {
        if (!Scene!.IndexedTmStatuses.TryGetValue(idx, out var tmStatus))
        {
            throw new Exception($"Не найден запрошенный сигнал: {idx}");
        }
        // Uses the same lookup rule and checks the flag with the status's HasFlag.
        return tmStatus.HasFlag(flag);
    }

    private void SetProperty(string propertyName, string value)
    {
        try
        {
            // The Scene is told about a change only when the value actually changed. Unknown
            // names, bad values and unsupported properties are logged together with the property
            // name and value, and never reach the script as errors.
            if (TrySetProperty(propertyName, value))
            {
                Scene!.InvokeScriptPropertyChanged(this, propertyName, value);
            }
        }
        catch(Exception ex)
        {
            LogMessage($"'{propertyName}' <- '{value}' ОШИБКА: {ex.Message}");
        }
    }

    /// <summary>
    /// Returns false when the value already matches and true after changing it. It throws for
    /// unknown names, unparsable values, or a property this element type does not support.
    /// </summary>
    public bool TrySetProperty(string propertyName, string value)
    {
        if (!SchemeScriptProperties.TryParseProperty(propertyName, out var prop))
        {
            throw new Exception(L.Scheme__CalcScript_UnknownPropertyName);
        }

        switch (prop)
        {
            case SchemeScriptProp.Z:
                // Numeric and boolean properties are converted from text with the type's
                // TypeConverter, and the bound is recomputed after a change. Moving, scaling,
                // rotating or hiding therefore shows up in hit tests at once.
                return TrySetNumericOrBoolProperty<ushort>(value, Z, newValue => Z = newValue);
            case SchemeScriptProp.X:
                return TrySetNumericOrBoolProperty(value, X, newValue => X = newValue);
            case SchemeScriptProp.X1:
                return TrySetNumericOrBoolProperty(value, X1, newValue => X1 = newValue);
            case SchemeScriptProp.X2:
                return TrySetNumericOrBoolProperty(value, X2, newValue => X2 = newValue);
            case SchemeScriptProp.Y:
                return TrySetNumericOrBoolProperty(value, Y, newValue => Y = newValue);
            case SchemeScriptProp.Y1:
                return TrySetNumericOrBoolProperty(value, Y1, newValue => Y1 = newValue);
            case SchemeScriptProp.Y2:
                return TrySetNumericOrBoolProperty(value, Y2, newValue => Y2 = newValue);
            case SchemeScriptProp.IsMirrored:
                return TrySetNumericOrBoolProperty(value, IsMirrored, newValue => IsMirrored = newValue);
            case SchemeScriptProp.RotateAngle:
                return TrySetNumericOrBoolProperty(value, RotateAngle, newValue => RotateAngle = newValue);
            case SchemeScriptProp.Scale:
                return TrySetNumericOrBoolProperty(value, Scale, newValue => Scale = newValue);
            case SchemeScriptProp.Color:
                return TrySetColorProperty(value);
            case SchemeScriptProp.BgColor:
                return TrySetBgColorProperty(value);
            case SchemeScriptProp.BorderColor:
                return TrySetBorderColorProperty(value);
            case SchemeScriptProp.Text:
                return TrySetMainTextProperty(value);
            case SchemeScriptProp.IsHidden:
                return TrySetNumericOrBoolProperty(value, IsHidden, newValue => IsHidden = newValue);
        }

        // Reached for parsed property names that have no case in the switch above.
        throw new Exception(L.Scheme__CalcScript_UnknownPropertyName);
    }

    private bool TrySetStringProperty(string strValue, string propValue, Action<string> setResultValue)
    {
        if (propValue == strValue)
            return false;
        setResultValue.Invoke(strValue);
        return true;
    }

    private bool TrySetNumericOrBoolProperty<T>(string strValue, T propValue, Action<T> setResultValue)
    {
        // The converter parses with the current culture, so a value like 1.5 depends on the
        // culture's decimal separator. An out-of-range value, such as 70000 for the ushort Z,
        // fails in the converter and throws.
        var converter = TypeDescriptor.GetConverter(typeof(T));
        if (!converter.CanConvertFrom(typeof(string)))
            throw new Exception("Недопустимое значение свойства");

        var newValue = (T?)converter.ConvertFrom(strValue);
        if (newValue == null)
            throw new Exception("Недопустимое значение");
        // Equal values return false without calling the setter or PrepareBound.
        if (propValue!.Equals(newValue))
            return false;

        setResultValue.Invoke(newValue);
        // Runs for every changed numeric or boolean property, including IsMirrored and IsHidden.
        PrepareBound();
        return true;
    }

    private bool TrySetColorProperty(string? value)
    {
        SKColor color;
        // An empty or null value resets to SKColor.Empty. Any other text must parse with
        // SKColor.TryParse, for example #FF0000.
        if (String.IsNullOrEmpty(value))
            color = SKColor.Empty;
        else if (!SKColor.TryParse(value, out color))
            throw new Exception("Недопустимое значение свойства цвета");

        // Counts as unchanged only when both the base color and the painted color already equal
        // the new one. A value equal to ColorDefault therefore still goes through while highlight
        // mode has changed Color.
        if (ColorDefault.Equals(color) && Color.Equals(color))
            return false;

        // Only ColorDefault is assigned here, not Color. Analog elements are told about the new
        // color through UpdateColorIfChanged.
        ColorDefault = color;

        if (this is IAnalogElement analogElement)
            analogElement.UpdateColorIfChanged(color);

        return true;
    }

    private bool TrySetBgColorProperty(string? value)
    {
        SKColor color;
        if (String.IsNullOrEmpty(value))
            color = SKColor.Empty;
        else if (!SKColor.TryParse(value, out color))
            throw new Exception("Недопустимое значение свойства цвета");

        // Background and border colors compare and set only their own property, and do not
        // recompute the bound.
        if (BgColor.Equals(color))
            return false;
        BgColor = color;
        return true;
    }

    private bool TrySetBorderColorProperty(string? value)
    {
        SKColor color;
        if (String.IsNullOrEmpty(value))
            color = SKColor.Empty;
        else if (!SKColor.TryParse(value, out color))
            throw new Exception("Недопустимое значение свойства цвета");

        if (BorderColor.Equals(color))
            return false;
        BorderColor = color;
        return true;
    }

    private bool TrySetMainTextProperty(string value)
    {
        // Only analog elements support the text property, so others throw here. The getter returns
        // null for them instead.
        if (this is not AnalogElement analogElement)
            throw new Exception("Свойство не поддерживается для данного типа элемента");

        if (analogElement.MainText == value)
            return false;

        analogElement.MainText = value;
        // Resizable elements recalculate their size for the new text. PrepareBound is not called
        // here.
        if (this is IResizableElement resizableElement)
            resizableElement.Resize();
        
        return true;
    }

    /// <summary>
    /// Exposed to scripts as the property getter. Failures are logged and turned into null instead
    /// of throwing into the script.
    /// </summary>
    public object? GetProperty(string propertyName)
    {
        try
        {
            return GetPropertyOrThrow(propertyName);
        }
        catch(Exception ex)
        {
            LogMessage("ОШИБКА получения '" + propertyName + "': " + ex.Message);
        }
        return null;
    }

    public object? GetPropertyOrThrow(string propertyName)
    {
        if (!SchemeScriptProperties.TryParseProperty(propertyName, out var prop))
        {
            throw new Exception("Неизвестное имя свойства");
        }

        switch (prop)
        {
            case SchemeScriptProp.Z: return Z;
            case SchemeScriptProp.X: return X;
            case SchemeScriptProp.X1: return X1;
            case SchemeScriptProp.X2: return X2;
            case SchemeScriptProp.Y: return Y;
            case SchemeScriptProp.Y1: return Y1;
            case SchemeScriptProp.Y2: return Y2;
            case SchemeScriptProp.IsMirrored: return IsMirrored;
            case SchemeScriptProp.RotateAngle: return RotateAngle;
            case SchemeScriptProp.Scale: return Scale;
            // Colors come back in SKColor's text form. The script reads the base ColorDefault, not
            // the currently painted Color.
            case SchemeScriptProp.Color: return ColorDefault.ToString();
            case SchemeScriptProp.BgColor: return BgColor.ToString();
            case SchemeScriptProp.BorderColor: return BorderColor.ToString();
            case SchemeScriptProp.Text:
                return this is AnalogElement analogElement ? analogElement.MainText : null;
            case SchemeScriptProp.IsHidden: return IsHidden;
        }

        // Reached for parsed property names that have no case in the switch above.
        throw new Exception(L.Scheme__CalcScript_UnknownPropertyName);
    }
}
