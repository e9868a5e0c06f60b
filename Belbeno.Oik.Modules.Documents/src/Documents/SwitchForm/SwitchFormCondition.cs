/*
 * Describes one check on a telemetry tag: a tag, a comparison kind and a float threshold, plus two
 * independent flags. IsConditionOk and ConditionText are computed on every read from the tag's
 * current reading and those three settings. Their change notices are raised only when one of the
 * three is assigned. A change inside the tag itself, such as a new status or analog value, raises
 * nothing here, so bound views see it only when they read again.
 */
using Caliburn.Micro;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;

namespace Belbeno.Oik.Modules.Documents.Documents.SwitchForm {
    public class SwitchFormCondition : PropertyChangedBase {
        public TmTag TmTag {
            get => _tmTag;
            set {
                // The static Equals falls back to the tag type's own Equals, so assigning a
                // different tag object that compares equal keeps the old field and raises no
                // notice.
                if (Equals(_tmTag, value)) return;
                _tmTag = value;
                // IsConditionOk and ConditionText are computed from TmTag, CompareType and
                // CompareValue, so each of these setters announces both.
                NotifyOfPropertyChange(nameof(IsConditionOk));
                NotifyOfPropertyChange(nameof(ConditionText));
                NotifyOfPropertyChange(nameof(TmTag));
            }
        }

        public SwitchFormCompareType CompareType {
            get => _compareType;
            set {
                if (_compareType == value) return;
                _compareType = value;
                NotifyOfPropertyChange(nameof(IsConditionOk));
                NotifyOfPropertyChange(nameof(ConditionText));
                NotifyOfPropertyChange(nameof(CompareType));
            }
        }

        public float CompareValue {
            get => _compareValue;
            set {
                // Float == is used, so NaN never equals the stored value and assigning NaN
                // notifies every time.
                if (_compareValue == value) return;
                _compareValue = value;
                NotifyOfPropertyChange(nameof(IsConditionOk));
                NotifyOfPropertyChange(nameof(ConditionText));
                NotifyOfPropertyChange(nameof(CompareValue));
            }
        }

        /// <summary>
        /// IsTemporary and IsCurrentSwitch feed neither derived property, so each announces only
        /// itself.
        /// </summary>
        public bool IsTemporary {
            get => _isTemporary;
            set {
                if (_isTemporary == value) return;
                _isTemporary = value;
                NotifyOfPropertyChange(nameof(IsTemporary));
            }
        }

        public bool IsCurrentSwitch {
            get => _isCurrentSwitch;
            set {
                if (_isCurrentSwitch == value) return;
                _isCurrentSwitch = value;
                NotifyOfPropertyChange(nameof(IsCurrentSwitch));
            }
        }
        
        /// <summary>
        /// Tags other than status or analog, and CompareType None, always count as satisfied. Equal
        /// uses exact float equality, so an analog matches only if its value equals CompareValue
        /// exactly.
        /// </summary>
        public bool IsConditionOk => TmTag switch {
            TmStatus status => CompareType switch {
                SwitchFormCompareType.Equal => CompareValue.Equals(status.Status),
                SwitchFormCompareType.GreaterThan => status.Status > CompareValue,
                SwitchFormCompareType.LessThan => status.Status < CompareValue,
                _ => true
            },
            TmAnalog analog => CompareType switch {
                SwitchFormCompareType.Equal => analog.Value.Equals(CompareValue),
                SwitchFormCompareType.GreaterThan => analog.Value > CompareValue,
                SwitchFormCompareType.LessThan => analog.Value < CompareValue,
                _ => true
            },
            _ => true
        };

        public string ConditionText {
            get {
                // Without a comparison there is nothing to describe, so the text stays empty
                // whatever the tag.
                if (CompareType == SwitchFormCompareType.None) return string.Empty;

                // The status branch truncates CompareValue to short for display: a threshold of
                // 1.7 is shown as state 1, while IsConditionOk still compares against 1.7. The
                // analog branch passes the full float.
                return TmTag switch {
                    TmStatus status => CompareType.GetDescription() + " " + status.FakeStateString((short)CompareValue),
                    TmAnalog analog => CompareType.GetDescription() + " " +
                                       analog.FakeValueWithUnitString(CompareValue),
                    _ => string.Empty
                };
            }
        }
        /// <summary>
        /// While the tag is null, IsConditionOk is true and ConditionText is empty, whatever the
        /// comparison settings.
        /// </summary>
        private TmTag _tmTag;

        private SwitchFormCompareType _compareType;

        private float _compareValue;

        private bool _isTemporary;

        private bool _isCurrentSwitch;
    }
}
