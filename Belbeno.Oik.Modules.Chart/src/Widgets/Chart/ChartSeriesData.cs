/*
 * Holds the bindable state of one chart series and raises a property-change notification only when
 * a value actually changes. The state covers the name, source analog, points, parameters,
 * last-value label and vertical display limits. Callers set Points, TmAnalog, Parameters and
 * CntSeries first, because the Update methods read those current values to derive
 * LastValueWithUnit and DisplayMin/DisplayMax. UpdateDisplayMinMaxFromParameters prefers
 * configured limits and otherwise falls back to UpdateDisplayMinMaxFromPoints. That method clears
 * both limits to null when it cannot compute them.
 */
using System;
using System.ComponentModel;
using System.Linq;
using AppBaseNs.DataPresentation;
using Caliburn.Micro;
using Belbeno.Oik.Tm.Interfaces;


namespace Belbeno.Oik.Modules.Chart.Widgets.Chart
{
    public class ChartSeriesData : PropertyChangedBase
    {
        private string? _seriesName;
        private TmAnalog? _tmAnalog;
        private IObservableCollection<ChartPoint>? _points;
        private ChartParameters? _parameters;
        private string? _lastValueWithUnit;
        private float? _displayMin;
        private float? _displayMax;
        /// <summary>
        /// Starts at 0, so the points-based limits stay null until CntSeries exceeds 2, and the
        /// parameters path adds no lower margin unless it is 3 or 4.
        /// </summary>
        private int _cntSeries = 0;

        public string? SeriesName
        {
            get => _seriesName;
            set
            {
                if (string.Equals(_seriesName, value, StringComparison.Ordinal)) return;
                _seriesName = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SeriesName)));
            }
        }

        public TmAnalog? TmAnalog
        {
            get => _tmAnalog;
            set
            {
                if (_tmAnalog == value) return;
                _tmAnalog = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TmAnalog)));
            }
        }

        public IObservableCollection<ChartPoint>? Points
        {
            get => _points;
            set
            {
                if (Equals(_points, value)) return;
                _points = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Points)));
            }
        }

        public ChartParameters? Parameters
        {
            get => _parameters;
            set
            {
                if (Equals(_parameters, value)) return;
                _parameters = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Parameters)));
            }
        }

        public string? LastValueWithUnit
        {
            get => _lastValueWithUnit;
            set
            {
                if (string.Equals(_lastValueWithUnit, value, StringComparison.Ordinal)) return;
                _lastValueWithUnit = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(LastValueWithUnit)));
            }
        }

        public float? DisplayMin
        {
            get => _displayMin;
            set
            {
                // Nullable.Equals treats two nulls as equal, so repeated resets to null raise no
                // further notification.
                if (Nullable.Equals(_displayMin, value)) return;
                _displayMin = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DisplayMin)));
            }
        }

        public float? DisplayMax
        {
            get => _displayMax;
            set
            {
                if (Nullable.Equals(_displayMax, value)) return;
                _displayMax = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DisplayMax)));
            }
        }
        public int CntSeries
        {
            get => _cntSeries;
            set
            {
                if (_cntSeries == value) return;
                _cntSeries = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CntSeries)));
            }
        }

        /// <summary>
        /// Builds the label from the newest point only, with two decimals plus the analog's unit
        /// when it is non-empty: 49.987 with unit Hz gives "49.99 Hz". With no points the label
        /// becomes an empty string rather than null.
        /// </summary>
        public void UpdateLastValueWithUnit()
        {
            if (Points is not null && Points.Count > 0)
            {
                var last = Points.Last();
                var unit = TmAnalog?.Unit;
                LastValueWithUnit = !string.IsNullOrEmpty(unit) ? $"{last.Value:F2} {unit}" : $"{last.Value:F2}";
            }
            else
            {
                LastValueWithUnit = "";
            }
        }

        public void UpdateDisplayMinMaxFromPoints()
        {
            // Limits are computed only for three or more series. In every other case they are
            // cleared so the chart can scale on its own.
            if (Points is not null && Points.Count > 0 && CntSeries > 2)
            {
                double minVal = Points.Min(p => p.Value);
                double maxVal = Points.Max(p => p.Value);
                // The range is taken from the raw values before rounding and is then rounded up
                // separately. For 49.8..50.3 it is 0.5, which becomes 1 while the bounds become 49
                // and 51.
                double range = maxVal - minVal;

                if (range > 0)
                {
                    minVal = Math.Floor(minVal);
                    maxVal = Math.Ceiling(maxVal);
                    range = Math.Ceiling(range);
                    // Four series get a full-range margin below and every other count gets half.
                    // Tracing the example above with three series: DisplayMin is 49 - 0.5 = 48.5
                    // and DisplayMax is 51 + 0.1 = 51.1.
                    double rangeScale = CntSeries == 4 ? 1.0 : 0.5;

                    DisplayMin = (float)(minVal - range * rangeScale);
                    DisplayMax = (float)(maxVal + (range * 0.1)); // Запас в 10% сверху
                }
                else
                {
                    // A flat series has zero range, so a fixed one-unit margin each side keeps the
                    // axis from collapsing: all points at 50 give 49..51.
                    DisplayMin = (float)(minVal - 1);
                    DisplayMax = (float)(maxVal + 1);
                }
            }
            else
            {
                // Сброс на авто-масштабирование
                DisplayMin = null;
                DisplayMax = null;
            }
        }

        /// <summary>
        /// Uses configured limits only when Parameters.Min is set and non-zero; a configured
        /// minimum of exactly 0 is treated as absent and the points-based path is used instead.
        /// </summary>
        public void UpdateDisplayMinMaxFromParameters()
        {
            if (Parameters is not null && Parameters.Min is not null && Parameters.Min != 0)
            {
                float minParam = Parameters.Min.Value;
                // A missing or zero Max falls back to Min + 1, which gives a range of 1.
                float maxParam = Parameters.Max is not null && Parameters.Max != 0 ? Parameters.Max.Value : minParam + 1;
                float rangeParam = maxParam - minParam;
                // Unlike the points path, counts other than 3 or 4 add no lower margin here. With
                // Min 47, Max 53 and three series the range is 6, DisplayMin becomes 44 and
                // DisplayMax becomes 53.6.
                double rangeScale = (CntSeries == 4 ? 1.0: CntSeries == 3? 0.5: 0.0);
                DisplayMin = minParam - (float)(rangeParam * rangeScale);
                DisplayMax = maxParam + (float)(rangeParam * 0.1); // Запас в 10% сверху
            }
            else
            {
                UpdateDisplayMinMaxFromPoints();
            }
        }
    }
}
