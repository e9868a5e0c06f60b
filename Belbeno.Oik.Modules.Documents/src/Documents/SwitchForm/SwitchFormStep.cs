/*
 * Models the steps of a switching sequence as bindable objects. The base holds an index, a stored
 * step type and two progress flags. Each concrete step keeps its own source data and builds a
 * button label and a display text from it on every read. The condition-based steps produce a
 * heading plus one line per status or analog tag, and the switch step phrases an on/off command
 * from one condition's threshold sign and current result. Text notices are raised when the source
 * property is replaced.
 */
using System.Collections.Generic;
using System;
using Caliburn.Micro;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.Documents.Documents.SwitchForm {
    /// <summary>
    /// Type is a plain stored value that no subclass here sets, so it matches the concrete class
    /// only if the code creating the step assigns it.
    /// </summary>
    public abstract class SwitchFormStep : PropertyChangedBase {
        public int Idx {
            get => _idx;
            set {
                if (_idx == value) return;
                _idx = value;
                NotifyOfPropertyChange(nameof(Idx));
            }
        }

        public SwitchFormStepType Type {
            get => _type;
            set {
                if (_type == value) return;
                _type = value;
                NotifyOfPropertyChange(nameof(Type));
            }
        }

        /// <summary>
        /// IsCompleted and IsActive are independent; nothing here clears one when the other changes
        /// or keeps a single step active.
        /// </summary>
        public bool IsCompleted {
            get => _isCompleted;
            set {
                if (_isCompleted == value) return;
                _isCompleted = value;
                NotifyOfPropertyChange(nameof(IsCompleted));
            }
        }

        public bool IsActive {
            get => _isActive;
            set {
                if (_isActive == value) return;
                _isActive = value;
                NotifyOfPropertyChange(nameof(IsActive));
            }
        }
        
        /// <summary>
        /// ButtonText and Text are recomputed on each read and the base raises no notice for them;
        /// subclasses announce Text when their source data is replaced.
        /// </summary>
        public abstract string ButtonText { get; }
        
        public abstract string Text { get; }

        private int _idx;

        private SwitchFormStepType _type;

        private bool _isCompleted;

        private bool _isActive;
    }

    public class SwitchFormStepMessage : SwitchFormStep {
        public string Message {
            get => _message;
            set {
                // Ordinal comparison means a change of letter case alone counts as a new message
                // and is announced.
                if (string.Equals(_message, value, StringComparison.Ordinal)) return;
                _message = value;
                NotifyOfPropertyChange(nameof(Text));
                NotifyOfPropertyChange(nameof(Message));
            }
        }
        public override string ButtonText => "Подтверждено";
        /// <summary>
        /// Text is Message itself, so it is null until a message is set.
        /// </summary>
        public override string Text => Message;

        private string _message;
    }

    public class SwitchFormStepLookup : SwitchFormStep {
        public List<SwitchFormCondition> Conditions {
            get => _conditions;
            set {
                // For a List the static Equals compares references, so adding to or removing from
                // the current list raises nothing; only assigning a new list refreshes Text.
                // Changes inside a condition are not passed on either.
                if (Equals(_conditions, value)) return;
                _conditions = value;
                NotifyOfPropertyChange(nameof(Text));
                NotifyOfPropertyChange(nameof(Conditions));
            }
        }
        public override string ButtonText => "Значения проверены";
        public override string Text {
            get {
                // Conditions must be set before Text is read; a null list throws here. The
                // capacity of Count + 1 leaves room for the heading line.
                var list = new List<string>(Conditions.Count + 1) {
                    "Единоразовая проверка:"
                };
                foreach (var condition in Conditions) {
                    // Conditions on other tag kinds add no line, and an empty list gives just the
                    // heading.
                    switch (condition.TmTag) {
                        case TmStatus status:
                            // With CompareType None the condition text is empty, so the line ends
                            // in a trailing space, for example "— состояние «Q1» " for a status
                            // named Q1.
                            list.Add($"— состояние «{status.Name}» {condition.ConditionText}");
                            break;
                        case TmAnalog analog:
                            list.Add($"— значение «{analog.Name}» {condition.ConditionText}");
                            break;
                    }
                }

                // Lines are joined with no trailing newline: the heading plus two conditions gives
                // three lines and two separators.
                return string.Join(Environment.NewLine, list);
            }
        }

        private List<SwitchFormCondition> _conditions;
    }

    public class SwitchFormStepMonitor : SwitchFormStep {
        public List<SwitchFormCondition> Conditions {
            get => _conditions;
            set {
                // Same reference check as the lookup step: in-place list edits leave Text
                // unannounced.
                if (Equals(_conditions, value)) return;
                _conditions = value;
                NotifyOfPropertyChange(nameof(Text));
                NotifyOfPropertyChange(nameof(Conditions));
            }
        }
        public override string ButtonText => "Значения проверены";
        public override string Text {
            get {
                // As in the lookup step, a null Conditions throws here and other tag kinds add no
                // line.
                var list = new List<string>(Conditions.Count + 1) {
                    "Мониторинг:"
                };
                foreach (var condition in Conditions) {
                    switch (condition.TmTag) {
                        case TmStatus status:
                            // The double space before the condition text differs from the lookup
                            // step's output, and changing it changes what users see.
                            list.Add($"— состояние «{status.Name}»  {condition.ConditionText}");
                            break;
                        case TmAnalog analog:
                            list.Add($"— значение «{analog.Name}»  {condition.ConditionText}");
                            break;
                    }
                }

                return string.Join(Environment.NewLine, list);
            }
        }

        private List<SwitchFormCondition> _conditions;
    }

    public class SwitchFormStepStopMonitor : SwitchFormStep {
        public List<TmTag> Tags {
            get => _tags;
            set {
                // Replacing the list refreshes Text; editing it in place does not, since Equals
                // compares references.
                if (Equals(_tags, value)) return;
                _tags = value;
                NotifyOfPropertyChange(nameof(Text));
                NotifyOfPropertyChange(nameof(Tags));
            }
        }
        public override string ButtonText => "Снято с контроля";
        public override string Text {
            get {
                // Tags must not be null here; tags that are neither status nor analog are left
                // out.
                var list = new List<string>(Tags.Count + 1) {
                    "Прекращение мониторинга:"
                };
                // An empty list gives just the heading line.
                foreach (var tag in Tags) {
                    switch (tag) {
                        case TmStatus status:
                            list.Add($"— состояние «{status.Name}»");
                            break;
                        case TmAnalog analog:
                            list.Add($"— значение «{analog.Name}»");
                            break;
                    }
                }

                return string.Join(Environment.NewLine, list);
            }
        }

        private List<TmTag> _tags;
    }

    public class SwitchFormStepSwitch : SwitchFormStep {
        public SwitchFormCondition Condition {
            get => _condition;
            set {
                // SwitchFormCondition does not override Equals, so only assigning a different
                // object counts as a change.
                if (Equals(_condition, value)) return;
                _condition = value;
                // ButtonText depends on the condition's current state, but here it is announced
                // only when the Condition object is replaced, not when its IsConditionOk changes.
                NotifyOfPropertyChange(nameof(ButtonText));
                NotifyOfPropertyChange(nameof(Text));
                NotifyOfPropertyChange(nameof(Condition));
            }
        }
        /// <summary>
        /// Any CompareValue above zero means switch on; zero or a negative value means switch off.
        /// For example, 1 produces "ВКЛ" and 0 produces "ОТКЛ".
        /// </summary>
        public override string ButtonText => Condition.IsConditionOk
            ? $"Подтверждено — уже {(Condition.CompareValue > 0 ? "включен" : "отключен")}"
            : $"Подать команду управления {(Condition.CompareValue > 0 ? "ВКЛ" : "ОТКЛ")}";

        /// <summary>
        /// Condition and its TmTag must be set; a null in either throws.
        /// </summary>
        public override string Text => $"{(Condition.CompareValue > 0 ? "Включить" : "Отключить")} «{Condition.TmTag.Name}»";

        /// <summary>
        /// Until a condition is set, reading ButtonText throws as well as Text. A condition whose
        /// TmTag is null or whose CompareType is None counts as met, so ButtonText shows the
        /// already-switched label instead of the command.
        /// </summary>
        private SwitchFormCondition _condition;
    }
}
