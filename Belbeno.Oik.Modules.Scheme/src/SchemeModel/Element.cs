/*
 * Provides the abstract base for every scheme element. It holds placement, colours, telemetry
 * tags, an optional Tob, bindings and placards, and from these it derives a cached bound rectangle
 * used for hit tests, screen culling and highlight frames. Geometry changes reach Bound only after
 * PrepareBound runs; the script setters call it for every numeric or boolean property.
 * UpdateTopology, UpdateForHighlightMode and HandleCustomizationIfNeeded move ColorDefault,
 * ColorIsNotVoltaged and ColorIsGrounded into Color. The shared mark helpers draw small icons that
 * are counter-rotated against RotateAngle and scaled by the scene's mark scale. TrySetProperty and
 * GetProperty give scripts access to a fixed set of properties by name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using SkiaSharp;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using Belbeno.Oik.Modules.Scheme.Model;
using Belbeno.Oik.Modules.Scheme.SchemeModel.Elements;
using static AppBaseNs.DataPresentation.SettingsExtensions;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel
{
    /// <summary>
    /// Базовый класс для любого элемента мнемосхемы. 
    /// Содержит только базовую графическую информацию.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public abstract class Element
    {
        /// <summary>
        /// Extra space added to each half-size of a point-placed element in PrepareBound, so the
        /// bound reaches slightly past the drawn symbol.
        /// </summary>
        public const float BoundMargin = 2.0f;

        #region Свойства и поля

        /// <summary>
        /// Владелец.
        /// </summary>
        public Scene Scene { get; set; }

        /// <summary>
        /// Written only by PrepareBound. Hit tests, screen culling and highlight frames all read
        /// this cached value, so after X, Y, the corner coordinates, RotateAngle or ScalePower
        /// change it stays stale until PrepareBound is called again.
        /// </summary>
        private SKRect _bound;

        /// <summary>
        /// Габаритный прямоугольник с учетом всех частей элемента, с которыми нужно взаимодействовать.
        /// </summary>
        public SKRect Bound => _bound;

        /// <summary>
        /// Признак, что элемент скрыт.
        /// </summary>
        public bool IsHidden { get; private set; }

        /// <summary>
        /// Схема, к которой относится элемент.
        /// </summary>
        public ushort Scheme { get; set; }

        /// <summary>
        /// Идентификатор элемента.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Тип элемента в схеме.
        /// </summary>
        public ushort Type { get; set; }

        /// <summary>
        /// Подтип (исполнение) устройства в схеме.
        /// </summary>
        public byte Subtype { get; set; }

        /// <summary>
        /// Порядок вывода элемента.
        /// </summary>
        public ushort Z { get; set; }

        /// <summary>
        /// Уровень детализации. Для условного отображения при различном масштабе.
        /// </summary>
        public DetailLevel DetailLevel { get; set; }

        /// <summary>
        /// Уровень напряжения. Для сохранения, определяется по TobTypeAndAux. Только для отображения, из логики вычисляется полное значение ColorDefault.
        /// </summary>
        public VoltageLevel VoltageLevel { get; set; }

        /// <summary>
        /// Системное имя элемента.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Левая координата в мире.
        /// </summary>
        public float X { get; set; }

        /// <summary>
        /// Верхняя координата в мире.
        /// </summary>
        public float Y { get; set; }

        /// <summary>
        /// Левая координата в мире.
        /// </summary>
        public float X1 { get; set; }

        /// <summary>
        /// Верхняя координата в мире.
        /// </summary>
        public float Y1 { get; set; }

        /// <summary>
        /// Правая координата в мире.
        /// </summary>
        public float X2 { get; set; }

        /// <summary>
        /// Нижняя координата в мире.
        /// </summary>
        public float Y2 { get; set; }

        /// <summary>
        /// Признак, что элемент зеркально отражен по горизонтали.
        /// </summary>
        public bool IsMirrored { get; set; }

        /// <summary>
        /// Угол поворота. Сохраняется вместо IsRotated, для точного позиционирования канваса при перерисовке.
        /// </summary>
        public short RotateAngle { get; set; }

        /// <summary>
        /// Количество шагов изменения размера относительно начального. Положительное - увеличение размера, отрцательное - уменьшение. Для видов новых элементов, генерируемых в модусе, из-за изменения размера мнемосхемы.
        /// </summary>
        public sbyte ScalePower {  get; set; }

        /// <summary>
        /// Минимально допустимый масштаб мнемосхемы (до или после изменения размера), в котором отображается элемент. Из-за изменения размера мнемосхемы, для введения поддержки видов элементов загружаемых из графического файла. 
        /// </summary>
        public float MinScaleFromDetailLevel {  get; set; }

        /// <summary>
        /// Цвет по умолчанию.
        /// </summary>
        public SKColor ColorDefault { get; set; }

        /// <summary>
        /// Текущий цвет.
        /// </summary>
        public SKColor Color { get; set; }

        /// <summary>
        /// Цвет при отсутствии напряжения на сборных шинах.
        /// </summary>
        public SKColor ColorIsNotVoltaged { get; set; } = Draw.ColorIsNotVoltagedDefault;

        /// <summary>
        /// Цвет при включенном заземлении.
        /// </summary>
        public SKColor ColorIsGrounded { get; set; } = Draw.ColorIsGroundedDefault;

        /// <summary>
        /// Цвет фона.
        /// </summary>
        public SKColor BgColor { get; set; }

        /// <summary>
        /// Цвет границы.
        /// </summary>
        public SKColor BorderColor { get; set; }

        /// <summary>
        /// Индекс диакритики
        /// </summary>
        public ElementSubscript Subscript { get; set; }

        /// <summary>
        /// Режимный день. Подсказка, в какой диспетчерской принадлежит режимный день.
        /// </summary>
        public string DispatchLeader { get; set; }

        /// <summary>
        /// Район диспетчерской. Генерация элементов.
        /// </summary>
        public string DispatchArea { get;set; }

        /// <summary>
        /// Диспетчерская. Генерация элементов.
        /// </summary>
        public string DispatchController { get; set; }

        /// <summary>
        /// Отменить высокоуровневую обработку PointerEvents
        /// </summary>
        public bool ArePointerEventsDisabled { get; set; }

        public TmAddr DeprecatedModusTmAddr { get; set; }

        public Tob DeprecatedModusParentTob { get; set; }

        /// <summary>
        /// Ссылка на документ
        /// </summary>
        public string DeprecatedModusHyperlink { get; set; }

        /// <summary>
        /// Активная область
        /// </summary>
        public string DeprecatedModusActiveZone { get; set; }


        /// <summary>
        /// MainTmTag and MainTmAddr read these three in a fixed order: status first, then analog,
        /// then accum. If more than one is set, the status tag wins.
        /// </summary>
        public TmStatus MainTmStatus { get; set; }

        public TmAnalog MainTmAnalog { get; set; }

        public TmAccum MainTmAccum { get; set; }

        public Tob Tob { get; set; }


        /// <summary>
        /// Non-null means grounding is permitted for this element (IsGroundPermitted).
        /// CanPortableGroundBeAdded checks this before looking at the scheme-wide setting.
        /// </summary>
        public ElementPlacard PermittedGround { get; set; }

        /// <summary>
        /// Returns the same list instance that AddPlacard and ClearPlacards change, so callers see
        /// and can modify the live collection.
        /// </summary>
        public List<ElementPlacard> Placards => _placards;

        private readonly List<ElementPlacard> _placards = new List<ElementPlacard>();

        /// <summary>
        /// Exposes the live binding list. Every binding lookup property below scans it afresh on
        /// each access.
        /// </summary>
        public List<TobBinding> Bindings => _bindings;

        private readonly List<TobBinding> _bindings = new List<TobBinding>();

        /// <summary>
        /// Read by IsDummy. An element stays fully painted during a specific highlight only when
        /// this flag is set.
        /// </summary>
        public bool IsSpecificHighlighted { get; set; }

        #endregion


        #region Свойства

        public bool HasTob => Tob != null;

        public bool HasMainTmStatus => MainTmStatus != null;

        public bool HasMainTmAnalog => MainTmAnalog != null;

        public bool HasMainTmAccum => MainTmAccum != null;

        public bool HasMainTmTag => HasMainTmStatus || HasMainTmAnalog || HasMainTmAccum;

        /// <summary>
        /// The cast to TmTag gives the null-coalescing chain a common type, so the result is the
        /// first non-null of status, analog and accum.
        /// </summary>
        public TmTag MainTmTag => MainTmStatus ?? (TmTag)MainTmAnalog ?? MainTmAccum;

        public TmAddr MainTmAddr => ((TmTag)MainTmStatus ?? (TmTag)MainTmAnalog ?? MainTmAccum)?.TmAddr;

        public TobBinding HyperlinkBinding => Bindings.FirstOrDefault(b => b.BindingType == TobBindingType.SchemeHyperlink);

        /// <summary>
        /// Picks the first binding that is a parent binding, a SchemeForClick binding, or any
        /// binding type whose enum value falls inclusively between worksheet and procedure. The
        /// range test therefore depends on the declaration order of TobBindingType.
        /// </summary>
        public TobBinding DocumentForClickBinding => Bindings.FirstOrDefault(b =>
            b.BindingType == TobBindingType.parent || 
            (b.BindingType >= TobBindingType.worksheet && 
            b.BindingType <= TobBindingType.procedure) || 
            b.BindingType == TobBindingType.SchemeForClick);

        public TobBinding ProcessForClickBinding => Bindings.FirstOrDefault(b => b.BindingType == TobBindingType.process);

        public TobBinding ScriptForClickBinding => Bindings.FirstOrDefault(b => b.BindingType == TobBindingType.SchemeScriptNew);

        /// <summary>
        /// Builds a new list on each call, holding every binding of type tuType in list order; the
        /// result is empty when there are none.
        /// </summary>
        public List<TobBinding> TechParamBindings => Bindings.Where(b => b.BindingType == TobBindingType.tuType).ToList();

        /// <summary>
        /// True when RotateAngle is a multiple of 180. Because C# remainder keeps the sign of the
        /// dividend, -180 also gives zero and counts.
        /// </summary>
        protected bool IsNotPerpendicular => RotateAngle % 180 == 0;

        public bool HasPlacards => Placards.Any();

        public bool HasGroundPlacard => Placards.Any(pl => pl.Placard.Type.IsGround);

        public bool HasGapPlacard => Placards.Any(pl => pl.Placard.Type.IsGap);

        public bool HasDocumentForClickBinding => DocumentForClickBinding != null;

        public bool HasHyperlinkBinding => HyperlinkBinding != null;

        public bool IsGroundPermitted => PermittedGround != null;

        /// <summary>
        /// True only when DispatchLeader is set and equals the fixed word in the code, ignoring
        /// case.
        /// </summary>
        protected bool IsRegimeElement => !string.IsNullOrEmpty(DispatchLeader) && DispatchLeader.EqualsIgnoreCase("режимный");

        /// <summary>
        /// Возвращает tob или псевдо tob.
        /// </summary>
        public Tob TobOrPseudo => Tob ?? CreatePseudoTob();

        /// <summary>
        /// Falls back in three steps: the Tob name if it is non-empty, then the main tag name if it
        /// is non-empty, then Name, and finally an empty string. The result is never null.
        /// </summary>
        public string DisplayName
        {
            get { return !string.IsNullOrEmpty(Tob?.Name) ? Tob.Name :
                !string.IsNullOrEmpty(MainTmTag?.Name) ? MainTmTag.Name : Name ?? string.Empty; }
        }

        /// <summary>
        /// During an active specific highlight, every element that is not an AnalogElement and
        /// lacks IsSpecificHighlighted counts as a dummy. Analog elements are never dummies. Scene
        /// must be assigned, because it is dereferenced whenever the element is not an
        /// AnalogElement.
        /// </summary>
        public bool IsDummy => !(this is AnalogElement) && Scene.IsSpecificHighlightActive && !IsSpecificHighlighted;

        #endregion

        public abstract int Width { get; }

        public abstract int Height { get; }

        public abstract bool IsRotateEnabled { get; }

        public abstract bool IsMirrorEnabled { get; }

        #region Методы

        public abstract void Paint(SKCanvas c);

        /// <summary>
        /// Fills the whole Bound with the scene's transparent inverted background colour instead of
        /// the real symbol. It is used for elements that IsDummy marks.
        /// </summary>
        public virtual void PaintDummy(SKCanvas c)
        {
            using (var bgPaint = new SKPaint())
            {
                bgPaint.IsStroke = false;
                bgPaint.Color = Scene.InvertedBgColorTransparent;
                c.DrawRect(Bound, bgPaint);
            }
        }

        /// <summary>
        /// Fills Bound with BgColor when one is set (not SKColor.Empty), otherwise with the current
        /// Color, giving a solid block for the navigator view.
        /// </summary>
        public virtual void PaintForNavigator(SKCanvas canvas)
        {
            using (var editorBgPaint = new SKPaint())
            {
                editorBgPaint.IsStroke = false;
                editorBgPaint.Color = BgColor != SKColor.Empty ? BgColor : Color;
                canvas.DrawRect(Bound, editorBgPaint);
            }
        }

        public void PaintSubscript(SKCanvas canvas)
        {
            Subscript?.Paint(canvas);
        }

        public void PaintPlacards(SKCanvas canvas)
        {
            Placards.ForEach(pl => pl.Paint(canvas));
        }

        /// <summary>
        /// Uses the cached bound, so the answer is only as current as the last PrepareBound call.
        /// </summary>
        public bool IsVisibleOnScreen(SKRect screen)
        {
            return screen.IntersectsWith(_bound);
        }

        /// <summary>
        /// Проверяет отображается ли элемент для данного масштаба.
        /// </summary>
        public bool IsDetailLevelVisibleNow(float sceneScale)
        {
            // The comparison is inclusive: with MinScaleFromDetailLevel 0.5 the element shows at
            // scale 0.5 and hides at 0.49.
            return sceneScale >= MinScaleFromDetailLevel;
        }

        public void AddBinding(TobBinding binding)
        {
            _bindings.Add(binding);
        }

        public void ClearPlacards()
        {
            _placards.Clear();
        }

        /// <summary>
        /// ElementPlacard.Create can return null, and such placards are skipped silently, so the
        /// list holds only successfully created placards.
        /// </summary>
        public void AddPlacard(AppBaseNs.DataPresentation.Placard placard)
        {
            var pl = ElementPlacard.Create(this, placard);
            if (pl != null)
                _placards.Add(pl);
        }

        public void ClearBindings()
        {
            _bindings.Clear();
        }

        /// <summary>
        /// Обновляет цвета элемента.
        /// Для разделения цветов от AppBase.
        /// </summary>
        public virtual void HandleCustomizationIfNeeded(SchemeCustomization customization)
        {
            // A specific customization only applies when every dispatch field it sets matches this
            // element; otherwise the call does nothing.
            if (customization.IsSpecific && !DoesSpecificCustomizationMatch(customization))
                return;

            // Not-voltaged and grounded customizations replace only their own colours and take
            // priority. Only a customization that is neither of these can change ColorDefault.
            if (customization.IsForNotVoltaged)
            {
                ColorIsNotVoltaged = customization.Color;
            }
            else if (customization.IsForGrounded)
            {
                ColorIsGrounded = customization.Color;
            }
            else if (customization.IsSpecific && 
                (string.IsNullOrEmpty(customization.VoltageLevel) || customization.VoltageLevel.EqualsIgnoreCase(VoltageLevel?.Name)) ||
                !customization.IsSpecific && customization.VoltageLevel.EqualsIgnoreCase(VoltageLevel?.Name))
            {
                ColorDefault = customization.Color;
                Color = ColorDefault;
            }
        }

        /// <summary>
        /// Each dispatch field set on the customization must equal the element's field, ignoring
        /// case. Empty fields act as wildcards, so a customization with all three empty matches
        /// every element.
        /// </summary>
        protected bool DoesSpecificCustomizationMatch(SchemeCustomization customization)
        {
            if (!string.IsNullOrEmpty(customization.DispatchLeader) && !customization.DispatchLeader.EqualsIgnoreCase(DispatchLeader))
                return false;

            if (!string.IsNullOrEmpty(customization.DispatchArea) && !customization.DispatchArea.EqualsIgnoreCase(DispatchArea))
                return false;

            if (!string.IsNullOrEmpty(customization.DispatchController) && !customization.DispatchController.EqualsIgnoreCase(DispatchController))
                return false;

            return true;
        }

        /// <summary>
        /// An explicit overrideWeight wins. Otherwise the first matching type test in the chain
        /// chooses the scheme setting, so order matters: a class that is both a listed line type
        /// and an IDeviceElement gets the line weight. Any element matching none of the tests uses
        /// the equipment weight. The setter receives both the base weight and the weight multiplied
        /// by the current scheme scale.
        /// </summary>
        protected void UpdatePaintWeight(SKPaint paint, float? overrideWeight = null)
        {
            var scene = Scene;
            var weight =
                overrideWeight ?? 
                (this is Transformer ? scene.SchemeSettings.SchemeTransformerWeight :
                this is BusBar ? scene.SchemeSettings.SchemeBusBarWeight :
                (this is Junction || this is NonIntersection || this is ForkBus || this is ForkSection || this is ForkCablePack || this is LinkAir || this is LinkCable) ? scene.SchemeSettings.SchemeJunctionWeight :
                this is CableLine ? scene.SchemeSettings.SchemeCableLineWeight :
                this is AirLine ? scene.SchemeSettings.SchemeAirLineWeight :
                this is CommunicationLine ? scene.SchemeSettings.SchemeCommunicationLineWeight :
                (this is PipeLine || this is PipePlug || this is PipePlugFlanged || this is PipePlugThreaded || this is PipeConnector || this is PipeConnectorFlanged || this is PipeConnectorUnion || this is PipeConnectorMuft) ? scene.SchemeSettings.SchemePipeLineWeight :
                this is IDeviceElement ? scene.SchemeSettings.SchemeDeviceWeight :
                scene.SchemeSettings.SchemeEquipmentWeight);

            Draw.SetStrokeWidth(paint, weight, weight * scene.SchemeCurrentScale);
        }

        /// <summary>
        /// Only cable, air and communication lines get a dash effect, sized from their own weight
        /// times the current scale. For any other element the paint's existing path effect is left
        /// as it is.
        /// </summary>
        protected void UpdatePaintStyle(SKPaint paint)
        {
            if (this is CableLine)
                Draw.SetPathEffect(paint, Scene.SchemeSettings.SchemeCableLineStyle, Scene.SchemeSettings.SchemeCableLineWeight * Scene.SchemeCurrentScale);
            else if (this is AirLine)
                Draw.SetPathEffect(paint, Scene.SchemeSettings.SchemeAirLineStyle, Scene.SchemeSettings.SchemeAirLineWeight * Scene.SchemeCurrentScale);
            else if (this is CommunicationLine)
                Draw.SetPathEffect(paint, Scene.SchemeSettings.SchemeCommunicationLineStyle, Scene.SchemeSettings.SchemeCommunicationLineWeight * Scene.SchemeCurrentScale);
        }

        /// <summary>
        /// Each of these helpers only picks a colour and passes it to the virtual PaintHighlight,
        /// so a subclass that overrides PaintHighlight changes the frame shape for every status
        /// highlight at once.
        /// </summary>
        public void PaintHasAbnormalStatus(SKCanvas canvas)
        {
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

        public void PaintHasParentBinding(SKCanvas canvas)
        {
            PaintHighlight(canvas, Draw.ColorHasParentBinding);
        }

        public void PaintHasQuickBinding(SKCanvas canvas)
        {
            PaintHighlight(canvas, Draw.ColorHasQuickBinding);
        }

        public void PaintHasExtraBinding(SKCanvas canvas)
        {
            PaintHighlight(canvas, Draw.ColorHasExtraBinding);
        }

        public void PaintHasMainStatusBinding(SKCanvas canvas)
        {
            PaintHighlight(canvas, Draw.ColorHasMainStatusBinding);
        }

        public void PaintHasMainAnalogBinding(SKCanvas canvas)
        {
            PaintHighlight(canvas, Draw.ColorHasMainAnalogBinding);
        }

        public void PaintIsSelected(SKCanvas canvas)
        {
            PaintHighlight(canvas, Scene.InvertedBgColor);
        }

        /// <summary>
        /// Draws a 3-pixel frame two units outside Bound on each side. For a bound of 0..10
        /// horizontally, the frame runs from -2 to 12.
        /// </summary>
        protected void BasePaintHighlight(SKCanvas canvas, SKColor color)
        {
            using (var paint = new SKPaint())
            {
                paint.IsStroke = true;
                paint.Color = color;
                paint.StrokeWidth = 3;

                var rect = Model.Util.CopyRect(Bound);
                rect.Inflate(2f, 2f);
                canvas.DrawRect(rect, paint);
            }
        }

        protected virtual void PaintHighlight(SKCanvas canvas, SKColor color)
        {
            BasePaintHighlight(canvas, color);
        }

        /// <summary>
        /// Creates a new Tob from the scheme, type, id and DisplayName on every call. TobOrPseudo
        /// therefore returns a different object on each access when Tob is null.
        /// </summary>
        public Tob CreatePseudoTob()
        {
            return new Tob(Scheme, Type, Id, DisplayName);
        }

        /// <summary>
        /// Without a Tob, or with one that is not initialised yet, the element falls back to
        /// ColorDefault. Otherwise the topology state picks the not-voltaged or grounded colour,
        /// and every other state uses ColorDefault.
        /// </summary>
        public virtual void UpdateTopology()
        {
            if (Tob == null || !Tob.IsInit)
            {
                Color = ColorDefault;
                return;
            }

            switch (Tob.TopologyState)
            {
                case TmTopologyState.NotVoltaged:
                    Color = ColorIsNotVoltaged;
                    break;
                case TmTopologyState.Grounded:
                    Color = ColorIsGrounded;
                    break;
                default:
                    Color = ColorDefault;
                    break;
            }
        }

        /// <summary>
        /// While highlight mode is on, the element is tinted with the scene's transparent inverted
        /// background colour. Turning it off restores ColorDefault, not a topology colour, so
        /// UpdateTopology has to run again to get the topology colour back.
        /// </summary>
        public virtual void UpdateForHighlightMode(bool isHighlightActive)
        {
            Color = isHighlightActive ? Scene.InvertedBgColorTransparent : ColorDefault;
        }

        public void ClearPermittedGround()
        {
            PermittedGround = null;
        }

        public void AddPermittedGround(AppBaseNs.DataServices.PlacardType type, AppBaseNs.DataServices.PlacardPosition position, float scale)
        {
            PermittedGround = ElementPlacard.CreatePermittedGround(this, type, position, scale);
        }

        /// <summary>
        /// Adding is refused when the scheme setting forbids grounds on custom elements and no
        /// permitted ground is attached. After that, the first ground oper-lock binding whose tag
        /// is a TmStatus decides the result. With the AlwaysVisible setting, adding is allowed only
        /// when that status is off; otherwise only when it is on. Lock bindings with other tag
        /// kinds are skipped, and with no deciding binding the answer is true.
        /// </summary>
        public bool CanPortableGroundBeAdded()
        {
            if (!Scene.SchemeSettings.IsSchemeGroundAllowedForCustomElements && !IsGroundPermitted)
                return false;

            foreach (var b in _bindings)
            {
                if (b.IsGroundOperLock)
                {
                    if (b.TmTag is TmStatus tagStatus)
                    {
                        var isAlwaysVisible = Scene.SchemeSettings.SchemeMarkOperLockStatus == AppBaseNs.DataPresentation.SettingsSchemeMarkOperLockStatus.AlwaysVisible;
                        return !isAlwaysVisible && tagStatus.IsOn || isAlwaysVisible && tagStatus.IsOff;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Recomputes the cached bound and then the subscript's bound. Point-placed elements
        /// (IXyElement) are centred on X,Y and sized from Width and Height. All other elements are
        /// spanned by X1,Y1 to X2,Y2.
        /// </summary>
        public void PrepareBound()
        {
            if (this is IXyElement)
            {
                // Half sizes plus margin: a symbol 20 wide and 10 high gives 12 and 7 before
                // scaling and rotation.
                float width = (Width / 2f) + BoundMargin;
                float height = (Height / 2f) + BoundMargin;
                if (ScalePower != 0)
                {
                    float scale = Modus.GetScale(ScalePower);
                    width = width * scale;
                    height = height * scale;
                }
                // Angles 0 and 180 keep the sizes. Angles 90 and 270 swap them exactly, so 12 by 7
                // becomes 7 by 12. Any other angle takes its sizes from the utility method.
                if (RotateAngle != 0 && RotateAngle != 180)
                {
                    if (RotateAngle == 90 || RotateAngle == 270)
                    {
                        var t = height;
                        height = width;
                        width = t;
                    }
                    else
                    {
                        (width, height) = Model.Util.GetUpdatedSizesAfterRotation(width, height, RotateAngle);
                    }
                }
                _bound = new SKRect(X - width, Y - height, X + width, Y + height);

                // For these two types the bound is moved by the vector (0, -7.5) rotated by
                // RotateAngle and scaled like the size. At angle 0 the sine is 0 and the cosine is
                // 1, so the bound moves 7.5 units toward smaller Y.
                if (this is GroundDisconnector || this is ShortCircuitor)
                {
                    float px = 0 * MathUtil.Cos(RotateAngle) - -7.5f * MathUtil.Sin(RotateAngle);
                    float py = 0 * MathUtil.Sin(RotateAngle) + -7.5f * MathUtil.Cos(RotateAngle);
                    if (ScalePower != 0)
                    {
                        float scale = Modus.GetScale(ScalePower);
                        px = px * scale;
                        py = py * scale;
                    }
                    _bound.Offset(px, py);
                }
            }
            else
            {
                // The rotated width and height are measured from X1,Y1, which may give negative
                // extents. Standardized reorders the edges so that Left is not greater than Right
                // and Top is not greater than Bottom.
                if (RotateAngle != 0)
                {
                    var (w, h) = Model.Util.GetUpdatedCoordsAfterRotation(X2 - X1, Y2 - Y1, RotateAngle);
                    _bound = new SKRect(X1, Y1, X1 + w, Y1 + h).Standardized;
                }
                else
                {
                    _bound = new SKRect(X1, Y1, X2, Y2).Standardized;
                }

                if (ScalePower != 0)
                {
                    // Only text and label elements grow with ScalePower here. They grow to the
                    // right and down from the top-left corner, so a bound 40 wide at scale 1.5
                    // gets 20 more units of width.
                    if (this is Text || this is Label)
                    {
                        float scale = Modus.GetScale(ScalePower);
                        _bound.Right += _bound.Width * (scale - 1);
                        _bound.Bottom += _bound.Height * (scale - 1);
                    }
                }

                // Every non-point element gets a fixed 2-unit margin after any scaling. This is
                // applied here as a literal rather than through BoundMargin.
                _bound.Inflate(2, 2);
            }

            Subscript?.PrepareBound();
        }

        protected bool BaseContainsPoint(float x, float y)
        {
            return _bound.Contains(x, y);
        }

        /// <summary>
        /// Проверяет, попадает ли точка в данный элемент.
        /// </summary>
        public virtual bool ContainsPoint(float x, float y)
        {
            return BaseContainsPoint(x, y);
        }

        #region Отрисовка частных элементов

        /// <summary>
        /// Both marks are drawn at the same point, so when a tag has a provider and is also set
        /// manually, the manual mark is painted on top of the provider mark.
        /// </summary>
        protected void DrawAnalogMarks(SKCanvas canvas, float bottomX, float bottomY)
        {
            if (MainTmAnalog?.HasTmProvider == true || MainTmAccum?.HasTmProvider == true)
            {
                if (Scene.SchemeSettings.SchemeMarkAnalogHasTmProviderIsVisible)
                    DrawHasTmProviderMark(canvas, bottomX, bottomY);
            }
            if (MainTmAnalog?.IsManuallySet == true || MainTmAccum?.IsManuallySet == true)
            {
                if (Scene.SchemeSettings.SchemeMarkAnalogManuallySetIsVisible)
                    DrawManuallySetMark(canvas, bottomX, bottomY);
            }
        }

        /// <summary>
        /// The provider, manual, blocked and lock marks all share the bottom anchor, and later ones
        /// paint over earlier ones. An emergency delock mark replaces the oper-lock mark when both
        /// apply. The normal-off and abnormal marks share the top anchor. Each mark also needs its
        /// own visibility setting to be on.
        /// </summary>
        protected void DrawDeviceMarks(SKCanvas canvas, DeviceStatus deviceStatus, float bottomX, float bottomY, float topX, float topY)
        {
            if (deviceStatus.HasTmProvider && Scene.SchemeSettings.SchemeMarkHasTmProviderIsVisible)
                DrawHasTmProviderMark(canvas, bottomX, bottomY);

            if (deviceStatus.IsManuallySet && Scene.SchemeSettings.SchemeMarkManuallySetIsVisible)
                DrawManuallySetMark(canvas, bottomX, bottomY);

            if (deviceStatus.IsManuallyBlocked && Scene.SchemeSettings.SchemeMarkManuallyBlockedIsVisible)
                DrawManuallyBlockedMark(canvas, bottomX, bottomY);

            if (deviceStatus.IsEmergencyDelocked && Scene.SchemeSettings.SchemeMarkEmergencyDelockIsVisible)
                DrawEmergencyDelockMark(canvas, bottomX, bottomY);
            else if (deviceStatus.IsOperLocked && Scene.SchemeSettings.SchemeMarkOperLockIsVisible)
                DrawOperLockMark(canvas, bottomX, bottomY);

            if (deviceStatus.IsNormalStatusOff)
            {
                // Grounding and non-grounding devices have separate visibility settings for the
                // normal-off mark.
                if ((this is IGroundingDeviceElement && Scene.SchemeSettings.SchemeMarkNormalOffForGroundingIsVisible) ||
                    (!(this is IGroundingDeviceElement) && Scene.SchemeSettings.SchemeMarkNormalOffForNonGroundingIsVisible))
            
                    DrawNormalOffMark(canvas, topX, topY);
            }

            if (deviceStatus.IsAbnormal && Scene.SchemeSettings.SchemeMarkAbnormalIsVisible)
                DrawAbnormalMark(canvas, topX, topY);
        }

        private void DrawManuallySetMark(SKCanvas canvas, float x, float y)
        {
            // Rotating by minus RotateAngle cancels the element's rotation, so the icon stays
            // upright on screen.
            if (RotateAngle != 0)
            {
                canvas.Save();
                canvas.RotateDegrees(-RotateAngle);
            }

            // A positive mark scale sizes the icon around its anchor. After scaling by s,
            // translating by x*(1/s-1) sends the anchor back to x. For example, with s=2 and x=10
            // the shift is -5, and 2*(10-5)=10. A scale of zero or less draws the icon at its
            // natural size.
            var markScale = Scene.SchemeSettings.SchemeMarksScale.GetScale();
            if (markScale > 0)
            {
                canvas.Save();
                canvas.Scale(markScale);
                canvas.Translate(x * (1 / markScale - 1), y * (1 / markScale - 1));
            }

            using (var path = new SKPath())
            using (var paint = new SKPaint())
            {
                // The icon is laid out in a box about 10 wide and 11 high, with its lower-left
                // corner 6 units left of and 6 units below the anchor.
                float px = x - 6;
                float py = y + 6;
                path.MoveTo(px + 2, py - 0);
                path.LineTo(px + 2, py - 1);
                path.LineTo(px + 1, py - 1);
                path.LineTo(px + 1, py - 2);
                path.LineTo(px + 0, py - 2);
                path.LineTo(px + 0, py - 8);
                path.LineTo(px + 1, py - 8);
                path.LineTo(px + 1, py - 9);
                path.LineTo(px + 2, py - 9);
                path.LineTo(px + 2, py - 10);
                path.LineTo(px + 4, py - 10);
                path.LineTo(px + 4, py - 11);
                path.LineTo(px + 6, py - 11);
                path.LineTo(px + 6, py - 10);
                path.LineTo(px + 8, py - 10);
                path.LineTo(px + 8, py - 9);
                path.LineTo(px + 10, py - 9);
                path.LineTo(px + 10, py - 2);
                path.LineTo(px + 9, py - 2);
                path.LineTo(px + 9, py - 0);
                path.Close();
                paint.Color = Draw.ColorManuallySet;
                paint.IsStroke = false;
                canvas.DrawPath(path, paint);
                paint.Color = SKColors.White;
                paint.IsStroke = true;
                paint.StrokeWidth = 1f;
                canvas.DrawPath(path, paint);
                canvas.DrawLine(px + 2, py - 10, px + 2, py - 6, paint);
                canvas.DrawLine(px + 4, py - 11, px + 4, py - 7, paint);
                canvas.DrawLine(px + 6, py - 11, px + 6, py - 7, paint);
                canvas.DrawLine(px + 8, py - 10, px + 8, py - 8, paint);
            }

            // One Restore is issued for each Save made above, so the canvas returns to its state
            // before the call.
            if (RotateAngle != 0)
            {
                canvas.Restore();
            }

            if (markScale > 0)
            {
                canvas.Restore();
            }
        }

        /// <summary>
        /// A manually blocked device shows the same icon as a manually set one.
        /// </summary>
        private void DrawManuallyBlockedMark(SKCanvas canvas, float x, float y)
        {
            DrawManuallySetMark(canvas, x, y);
        }

        /// <summary>
        /// Uses the same counter-rotation, anchored mark scaling and matched Save/Restore pairs as
        /// the other mark helpers. It draws a filled 10 by 7 box with strokes above it. This is the
        /// only mark helper that is public.
        /// </summary>
        public void DrawOperLockMark(SKCanvas canvas, float x, float y)
        {
            if (RotateAngle != 0)
            {
                canvas.Save();
                canvas.RotateDegrees(-RotateAngle);
            }

            var markScale = Scene.SchemeSettings.SchemeMarksScale.GetScale();
            if (markScale > 0)
            {
                canvas.Save();
                canvas.Scale(markScale);
                canvas.Translate(x * (1 / markScale - 1), y * (1 / markScale - 1));
            }

            using (var path = new SKPath())
            using (var paint = new SKPaint())
            {
                float px = x - 6;
                float py = y + 6;
                path.MoveTo(px + 0, py - 0);
                path.LineTo(px + 10, py - 0);
                path.LineTo(px + 10, py - 7);
                path.LineTo(px + 0, py - 7);
                path.Close();
                paint.Color = new SKColor(0xf9, 0xe4, 0x96);
                paint.IsStroke = false;
                canvas.DrawPath(path, paint);
                paint.Color = new SKColor(0xdc, 0x86, 0x2f);
                paint.IsStroke = true;
                paint.StrokeWidth = 1f;
                canvas.DrawPath(path, paint);
                paint.Color = new SKColor(0xdc, 0x86, 0x2f);
                canvas.DrawLine(px + 2, py - 2, px + 3, py - 2, paint);
                canvas.DrawLine(px + 2, py - 5, px + 3, py - 5, paint);
                canvas.DrawLine(px + 7, py - 2, px + 8, py - 2, paint);
                canvas.DrawLine(px + 7, py - 5, px + 8, py - 5, paint);
                canvas.DrawLine(px + 5, py - 2, px + 5, py - 5, paint);
                paint.Color = new SKColor(0xd2, 0xd2, 0xd2);
                canvas.DrawLine(px + 1, py - 8, px + 3, py - 8, paint);
                canvas.DrawLine(px + 1, py - 9, px + 3, py - 9, paint);
                canvas.DrawLine(px + 7, py - 8, px + 9, py - 8, paint);
                canvas.DrawLine(px + 7, py - 9, px + 9, py - 9, paint);
                canvas.DrawLine(px + 1, py - 10, px + 9, py - 10, paint);
                canvas.DrawLine(px + 2, py - 11, px + 8, py - 11, paint);
            }

            if (RotateAngle != 0)
            {
                canvas.Restore();
            }

            if (markScale > 0)
            {
                canvas.Restore();
            }
        }

        /// <summary>
        /// Shares the 10 by 7 box layout of the oper-lock mark but uses the manual-set fill and a
        /// white tick, so an emergency delock can be told apart from an ordinary lock.
        /// </summary>
        private void DrawEmergencyDelockMark(SKCanvas canvas, float x, float y)
        {
            if (RotateAngle != 0)
            {
                canvas.Save();
                canvas.RotateDegrees(-RotateAngle);
            }

            var markScale = Scene.SchemeSettings.SchemeMarksScale.GetScale();
            if (markScale > 0)
            {
                canvas.Save();
                canvas.Scale(markScale);
                canvas.Translate(x * (1 / markScale - 1), y * (1 / markScale - 1));
            }

            using (var path = new SKPath())
            using (var paint = new SKPaint())
            {
                float px = x - 6;
                float py = y + 6;
                path.MoveTo(px + 0, py - 0);
                path.LineTo(px + 10, py - 0);
                path.LineTo(px + 10, py - 7);
                path.LineTo(px + 0, py - 7);
                path.Close();
                paint.Color = Draw.ColorManuallySet;
                paint.IsStroke = false;
                canvas.DrawPath(path, paint);
                paint.Color = SKColors.White;
                paint.IsStroke = true;
                paint.StrokeWidth = 1f;
                canvas.DrawPath(path, paint);
                paint.Color = SKColors.White;
                canvas.DrawLine(px + 3, py - 3, px + 4, py - 2, paint);
                canvas.DrawLine(px + 4, py - 2, px + 7, py - 5, paint);
                paint.Color = new SKColor(0xd2, 0xd2, 0xd2);
                canvas.DrawLine(px + 7, py - 8, px + 9, py - 8, paint);
                canvas.DrawLine(px + 7, py - 9, px + 9, py - 9, paint);
                canvas.DrawLine(px + 1, py - 10, px + 9, py - 10, paint);
                canvas.DrawLine(px + 2, py - 11, px + 8, py - 11, paint);
            }

            if (RotateAngle != 0)
            {
                canvas.Restore();
            }

            if (markScale > 0)
            {
                canvas.Restore();
            }
        }

        /// <summary>
        /// Draws a 10 by 10 square centred on the anchor, with two white bars inside it.
        /// </summary>
        private void DrawAbnormalMark(SKCanvas canvas, float x, float y)
        {
            if (RotateAngle != 0)
            {
                canvas.Save();
                canvas.RotateDegrees(-RotateAngle);
            }

            var markScale = Scene.SchemeSettings.SchemeMarksScale.GetScale();
            if (markScale > 0)
            {
                canvas.Save();
                canvas.Scale(markScale);
                canvas.Translate(x * (1 / markScale - 1), y * (1 / markScale - 1));
            }

            using (var paint = new SKPaint())
            {
                paint.Color = Draw.ColorAbnormalStatus;
                paint.IsStroke = false;
                Draw.DrawRectWithCoords(canvas, x - 5, y - 5, x + 5, y + 5, paint);
                paint.Color = SKColors.White;
                Draw.DrawRectWithCoords(canvas, x - 1, y + 4, x + 1, y + 2, paint);
                Draw.DrawRectWithCoords(canvas, x - 1, y + 1, x + 1, y - 4, paint);
            }

            if (RotateAngle != 0)
            {
                canvas.Restore();
            }

            if (markScale > 0)
            {
                canvas.Restore();
            }
        }

        /// <summary>
        /// Draws a 12 by 12 square centred on the anchor, with a white horizontal bar 6 wide across
        /// its middle.
        /// </summary>
        private void DrawNormalOffMark(SKCanvas canvas, float x, float y)
        {
            if (RotateAngle != 0)
            {
                canvas.Save();
                canvas.RotateDegrees(-RotateAngle);
            }

            var markScale = Scene.SchemeSettings.SchemeMarksScale.GetScale();
            if (markScale > 0)
            {
                canvas.Save();
                canvas.Scale(markScale);
                canvas.Translate(x * (1 / markScale - 1), y * (1 / markScale - 1));
            }

            using (var paint = new SKPaint())
            {
                paint.Color = Draw.ColorNormalStatusOff;
                paint.IsStroke = false;
                Draw.DrawRectWithCoords(canvas, x - 6, y - 6, x + 6, y + 6, paint);
                paint.Color = SKColors.White;
                Draw.DrawRectWithCoords(canvas, x - 3, y - 1, x + 3, y + 1, paint);
            }

            if (RotateAngle != 0)
            {
                canvas.Restore();
            }

            if (markScale > 0)
            {
                canvas.Restore();
            }
        }

        /// <summary>
        /// Draws a 10 by 10 square centred on the anchor, with a white glyph made of two rectangles
        /// and a triangle.
        /// </summary>
        private void DrawHasTmProviderMark(SKCanvas canvas, float x, float y)
        {
            if (RotateAngle != 0)
            {
                canvas.Save();
                canvas.RotateDegrees(-RotateAngle);
            }

            var markScale = Scene.SchemeSettings.SchemeMarksScale.GetScale();
            if (markScale > 0)
            {
                canvas.Save();
                canvas.Scale(markScale);
                canvas.Translate(x * (1 / markScale - 1), y * (1 / markScale - 1));
            }

            using (var path = new SKPath())
            using (var paint = new SKPaint())
            {
                paint.Color = Draw.ColorHasTmProvider;
                paint.IsStroke = false;
                Draw.DrawRectWithCoords(canvas, x - 5, y - 5, x + 5, y + 5, paint);
                paint.Color = SKColors.White;
                Draw.DrawRectWithCoords(canvas, x - 3, y - 2, x - 1, y + 3, paint);
                Draw.DrawRectWithCoords(canvas, x - 3, y - 2, x + 3, y + 0, paint);
                path.MoveTo(x + 4, y - 1);
                path.LineTo(x + 1, y - 4);
                path.LineTo(x + 1, y + 2);
                path.Close();
                canvas.DrawPath(path, paint);
            }

            if (RotateAngle != 0)
            {
                canvas.Restore();
            }

            if (markScale > 0)
            {
                canvas.Restore();
            }
        }

        /// <summary>
        /// Unlike the other marks this one ignores the mark scale and depends on the element type.
        /// The listed round-bodied devices get a filled circle and valves a filled square; every
        /// other type gets no background. Pumps halve the radius before the text is sized.
        /// </summary>
        protected void DrawUnreliableMark(SKCanvas canvas, DeviceStatus deviceStatus, float x, float y, float radius, SKColor? fillColor = null, SKColor? questionMarkColor = null)
        {
            if (RotateAngle != 0)
            {
                canvas.Save();
                canvas.RotateDegrees(-RotateAngle);
            }

            using (var paint = new SKPaint())
            {
                paint.Color = fillColor ?? Draw.ColorUnreliable;
                if (this is Pump || this is Blinker || this is ButtonRed || this is ButtonKey || this is ButtonOrdinal || this is Lamp || this is Handle)
                    canvas.DrawCircle(x, y, radius - 1f, paint);
                else if (this is Valve)
                    Draw.DrawSquare(canvas, x, y, radius - 1f, paint);
            }

            using (var paint = new SKPaint())
            {
                // The default text colour depends on the type: pumps and valves use the
                // process-device colour, the listed button and lamp types use black, and
                // everything else uses ColorDefault. A questionMarkColor argument overrides all of
                // them.
                if (this is Pump) 
                {
                    paint.Color = questionMarkColor ?? Draw.ColorProcessDevice;
                    radius /= 2f;
                }
                else if (this is Valve)
                    paint.Color = questionMarkColor ?? Draw.ColorProcessDevice;
                else if (this is Blinker || this is ButtonRed || this is ButtonKey || this is ButtonOrdinal || this is Lamp || this is Handle)
                    paint.Color = questionMarkColor ?? SKColors.Black;
                else
                    paint.Color = questionMarkColor ?? ColorDefault;

                paint.IsAntialias = true;
                paint.Typeface = FontUtil.GetTypeface(true, false);
                paint.TextAlign = SKTextAlign.Center;

                paint.IsStroke = false;
                // With the status setting on, the text is one of two letters chosen by IsOn
                // followed by a question mark. For radius 10 it is sized from 14 points with its
                // baseline at y+7. Without the setting, a lone question mark is sized from 16
                // points with its baseline at y+8.
                if (Scene.SchemeSettings.SchemeMarkUnreliableStatusIsVisible)
                {
                    paint.TextSize = Util.FontPtToPx(radius * 2 - 6);
                    canvas.DrawText((deviceStatus.IsOn ? "В" : "О") + "?", x, y + radius - 3, paint);
                }
                else
                {
                    paint.TextSize = Util.FontPtToPx(radius * 2 - 4);
                    canvas.DrawText("?", x, y + radius - 2, paint);
                }
            }

            if (RotateAngle != 0)
            {
                canvas.Restore();
            }
        }

        /// <summary>
        /// Draws a single 2-pixel line in the failure colour between the given points, in
        /// counter-rotated coordinates.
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
            {
                canvas.Restore();
            }
        }

        #endregion

        public override string ToString()
        {
            return $"{GetType().Name}, {Scheme}:{Type}:{Id}, Bound=[{Bound.Left}:{Bound.Top}]-[{Bound.Right},{Bound.Bottom}], Tm={MainTmTag}, Tob={Tob}, Type={Type}, Id={Id}";
        }

        #region Скриптование

        /// <summary>
        /// Returns true only when the value actually changed. An unknown property name throws, as
        /// does any property not handled below. Numeric and boolean properties go through the type
        /// converter and then rebuild the bound. Colour properties do not call PrepareBound.
        /// </summary>
        public bool TrySetProperty(string propertyName, string value)
        {
            if (!SchemeScriptProperties.TryParseProperty(propertyName, out var prop))
                throw new Exception($"Неизвестное имя свойства");

            switch (prop)
            {
                case SchemeScriptProp.Z:
                    // Each lambda captures the property setter, which also lets private setters
                    // such as IsHidden's be reached from here.
                    return TrySetNumericOrBoolProperty(value, Z, v => Z = v);

                case SchemeScriptProp.X:
                    return TrySetNumericOrBoolProperty(value, X, v => X = v);
                case SchemeScriptProp.X1:
                    return TrySetNumericOrBoolProperty(value, X1, v => X1 = v);
                case SchemeScriptProp.X2:
                    return TrySetNumericOrBoolProperty(value, X2, v => X2 = v);
                case SchemeScriptProp.Y:
                    return TrySetNumericOrBoolProperty(value, Y, v => Y = v);
                case SchemeScriptProp.Y1:
                    return TrySetNumericOrBoolProperty(value, Y1, v => Y1 = v);
                case SchemeScriptProp.Y2:
                    return TrySetNumericOrBoolProperty(value, Y2, v => Y2 = v);

                case SchemeScriptProp.IsMirrored:
                    return TrySetNumericOrBoolProperty(value, IsMirrored, v => IsMirrored = v);
                case SchemeScriptProp.RotateAngle:
                    return TrySetNumericOrBoolProperty(value, RotateAngle, v => RotateAngle = v);
                case SchemeScriptProp.ScalePower:
                    return TrySetNumericOrBoolProperty(value, ScalePower, v => ScalePower = v);

                case SchemeScriptProp.Color:
                    return TrySetColorProperty(value);
                case SchemeScriptProp.BgColor:
                    return TrySetBgColorProperty(value);
                case SchemeScriptProp.BorderColor:
                    return TrySetBorderColorProperty(value);
                    
                case SchemeScriptProp.Text:
                    return TrySetMainTextProperty(value);

                case SchemeScriptProp.IsHidden:
                    return TrySetNumericOrBoolProperty(value, IsHidden, v => IsHidden = v);

                case SchemeScriptProp.ArePointerEventsDisabled:
                    return TrySetNumericOrBoolProperty(value, ArePointerEventsDisabled, v => ArePointerEventsDisabled = v);

                default:
                    throw new Exception($"Неизвестное имя свойства");
            }
        }

        /// <summary>
        /// The converter for T parses the string; for numbers it uses the current culture's format.
        /// A string it cannot parse makes ConvertFrom throw rather than return false. When the
        /// value is equal to the current one, nothing is set and the bound is left as it is.
        /// </summary>
        private bool TrySetNumericOrBoolProperty<T>(string strValue, T propValue, Action<T> setResultValue)
        {
            var converter = TypeDescriptor.GetConverter(typeof(T));
            if (!converter.CanConvertFrom(typeof(string)))
                throw new Exception($"Недопустимое значение свойства");

            var value = (T)converter.ConvertFrom(strValue);
            if (propValue.Equals(value))
                return false;
            setResultValue(value);
            PrepareBound();
            return true;
        }

        private bool TrySetColorProperty(string value)
        {
            // An empty or null string clears the colour to SKColor.Empty. Any other string must
            // parse as an SKColor or the method throws.
            var color = string.IsNullOrEmpty(value) ? SKColor.Empty : (SKColor.TryParse(value, out var tempColor) ? tempColor : throw new Exception($"Недопустимое значение свойства цвета"));
            // Returns false only when both ColorDefault and Color already equal the new colour.
            // Otherwise ColorDefault is replaced, and only analog elements are asked to update
            // their displayed colour.
            if (ColorDefault.Equals(color))
            {
                if (Color.Equals(color))
                    return false;
            }
            ColorDefault = color;

            (this as IAnalogElement)?.UpdateColorIfChanged(color);

            return true;
        }

        private bool TrySetBgColorProperty(string value)
        {
            var color = string.IsNullOrEmpty(value) ? SKColor.Empty : (SKColor.TryParse(value, out var tempColor) ? tempColor : throw new Exception($"Недопустимое значение свойства цвета"));
            if (BgColor.Equals(color))
                return false;

            BgColor = color;

            return true;
        }

        private bool TrySetBorderColorProperty(string value)
        {
            var color = string.IsNullOrEmpty(value) ? SKColor.Empty : (SKColor.TryParse(value, out var tempColor) ? tempColor : throw new Exception($"Недопустимое значение свойства цвета"));
            if (BorderColor.Equals(color))
                return false;

            BorderColor = color;

            return true;
        }

        /// <summary>
        /// Only AnalogElement supports text; other types throw. A changed text triggers a resize on
        /// elements that implement IResizableElement.
        /// </summary>
        private bool TrySetMainTextProperty(string value)
        {
            if (!(this is AnalogElement analogElement))
                throw new Exception("Свойство не поддерживается для данного типа элемента");

            if (analogElement.MainText == value)
                return false;

            analogElement.MainText = value;
            (this as IResizableElement)?.Resize();

            return true;
        }

        /// <summary>
        /// Color, BgColor and BorderColor are read as colour strings. Text returns null for
        /// elements that are not AnalogElement.
        /// </summary>
        public object GetProperty(string propertyName)
        {
            // Numeric and boolean values come back boxed in their own property types, for example
            // ushort for Z and sbyte for ScalePower. Color returns ColorDefault rather than the
            // current Color.
            if (!SchemeScriptProperties.TryParseProperty(propertyName, out var prop))
                throw new Exception($"Неизвестное имя свойства");

            switch (prop)
            {
                case SchemeScriptProp.Z:
                    return Z;

                case SchemeScriptProp.X:
                    return X;
                case SchemeScriptProp.X1:
                    return X1;
                case SchemeScriptProp.X2:
                    return X2;
                case SchemeScriptProp.Y:
                    return Y;
                case SchemeScriptProp.Y1:
                    return Y1;
                case SchemeScriptProp.Y2:
                    return Y2;

                case SchemeScriptProp.IsMirrored:
                    return IsMirrored;
                case SchemeScriptProp.RotateAngle:
                    return RotateAngle;
                case SchemeScriptProp.ScalePower:
                    return ScalePower;

                case SchemeScriptProp.Color:
                    return ColorDefault.ToString();
                case SchemeScriptProp.BgColor:
                    return BgColor.ToString();
                case SchemeScriptProp.BorderColor:
                    return BorderColor.ToString();

                case SchemeScriptProp.Text:
                    return (this as AnalogElement)?.MainText;

                case SchemeScriptProp.IsHidden:
                    return IsHidden;

                case SchemeScriptProp.ArePointerEventsDisabled:
                    return ArePointerEventsDisabled;

                default:
                    throw new Exception($"Неизвестное имя свойства");
            }

            #endregion
        }

        #endregion
    }
}
