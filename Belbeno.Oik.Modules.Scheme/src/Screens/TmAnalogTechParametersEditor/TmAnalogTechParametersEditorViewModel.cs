/*
 * Edits an analog signal's technical parameters (range, nominal, and warning and alarm thresholds)
 * in a dialog and draws them as coloured horizontal lines on a Skia canvas. SetInput copies the
 * analog's stored values into nullable properties. Every property setter then asks the view to
 * repaint, and CanvasPaintSurface reads the current values on each paint. The view reference
 * exists only after OnViewLoaded, so repaints requested earlier are dropped until the load
 * triggers one. UpdateTmAnalogTechProperties sends the edited values through IOikDataApi and
 * closes the dialog with the outcome.
 */
using System;
using Belbeno.Oik.Modules.Scheme.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using System.ComponentModel.Composition;
using SkiaSharp;
using SkiaSharp.Views.Desktop;
using SkiaSharp.Views.WPF;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.Scheme.Screens.TmAnalogTechParametersEditor
{
    /// <summary>
    /// Under MEF's NonShared policy, each import creates a new instance, so every opened editor has
    /// its own values.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(ITmAnalogTechParametersEditor))]
    public sealed class TmAnalogTechParametersEditorViewModel : Document, ITmAnalogTechParametersEditor
    {
        private readonly IOikDataApi _api;

        /// <summary>
        /// Null until the view has loaded, or if the view does not implement the interface. While
        /// it is null, InvalidateCanvas does nothing.
        /// </summary>
        private ITmAnalogTechParametersEditorView _view;
        private TmAnalog _tmAnalog;
        private float? _min;
        private float? _max;
        private float? _nominal;
        private float? _minAlarm;
        private float? _minWarning;
        private float? _maxWarning;
        private float? _maxAlarm;
        /// <summary>
        /// Controls both whether warning and alarm lines are drawn and whether those thresholds are
        /// saved.
        /// </summary>
        private bool _hasAlarm;

        public override DialogOptions GetDialogOptions()
        {
            // Only a close button is shown in the header, and clicks outside the dialog do not
            // close it.
            return new DialogOptions(DialogHeaderType.CloseOnly)
            {
                CloseWhenClickOutside = false
            };
        }

        public TmAnalog TmAnalog
        {
            get => _tmAnalog;
            private set
            {
                if (_tmAnalog == value)
                {
                    return;
                }

                _tmAnalog = value;
                NotifyOfPropertyChange(() => TmAnalog);
            }
        }

        public float? Min
        {
            get => _min;
            set
            {
                // Nullable.Equals treats two nulls as equal and null versus a number as different.
                // Re-setting an unchanged or already-cleared value therefore neither repaints nor
                // notifies.
                if (Nullable.Equals(_min, value))
                {
                    return;
                }

                _min = value;
                // The repaint request is made before the change notification. The paint reads the
                // backing field, which is already updated at this point.
                OnMinChanged();
                NotifyOfPropertyChange(() => Min);
            }
        }

        public float? Max
        {
            get => _max;
            set
            {
                if (Nullable.Equals(_max, value))
                {
                    return;
                }

                _max = value;
                OnMaxChanged();
                NotifyOfPropertyChange(() => Max);
            }
        }

        public float? Nominal
        {
            get => _nominal;
            set
            {
                if (Nullable.Equals(_nominal, value))
                {
                    return;
                }

                _nominal = value;
                OnNominalChanged();
                NotifyOfPropertyChange(() => Nominal);
            }
        }

        public float? MinAlarm
        {
            get => _minAlarm;
            set
            {
                if (Nullable.Equals(_minAlarm, value))
                {
                    return;
                }

                _minAlarm = value;
                OnMinAlarmChanged();
                NotifyOfPropertyChange(() => MinAlarm);
            }
        }

        public float? MinWarning
        {
            get => _minWarning;
            set
            {
                if (Nullable.Equals(_minWarning, value))
                {
                    return;
                }

                _minWarning = value;
                OnMinWarningChanged();
                NotifyOfPropertyChange(() => MinWarning);
            }
        }

        public float? MaxAlarm
        {
            get => _maxAlarm;
            set
            {
                if (Nullable.Equals(_maxAlarm, value))
                {
                    return;
                }

                _maxAlarm = value;
                OnMaxAlarmChanged();
                NotifyOfPropertyChange(() => MaxAlarm);
            }
        }

        public float? MaxWarning
        {
            get => _maxWarning;
            set
            {
                if (Nullable.Equals(_maxWarning, value))
                {
                    return;
                }

                _maxWarning = value;
                OnMaxWarningChanged();
                NotifyOfPropertyChange(() => MaxWarning);
            }
        }

        public bool HasAlarm
        {
            get => _hasAlarm;
            set
            {
                if (_hasAlarm == value)
                {
                    return;
                }

                _hasAlarm = value;
                NotifyOfPropertyChange(() => HasAlarm);
            }
        }

        [ImportingConstructor]
        public TmAnalogTechParametersEditorViewModel(IOikDataApi api)
        {
            _api = api;

            // A placeholder title. SetInput replaces it with the analog's name and unit.
            DisplayName = "Технические параметры";
        }

        /// <summary>
        /// SKColors.Empty is fully transparent, so clearing with it lets the control's background
        /// show through.
        /// </summary>
        private static readonly SKColor ColorBackground = SKColors.Empty;
        private static readonly SKColor ColorAlarm = new SKColor(244, 67, 54);
        private static readonly SKColor ColorWarning = new SKColor(255, 152, 0);
        private static readonly SKColor ColorNominal = new SKColor(76, 175, 80);
        /// <summary>
        /// The plot area spans y = 10 to y = 210: the margin, then 200 pixels of height.
        /// </summary>
        private static readonly float GridHeight = 200;
        private static readonly float GridMargin = 10;
        /// <summary>
        /// Five evenly spaced horizontal grid lines, 50 pixels apart. They mark the bottom,
        /// quarters, middle and top of the value range, matching GetLineY's mapping.
        /// </summary>
        private static readonly float[] GridY = new[] { GridMargin, 60, 110, 160, 210 };

        public float CanvasWidth => 250;
        /// <summary>
        /// 200 + 10 × 2 = 220, leaving a margin above and below the plot.
        /// </summary>
        public float CanvasHeight => GridHeight + GridMargin * 2;

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);

            _view = view as ITmAnalogTechParametersEditorView;

            InvalidateCanvas();
        }

        /// <summary>
        /// Must be called before the first paint, because the axis labels are formatted through
        /// TmAnalog. Returns the editor itself so the call can be chained.
        /// </summary>
        public ITmAnalogTechParametersEditor SetInput(TmAnalog tmAnalog)
        {
            TmAnalog = tmAnalog;

            // If the analog has no TechParameters, every value becomes null and HasAlarm becomes
            // false.
            Min = TmAnalog.TechParameters?.Min;
            Max = TmAnalog.TechParameters?.Max;
            Nominal = TmAnalog.TechParameters?.Nominal;
            MinAlarm = TmAnalog.TechParameters?.MinAlarm;
            MinWarning = TmAnalog.TechParameters?.MinWarning;
            MaxWarning = TmAnalog.TechParameters?.MaxWarning;
            MaxAlarm = TmAnalog.TechParameters?.MaxAlarm;
            HasAlarm = TmAnalog.TechParameters?.HasAlarm ?? false;
            DisplayName = TmAnalog.Name + ", " + TmAnalog.Unit;
            
            // Each changed setter has already asked for a repaint. This final call covers the case
            // where no value differed from before.
            InvalidateCanvas();

            return this;
        }

        /// <summary>
        /// The paint callback redraws everything from scratch on each call: labels, grid, and then
        /// the value lines.
        /// </summary>
        public void CanvasPaintSurface(SKPaintSurfaceEventArgs e)
        {
            var canvas = e.Surface.Canvas;

            var (min, max, mid) = GetMinMaxMidValues();

            float textWidth, textHeight;

            // Clear canvas
            canvas.Clear(ColorBackground);

            // Texts
            using var p = new SKPaint();

            p.TextSize = 12;
            p.IsAntialias = true;
            p.Color = MaterialPalette.Palette.MarkerColor.ToSKColor();

            SKRect sz;
            sz = new SKRect();
            // Only the label for the maximum is measured. Its width sets where the grid begins,
            // and its height is used to centre all three labels.
            p.MeasureText(TmAnalog.FakeValueString(max), ref sz);

            textWidth = sz.Width;
            textHeight = sz.Height;

            // The labels sit at the bottom (min), middle (mid) and top (max) grid lines. Their
            // baseline is shifted down by half the text height so the text is centred on the line.
            // For example, a height of 9 puts the min baseline at 10 + 200 + 4.5 = 214.5.
            canvas.DrawText(TmAnalog.FakeValueString(min), 0, GridMargin + GridHeight + (textHeight / 2), p);
            canvas.DrawText(TmAnalog.FakeValueString(mid), 0, GridMargin + GridHeight / 2 + (textHeight / 2), p);
            canvas.DrawText(TmAnalog.FakeValueString(max), 0, GridMargin + (textHeight / 2), p);

            // The grid starts 5 pixels to the right of the widest measured label.
            var gridX = textWidth + 5;

            // Draws a vertical axis from the top to the bottom of the plot, then the five GridY
            // lines from the axis to the canvas's right edge.
            void DrawGrid()
            {
                using var p = new SKPaint();

                p.IsStroke = true;
                p.Color = MaterialPalette.Palette.DividerColor.ToSKColor();
            
                // Lines
                canvas.DrawLine(gridX, GridMargin, gridX, GridMargin + GridHeight, p);
                foreach (var y in GridY)
                {
                    canvas.DrawLine(gridX, y, CanvasWidth, y, p);
                }
            }

            void DrawLineIfValueExists(float? value, SKColor color)
            {
                // A value left unset draws nothing.
                if (!value.HasValue) return;

                using var p = new SKPaint();

                p.IsStroke = true;
                p.StrokeWidth = 2;
                p.Color = color;

                // Lines
                var lineY = GetLineY(value.Value);

                canvas.DrawLine(gridX, lineY, CanvasWidth, lineY, p);
            }

            // Maps a value linearly so that min lands at the bottom line (210) and max at the top
            // line (10). Example: min 0, max 100, value 25 gives 0.25, and 200 × 0.75 + 10 = 160.
            // Values outside the range are pinned half a margin beyond the plot: y = 5 above it
            // and y = 215 below it. When max equals min, float division gives ±infinity for any
            // other value, which lands in those same pinned spots.
            float GetLineY(float value)
            {
                var percentage = (value - min) / (max - min);
                
                if (percentage > 1f) return GridMargin - GridMargin / 2;
                if (percentage < 0f) return GridMargin + GridHeight + GridMargin / 2;
                
                return GridHeight * (1 - percentage) + GridMargin;
            }
            
            // Lines are painted in order over the grid: nominal, then warnings, then alarms. Where
            // values coincide, the alarm colour ends up on top.
            DrawGrid();

            DrawLineIfValueExists(Nominal, ColorNominal);

            if (HasAlarm)
            {
                DrawLineIfValueExists(MinWarning, ColorWarning);
                DrawLineIfValueExists(MaxWarning, ColorWarning);
                DrawLineIfValueExists(MinAlarm, ColorAlarm);
                DrawLineIfValueExists(MaxAlarm, ColorAlarm);
            }
        }

        /// <summary>
        /// An explicit Min or Max is used as it is. An unset bound starts at 0 and widens to
        /// include every threshold and the nominal that is set, so the automatic range always
        /// contains 0. Example: Min unset, MinAlarm −20, Nominal 50 gives min −20. Max unset with
        /// thresholds 50 and 90 gives max 90. The midpoint is then 35.
        /// </summary>
        public (float min, float max, float mid) GetMinMaxMidValues()
        {
            float min;
            float max;
            
            void UpdateMinWithValue(float? value) { if (value.HasValue) min = MathF.Min(min, value.Value); }
            void UpdateMaxWithValue(float? value) { if (value.HasValue) max = MathF.Max(max, value.Value); }

            if (Min.HasValue)
            {
                min = Min.Value;
            }
            else
            {
                min = 0;
                UpdateMinWithValue(Nominal);
                UpdateMinWithValue(MinAlarm);
                UpdateMinWithValue(MinWarning);
                UpdateMinWithValue(MaxWarning);
                UpdateMinWithValue(MaxAlarm);
            }

            if (Max.HasValue)
            {
                max = Max.Value;
            }
            else
            {
                max = 0;
                UpdateMaxWithValue(Nominal);
                UpdateMaxWithValue(MinAlarm);
                UpdateMaxWithValue(MinWarning);
                UpdateMaxWithValue(MaxWarning);
                UpdateMaxWithValue(MaxAlarm);
            }

            return (min, max, (min + max) / 2);
        }

        /// <summary>
        /// Each change hook only asks for a repaint.
        /// </summary>
        public void OnMinChanged() => InvalidateCanvas();
        public void OnMaxChanged() => InvalidateCanvas();
        public void OnNominalChanged() => InvalidateCanvas();
        public void OnMinAlarmChanged() => InvalidateCanvas();
        public void OnMinWarningChanged() => InvalidateCanvas();
        public void OnMaxWarningChanged() => InvalidateCanvas();
        public void OnMaxAlarmChanged() => InvalidateCanvas();

        /// <summary>
        /// Clearing goes through the property setters, so it also repaints and raises the change
        /// notification.
        /// </summary>
        public void ClearMin() => Min = null;
        public void ClearMax() => Max = null;
        public void ClearNominal() => Nominal = null;
        public void ClearMinAlarm() => MinAlarm = null;
        public void ClearMinWarning() => MinWarning = null;
        public void ClearMaxWarning() => MaxWarning = null;
        public void ClearMaxAlarm() => MaxAlarm = null;

        private void InvalidateCanvas() => _view?.InvalidateCanvas();

        public void Cancel()
        {
            // Closes the dialog with a negative result and saves nothing.
            TryClose(false);
        }

        /// <summary>
        /// Declared async void, so callers cannot await it. The outcome is reported only through
        /// the dialog result and the toast.
        /// </summary>
        public async void UpdateTmAnalogTechProperties()
        {
            // An unset Min, Max or Nominal is saved as 0. The threshold fields start out null and
            // the flags false.
            var techParameters = new TmAnalogTechParameters(Min ?? 0f, Max ?? 0f, Nominal ?? 0f, null, null, null, null, false, false);
            
            // Thresholds are copied only when HasAlarm is on. Otherwise the saved object keeps
            // them null, even if values were entered.
            if (HasAlarm)
            {
                techParameters.HasAlarm = true;
                techParameters.MinAlarm = MinAlarm;
                techParameters.MinWarning = MinWarning;
                techParameters.MaxWarning = MaxWarning;
                techParameters.MaxAlarm = MaxAlarm;
            }

            // On success the dialog closes with a positive result. On failure an error toast is
            // shown and the dialog closes with a negative result.
            if (await _api.SetAnalogTechParameters(TmAnalog, techParameters))
            {
                TryClose(true);
            }
            else
            {
                ShowToastError("Ошибка записи технических параметров");    
                TryClose(false);
            }
        }
    }
}
