/*
 * Dialog model for editing an analog's technical parameters: the range bounds, the nominal value
 * and, when HasAlarm is on, the warning and alarm thresholds. SetInput copies the analog's current
 * values into nullable properties, and each setter requests a canvas redraw through the view.
 * CanvasPaintSurface then draws a vertical scale with three labels, a grid and one horizontal line
 * per set value. UpdateTmAnalogTechProperties builds a new parameter object from the properties,
 * writes it through IOikDataApi and closes the dialog.
 */
using System;
using System.ComponentModel.Composition;
using System.Drawing;
using System.Linq;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Caliburn.Micro;
using Belbeno.Oik.Tm.Interfaces;
using SkiaSharp;
using SkiaSharp.Views.Desktop;
using SkiaSharp.Views.WPF;
using Telerik.Windows.Controls;

namespace AppBaseNs.Ui.Dialogs.TmAnalogTechParametersEditor
{
    [Export(typeof(ITmAnalogTechParametersEditor))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class TmAnalogTechParametersEditorViewModel : Document, ITmAnalogTechParametersEditor
    {
        /// <summary>
        /// Canvas clear color; the alarm, warning and nominal lines use the RGB constants below.
        /// </summary>
        private static readonly SKColor ColorBackground = SKColors.Empty;
        private static readonly SKColor ColorAlarm = new SKColor(244, 67, 54);
        private static readonly SKColor ColorWarning = new SKColor(255, 152, 0);
        private static readonly SKColor ColorNominal = new SKColor(76, 175, 80);

        private static readonly float GridHeight = 200;
        private static readonly float GridMargin = 10;
        /// <summary>
        /// Five horizontal grid lines spaced 50 apart, from GridMargin (10) to GridMargin +
        /// GridHeight (210), splitting the scale into quarters.
        /// </summary>
        private static readonly float[] GridY = { 10, 60, 110, 160, 210 };

        private readonly IOikDataApi _api;
        /// <summary>
        /// Null until OnViewLoaded, so redraw requests made before that do nothing.
        /// </summary>
        private ITmAnalogTechParametersEditorView _view;

        public override DialogOptions GetDialogOptions()
        {
            return new DialogOptions(DialogHeaderType.NormalHeader) { CloseWhenClickOutside = false };
        }

        public TmAnalog TmAnalog { get; private set; }

        private float? _min;
        /// <summary>
        /// Each value setter below notifies the binding and redraws the canvas, since every value
        /// affects either the scale or a line.
        /// </summary>
        public float? Min { get => _min;
            set
            {
                _min = value;
                NotifyOfPropertyChange(() => Min);
                InvalidateCanvas();
            }
        }

        private float? _max;
        public float? Max { get => _max;
            set
            {
                _max = value;
                NotifyOfPropertyChange(() => Max);
                InvalidateCanvas();
            }
        }

        private float? _nominal;
        public float? Nominal { get => _nominal;
            set
            {
                _nominal = value;
                NotifyOfPropertyChange(() => Nominal);
                InvalidateCanvas();
            }
        }

        private float? _minAlarm;
        public float? MinAlarm { get => _minAlarm;
            set
            {
                _minAlarm = value;
                NotifyOfPropertyChange(() => MinAlarm);
                InvalidateCanvas();
            }
        }

        private float? _minWarning;
        public float? MinWarning { get => _minWarning;
            set
            {
                _minWarning = value;
                NotifyOfPropertyChange(() => MinWarning);
                InvalidateCanvas();
            }
        }

        private float? _maxAlarm;
        public float? MaxAlarm { get => _maxAlarm;
            set
            {
                _maxAlarm = value;
                NotifyOfPropertyChange(() => MaxAlarm);
                InvalidateCanvas();
            }
        }

        private float? _maxWarning;
        public float? MaxWarning { get => _maxWarning;
            set
            {
                _maxWarning = value;
                NotifyOfPropertyChange(() => MaxWarning);
                InvalidateCanvas();
            }
        }

        private bool _hasAlarm;
        public bool HasAlarm { get => _hasAlarm;
            set
            {
                _hasAlarm = value;
                NotifyOfPropertyChange(() => HasAlarm);
            }
        }

        [ImportingConstructor]
        public TmAnalogTechParametersEditorViewModel(IOikDataApi api)
        {
            _api = api;

            DisplayName = "Технические параметры";
        }

        public float CanvasWidth => 250;
        /// <summary>
        /// 220: the 200 scale height plus a 10 margin above and below.
        /// </summary>
        public float CanvasHeight => GridHeight + GridMargin * 2;

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);

            _view = view as ITmAnalogTechParametersEditorView;
            // Draws once the view exists, since redraws requested during SetInput before loading
            // were dropped.
            InvalidateCanvas();
        }

        public ITmAnalogTechParametersEditor SetInput(TmAnalog tmAnalog)
        {
            TmAnalog = tmAnalog;

            Min = TmAnalog.TechParameters?.Min;
            Max = TmAnalog.TechParameters?.Max;
            Nominal = TmAnalog.TechParameters?.Nominal;
            MinAlarm = TmAnalog.TechParameters?.MinAlarm;
            MinWarning = TmAnalog.TechParameters?.MinWarning;
            MaxWarning = TmAnalog.TechParameters?.MaxWarning;
            MaxAlarm = TmAnalog.TechParameters?.MaxAlarm;
            // Missing TechParameters leave all values null and HasAlarm false.
            HasAlarm = TmAnalog.TechParameters?.HasAlarm ?? false;

            DisplayName = $"{TmAnalog.Name}, {TmAnalog.Unit}";

            InvalidateCanvas();

            return this;
        }

        public void CanvasPaintSurface(SKPaintSurfaceEventArgs e)
        {
            var canvas = e.Surface.Canvas;

            var (min, max, mid) = GetMinMaxMidValues();

            canvas.Clear(ColorBackground);

            float width;

            using (var paint = new SKPaint())
            {
                paint.TextSize = 12;
                paint.IsAntialias = true;
                paint.Color = MaterialPalette.Palette.MarkerColor.ToSKColor();

                var bounds = new SKRect();
                // Only the max label is measured; its width places the grid to the right of the
                // labels, and its height centers each label on its grid line.
                paint.MeasureText(TmAnalog.FakeValueString(max), ref bounds);

                width = bounds.Width;
                float height = bounds.Height;

                // Labels sit at the bottom (210), middle (110) and top (10) grid lines, shifted
                // down by half the text height so the text straddles the line.
                canvas.DrawText(TmAnalog.FakeValueString(min), 0, GridMargin + GridHeight + height / 2, paint);
                canvas.DrawText(TmAnalog.FakeValueString(mid), 0, GridMargin + GridHeight / 2 + height / 2, paint);
                canvas.DrawText(TmAnalog.FakeValueString(max), 0, GridMargin + height / 2, paint);
            }

            float grigX = width + 5;

            DrawGrid();

            DrawLineIfValueExists(Nominal, ColorNominal);
            // Warning and alarm lines are drawn only while HasAlarm is set; the nominal line is
            // drawn whenever it has a value.
            if (HasAlarm)
            {
                DrawLineIfValueExists(MinWarning, ColorWarning);
                DrawLineIfValueExists(MaxWarning, ColorWarning);

                DrawLineIfValueExists(MinAlarm, ColorAlarm);
                DrawLineIfValueExists(MaxAlarm, ColorAlarm);
            }

            // The local functions below share canvas, grigX, min and max from this call.
            return;

            void DrawGrid()
            {
                using (var paint = new SKPaint())
                {
                    paint.IsStroke = true;
                    paint.Color = MaterialPalette.Palette.DividerColor.ToSKColor();

                    canvas.DrawLine(grigX, GridMargin, grigX, GridMargin + GridHeight, paint);

                    // Horizontal grid lines run from the axis to the canvas's right edge at
                    // CanvasWidth.
                    foreach (var y in GridY)
                        canvas.DrawLine(grigX, y, CanvasWidth, y, paint);
                }
            }

            void DrawLineIfValueExists(float? value, SKColor color)
            {
                if (!value.HasValue)
                    return;

                using (var paint = new SKPaint())
                {
                    paint.IsStroke = true;
                    paint.StrokeWidth = 2;
                    paint.Color = color;

                    float y = GetLineY(value.Value);

                    canvas.DrawLine(grigX, y, CanvasWidth, y, paint);
                }
            }

            float GetLineY(float value)
            {
                // Worked example: min 0, max 100 and value 25 give percent 0.25 and y = 200 * 0.75
                // + 10 = 160.
                float percent = (value - min) / (max - min);

                if (percent > 1) // Адаптация в случае если значение выходит за визуальный диапазон
                    return GridMargin - GridMargin / 2;

                // Below-range values are pinned to 215, half a margin under the bottom line; the
                // branch above pins above-range values to 5.
                if (percent < 0)
                    return GridMargin + GridHeight + GridMargin / 2;

                return GridHeight * (1 - percent) + GridMargin;
            }
        }

        public (float Min, float Max, float Mid) GetMinMaxMidValues()
        {
            // An explicit Min or Max defines that end of the scale; when either is missing, that
            // end is derived from 0 and every set nominal or threshold value.
            float min;

            if (Min.HasValue)
                min = Min.Value;
            else
            {
                min = 0;
                // Starting at 0 means a derived min never exceeds 0: nominal 50 with min alarm 10
                // gives min 0, while min alarm -5 gives -5.
                UpdateMinWithValue(Nominal);
                UpdateMinWithValue(MinAlarm);
                UpdateMinWithValue(MinWarning);
                UpdateMinWithValue(MaxWarning);
                UpdateMinWithValue(MaxAlarm);
            }

            void UpdateMinWithValue(float? value)
            {
                if (value.HasValue)
                    min = Math.Min(min, value.Value);
            }

            float max;

            if (Max.HasValue)
                max = Max.Value;
            else
            {
                // Likewise, a derived max is never below 0; with Max null and max alarm 120, max
                // is 120.
                max = 0;
                UpdateMaxWithValue(Nominal);
                UpdateMaxWithValue(MinAlarm);
                UpdateMaxWithValue(MinWarning);
                UpdateMaxWithValue(MaxWarning);
                UpdateMaxWithValue(MaxAlarm);
            }

            void UpdateMaxWithValue(float? value)
            {
                if (value.HasValue)
                    max = Math.Max(max, value.Value);
            }

            // Mid is the arithmetic mean, used for the middle label; for example, min 0 and max
            // 120 give 60.
            return (min, max, (min + max) / 2);
        }

        public void ClearMin()
        {
            // Clearing Min or Max makes the scale fall back to the derived bound in
            // GetMinMaxMidValues.
            Min = null;
        }

        public void ClearMax()
        {
            Max = null;
        }

        public void ClearNominal()
        {
            Nominal = null;
        }

        public void ClearMinAlarm()
        {
            MinAlarm = null;
        }

        public void ClearMinWarning()
        {
            MinWarning = null;
        }

        public void ClearMaxWarning()
        {
            MaxWarning = null;
        }

        public void ClearMaxAlarm()
        {
            MaxAlarm = null;
        }

        public void Cancel()
        {
            TryClose(false);
        }

        public async void UpdateTmAnalogTechProperties()
        {
            // Unset Min, Max and Nominal are written as 0; the thresholds start null and HasAlarm
            // starts false.
            var newTechParameters = new TmAnalogTechParameters(
                Min ?? 0,
                Max ?? 0,
                Nominal ?? 0,
                null,
                null,
                null,
                null,
                false,
                false);

            // Thresholds are copied only when HasAlarm is on; otherwise any values still in the
            // fields are dropped.
            if (HasAlarm)
            {
                newTechParameters.HasAlarm = true;
                newTechParameters.MinAlarm = MinAlarm;
                newTechParameters.MinWarning = MinWarning;
                newTechParameters.MaxWarning = MaxWarning;
                newTechParameters.MaxAlarm = MaxAlarm;
            }

            var success = await _api.SetAnalogTechParameters(TmAnalog, newTechParameters);

            if (success)
            {
                TryClose(true);
            }
            else
            {
                // On failure the error toast is shown and the dialog still closes, with false.
                ShowToastError("Ошибка записи технических параметров");
                TryClose(false);
            }
        }

        /// <summary>
        /// Asks the view to repaint; does nothing while no view implementing
        /// ITmAnalogTechParametersEditorView is attached.
        /// </summary>
        private void InvalidateCanvas() => _view?.InvalidateCanvas();
    }
}
