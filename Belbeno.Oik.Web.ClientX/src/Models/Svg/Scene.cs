/*
 * Loads SVG markup into an SKSvg, reads the background colour and title from top-level nodes, and
 * wraps groups that carry an attribute ending in oikelement as Elements. Elements and scripts then
 * register telemetry points and variables through the script helpers, which index them by encoded
 * address or list position and return that key for later lookups. Incoming telemetry records
 * update the indexed objects, and their property changes are re-raised as TmStatusChanged or
 * TmAnalogChanged. Updating elements or invoking script ticks or functions sets a dirty flag, and
 * the next Paint rebuilds the picture before drawing it either directly or through a bitmap cached
 * at the current scale.
 */
using System.ComponentModel;
using System.Drawing;
using Belbeno.Oik.Web.ClientX.Models.Scheme;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Util;
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Serilog;
using SkiaSharp;
using Svg.Skia;

namespace Belbeno.Oik.Web.ClientX.Models.Svg
{
    public class Scene : IDisposable
    {
        /// <summary>
        /// Set to null only on the failed-load path, where the constructor rethrows, so the other
        /// members dereference it without checks.
        /// </summary>
        private readonly global::Svg.Skia.SKSvg? _svg;

        /// <summary>
        /// Bitmap of the picture rendered at SvgCurrentScale, used only in cache mode and replaced
        /// whenever _isImageUpdated is true at paint time.
        /// </summary>
        private global::SkiaSharp.SKImage? _cachedImage;

        private readonly bool _cacheImage;

        /// <summary>
        /// Set when elements or scripts may have changed the SVG document; Paint then rebuilds the
        /// picture from the document and clears the flag.
        /// </summary>
        private bool _isSvgUpdated;

        /// <summary>
        /// Set when the cached bitmap no longer matches the picture or the scale; the constructor
        /// sets it so the first cached paint builds the bitmap.
        /// </summary>
        private bool _isImageUpdated;

        /// <summary>
        /// Ширина
        /// </summary>
        public int Width { get; private set; }

        /// <summary>
        /// Высота
        /// </summary>
        public int Height { get; private set; }

        /// <summary>
        /// Цвет фона
        /// </summary>
        public SKColor BgColor { get; private set; }

        /// <summary>
        /// Элементы
        /// </summary>
        public List<Element> Elements { get; } = new();

        /// <summary>
        /// Индексированные телесигналы
        /// </summary>
        public Dictionary<int, TmStatus> IndexedTmStatuses { get; } = new();

        /// <summary>
        /// Индексированные телеизмерения
        /// </summary>
        public Dictionary<int, TmAnalog> IndexedTmAnalogs { get; } = new();

        /// <summary>
        /// Пользовательские переменные
        /// </summary>
        public List<Variable> Variables { get; } = new();

        /// <summary>
        /// Заголовок
        /// </summary>
        public string Title { get; private set; } = string.Empty;

        /// <summary>
        /// Переопределенный интервал обновления
        /// </summary>
        public int OverridenUpdateInterval { get; private set; }

        /// <summary>
        /// Переопределенный интервал тика
        /// </summary>
        public int OverridenTickInterval { get; private set; }

        /// <summary>
        /// Текущий масштаб из-за особенностей работы SkiaSharp в SVG запихнут в объект сцены
        /// </summary>
        public float SvgCurrentScale { get; private set; }

        /// <summary>
        /// Есть телеметрия
        /// </summary>
        public bool HasTelemetry => IndexedTmStatuses.Count > 0 || IndexedTmAnalogs.Count > 0;

        /// <summary>
        /// Есть элементы, у которых активно событие тика
        /// </summary>
        public bool HasElementsWithTickEnabled { get; private set; }

        /// <summary>
        /// Включен вывод отладочной информации
        /// </summary>
        public bool IsOutputDebugInformationActive { get; private set; }

        /// <summary>
        /// Both events are raised from OnTmChanged with no arguments for any property change of any
        /// registered status or analog, so subscribers cannot tell which point or property changed.
        /// </summary>
        public event Action? TmStatusChanged;

        public event Action? TmAnalogChanged;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="Scene"/>
        /// </summary>
        /// <param name="content">Содержимое svg</param>
        /// <param name="preferRenderPerformanceOverQuality">Предпочитать производительность перерисовки качеству. Если true - вместо прямой перерисовки svg будет испльзвоатся одноразовое кеширование этой рисунка в виде изображения</param>
        public Scene(string content, bool preferRenderPerformanceOverQuality)
        {
            _cacheImage = preferRenderPerformanceOverQuality;

            try
            {
                _svg = new SKSvg();
                FontUtil.RegisterSvgTypeface(_svg);
                _svg.FromSvg(content);
                _isImageUpdated = true;

                // Both steps need the parsed picture, so they run after FromSvg; SetElements is
                // the only place Elements is filled and HasElementsWithTickEnabled is computed.
                SetBaseInfo();
                SetElements();
            }
            catch (Exception e)
            {
                // On any failure the partly loaded SKSvg is disposed, and the exception is logged
                // and rethrown, so no half-built Scene is returned.
                _svg?.Dispose();
                _svg = null;
                Log.Error(e, "FromSvg Error");
                throw;
            }
        }

        private void SetBaseInfo()
        {
            // Sizes come from the picture's cull rectangle truncated to whole pixels, e.g. a width
            // of 1024.7 becomes 1024.
            Width = (int)_svg!.Picture!.CullRect.Width;
            Height = (int)_svg.Picture.CullRect.Height;
            // White is kept when no background source is found; later matching nodes overwrite
            // earlier ones, so the last match in document order wins.
            BgColor = SKColors.White;

            // читаем цвет фона
            if (_svg.SourceDocument != null)
            {
                // Only direct children of the document are scanned, so a background rectangle or
                // title nested inside a group is not found.
                foreach (var node in _svg.SourceDocument.Children)
                {
                    // проверяем 1 способ, забиваем в прямоугольник 100%
                    if (node is global::Svg.SvgRectangle { Height.Type: global::Svg.SvgUnitType.Percentage, Height.Value: 100, Width.Type: global::Svg.SvgUnitType.Percentage, Width.Value: 100 } rect &&
                        rect.Fill is global::Svg.SvgColourServer fill)
                    {
                        // ToArgb gives the colour as an ARGB integer, and SKColor packs its value
                        // as ARGB too, so the cast keeps alpha and all channels.
                        BgColor = (SKColor)((uint)fill.Colour.ToArgb());
                    }

                    // проверяем 2 способ, задаем в namedview
                    else if (node is global::Svg.NonSvgElement { Name: "namedview" } namedView &&
                        namedView.CustomAttributes.TryGetValue("pagecolor", out var pagecolor) &&
                        SKColor.TryParse(pagecolor, out var color))
                    {
                        BgColor = color;                        
                    }

                    // запоминаем название схемы
                    else if (node is global::Svg.SvgTitle svgTitle)
                    {
                        Title = svgTitle.Content;
                    }
                }
            }
        }

        private void SetElements()
        {
            // Elements are created only when the retained scene graph can be built; otherwise
            // Elements stays empty while the picture is still drawn.
            if (_svg!.TryEnsureRetainedSceneGraph(out var sceneDocument) && sceneDocument != null)
            {
                foreach (var node in GetOikElementsSceneNodesRecursive(sceneDocument.Root))
                {
                    // Nodes for which Element.Create returns null are dropped.
                    var element = Element.Create(this, node);

                    if (element != null)
                    {
                        Elements.Add(element);
                    }
                }
            }            

            // Evaluated once here; nothing in this class recomputes it later.
            HasElementsWithTickEnabled = Elements.Any(e => e.IsTickEnabled);
        }

        /// <summary>
        /// Walks the scene graph depth first and yields a node after all its descendants, so an
        /// inner tagged group comes before the group that contains it. The attribute key is matched
        /// by suffix, so any namespace prefix is accepted.
        /// </summary>
        private IEnumerable<global::Svg.Skia.SvgSceneNode> GetOikElementsSceneNodesRecursive(global::Svg.Skia.SvgSceneNode node)
        {
            foreach (var child in node.Children)
            {
                foreach (var childNode in GetOikElementsSceneNodesRecursive(child))
                {
                    yield return childNode;
                }
            }

            if (node.Element is global::Svg.SvgGroup grp && grp.CustomAttributes.Keys.Any(k => k.EndsWith("oikelement")))
            {
                yield return node;
            }
        }

        /// <summary>
        /// Обновляет элементы
        /// </summary>
        public void UpdateElements()
        {
            foreach (var element in Elements)
            {
                element.Update();
            }

            // Only marks the document dirty; the visible result appears on the next Paint, which
            // rebuilds the picture.
            _isSvgUpdated = true;
        }

        /// <summary>
        /// Дергает такт скрипта
        /// </summary>
        public void InvokeScriptTick()
        {
            foreach (var element in Elements)
            {
                element.InvokeTick();
            }

            _isSvgUpdated = true;
        }

        /// <summary>
        /// Дергает сценарную функцию
        /// </summary>
        public void InvokeScriptFunction(Element element, string functionInfo)
        {
            element.InvokeFunction(functionInfo);
            _isSvgUpdated = true;
        }

        /// <summary>
        /// Отрисовывает сцену на канвас
        /// </summary>
        public void Paint(SKCanvas canvas, float x, float y, float scale, int canvasWidth, int canvasHeight)
        {
            // если масштаб для sksvg изменился - сбросим кэш (если используем кэширование изображений)
            if (!SvgCurrentScale.Equals(scale))
            {
                // SvgCurrentScale starts at 0, so the first Paint always records the scale and
                // invalidates the cached bitmap.
                SvgCurrentScale = scale;
                _isImageUpdated = true;
            }

            // The stopwatch runs only in debug mode and measures everything up to the overlay,
            // including any picture rebuild.
            System.Diagnostics.Stopwatch? sw = null;
            if (IsOutputDebugInformationActive)
            {
                sw = System.Diagnostics.Stopwatch.StartNew();
            }

            if (_isSvgUpdated)
            {
                // у sksvg есть баг связанный с кэшированием трансформа, не вызывая remeasure он неверно применяет изменения в xml
                // дабы не использовать хак с undo/redo действия - поприс транфссиормя мы перезагружаем xml дерево в picture
                // чтобы избежать проблем с утечками памяти - заранее освобождаем picture
                using (_svg!.Picture)
                {
                    _svg.FromSvgDocument(_svg.SourceDocument);
                }
                _isSvgUpdated = false;
                _isImageUpdated = true;
            }

            // Cache mode rasterises once per scale or document change into a bitmap of cull size
            // times scale, e.g. 1000×500 at 1.5 gives 1500×750, and afterwards only draws that
            // bitmap.
            if (_cacheImage)
            {
                if (_isImageUpdated)
                {
                    // The old bitmap is disposed before a new one is made so its native memory is
                    // released.
                    _cachedImage?.Dispose();

                    using var surface = SKSurface.Create(
                        new SKImageInfo((int)(_svg!.Picture!.CullRect.Width * scale), (int)(_svg.Picture.CullRect.Height * scale)));

                    // The background is baked into the bitmap, so transparent parts of the picture
                    // show BgColor.
                    surface.Canvas.Clear(BgColor);
                    surface.Canvas.Scale(scale);
                    surface.Canvas.DrawPicture(_svg.Picture);
                    _cachedImage = surface.Snapshot();

                    _isImageUpdated = false;
                }

                canvas.Clear(BgColor);
                // The bitmap is already scaled, so only the offset is applied; _cachedImage is set
                // because _isImageUpdated starts true.
                canvas.DrawImage(_cachedImage!, x, y);
            }
            else
            {
                canvas.Clear(BgColor);
                // Direct mode translates and then scales the caller's canvas, so x and y are
                // canvas pixels; the matrix stays changed after return unless the debug overlay
                // resets it.
                canvas.Translate(x, y);
                canvas.Scale(scale);
                canvas.DrawPicture(_svg!.Picture);
            }
            
            // конец отрисовки, если дебаг активен выводим служебную информацию
            if (IsOutputDebugInformationActive && sw != null)
            {
                var elapsed = sw.ElapsedMilliseconds;
                // Reset so the overlay text is placed in canvas pixels regardless of the translate
                // and scale applied above.
                canvas.ResetMatrix();
                using var paint = new SKPaint();

                paint.Typeface = FontUtil.GetTypeface(true, false);
                paint.TextSize = 16;
                paint.Color = SKColors.Red;

                canvas.DrawText($"{(int)x}:{(int)y}     {scale:0.00}", new SKPoint(20, 30), paint);
                canvas.DrawText($"{Width}×{Height}", new SKPoint(20, 55), paint);
                canvas.DrawText($"Элем.: {Elements.Count}     ТС: {IndexedTmStatuses.Count}     ТИ: {IndexedTmAnalogs.Count}", new SKPoint(20, 80), paint);
                canvas.DrawText($"Время:  {elapsed} мс", new SKPoint(20, 105), paint);
            }
        }

        /// <summary>
        /// Отрисовать сцену в поток
        /// </summary>
        /// <param name="outputStream">Выходной поток</param>
        /// <param name="addTimestampToStream">Добавить подпись - текущая дата в левый верхний угол</param>
        public void PaintToStream(Stream outputStream, bool addTimestampToStream)
        {
            // Exports at scale 1 and full picture size, independent of view, offset and cached
            // bitmap; pending element updates are not rebuilt here, so the image shows the picture
            // as of the last load or Paint.
            using var surface = SKSurface.Create(new SKImageInfo((int)_svg!.Picture!.CullRect.Width, (int)_svg.Picture!.CullRect.Height));
            surface.Canvas.Clear(BgColor);
            surface.Canvas.DrawPicture(_svg.Picture);

            // отрисовка доп информации
            if (addTimestampToStream)
            {
                surface.Canvas.ResetMatrix();
                using var paint = new SKPaint();

                paint.Typeface = FontUtil.GetTypeface(false, false);
                paint.TextSize = 12;
                paint.Color = SvgDrawUtil.ColorDateTime;

                // Local time, drawn after the picture so it appears on top.
                surface.Canvas.DrawText(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"), new SKPoint(10, 20), paint);
            }

            using var image = surface.Snapshot();
            // The PNG is written from the stream's current position, and the stream is not
            // disposed here.
            using var data = image.Encode(SKEncodedImageFormat.Png, 100);
            data.SaveTo(outputStream);
        }

        /// <summary>
        /// Переключает вывод дебаг информации
        /// </summary>
        public void ToggleOutputDebugInformation()
        {
            IsOutputDebugInformationActive = !IsOutputDebugInformationActive;
        }

        /// <summary>
        /// Handler shared by every registered status and analog; only the sender type decides which
        /// event fires, and the event args are ignored.
        /// </summary>
        private void OnTmChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (sender is TmStatus)
            {
                TmStatusChanged?.Invoke();
            }
            else if (sender is TmAnalog)
            {
                TmAnalogChanged?.Invoke();
            }
        }

        /// <summary>
        /// Находит элемент под курсором
        /// </summary>
        /// <param name="x">Область отрисовки - координата Х курсора</param>
        /// <param name="y">Область отрисовки - координата Y курсора</param>
        /// <returns>Элемент или null</returns>
        public Element? FindElementUnderCursor(float x, float y)
        {
            // Returns the first visible element in Elements order whose bounds contain the point;
            // nested elements are listed before their enclosing group, so the innermost hit wins.
            return Elements.FirstOrDefault(el => el.BoundContains(x, y) && el.IsVisible());
        }

        /// <summary>
        /// Обновляет статусы ТС на схеме
        /// </summary>
        /// <param name="tmStatuses">Обновленные статусы ТС</param>
        public void UpdateChangedTmStatuses(IReadOnlyCollection<TmStatusRecord> tmStatuses)
        {
            foreach (var status in tmStatuses)
            {
                // Records whose address is not indexed on this scheme are skipped; a match updates
                // the shared object, and any PropertyChanged it raises reaches OnTmChanged.
                if (IndexedTmStatuses.TryGetValue(status.Tma, out var tmStatus))
                {
                    tmStatus.UpdateValueFromRecord(status);
                }
            }
        }

        /// <summary>
        /// Обновляет значения ТИ на схеме
        /// </summary>
        /// <param name="tmAnalogs">Обновленные значения ТИ</param>
        public void UpdateChangedTmAnalogs(IReadOnlyCollection<TmAnalogRecord> tmAnalogs)
        {
            foreach (var analog in tmAnalogs)
            {
                if (IndexedTmAnalogs.TryGetValue(analog.Tma, out var tmStatus))
                {
                    tmStatus.UpdateValueFromRecord(analog);
                }
            }
        }

        #region Script Helpers

        /// <summary>
        /// Linear search by id that returns the list position, or -1 when absent; that position is
        /// the handle scripts pass to the variable helpers.
        /// </summary>
        private int FindVariable(string id)
        {
            int index = 0;
            foreach (var variable in Variables)
            {
                if (variable.Id == id)
                {
                    return index;
                }
                index++;
            }

            return -1;
        }

        public int InitVariable(string id, string initialState = "")
        {
            // Initialising the same id again returns the existing index instead of adding a
            // duplicate, e.g. if 'x' was the first variable, both calls return 0.
            int variableIndex = FindVariable(id);
            if (variableIndex >= 0)
            {
                return variableIndex;
            }

            // A new variable starts off, reliable and not manually set, and its handle is the last
            // position in the list.
            Variable variable = new Variable(id);
            Variables.Add(variable);
            return Variables.Count - 1;
        }

        public int InitTmStatus(int ch, int rtu, int point, Element element)
        {
            // The encoded address is both the dictionary key and the handle returned for later
            // script lookups.
            var tma = TmAddr.EncodeTma(ch, rtu, point);
            // Only the first element to register an address is stored as Reference and gets the
            // change handler; later calls for that address reuse the object and only return the
            // key.
            if (!IndexedTmStatuses.ContainsKey(tma))
            {
                var tmStatus = new TmStatus(ch, rtu, point)
                {
                    Reference = element
                };
                tmStatus.PropertyChanged += OnTmChanged;
                IndexedTmStatuses.Add(tma, tmStatus);
            }

            return tma;
        }

        public int InitTmAnalog(int ch, int rtu, int point, Element element)
        {
            var tma = TmAddr.EncodeTma(ch, rtu, point);
            if (!IndexedTmAnalogs.ContainsKey(tma))
            {
                var tmAnalog = new TmAnalog(ch, rtu, point)
                {
                    Reference = element
                };
                tmAnalog.PropertyChanged += OnTmChanged;
                IndexedTmAnalogs.Add(tma, tmAnalog);
            }

            return tma;
        }

        /// <summary>
        /// Returns null for an unregistered handle, whereas the getters below go through
        /// GetTmStatusOrThrow and throw instead.
        /// </summary>
        public TmStatus? GetTmStatus(int idx)
        {
            return IndexedTmStatuses.TryGetValue(idx, out var status)
                ? status
                : null;
        }

        public int GetTmStatusStatus(int idx)
        {
            var tmStatus = GetTmStatusOrThrow(idx);
            return tmStatus.Status;
        }

        public string GetTmStatusCaption(int idx)
        {
            var tmStatus = GetTmStatusOrThrow(idx);
            return tmStatus.StatusCaption;
        }

        public bool IsTmStatusOn(int idx)
        {
            var tmStatus = GetTmStatusOrThrow(idx);
            return tmStatus.IsOn;
        }

        public bool IsTmStatusUnreliable(int idx)
        {
            var tmStatus = GetTmStatusOrThrow(idx);
            // Unreliable here combines three quality flags: unreliable, invalid or break.
            return tmStatus.IsUnreliable || tmStatus.IsInvalid || tmStatus.IsBreak;
        }

        public bool IsTmStatusMalfunction(int idx)
        {
            var tmStatus = GetTmStatusOrThrow(idx);
            return tmStatus.IsMalfunction;
        }

        public bool IsTmStatusIntermediate(int idx)
        {
            var tmStatus = GetTmStatusOrThrow(idx);
            return tmStatus.IsIntermediate;
        }

        public bool IsTmStatusManuallySet(int idx)
        {
            var tmStatus = GetTmStatusOrThrow(idx);
            return tmStatus.IsManuallySet;
        }

        public bool IsTmStatusManuallyBlocked(int idx)
        {
            var tmStatus = GetTmStatusOrThrow(idx);
            return tmStatus.IsManuallyBlocked;
        }

        public bool IsTmStatusAbnormal(int idx)
        {
            var tmStatus = GetTmStatusOrThrow(idx);
            return tmStatus.IsAbnormal;
        }

        public bool IsTmStatusUnacked(int idx)
        {
            var tmStatus = GetTmStatusOrThrow(idx);
            return tmStatus.IsUnacked;
        }

        public bool IsTmStatusCustomFlagRaised(int idx, int level)
        {
            var tmStatus = GetTmStatusOrThrow(idx);

            // Only levels 1 to 4 map to flags; any other level reports false rather than throwing.
            return level switch
            {
                1 => tmStatus.IsFlag1,
                2 => tmStatus.IsFlag2,
                3 => tmStatus.IsFlag3,
                4 => tmStatus.IsFlag4,
                _ => false
            };
        }

        public bool IsTmStatusUnderMaintenance(int idx)
        {
            var tmStatus = GetTmStatusOrThrow(idx);
            return tmStatus.IsDrawoutUnderMaintenance;
        }

        public bool IsTmStatusUnderCheckup(int idx)
        {
            var tmStatus = GetTmStatusOrThrow(idx);
            return tmStatus.IsDrawoutUnderCheckup;
        }

        public string GetTmStatusCustomFlagCaption(int idx, int level)
        {
            var tmStatus = GetTmStatusOrThrow(idx);

            // Levels outside 1 to 4 return the invalid-status caption instead of a flag caption.
            return level switch
            {
                1 => tmStatus.Flag1Status,
                2 => tmStatus.Flag2Status,
                3 => tmStatus.Flag3Status,
                4 => tmStatus.Flag4Status,
                _ => tmStatus.InvalidStatusCaption
            };
        }

        public bool IsTmAnalogUnreliable(int idx)
        {
            var tmAnalog = GetTmAnalogOrThrow(idx);
            // Unlike the status check, break is not part of this test; only unreliable or invalid
            // count.
            return tmAnalog.IsUnreliable || tmAnalog.IsInvalid;
        }

        public bool IsTmAnalogManuallySet(int idx)
        {
            var tmAnalog = GetTmAnalogOrThrow(idx);
            return tmAnalog.IsManuallySet;
        }

        public bool IsTmAnalogManuallyBlocked(int idx)
        {
            var tmAnalog = GetTmAnalogOrThrow(idx);
            return tmAnalog.IsManuallyBlocked;
        }

        public bool IsTmAnalogAbnormal(int idx)
        {
            var tmAnalog = GetTmAnalogOrThrow(idx);
            return tmAnalog.IsAbnormal;
        }

        public bool IsTmAnalogUnacked(int idx)
        {
            var tmAnalog = GetTmAnalogOrThrow(idx);
            return tmAnalog.IsUnacked;
        }

        public bool IsTmAnalogAlarmAlert(int idx)
        {
            var tmAnalog = GetTmAnalogOrThrow(idx);
            // Alert reads alarm level 4 and warning reads level 3, the same flags
            // IsTmAnalogAlarmFlagRaised returns for those levels.
            return tmAnalog.IsAlarmLevel4;
        }

        public bool IsTmAnalogAlarmWarning(int idx)
        {
            var tmAnalog = GetTmAnalogOrThrow(idx);
            return tmAnalog.IsAlarmLevel3;
        }

        public bool IsTmAnalogAlarmFlagRaised(int idx, int level)
        {
            var tmAnalog = GetTmAnalogOrThrow(idx);

            return level switch
            {
                1 => tmAnalog.IsAlarmLevel1,
                2 => tmAnalog.IsAlarmLevel2,
                3 => tmAnalog.IsAlarmLevel3,
                4 => tmAnalog.IsAlarmLevel4,
                _ => false
            };
        }

        public TmAnalog? GetTmAnalog(int idx)
        {
            return IndexedTmAnalogs.TryGetValue(idx, out var analog) 
                ? analog 
                : null;
        }

        public float GetTmAnalogValue(int idx)
        {
            var tmAnalog = GetTmAnalogOrThrow(idx);
            return tmAnalog.Value;
        }

        public string GetTmAnalogValueString(int idx)
        {
            var tmAnalog = GetTmAnalogOrThrow(idx);
            return tmAnalog.ValueString;
        }

        public string GetTmAnalogUnit(int idx)
        {
            var tmAnalog = GetTmAnalogOrThrow(idx);
            return tmAnalog.Unit;
        }

        public string GetTmAnalogValueWithUnitString(int idx)
        {
            var tmAnalog = GetTmAnalogOrThrow(idx);
            return tmAnalog.ValueWithUnitString;
        }

        private TmStatus GetTmStatusOrThrow(int idx)
        {
            // The localized message is formatted with the handle, so a script error names the
            // missing key.
            return GetTmStatus(idx) ?? throw new Exception(string.Format(L.Scheme__CalcScript_TmStatusNotFound, idx));
        }

        private TmAnalog GetTmAnalogOrThrow(int idx)
        {
            return GetTmAnalog(idx) ?? throw new Exception(string.Format(L.Scheme__CalcScript_TmAnalogNotFound, idx));
        }

        public bool IsVariableUnreliable(int idx)
        {
            // ElementAtOrDefault yields null for a negative or too large index, so unknown
            // variables read as false.
            var variable = Variables.ElementAtOrDefault(idx);
            return variable?.IsUnreliable ?? false;
        }

        public bool IsVariableManuallySet(int idx)
        {
            var variable = Variables.ElementAtOrDefault(idx);
            return variable?.IsManuallySet ?? false;
        }

        public bool IsVariableOn(int idx)
        {
            var variable = Variables.ElementAtOrDefault(idx);
            return variable?.IsOn ?? false;
        }

        public void SetVariable(int idx, bool isOn)
        {
            var variable = Variables.ElementAtOrDefault(idx);
            // The setters ignore an invalid index instead of throwing, unlike the telemetry
            // getters.
            if (variable == null) return;

            variable.IsOn = isOn;
        }

        public void SetVariableUnreliable(int idx, bool isUnreliable)
        {
            var variable = Variables.ElementAtOrDefault(idx);
            if (variable == null) return;

            variable.IsUnreliable = isUnreliable;
        }

        public void SetVariableManuallySet(int idx, bool isManuallySet)
        {
            var variable = Variables.ElementAtOrDefault(idx);
            if (variable == null) return;

            variable.IsManuallySet = isManuallySet;
        }

        public void OverrideUpdateInterval(int interval)
        {
            // Stored for callers to read and logged; it stays 0 until a script calls this, and
            // nothing else in the class uses it.
            OverridenUpdateInterval = interval;
            Log.Information(string.Format(L.Scheme__CalcScript_OverridenUpdateInterval, interval));
        }

        public void OverrideTickInterval(int interval)
        {
            OverridenTickInterval = interval;
            Log.Information(string.Format(L.Scheme__CalcScript_OverridenTickInterval, interval));
        }

        public Element? GetElementFromTmAddr(TmAddr tmAddr)
        {
            // Looks up the dictionary that matches the address type; returns null when the address
            // is not registered, when Reference is not an Element, or for any other type.
            int tma = tmAddr.ToTma();
            if (tmAddr.Type == TmType.Status)
            {
                if (!IndexedTmStatuses.TryGetValue(tma, out var status)) return null;
                return status.Reference as Element;
            }
            else if (tmAddr.Type == TmType.Analog)
            {
                if (!IndexedTmAnalogs.TryGetValue(tma, out var status)) return null;
                return status.Reference as Element;
            }
            else
            {
                return null;
            }
        }

        #endregion

        /// <inheritdoc />
        public void Dispose()
        {
            // Unsubscribing drops the references the telemetry objects hold to this scene through
            // OnTmChanged.
            foreach (var tmStatus in IndexedTmStatuses.Values)
            {
                tmStatus.PropertyChanged -= OnTmChanged;
            }

            foreach (var tmAnalog in IndexedTmAnalogs.Values)
            {
                tmAnalog.PropertyChanged -= OnTmChanged;
            }

            // The cached bitmap and the SKSvg hold native Skia memory, so both are released here.
            _cachedImage?.Dispose();
            _cachedImage = null;
            _svg?.Dispose();
        }
    }
}
