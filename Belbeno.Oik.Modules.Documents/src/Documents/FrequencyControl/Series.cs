/*
 * Bindable chart series for one telemetry tag. It holds the plotted points, a display name fixed
 * at construction, analysis and criteria texts, display flags and a date range. Every setter
 * returns early when the value is unchanged (strings are compared ordinally) and raises a change
 * notification otherwise.
 */
using System;

using Caliburn.Micro;

using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.Documents.Documents.FrequencyControl
{
    public class Series : PropertyChangedBase
    {
        /// <summary>
        /// The collection instance is created once and exposed without a setter, so bindings keep
        /// the same object while points are added or removed in place.
        /// </summary>
        public IObservableCollection<ChartPointW> Points { get; } = new BindableCollection<ChartPointW>();
        public TmTag TmTag { get; }
        public string Name { get; }
        /// <summary>
        /// The address is read from TmTag on every get.
        /// </summary>
        public string DisplayAddr => TmTag.TmAddr.ToString();

        private string _analysisResult;

        public string AnalysisResult
        {
            get => _analysisResult;
            set
            {
                if (string.Equals(_analysisResult, value, StringComparison.Ordinal))
                    return;

                _analysisResult = value;

                // HasAnalysisResult is derived from AnalysisResult, so it is notified as well, or
                // bindings to it would go stale. For example, going from null to "" counts as a
                // change and notifies both, while HasAnalysisResult stays false.
                NotifyOfPropertyChange(nameof(HasAnalysisResult));
                NotifyOfPropertyChange(nameof(AnalysisResult));
            }
        }

        /// <summary>
        /// Starts as true until an analysis sets it.
        /// </summary>
        private bool _isBreach = true;

        public bool IsBreach
        {
            get => _isBreach;
            set
            {
                if (_isBreach == value)
                    return;

                _isBreach = value;
                NotifyOfPropertyChange(nameof(IsBreach));
            }
        }

        private string _criteria1;

        public string Criteria1
        {
            get => _criteria1;
            set
            {
                if (string.Equals(_criteria1, value, StringComparison.Ordinal))
                    return;

                _criteria1 = value;
                NotifyOfPropertyChange(nameof(Criteria1));
            }
        }

        private string _criteria2;

        public string Criteria2
        {
            get => _criteria2;
            set
            {
                if (string.Equals(_criteria2, value, StringComparison.Ordinal))
                    return;

                _criteria2 = value;
                NotifyOfPropertyChange(nameof(Criteria2));
            }
        }

        private string _criteria3;

        public string Criteria3
        {
            get => _criteria3;
            set
            {
                if (string.Equals(_criteria3, value, StringComparison.Ordinal))
                    return;

                _criteria3 = value;
                NotifyOfPropertyChange(nameof(Criteria3));
            }
        }

        /// <summary>
        /// Series start visible and deletable, since both fields default to true.
        /// </summary>
        private bool _isVisible = true;

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (_isVisible == value)
                    return;

                _isVisible = value;
                NotifyOfPropertyChange(nameof(IsVisible));
            }
        }

        private bool _isNotFrequency;

        public bool IsNotFrequency
        {
            get => _isNotFrequency;
            set
            {
                if (_isNotFrequency == value)
                    return;

                _isNotFrequency = value;
                NotifyOfPropertyChange(nameof(IsNotFrequency));
            }
        }

        private bool _isDeleteEnable = true;

        public bool IsDeleteEnable
        {
            get => _isDeleteEnable;
            set
            {
                if (_isDeleteEnable == value)
                    return;

                _isDeleteEnable = value;
                NotifyOfPropertyChange(nameof(IsDeleteEnable));
            }
        }

        private DateTime _dateEnd;

        public DateTime DateEnd
        {
            get => _dateEnd;
            set
            {
                // DateTime.Equals compares ticks only, so a value that differs only in Kind is
                // treated as unchanged and raises no notification.
                if (_dateEnd.Equals(value))
                    return;

                _dateEnd = value;
                NotifyOfPropertyChange(nameof(DateEnd));
            }
        }

        private DateTime _dateStart;

        public DateTime DateStart
        {
            get => _dateStart;
            set
            {
                if (_dateStart.Equals(value))
                    return;

                _dateStart = value;
                NotifyOfPropertyChange(nameof(DateStart));
            }
        }

        public bool HasAnalysisResult => !string.IsNullOrEmpty(AnalysisResult);

        /// <summary>
        /// A non-empty specialName takes precedence over the tag for the name, though the tag is
        /// still stored.
        /// </summary>
        public Series(TmTag tmTag = null, string specialName = "")
        {
            TmTag = tmTag;

            if (!string.IsNullOrEmpty(specialName))
            {
                Name = specialName;
                return;
            }

            // A null tag matches no type pattern and falls to the default branch, which gives an
            // empty name.
            switch (tmTag)
            {
                case TmAnalog tmAnalog:
                    {
                        var name = tmAnalog.Name;

                        // For an analog tag named "F" with unit "Hz", the name becomes "F, Hz"; an
                        // empty unit leaves just "F" and avoids a trailing separator.
                        if (!string.IsNullOrEmpty(tmAnalog.Unit))
                            name += ", " + tmAnalog.Unit;

                        Name = name;
                    }
                    break;
                default:
                    Name = string.Empty;
                    break;
            }
        }
    }
}
