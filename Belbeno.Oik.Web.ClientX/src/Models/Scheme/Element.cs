/*
 * Base type for every element drawn on a scheme: it holds geometry, colors, dispatch attributes,
 * telemetry tags, placards and bindings, and turns them into a cached bounding rectangle, a
 * current color and status glyphs. PrepareBound must run after any change to position, size, angle
 * or scale, because hit testing, visibility checks, highlight frames and dummy painting all read
 * the cached bound. Color is derived from ColorDefault by UpdateTopology, UpdateForHighlightMode
 * and the customization handler, while ColorDefault itself comes from customization or script. The
 * mark-drawing helpers all use the same pattern: counter-rotate the canvas, optionally scale
 * around the anchor point, draw fixed pixel glyphs, then restore the canvas. Script access goes
 * through TrySetProperty and GetProperty, which map property names to members and report whether a
 * value actually changed.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SkiaSharp;
using Belbeno.Oik.Web.ClientX.Util;
using Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Resources.Localization;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme
{
    /// <summary>
    /// Базовый класс для всех объектов, которые могут находиться на схеме
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public abstract class Element : IPlacardHost
    {
        /// <summary>
        /// Padding in scheme units added around the element's extent in PrepareBound and again
        /// around the bound when a highlight frame is drawn.
        /// </summary>
        public const float BoundMargin = 2.0f;

        /// <summary>
        /// Cached bounding rectangle, written only by PrepareBound; until that runs it is the
        /// default all-zero rectangle, so hit tests and on-screen checks see an empty area at the
        /// origin.
        /// </summary>
        private SKRect _bound;
        private bool _isHidden;

        #region Abstract

        /// <summary>
        /// Unscaled size of the element's own graphic; PrepareBound uses half of each for elements
        /// placed by a centre point.
        /// </summary>
        public abstract int Width { get; }
        public abstract int Height { get; }
        public abstract bool IsRotateEnabled { get; }
        public abstract bool IsMirrorEnabled { get; }

        /// <summary>
        /// Each concrete element draws itself here; the shared helpers below draw marks on top of
        /// what this method paints.
        /// </summary>
        public abstract void Paint(SKCanvas c);

        #endregion

        #region Properties

        #region Common

        /// <summary>
        /// Owning scene, read for settings, current scale and inverted background colors; painting,
        /// IsDummy, weight and mark helpers assume it is set.
        /// </summary>
        public Scene Scene { get; set; }

        /// <summary>
        /// Read-only view of the cached rectangle; it changes only through PrepareBound.
        /// </summary>
        public SKRect Bound => _bound;

        /// <summary>
        /// Scheme number, passed with Type and Id into CreatePseudoTob and printed first by
        /// ToString.
        /// </summary>
        public ushort Scheme { get; set; }

        public int Id { get; set; }
        public ushort Type { get; set; }
        public byte Subtype { get; set; }
        public ushort Z { get; set; }
        public DetailLevel DetailLevel { get; set; }
        public VoltageLevel VoltageLevel { get; set; }
        public string Name { get; set; }

        public float X { get; set; }
        public float Y { get; set; }
        public float X1 { get; set; }
        public float Y1 { get; set; }
        public float X2 { get; set; }
        public float Y2 { get; set; }

        public bool IsMirrored { get; set; }
        public short RotateAngle { get; set; }

        /// <summary>
        /// Степень масштабирования (2 в степени ScalePower)
        /// </summary>
        public sbyte ScalePower { get; set; }

        /// <summary>
        /// Compared against the scene scale in IsDetailLevelVisibleNow; the element counts as
        /// visible at any scale equal to or above this value.
        /// </summary>
        public float MinScaleFromDetailLevel { get; set; }

        public SKColor ColorDefault { get; set; }
        public SKColor Color { get; set; }
        /// <summary>
        /// Colors for de-energised and grounded topology states start from the Draw defaults and
        /// can be replaced by customization entries that target those states.
        /// </summary>
        public SKColor ColorIsNotVoltaged { get; set; } = Draw.ColorIsNotVoltagedDefault;
        public SKColor ColorIsGrounded { get; set; } = Draw.ColorIsGroundedDefault;
        public SKColor BgColor { get; set; }
        public SKColor BorderColor { get; set; }

        public ElementSubscript Subscript { get; set; }

        public string DispatchLeader { get; set; }

        public string DispatchArea { get; set; }

        public string DispatchController { get; set; }

        #endregion

        #region Tm

        /// <summary>
        /// Flag exposed to scripts through TrySetProperty and GetProperty.
        /// </summary>
        public bool ArePointerEventsDisabled { get; set; }

        /// <summary>
        /// Для мнемосхем "Моделей" ТУ
        /// Когда Id элемента схемы не определен, то берется адрес из атрибута TFLD_TM_ADDR
        /// </summary>
        public TmAddr DeprecatedModusTmAddr { get; set; }

        /// <summary>
        /// Further values used only for legacy model schemes.
        /// </summary>
        public Tob DeprecatedModusParentTob { get; set; }
        public string DeprecatedModusHyperlink { get; set; }
        public string DeprecatedModusActiveZone { get; set; }

        /// <summary>
        /// At most one of these three is expected to act as the main telemetry tag; MainTmTag and
        /// MainTmAddr take the first non-null in status, analog, accum order.
        /// </summary>
        public TmStatus MainTmStatus { get; set; }
        public TmAnalog MainTmAnalog { get; set; }
        public TmAccum MainTmAccum { get; set; }

        public Tob Tob { get; set; }

        /// <summary>
        /// Placard shown where a portable ground may be placed; its presence alone makes
        /// IsGroundPermitted true.
        /// </summary>
        public ElementPlacard PermittedGround { get; set; }
        /// <summary>
        /// Placards holds only the drawable placards built from TmPlacards, so the two lists can
        /// differ in length when ElementPlacard.Create returns null.
        /// </summary>
        public List<ElementPlacard> Placards { get; } = new List<ElementPlacard>();
        public List<TmPlacard> TmPlacards { get; } = new List<TmPlacard>();
        /// <summary>
        /// Bindings may hold several entries of one type; the binding lookups below return the
        /// first match in list order.
        /// </summary>
        public List<TobBinding> Bindings { get; } = new List<TobBinding>();

        #endregion

        #region UI

        /// <summary>
        /// Set for elements that stay fully drawn while a specific highlight is active; IsDummy
        /// reads it.
        /// </summary>
        public bool IsSpecificHighlighted { get; set; }

        #endregion

        #endregion

        #region Properties with code

        #region Common

        /// <summary>
        /// A missing Tob can still be stood in for by TobOrPseudo.
        /// </summary>
        public bool HasTob => Tob != null;

        /// <summary>
        /// The setter is private, but scripts still change the value through the IsHidden case in
        /// TrySetProperty.
        /// </summary>
        public bool IsHidden
        {
            get => _isHidden;
            private set => _isHidden = value;
        }

        #endregion

        #region Tm

        public bool HasMainTmStatus => MainTmStatus != null;
        public bool HasMainTmAnalog => MainTmAnalog != null;
        public bool HasMainTmAccum => MainTmAccum != null;
        public bool HasMainTmTag => HasMainTmStatus || HasMainTmAnalog || HasMainTmAccum;

        /// <summary>
        /// Each operand is cast to the common base so the null-coalescing chain type-checks; for
        /// example with no status but an analog tag, the analog tag is returned.
        /// </summary>
        public TmTag MainTmTag => (TmTag)MainTmStatus ?? (TmTag)MainTmAnalog ?? MainTmAccum;
        /// <summary>
        /// Same priority as MainTmTag, but yields the address, or null when none of the three tags
        /// exists.
        /// </summary>
        public TmAddr MainTmAddr => MainTmStatus?.TmAddr ?? MainTmAnalog?.TmAddr ?? MainTmAccum?.TmAddr;

        /// <summary>
        /// Each lookup scans Bindings on every access, so repeated reads inside a loop repeat the
        /// scan.
        /// </summary>
        public TobBinding HyperlinkBinding => Bindings.FirstOrDefault(b => b.BindingType == TobBindingType.Hyperlink);

        /// <summary>
        /// Any of the three document-opening variants counts; the first one in list order decides
        /// how the document opens.
        /// </summary>
        public TobBinding DocumentForClickBinding => Bindings.FirstOrDefault(b =>
            b.BindingType == TobBindingType.DocumentForClickThisTab ||
            b.BindingType == TobBindingType.DocumentForClickNewTab ||
            b.BindingType == TobBindingType.DocumentForClickOverview);

        public TobBinding ProcessForClickBinding =>
            Bindings.FirstOrDefault(b =>
                b.BindingType == TobBindingType.ProcessForClick);

        public TobBinding ScriptForClickBinding =>
            Bindings.FirstOrDefault(b =>
                b.BindingType == TobBindingType.CalcScriptForClick);

        /// <summary>
        /// A fresh list is built on each read, so adding to the result does not change Bindings.
        /// </summary>
        public List<TobBinding> TechParamBindings =>
            Bindings.Where(b =>
                b.BindingType == TobBindingType.TechParam).ToList();

        #endregion

        #region Other

        /// <summary>
        /// True for 0 and 180 degrees and for any other multiple of 180, including -180, where
        /// width and height keep their orientation.
        /// </summary>
        protected bool IsNotPerpendicular => RotateAngle % 180 == 0;

        /// <summary>
        /// Only drawable placards count here; a TmPlacard that produced no ElementPlacard is
        /// ignored.
        /// </summary>
        public bool HasPlacards => Placards.Any();

        /// <summary>
        /// Ground and gap checks look at the placard kind of each drawable placard.
        /// </summary>
        public bool HasGroundPlacard => Placards.Any(pl => pl.Placard.IsGround);

        public bool HasGapPlacard => Placards.Any(pl => pl.Placard.IsGap);

        public bool HasDocumentForClickBinding => DocumentForClickBinding != null;
        public bool HasProcessForClickBinding => ProcessForClickBinding != null;
        public bool HasScriptForClickBinding => ScriptForClickBinding != null;
        public bool HasHyperlinkBinding => HyperlinkBinding != null;
        public bool IsGroundPermitted => PermittedGround != null;

        /// <summary>
        /// The leader must equal a fixed word, ignoring case; the null-or-empty test keeps the
        /// comparison off a missing value.
        /// </summary>
        protected bool IsRegimeElement =>
            !string.IsNullOrEmpty(DispatchLeader) && DispatchLeader.EqualsIgnoreCase("режимный");

        #endregion

        #endregion

        #region Public methods

        /// <summary>
        /// Never null: when no Tob is bound, a new pseudo object is built on each read from scheme,
        /// type, id and display name.
        /// </summary>
        public Tob TobOrPseudo => Tob ?? CreatePseudoTob();

        /// <summary>
        /// Отображаемое имя, зависящее от
        /// атрибутов файла моделей
        /// </summary>
        public string DisplayName
        {
            // Priority: non-empty Tob name, then non-empty main tag name, then the element's own
            // Name, then an empty string; for example a Tob with an empty name and a tag named
            // "Q1" yields "Q1".
            get
            {
                if (!string.IsNullOrEmpty(Tob?.Name))
                    return Tob.Name;

                if (!string.IsNullOrEmpty(MainTmTag?.Name))
                    return MainTmTag.Name;

                return Name ?? string.Empty;
            }
        }

        /// <summary>
        /// Заглушка - элемент скрыт выделением элемента у другого ТУ
        /// </summary>
        public bool IsDummy => !(this is AnalogElement) &&
                               Scene.IsSpecificHighlightActive &&
                               !IsSpecificHighlighted;

        /// <summary>
        /// Рисует заглушку
        /// </summary>
        public virtual void PaintDummy(SKCanvas c)
        {
            // Covers the whole bound with a translucent inverted background color so the element
            // reads as greyed out.
            using var paint = new SKPaint();
            paint.IsStroke = false;
            paint.Color = Scene.InvertedBgColorTransparent;
            c.DrawRect(_bound, paint);
        }

        /// <summary>
        /// Рисует миниатюру элемента для Навигатора
        /// </summary>
        public virtual void PaintForNavigator(SKCanvas canvas)
        {
            // Navigator thumbnails are just filled rectangles of the bound, not the real graphic.
            using (var bgPaint = new SKPaint())
            {
                bgPaint.IsStroke = false;
                // An empty BgColor, which ParseColorValue also returns for an empty script value,
                // means no background, so the element's current color fills the thumbnail.
                bgPaint.Color = BgColor != SKColor.Empty ? BgColor : Color;
                canvas.DrawRect(Bound, bgPaint);
            }
        }

        public void PaintSubscript(SKCanvas canvas) => Subscript?.Paint(canvas);

        public void PaintPlacards(SKCanvas canvas) => Placards.ForEach(pl => pl.Paint(canvas));

        /// <summary>
        /// Uses the cached bound, so results are stale if geometry changed without a new
        /// PrepareBound.
        /// </summary>
        public bool IsVisibleOnScreen(SKRect screen) => screen.IntersectsWith(_bound);

        /// <summary>
        /// For example with MinScaleFromDetailLevel 1.0, the element is skipped at scene scale 0.5
        /// and drawn at 1.0 or more.
        /// </summary>
        public bool IsDetailLevelVisibleNow(float sceneScale) => sceneScale >= MinScaleFromDetailLevel;

        public void AddBinding(TobBinding binding) => Bindings.Add(binding);

        /// <summary>
        /// PermittedGround is kept; it is cleared separately through ClearPermittedGround.
        /// </summary>
        public void ClearPlacards()
        {
            TmPlacards.Clear();
            Placards.Clear();
        }

        /// <summary>
        /// The raw telemetry placard is always kept, even when no drawable placard can be built
        /// from it.
        /// </summary>
        public void AddPlacard(TmPlacard tmPlacard)
        {
            TmPlacards.Add(tmPlacard);
            // May return null, in which case nothing is added to Placards and HasPlacards and the
            // kind checks do not see this placard.
            var placard = ElementPlacard.Create(this, tmPlacard);
            if (placard != null)
                Placards.Add(placard);
        }

        public void ClearBindings() => Bindings.Clear();

        /// <summary>
        /// Applies one customization entry; called once per entry, a later matching entry
        /// overwrites the color set by an earlier one.
        /// </summary>
        public virtual void HandleCustomizationIfNeeded(SchemeCustomization customization)
        {
            // Специфическая настройка, которая не удовлетворяет элементу схемы
            if (customization.IsSpecific && !DoesSpecificCustomizationMatch(customization))
                return;

            // State colors are tested first, so an entry for not-voltaged or grounded never
            // changes the default color. Because && binds tighter than ||, the last branch reads
            // as (specific and voltage empty or equal) or (not specific and voltage equal); a
            // specific entry with no voltage level therefore recolors every element whose dispatch
            // fields matched.
            if (customization.IsForNotVoltaged)
                ColorIsNotVoltaged = customization.Color;
            else if (customization.IsForGrounded)
                ColorIsGrounded = customization.Color;
            else if (customization.IsSpecific &&
                (string.IsNullOrEmpty(customization.VoltageLevel) ||
                 customization.VoltageLevel.EqualsIgnoreCase(this.VoltageLevel?.Name ?? string.Empty)) ||
                (!customization.IsSpecific &&
                 customization.VoltageLevel.EqualsIgnoreCase(this.VoltageLevel?.Name ?? string.Empty)))
            {
                // Color is set together with ColorDefault so the new color shows at once, before
                // the next UpdateTopology.
                ColorDefault = customization.Color;
                Color = ColorDefault;
            }
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Each dispatch field in the entry acts as a filter only when non-empty; an entry with all
        /// three empty matches every element, and a missing element value is compared as an empty
        /// string.
        /// </summary>
        protected bool DoesSpecificCustomizationMatch(SchemeCustomization customization)
        {
            // Comparisons ignore case, so "Area1" in the entry matches "AREA1" on the element.
            if (!string.IsNullOrEmpty(customization.DispatchLeader))
            {
                if (!customization.DispatchLeader.EqualsIgnoreCase(DispatchLeader ?? string.Empty))
                    return false;
            }

            if (!string.IsNullOrEmpty(customization.DispatchArea))
            {
                if (!customization.DispatchArea.EqualsIgnoreCase(DispatchArea ?? string.Empty))
                    return false;
            }

            if (!string.IsNullOrEmpty(customization.DispatchController))
            {
                if (!customization.DispatchController.EqualsIgnoreCase(DispatchController ?? string.Empty))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Sets stroke width from the settings value for the element's family; when overrideWeight
        /// has a value it wins for every family, and the settings value is used only as fallback.
        /// </summary>
        protected void UpdatePaintWeight(SKPaint paint, float? overrideWeight = null)
        {
            // Arms are tested in order, so a type that also implements IDeviceElement but appears
            // in an earlier arm uses that arm's setting; anything not listed falls to the
            // equipment weight.
            var weight = this switch
                         {
                             Transformer => overrideWeight is not null
                                                ? overrideWeight.GetValueOrDefault()
                                                : Scene.SchemeSettings.SchemeTransformerWeight,
                             BusBar => overrideWeight is not null
                                           ? overrideWeight.GetValueOrDefault()
                                           : Scene.SchemeSettings.SchemeBusBarWeight,
                             Junction or NonIntersection or ForkBus or ForkSection or ForkCablePack or LinkAir or LinkCable
                                 => overrideWeight is not null
                                        ? overrideWeight.GetValueOrDefault()
                                        : Scene.SchemeSettings.SchemeJunctionWeight,
                             CableLine => overrideWeight is not null
                                              ? overrideWeight.GetValueOrDefault()
                                              : Scene.SchemeSettings.SchemeCableLineWeight,
                             AirLine => overrideWeight is not null
                                            ? overrideWeight.GetValueOrDefault()
                                            : Scene.SchemeSettings.SchemeAirLineWeight,
                             CommunicationLine => overrideWeight is not null
                                                      ? overrideWeight.GetValueOrDefault()
                                                      : Scene.SchemeSettings.SchemeCommunicationLineWeight,
                             PipeLine or PipePlug or PipePlugFlanged or PipePlugThreaded
                                 or PipeConnector or PipeConnectorFlanged or PipeConnectorUnion or PipeConnectorMuft
                                 => overrideWeight is not null
                                        ? overrideWeight.GetValueOrDefault()
                                        : Scene.SchemeSettings.SchemePipeLineWeight,
                             IDeviceElement => overrideWeight is not null
                                                   ? overrideWeight.GetValueOrDefault()
                                                   : Scene.SchemeSettings.SchemeDeviceWeight,
                             _ => overrideWeight is not null
                                      ? overrideWeight.GetValueOrDefault()
                                      : Scene.SchemeSettings.SchemeEquipmentWeight
                         };

            // Both the raw weight and the weight multiplied by the current scene scale go to the
            // helper; for example weight 2 at scale 1.5 gives 3 as the scaled width.
            Draw.SetStrokeWidth(paint, weight, weight * Scene.SchemeCurrentScale);
        }

        /// <summary>
        /// Only cable, air and communication lines get a dash effect; other elements leave whatever
        /// path effect the paint already has.
        /// </summary>
        protected void UpdatePaintStyle(SKPaint paint)
        {
            // The dash scale uses the configured line weight times scene scale, even when
            // UpdatePaintWeight was given an override weight.
            switch (this)
            {
                case CableLine:
                    Draw.SetPathEffect(paint, Scene.SchemeSettings.SchemeCableLineStyle,
                        Scene.SchemeSettings.SchemeCableLineWeight * Scene.SchemeCurrentScale);
                    return;

                case AirLine:
                    Draw.SetPathEffect(paint, Scene.SchemeSettings.SchemeAirLineStyle,
                        Scene.SchemeSettings.SchemeAirLineWeight * Scene.SchemeCurrentScale);
                    return;

                case CommunicationLine:
                    Draw.SetPathEffect(paint, Scene.SchemeSettings.SchemeCommunicationLineStyle,
                        Scene.SchemeSettings.SchemeCommunicationLineWeight * Scene.SchemeCurrentScale);
                    return;
            }
        }

        #region Highlights

        public void PaintHasAbnormalStatus(SKCanvas canvas) =>
            PaintHighlight(canvas, Draw.ColorHasAbnormalStatus);

        public void PaintHasNormalOffStatus(SKCanvas canvas) =>
            PaintHighlight(canvas, Draw.ColorHasNormalOffStatus);

        public void PaintHasParentBinding(SKCanvas canvas) =>
            PaintHighlight(canvas, Draw.ColorHasParentBinding);

        public void PaintHasQuickBinding(SKCanvas canvas) =>
            PaintHighlight(canvas, Draw.ColorHasQuickBinding);

        public void PaintHasExtraBinding(SKCanvas canvas) =>
            PaintHighlight(canvas, Draw.ColorHasExtraBinding);

        public void PaintHasMainStatusBinding(SKCanvas canvas) =>
            PaintHighlight(canvas, Draw.ColorHasMainStatusBinding);

        public void PaintHasMainAnalogBinding(SKCanvas canvas) =>
            PaintHighlight(canvas, Draw.ColorHasMainAnalogBinding);

        /// <summary>
        /// Selection uses the inverted background color so the frame contrasts with the scheme
        /// background.
        /// </summary>
        public void PaintIsSelected(SKCanvas canvas) =>
            PaintHighlight(canvas, Scene.InvertedBgColor);

        /// <summary>
        /// Draws a 3-pixel outline around the bound enlarged by BoundMargin; for example a bound
        /// from 93 to 107 is framed from 91 to 109.
        /// </summary>
        protected void BasePaintHighlight(SKCanvas canvas, SKColor color)
        {
            using var paint = new SKPaint();
            paint.IsStroke = true;
            paint.Color = color;
            paint.StrokeWidth = 3;
            // The frame is built from a separate rectangle, so the cached bound stays unchanged
            // for hit testing.
            var rect = _bound.CopyRect();
            rect.Inflate(BoundMargin, BoundMargin);
            canvas.DrawRect(rect, paint);
        }

        /// <summary>
        /// Временное выделение объекта по состояниям, связям, адресам ТИ и т.п.
        /// </summary>
        protected virtual void PaintHighlight(SKCanvas canvas, SKColor color) => BasePaintHighlight(canvas, color);

        #endregion

        #endregion

        #region Tob binding

        /// <summary>
        /// The pseudo object carries no topology of its own; it is built from the same scheme, type
        /// and id that ToString prints, plus DisplayName.
        /// </summary>
        public Tob CreatePseudoTob() =>
            new Tob(Scheme, Type, Id, DisplayName);

        #endregion

        #region Scheme state

        /// <summary>
        /// За счет меток иерархических связей цвет элемента зависит от его состояния на схеме
        /// </summary>
        public virtual void UpdateTopology()
        {
            // Covers both a missing Tob and one not yet initialised; in either case the default
            // color is restored so stale state colors do not remain.
            if (Tob is not { IsInit: true })
            {
                Color = ColorDefault;
                return;
            }

            // Only two topology states change the color; every other state, including energised,
            // maps back to ColorDefault.
            Color = Tob.TopologyState switch
                    {
                        TmTopologyState.IsNotVoltaged => ColorIsNotVoltaged,
                        TmTopologyState.IsGrounded    => ColorIsGrounded,
                        _                             => ColorDefault
                    };
        }

        /// <summary>
        /// Изменяет цвет элемента при подсветке всех объектов ТУ
        /// </summary>
        /// <param name="isHighlightActive">Активента подсветка всех объектов ТУ</param>
        public virtual void UpdateForHighlightMode(bool isHighlightActive)
        {
            // Turning highlight mode off restores ColorDefault rather than the topology color, so
            // UpdateTopology has to run again to bring back state colors.
            Color = isHighlightActive ? Scene.InvertedBgColorTransparent : ColorDefault;
        }

        #endregion

        #region Service Methods

        /// <summary>
        /// After this IsGroundPermitted becomes false and CanPortableGroundBeAdded may refuse
        /// unless the scheme setting allows grounds on custom elements.
        /// </summary>
        public void ClearPermittedGround() => PermittedGround = null;

        public void AddPermittedGround(TmPlacardType type, TmPlacardPosition position, float scale) =>
            PermittedGround = ElementPlacard.CreatePermittedGround(this, type, position, scale);

        /// <summary>
        /// Decides whether a portable ground may be placed on this element, using the scheme
        /// permission and the first ground operational lock binding that has a status tag.
        /// </summary>
        public bool CanPortableGroundBeAdded()
        {
            // Refused only when both the scheme-wide permission and the element's own
            // permitted-ground placard are absent.
            if (!Scene.SchemeSettings.IsSchemeGroundAllowedForCustomElements && !IsGroundPermitted)
                return false;

            // Returns from inside the loop at the first lock binding whose tag is a status; lock
            // bindings with other tag kinds are skipped, and with none found the answer is true.
            foreach (var tobBinding in Bindings)
            {
                if (tobBinding.IsGroundOperLock)
                {
                    if (tobBinding.TmTag is TmStatus tmStatus)
                    {
                        // The setting selects which status value means the lock allows grounding.
                        var enabledOff = Scene.SchemeSettings.SchemeMarkOperLockStatus == SettingsSchemeMarkOperLockStatus.On;
                        // With the setting On, grounding is allowed only when the status is off;
                        // otherwise only when it is on. For example setting On and status on gives
                        // false.
                        return !enabledOff && tmStatus.IsOn || enabledOff && tmStatus.IsOff;
                    }
                }
            }

            // No blocking lock binding was found, so a ground may be added.
            return true;
        }

        /// <summary>
        /// Recomputes _bound; callers must run it after any geometry change, and
        /// TrySetNumericOrBoolProperty does so after each successful set.
        /// </summary>
        public void PrepareBound()
        {
            // Рассчитывает ограничивающий прямоугольник
            // по координатам элемента, углу поворота, размерам, масштабу
            if (this is IXyElement)
            {
                // Centre-placed elements: half size plus margin, so the margin is scaled together
                // with the size below. For example Width 20, Height 10 gives 12 and 7.
                var width = Width / 2f + BoundMargin;
                var height = Height / 2f + BoundMargin;

                // ScalePower 0 means natural size, so the scale lookup is skipped.
                if (ScalePower != 0)
                {
                    var scalePower = Modus.GetScale(ScalePower);
                    width *= scalePower;
                    height *= scalePower;
                }

                // At 0 and 180 degrees the extents stay as they are; at 90 and 270 they are simply
                // swapped, and any other angle asks the helper for the rotated extents.
                if (RotateAngle != 0 && RotateAngle != 180)
                {
                    // Continuing the example at 90 degrees, 12 and 7 become 7 and 12.
                    if (RotateAngle == 90 || RotateAngle == 270)
                        (width, height) = (height, width);
                    else
                        (width, height) = Util.GetUpdatedSizesAfterRotation(width, height, RotateAngle);
                }

                // Rectangle centred on X, Y; with X 100, Y 50 and extents 7 and 12 this gives left
                // 93, top 38, right 107, bottom 62.
                _bound = new SKRect(X - width, Y - height, X + width, Y + height);

                // These two element kinds have a graphic shifted from their centre, so the bound
                // is moved by a fixed offset rotated with the element.
                if (this is GroundDisconnector or ShortCircuitor)
                {
                    // Rotates the vector (0, -7.5) by RotateAngle; at angle 0 this gives offX 0
                    // and offY -7.5, moving the bound 7.5 units up.
                    var offX = 0 * MathUtil.Cos(RotateAngle) - -7.5f * MathUtil.Sin(RotateAngle);
                    var offY = 0 * MathUtil.Sin(RotateAngle) + -7.5f * MathUtil.Cos(RotateAngle);
                    if (ScalePower != 0)
                    {
                        var scalePower = Modus.GetScale(ScalePower);
                        offX *= scalePower;
                        offY *= scalePower;
                    }

                    // The offset is applied after the rectangle is built, so the size stays the
                    // same and only the position moves.
                    _bound.Offset(offX, offY);
                }
            }
            else
            {
                // Corner-defined elements: the extent from X1, Y1 to X2, Y2 is rotated around the
                // first corner.
                if (RotateAngle != 0)
                {
                    var (w, h) = Util.GetUpdatedCoordsAfterRotation(X2 - X1, Y2 - Y1, RotateAngle);
                    // Rotation can give negative width or height, so Standardized swaps edges to
                    // keep left not greater than right and top not greater than bottom.
                    _bound = new SKRect(X1, Y1, X1 + w, Y1 + h).Standardized;
                }
                else
                {
                    // Standardized also handles a second corner lying left of or above the first
                    // one.
                    _bound = new SKRect(X1, Y1, X2, Y2).Standardized;
                }

                if (ScalePower != 0)
                {
                    // Only text and label grow with ScalePower here, and they grow to the right
                    // and down, keeping the top-left corner; for example width 40 at scale 2 moves
                    // Right by 40.
                    if (this is Text or Label)
                    {
                        var scale = Modus.GetScale(ScalePower);
                        _bound.Right += _bound.Width * (scale - 1f);
                        _bound.Bottom += _bound.Height * (scale - 1f);
                    }
                }

                // In this branch the margin is added after scaling, so it stays 2 units at any
                // ScalePower.
                _bound.Inflate(BoundMargin, BoundMargin);
            }

            // The subscript computes its own bound after the element's, once the element's
            // geometry is final.
            Subscript?.PrepareBound();
        }

        /// <summary>
        /// Rectangle test on the cached bound; derived types can override ContainsPoint with a
        /// finer test and still call this.
        /// </summary>
        protected bool BaseContainsPoint(float x, float y) => _bound.Contains(x, y);

        /// <summary>
        /// Used for pointer hit tests; as with all bound users, it is only correct after
        /// PrepareBound.
        /// </summary>
        public virtual bool ContainsPoint(float x, float y) => BaseContainsPoint(x, y);

        /// <summary>
        /// Рисует значки, которые всегда показываются
        /// </summary>
        protected void DrawAnalogMarks(SKCanvas canvas, float bottomX, float bottomY)
        {
            // Both analog marks share one anchor point, so when both apply the manually-set mark
            // is drawn over the provider mark.
            if ((MainTmAnalog?.HasTmProvider ?? false) || (MainTmAccum?.HasTmProvider ?? false))
            {
                if (Scene.SchemeSettings.SchemeMarkAnalogHasTmProviderIsVisible)
                    DrawHasTmProviderMark(canvas, bottomX, bottomY);
            }

            // A null tag counts as not manually set, through the null-conditional and the false
            // default.
            if ((MainTmAnalog?.IsManuallySet ?? false) || (MainTmAccum?.IsManuallySet ?? false))
            {
                if (Scene.SchemeSettings.SchemeMarkAnalogManuallySetIsVisible)
                    DrawManuallySetMark(canvas, bottomX, bottomY);
            }
        }

        /// <summary>
        /// Рисует значки, которые всегда показываются
        /// </summary>
        protected void DrawDeviceMarks(SKCanvas canvas, DeviceStatus deviceStatus,
            float bottomX, float bottomY, float topX, float topY)
        {
            // The first three marks share the bottom anchor and are drawn in this order, so a
            // later one covers an earlier one at the same spot.
            if (deviceStatus.HasTmProvider)
            {
                if (Scene.SchemeSettings.SchemeMarkHasTmProviderIsVisible)
                    DrawHasTmProviderMark(canvas, bottomX, bottomY);
            }

            if (deviceStatus.IsManuallySet)
            {
                if (Scene.SchemeSettings.SchemeMarkManuallySetIsVisible)
                    DrawManuallySetMark(canvas, bottomX, bottomY);
            }

            if (deviceStatus.IsManuallyBlocked)
            {
                if (Scene.SchemeSettings.SchemeMarkManuallyBlockedIsVisible)
                    DrawManuallyBlockedMark(canvas, bottomX, bottomY);
            }

            // The delock mark takes precedence: when it is drawn the lock mark is skipped, but if
            // the delock mark setting is off a locked device can still show the lock.
            if (deviceStatus.IsEmergencyDelocked && Scene.SchemeSettings.SchemeMarkEmergencyDelockIsVisible)
            {
                DrawEmergencyDelockMark(canvas, bottomX, bottomY);
            }
            else if (deviceStatus.IsOperLocked && Scene.SchemeSettings.SchemeMarkOperLockIsVisible)
            {
                DrawOperLockMark(canvas, bottomX, bottomY);
            }

            // Grounding devices and other devices use separate visibility settings for the
            // normal-off mark, chosen by whether the element implements the grounding interface.
            if (deviceStatus.IsNormalStatusOff)
            {
                // Exactly one of the two interface tests is true, so only the matching setting is
                // consulted.
                if ((this is IGroundingDeviceElement && Scene.SchemeSettings.SchemeMarkNormalOffForGroundingIsVisible) ||
                    (this is not IGroundingDeviceElement && Scene.SchemeSettings.SchemeMarkNormalOffForNonGroundingIsVisible))
                {
                    DrawNormalOffMark(canvas, topX, topY);
                }
            }

            // Abnormal and normal-off marks share the top anchor, so the abnormal mark is drawn
            // over the normal-off mark.
            if (deviceStatus.IsAbnormal)
            {
                if (Scene.SchemeSettings.SchemeMarkAbnormalIsVisible)
                    DrawAbnormalMark(canvas, topX, topY);
            }
        }

        /// <summary>
        /// Табличка: TFLD_MAN = 2
        /// </summary>
        private void DrawManuallySetMark(SKCanvas canvas, float x, float y)
        {
            // Turns the canvas by -RotateAngle degrees about its current origin; the matching
            // Restore at the end returns the caller's transform.
            if (RotateAngle != 0)
            {
                canvas.Save();
                canvas.RotateDegrees(-RotateAngle);
            }

            // A non-positive scale leaves the glyph at natural size and skips the second Save.
            var scale = Scene.SchemeSettings.SchemeMarksScale.GetScale();
            if (scale > 0f)
            {
                canvas.Save();
                canvas.Scale(scale);
                // Scaling is about the canvas origin, so this translation keeps (x, y) fixed; for
                // example scale 2 and x 10 translate by -5, and 10 - 5 = 5 times 2 lands back on
                // 10.
                canvas.Translate(x * (1f / scale - 1f), y * (1f / scale - 1f));
            }
            using var path = new SKPath();
            using var paint = new SKPaint();

            // The glyph is laid out from a corner 6 units left of and 6 below the anchor, so it
            // spans x-6 to x+4 and y-5 to y+6.
            var bx = x - 6;
            var by = y + 6;

            path.MoveTo(bx + 2, by - 0);
            path.LineTo(bx + 2, by - 1);
            path.LineTo(bx + 1, by - 1);
            path.LineTo(bx + 1, by - 2);
            path.LineTo(bx + 0, by - 2);
            path.LineTo(bx + 0, by - 8);
            path.LineTo(bx + 1, by - 8);
            path.LineTo(bx + 1, by - 9);
            path.LineTo(bx + 2, by - 9);
            path.LineTo(bx + 2, by - 10);
            path.LineTo(bx + 4, by - 10);
            path.LineTo(bx + 4, by - 11);
            path.LineTo(bx + 6, by - 11);
            path.LineTo(bx + 6, by - 10);
            path.LineTo(bx + 8, by - 10);
            path.LineTo(bx + 8, by - 9);
            path.LineTo(bx + 10, by - 9);
            path.LineTo(bx + 10, by - 2);
            path.LineTo(bx + 9, by - 2);
            path.LineTo(bx + 9, by - 0);
            path.Close();

            // Filled first, then outlined in white over the same path, so the outline stays
            // visible over the fill.
            paint.Color = Draw.ColorManuallySet;
            paint.IsStroke = false;
            canvas.DrawPath(path, paint);

            // The paint is reused: color and stroke mode are switched before drawing the outline
            // and inner lines.
            paint.Color = SKColors.White;
            paint.IsStroke = true;
            paint.StrokeWidth = 1;
            canvas.DrawPath(path, paint);
            // Four short white strokes inside the filled shape separate its upper part into
            // segments.
            canvas.DrawLine(bx + 2, by - 10, bx + 2, by - 6, paint);
            canvas.DrawLine(bx + 4, by - 11, bx + 4, by - 7, paint);
            canvas.DrawLine(bx + 6, by - 11, bx + 6, by - 7, paint);
            canvas.DrawLine(bx + 8, by - 10, bx + 8, by - 8, paint);

            // Each Restore pops one saved state; two Saves were made only when both conditions
            // held, and the same two conditions decide the Restore calls, so the stack stays
            // balanced.
            if (RotateAngle != 0)
            {
                canvas.Restore();
            }
            // Restore order does not matter for the result, since the canvas returns to the state
            // saved first in either order.
            if (scale > 0f)
            {
                canvas.Restore();
            }
        }

        /// <summary>
        /// Знак закрашен: TFLD_MAN = 2 TFLD_MAN_BLOCKED == 1
        /// </summary>
        private void DrawManuallyBlockedMark(SKCanvas canvas, float x, float y) =>
            DrawManuallySetMark(canvas, x, y);

        /// <summary>
        /// Замок: TFLD_MAN_BLOCKED == 1
        /// </summary>
        public void DrawOperLockMark(SKCanvas canvas, float x, float y)
        {
            // Public, so it can be called from outside the device-mark routine; it uses the same
            // counter-rotation and anchor-preserving scale as the other marks.
            if (RotateAngle != 0)
            {
                canvas.Save();
                canvas.RotateDegrees(-RotateAngle);
            }

            var scale = Scene.SchemeSettings.SchemeMarksScale.GetScale();
            if (scale > 0f)
            {
                canvas.Save();
                canvas.Scale(scale);
                canvas.Translate(x * (1f / scale - 1f), y * (1f / scale - 1f));
            }
            using var path = new SKPath();
            using var paint = new SKPaint();

            // Body rectangle from bx to bx+10 and by-7 to by, that is x-6 to x+4 and y-1 to y+6,
            // with the shackle lines drawn above it.
            var bx = x - 6;
            var by = y + 6;

            path.MoveTo(bx + 0, by - 0);
            path.LineTo(bx + 10, by - 0);
            path.LineTo(bx + 10, by - 7);
            path.LineTo(bx + 0, by - 7);
            path.Close();

            // Light fill with a darker outline and inner strokes, set with literal RGB values
            // rather than Draw constants.
            paint.Color = new SKColor(249, 228, 150);
            paint.IsStroke = false;
            canvas.DrawPath(path, paint);

            paint.Color = new SKColor(220, 134, 47);
            paint.IsStroke = true;
            paint.StrokeWidth = 1;
            canvas.DrawPath(path, paint);

            paint.Color = new SKColor(220, 134, 47);
            canvas.DrawLine(bx + 2, by - 2, bx + 3, by - 2, paint);
            canvas.DrawLine(bx + 2, by - 5, bx + 3, by - 5, paint);
            canvas.DrawLine(bx + 7, by - 2, bx + 8, by - 2, paint);
            canvas.DrawLine(bx + 7, by - 5, bx + 8, by - 5, paint);
            canvas.DrawLine(bx + 5, by - 2, bx + 5, by - 5, paint);

            // Grey lines from by-8 to by-11 draw both posts and the arch above the body.
            paint.Color = new SKColor(210, 210, 210);
            canvas.DrawLine(bx + 1, by - 8, bx + 3, by - 8, paint);
            canvas.DrawLine(bx + 1, by - 9, bx + 3, by - 9, paint);
            canvas.DrawLine(bx + 7, by - 8, bx + 9, by - 8, paint);
            canvas.DrawLine(bx + 7, by - 9, bx + 9, by - 9, paint);
            canvas.DrawLine(bx + 1, by - 10, bx + 9, by - 10, paint);
            canvas.DrawLine(bx + 2, by - 11, bx + 8, by - 11, paint);

            // Same balanced Restore pattern as the other mark methods.
            if (RotateAngle != 0)
            {
                canvas.Restore();
            }
            if (scale > 0f)
            {
                canvas.Restore();
            }
        }

        /// <summary>
        /// Открытый замок
        /// TFLD_MAN_BLOCKED == 1 && TFLD_MAN_OPEN_BLOCKED == 0
        /// </summary>
        private void DrawEmergencyDelockMark(SKCanvas canvas, float x, float y)
        {
            // Shares the lock body geometry but uses the manually-set color and a white tick
            // instead of the keyhole strokes.
            if (RotateAngle != 0)
            {
                canvas.Save();
                canvas.RotateDegrees(-RotateAngle);
            }

            var scale = Scene.SchemeSettings.SchemeMarksScale.GetScale();
            if (scale > 0f)
            {
                canvas.Save();
                canvas.Scale(scale);
                canvas.Translate(x * (1f / scale - 1f), y * (1f / scale - 1f));
            }
            using var path = new SKPath();
            using var paint = new SKPaint();

            // Same anchor layout as the lock mark, so the two glyphs line up at the same position.
            var bx = x - 6;
            var by = y + 6;

            path.MoveTo(bx + 0, by - 0);
            path.LineTo(bx + 10, by - 0);
            path.LineTo(bx + 10, by - 7);
            path.LineTo(bx + 0, by - 7);
            path.Close();

            paint.Color = Draw.ColorManuallySet;
            paint.IsStroke = false;
            canvas.DrawPath(path, paint);

            paint.Color = SKColors.White;
            paint.IsStroke = true;
            paint.StrokeWidth = 1;
            canvas.DrawPath(path, paint);

            // Two white strokes joined at (bx+4, by-2) form a tick inside the body.
            paint.Color = SKColors.White;
            canvas.DrawLine(bx + 3, by - 3, bx + 4, by - 2, paint);
            canvas.DrawLine(bx + 4, by - 2, bx + 7, by - 5, paint);

            // Only the right post is drawn, unlike the lock mark which draws both.
            paint.Color = new SKColor(210, 210, 210);
            canvas.DrawLine(bx + 7, by - 8, bx + 9, by - 8, paint);
            canvas.DrawLine(bx + 7, by - 9, bx + 9, by - 9, paint);
            canvas.DrawLine(bx + 1, by - 10, bx + 9, by - 10, paint);
            canvas.DrawLine(bx + 2, by - 11, bx + 8, by - 11, paint);

            if (RotateAngle != 0)
            {
                canvas.Restore();
            }
            if (scale > 0f)
            {
                canvas.Restore();
            }
        }

        /// <summary>
        /// TFLD_MAN_BLOCKED == 0 && TFLD_MAN_ABNORMAL == 1
        /// </summary>
        private void DrawAbnormalMark(SKCanvas canvas, float x, float y)
        {
            // Anchored at its centre rather than by a corner offset: a 10-by-10 square around (x,
            // y).
            if (RotateAngle != 0)
            {
                canvas.Save();
                canvas.RotateDegrees(-RotateAngle);
            }

            var scale = Scene.SchemeSettings.SchemeMarksScale.GetScale();
            if (scale > 0f)
            {
                canvas.Save();
                canvas.Scale(scale);
                canvas.Translate(x * (1f / scale - 1f), y * (1f / scale - 1f));
            }

            using var paint = new SKPaint();

            // Filled square in the abnormal color, then two white bars, a short one below and a
            // longer one above.
            paint.Color = Draw.ColorAbnormalStatus;
            paint.IsStroke = false;
            Draw.DrawRectWithCoords(canvas, x - 5, y - 5, x + 5, y + 5, paint);

            paint.Color = SKColors.White;
            // The helper takes two corners in any order; here the first corner is lower than the
            // second.
            Draw.DrawRectWithCoords(canvas, x - 1, y + 4, x + 1, y + 2, paint);
            Draw.DrawRectWithCoords(canvas, x - 1, y + 1, x + 1, y - 4, paint);

            if (RotateAngle != 0)
            {
                canvas.Restore();
            }
            if (scale > 0f)
            {
                canvas.Restore();
            }
        }

        /// <summary>
        /// TFLD_MAN_BLOCKED == 0 && TFLD_MAN_NORMAL_OFF == 1
        /// </summary>
        private void DrawNormalOffMark(SKCanvas canvas, float x, float y)
        {
            // A 12-by-12 filled square centred on the anchor, slightly larger than the abnormal
            // mark it may sit under.
            if (RotateAngle != 0)
            {
                canvas.Save();
                canvas.RotateDegrees(-RotateAngle);
            }

            var scale = Scene.SchemeSettings.SchemeMarksScale.GetScale();
            if (scale > 0f)
            {
                canvas.Save();
                canvas.Scale(scale);
                canvas.Translate(x * (1f / scale - 1f), y * (1f / scale - 1f));
            }
            using var paint = new SKPaint();

            paint.Color = Draw.ColorNormalStatusOff;
            paint.IsStroke = false;
            // Drawn in the normal-off color; the single white bar is 6 wide and 2 high through the
            // centre.
            Draw.DrawRectWithCoords(canvas, x - 6, y - 6, x + 6, y + 6, paint);

            paint.Color = SKColors.White;
            // Horizontal bar from x-3 to x+3 across the middle of the square.
            Draw.DrawRectWithCoords(canvas, x - 3, y - 1, x + 3, y + 1, paint);

            if (RotateAngle != 0)
            {
                canvas.Restore();
            }
            if (scale > 0f)
            {
                canvas.Restore();
            }
        }

        /// <summary>
        /// Имеется ТИ с ТП, но ППСИ не настроен
        /// </summary>
        private void DrawHasTmProviderMark(SKCanvas canvas, float x, float y)
        {
            // Same anchor-centred 10-by-10 square as the abnormal mark, in the provider color.
            if (RotateAngle != 0)
            {
                canvas.Save();
                canvas.RotateDegrees(-RotateAngle);
            }

            var scale = Scene.SchemeSettings.SchemeMarksScale.GetScale();
            if (scale > 0f)
            {
                canvas.Save();
                canvas.Scale(scale);
                canvas.Translate(x * (1f / scale - 1f), y * (1f / scale - 1f));
            }
            using var path = new SKPath();
            using var paint = new SKPaint();

            paint.Color = Draw.ColorHasTmProvider;
            paint.IsStroke = false;
            // White shapes are painted over the filled square: two rectangles and a closed
            // triangle built in the path.
            Draw.DrawRectWithCoords(canvas, x - 5, y - 5, x + 5, y + 5, paint);

            paint.Color = SKColors.White;
            Draw.DrawRectWithCoords(canvas, x - 3, y - 2, x - 1, y + 3, paint);
            Draw.DrawRectWithCoords(canvas, x - 3, y - 2, x + 3, y + 0, paint);
            // Triangle with its tip at (x+4, y-1) and a vertical side at x+1 from y-4 to y+2.
            path.MoveTo(x + 4, y - 1);
            path.LineTo(x + 1, y - 4);
            path.LineTo(x + 1, y + 2);
            path.Close();
            canvas.DrawPath(path, paint);

            if (RotateAngle != 0)
            {
                canvas.Restore();
            }
            if (scale > 0f)
            {
                canvas.Restore();
            }
        }

        /// <summary>
        /// Marks a device whose status cannot be trusted: a background shape sized by radius and a
        /// question-mark text, with optional colors for both parts.
        /// </summary>
        protected void DrawUnreliableMark(SKCanvas canvas, DeviceStatus deviceStatus,
            float x, float y, float radius, SKColor? fillColor = null, SKColor? questionMarkColor = null)
        {
            if (RotateAngle != 0)
            {
                canvas.Save();
                canvas.RotateDegrees(-RotateAngle);
            }

            // Round devices get a circle, valves get no background, and every other element gets a
            // square; all are one unit smaller than radius.
            using (var fillPaint = new SKPaint { Color = fillColor ?? Draw.ColorUnreliable })
            {
                switch (this)
                {
                    // Arms are tested in order, so Valve and the default arm see only types not
                    // listed here.
                    case Pump or Blinker or ButtonRed or ButtonKey or ButtonOrdinal or Lamp or Handle:
                        canvas.DrawCircle(x, y, radius - 1f, fillPaint);
                        break;

                    // Valve gets no background shape; only its text is drawn.
                    case Valve:
                        break;

                    default:
                        Draw.DrawSquare(canvas, x, y, radius - 1f, fillPaint);
                        break;
                }
            }

            using (var paint = new SKPaint())
            {
                switch (this)
                {
                    // Pump halves radius after its circle is drawn, so its text is smaller than
                    // the circle; for example radius 10 gives a size-20 circle and text based on
                    // radius 5.
                    case Pump:
                        paint.Color = questionMarkColor ?? Draw.ColorProcessDevice;
                        // Later text sizes and baselines use the halved value.
                        radius /= 2;
                        break;

                    case Valve:
                        paint.Color = questionMarkColor ?? Draw.ColorProcessDevice;
                        break;

                    case Blinker or ButtonRed or ButtonKey or ButtonOrdinal or Lamp or Handle:
                        paint.Color = questionMarkColor ?? SKColors.Black;
                        break;

                    default:
                        paint.Color = questionMarkColor ?? ColorDefault;
                        break;
                }

                paint.IsAntialias = true;
                paint.Typeface = FontUtil.GetTypeface(true, false);
                paint.TextAlign = SKTextAlign.Center;
                paint.IsStroke = false;

                // With the setting on, a status letter chosen by IsOn comes before the question
                // mark; otherwise only the question mark is drawn, a little larger.
                if (Scene.SchemeSettings.SchemeMarkUnreliableStatusIsVisible)
                {
                    // For example radius 10 gives a text size of FontPtToPx(14) with the baseline
                    // at y + 7, roughly centring the text vertically on the anchor.
                    paint.TextSize = Util.FontPtToPx(radius * 2 - 6);
                    // Text is centre-aligned by TextAlign, so x is the horizontal centre of the
                    // label.
                    canvas.DrawText((deviceStatus.IsOn ? "В" : "О") + "?",
                        x, y + radius - 3f, paint);
                }
                else
                {
                    // Single-character variant: size from radius * 2 - 4 and baseline at y +
                    // radius - 2, for example 16 and y + 8 at radius 10.
                    paint.TextSize = Util.FontPtToPx(radius * 2 - 4);
                    canvas.DrawText("?", x, y + radius - 2f, paint);
                }
            }

            // This mark saves only for rotation and does not apply the marks-scale setting, so one
            // Restore balances it.
            if (RotateAngle != 0)
            {
                canvas.Restore();
            }
        }

        /// <summary>
        /// Draws a 2-pixel line in the failure color between the two given points after the same
        /// counter-rotation as the other marks.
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
                // Caller chooses the points, so the same helper can cross any part of the element.
                canvas.DrawLine(x1, y1, x2, y2, paint);
            }

            if (RotateAngle != 0)
            {
                canvas.Restore();
            }
        }

        #endregion

        #region Debug

        /// <summary>
        /// Debug text with scheme, type, id, bound corners, main tag and Tob; Type and Id are
        /// repeated at the end.
        /// </summary>
        public override string ToString() =>
            $"{Scheme}:{Type}:{Id}, " +
            $"Bound=[{Bound.Left}:{Bound.Top}]-[{Bound.Right},{Bound.Bottom}], " +
            $"Tm={MainTmTag}, " +
            $"Tob={Tob}, " +
            $"Type={Type}, " +
            $"Id={Id}";

        #endregion

        #region IScriptablePropertyElement

        /// <summary>
        /// Script entry point: an unknown name throws, otherwise the matching setter returns true
        /// only when the stored value changed.
        /// </summary>
        public bool TrySetProperty(string propertyName, string value)
        {
            // Names are resolved through the shared parser first, so the switch below sees only
            // known enum values; its default arm covers values without a case.
            if (!SchemeScriptProperties.TryParseProperty(propertyName, out var prop))
                throw new Exception(L.Scheme__CalcScript_UnknownPropertyName);

            // Each numeric or boolean case passes the current value and a setter, and the
            // converter for that member's type parses the text; for example RotateAngle is short,
            // so "90" becomes 90.
            return prop switch
            {
                SchemeScriptProp.Z => TrySetNumericOrBoolProperty(value, Z, v => Z = v),
                SchemeScriptProp.X => TrySetNumericOrBoolProperty(value, X, v => X = v),
                SchemeScriptProp.X1 => TrySetNumericOrBoolProperty(value, X1, v => X1 = v),
                SchemeScriptProp.X2 => TrySetNumericOrBoolProperty(value, X2, v => X2 = v),
                SchemeScriptProp.Y => TrySetNumericOrBoolProperty(value, Y, v => Y = v),
                SchemeScriptProp.Y1 => TrySetNumericOrBoolProperty(value, Y1, v => Y1 = v),
                SchemeScriptProp.Y2 => TrySetNumericOrBoolProperty(value, Y2, v => Y2 = v),
                SchemeScriptProp.IsMirrored => TrySetNumericOrBoolProperty(value, IsMirrored, v => IsMirrored = v),
                SchemeScriptProp.RotateAngle => TrySetNumericOrBoolProperty(value, RotateAngle, v => RotateAngle = v),
                SchemeScriptProp.ScalePower => TrySetNumericOrBoolProperty(value, ScalePower, v => ScalePower = v),
                SchemeScriptProp.Color => TrySetColorProperty(value),
                SchemeScriptProp.BgColor => TrySetBgColorProperty(value),
                SchemeScriptProp.BorderColor => TrySetBorderColorProperty(value),
                SchemeScriptProp.Text => TrySetMainTextProperty(value),
                SchemeScriptProp.IsHidden => TrySetNumericOrBoolProperty(value, IsHidden, v => IsHidden = v),
                SchemeScriptProp.ArePointerEventsDisabled => TrySetNumericOrBoolProperty(value, ArePointerEventsDisabled, v => ArePointerEventsDisabled = v),
                _ => throw new Exception(L.Scheme__CalcScript_UnknownPropertyName)
            };
        }

        /// <summary>
        /// В случае успеха возвращает true, если значение свойства изменилось.
        /// В случае неверного значения - исключение
        /// </summary>
        private bool TrySetNumericOrBoolProperty<T>(string strValue, T propValue, Action<T> setResultValue)
        {
            // The converter is chosen by the member's type, so Z, a ushort, parses differently
            // from X, a float.
            var converter = TypeDescriptor.GetConverter(typeof(T));
            if (!converter.CanConvertFrom(typeof(string)))
                throw new Exception(L.Scheme__CalcScript_InvalidPropertyValue);

            // Text the converter cannot parse raises an exception from ConvertFrom, so a bad value
            // never reaches the setter.
            var newPropValue = (T)converter.ConvertFrom(strValue);
            // Equal values return false before PrepareBound, so setting a value it already has
            // costs no bound work.
            if (propValue.Equals(newPropValue))
                return false;

            // Every successful set, even of Z, IsMirrored or IsHidden, is followed by a bound
            // recalculation.
            setResultValue(newPropValue);
            PrepareBound();
            return true;
        }

        /// <summary>
        /// Color changes do not touch geometry, so no PrepareBound runs here.
        /// </summary>
        private bool TrySetColorProperty(string value)
        {
            var color = ParseColorValue(value);

            // Reports no change only when both ColorDefault and the current Color already equal
            // the new color.
            if (ColorDefault.Equals(color) && Color.Equals(color))
                return false;

            // Only ColorDefault is written for non-analog elements; Color takes the new value when
            // UpdateTopology or UpdateForHighlightMode falls back to ColorDefault.
            ColorDefault = color;
            // Analog elements apply the new color through their own update method.
            if (this is IAnalogElement analog)
                analog.UpdateColorIfChanged(color);

            return true;
        }

        /// <summary>
        /// Background and border follow the same pattern: parse, compare, store, with no bound
        /// update.
        /// </summary>
        private bool TrySetBgColorProperty(string value)
        {
            var color = ParseColorValue(value);

            if (BgColor.Equals(color))
                return false;

            BgColor = color;
            return true;
        }

        private bool TrySetBorderColorProperty(string value)
        {
            var color = ParseColorValue(value);

            if (BorderColor.Equals(color))
                return false;

            BorderColor = color;
            return true;
        }

        /// <summary>
        /// Turns script text into a color; shared by the three color setters.
        /// </summary>
        private SKColor ParseColorValue(string value)
        {
            // Null or empty text yields SKColor.Empty, which PaintForNavigator treats as no
            // background.
            if (string.IsNullOrEmpty(value))
                return SKColor.Empty;

            // Uses SkiaSharp parsing of hex color text such as "#FF0000"; any other text throws
            // instead of returning false.
            if (!SKColor.TryParse(value, out var color))
                throw new Exception(L.Scheme__CalcScript_InvalidColorPropertyValue);

            return color;
        }

        /// <summary>
        /// Only analog elements have script-settable text; other elements throw rather than return
        /// false.
        /// </summary>
        private bool TrySetMainTextProperty(string value)
        {
            // The pattern also binds analog for use below.
            if (this is not AnalogElement analog)
                throw new Exception(L.Scheme__CalcScript_UnsupportedProperty);

            if (analog.MainText == value)
                return false;

            analog.MainText = value;

            // Resizable elements update their size after the text changes; unlike the numeric
            // setters, no PrepareBound is called here.
            if (this is IResizableElement resizable)
                resizable.Resize();

            return true;
        }

        /// <summary>
        /// Read counterpart of TrySetProperty, using the same name parser and the same unknown-name
        /// exception.
        /// </summary>
        public object GetProperty(string propertyName)
        {
            if (!SchemeScriptProperties.TryParseProperty(propertyName, out var prop))
                throw new Exception(L.Scheme__CalcScript_UnknownPropertyName);

            // Colors come back as strings from SKColor.ToString and the color case returns
            // ColorDefault, not the current Color; Text is null for non-analog elements.
            return prop switch
            {
                SchemeScriptProp.Z => Z,
                SchemeScriptProp.X => X,
                SchemeScriptProp.X1 => X1,
                SchemeScriptProp.X2 => X2,
                SchemeScriptProp.Y => Y,
                SchemeScriptProp.Y1 => Y1,
                SchemeScriptProp.Y2 => Y2,
                SchemeScriptProp.IsMirrored => IsMirrored,
                SchemeScriptProp.RotateAngle => RotateAngle,
                SchemeScriptProp.ScalePower => ScalePower,
                SchemeScriptProp.Color => ColorDefault.ToString(),
                SchemeScriptProp.BgColor => BgColor.ToString(),
                SchemeScriptProp.BorderColor => BorderColor.ToString(),
                SchemeScriptProp.Text => (this as AnalogElement)?.MainText,
                SchemeScriptProp.IsHidden => IsHidden,
                SchemeScriptProp.ArePointerEventsDisabled => ArePointerEventsDisabled,
                _ => throw new Exception(L.Scheme__CalcScript_UnknownPropertyName)
            };
        }

        #endregion
    }
}
