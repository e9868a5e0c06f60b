/*
 * Models one parameter of a record as a bindable object whose property changes raise notifications
 * for UI binding. Its typed default value is read lazily from a JSON string and cached. Its
 * current text value is pushed into the owning record's ParametersValues under the parameter's
 * Code on every change, and DateTimeValue is a parsed view of that same text. The DataType setter
 * also announces the Is* flags derived from it, so bound views can switch editors.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using AppBaseNs.DataServices;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Documents.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Belbeno.Oik.Modules.Documents.Models
{
    public class OperjParameter : PropertyChangedBase
    {
        private Guid _id;
        /// <summary>
        /// Code is the key under which Value is written into Record.ParametersValues. Changing it
        /// later does not move an entry already written under the old key.
        /// </summary>
        private string _code = string.Empty;
        private string _description = string.Empty;
        private OperjParameterDataType _dataType;
        private bool _isActive;
        private object _defaultValue;
        /// <summary>
        /// The literal text null, not a null reference, marks an absent default, and the
        /// DefaultValue getter skips parsing it.
        /// </summary>
        private string _defaultValueJson = "null";
        private string _value;
        private OperjRecord _record;
        private Action _onValueChanged;
        private List<OperjParameterEnum> _enumValues = new List<OperjParameterEnum>();
        private bool _isOptional;
        private bool _hasValidationError;

        public Guid Id
        {
            get => _id;
            set
            {
                if (_id == value) return;
                _id = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Id)));
            }
        }

        public string Code
        {
            get => _code;
            set
            {
                if (string.Equals(_code, value, StringComparison.Ordinal)) return;
                _code = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Code)));
            }
        }

        public string Description
        {
            get => _description;
            set
            {
                if (string.Equals(_description, value, StringComparison.Ordinal)) return;
                _description = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Description)));
            }
        }

        public OperjParameterDataType DataType
        {
            get => _dataType;
            set
            {
                if (_dataType == value) return;
                _dataType = value;
                // The Is* properties are computed from _dataType, so they must be announced here
                // by name, or bindings on them would keep showing the old type.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsEnum)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsText)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsNumber)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsDateTime)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsEquipment)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsBoolean)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DataType)));
            }
        }

        public bool IsActive
        {
            get => _isActive;
            set
            {
                if (_isActive == value) return;
                _isActive = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsActive)));
            }
        }

        public string DefaultValueJson
        {
            get => _defaultValueJson;
            set
            {
                if (_defaultValueJson == value) return;
                
                // Save raw value, even if it's null/empty, to signal changes:
                _defaultValueJson = value ?? "null";
                
                // Force re-evaluation of the deserialized cache
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DefaultValue)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DefaultValueJson)));
                // Clearing the cache makes the next DefaultValue read parse the new JSON instead
                // of returning the value cached from the old one.
                _defaultValue = null;
                NotifyOfPropertyChange(() => DefaultValueJson);
                NotifyOfPropertyChange(() => DefaultValue);
            }
        }

        public object DefaultValue
        {
            get
            {
                // Parses only when nothing is cached and the JSON is neither empty nor the text
                // null. A parse that yields null is not cached, so it is retried on every read.
                if (_defaultValue == null && !string.IsNullOrEmpty(_defaultValueJson) && _defaultValueJson != "null")
                {
                    try
                    {
                        // For an object such as {"val": 5}, the primitive inside is returned (here
                        // 5 as a long, as Json.NET reads integers), while a non-primitive val such
                        // as an array is returned as its JSON text. JSON with no val field, such
                        // as a bare string or an object without val, is returned exactly as
                        // parsed.
                        var jsonObj = JsonConvert.DeserializeObject<object>(_defaultValueJson);
                        
                        // Extract the "val" field as the actual UI default value:
                        if (jsonObj is JObject jObj && jObj.TryGetValue("val", out var valToken))
                        {
                            _defaultValue = valToken is JValue jVal ? jVal.Value : valToken.ToString();
                        }
                        else
                        {
                            _defaultValue = jsonObj;
                        }
                    }
                    catch
                    {
                        _defaultValue = null; // Ignore malformed values safely
                    }
                }

                return _defaultValue;
            }

            set
            {
                // Equality uses object.Equals, so setting an equal boxed value such as 5 again is
                // treated as unchanged.
                if (Equals(_defaultValue, value)) return;
                _defaultValue = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DefaultValue)));
                
                // The JSON is refreshed as a plain serialization of the value, with no val
                // wrapper: setting 5 stores 5, and setting "a" stores "a" in quotes. The getter
                // then returns the cached object without re-parsing.
                _defaultValueJson = value == null ? "null" : JsonConvert.SerializeObject(value);
                NotifyOfPropertyChange(() => DefaultValue);
                NotifyOfPropertyChange(() => DefaultValueJson);
            }
        }

        public string Value
        {
            get => _value;
            set
            {
                if (_value == value) return;
                _value = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DateTimeValue)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Value)));
                NotifyOfPropertyChange(() => Value);
                // Any edit clears the validation error flag, which stays cleared until something
                // sets it again.
                HasValidationError = false;
                
                // Sync value immediately with the parent OperjRecord dictionary to resolve "live" parameters:
                if (Record != null)
                {
                    // Written on every change while a record is attached, so the record's
                    // dictionary and its JSON form get the latest text. With no record attached,
                    // only this object changes.
                    Record.ParametersValues[Code] = value;
                    Record.NotifyOfPropertyChange(() => Record.ParametersValues);
                    Record.NotifyOfPropertyChange(() => Record.ParametersValuesJson);
                }
                
                // Called last, so the callback sees the record already updated.
                OnValueChanged?.Invoke();
            }
        }

        public OperjRecord Record
        {
            get => _record;
            set
            {
                if (Equals(_record, value)) return;
                _record = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Record)));
            }
        }

        public Action OnValueChanged
        {
            get => _onValueChanged;
            set
            {
                if (Equals(_onValueChanged, value)) return;
                _onValueChanged = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(OnValueChanged)));
            }
        }

        public List<OperjParameterEnum> EnumValues
        {
            get => _enumValues;
            set
            {
                // Compared by reference, so adding or removing items in the existing list raises
                // no notification.
                if (Equals(_enumValues, value)) return;
                _enumValues = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(EnumValues)));
            }
        }

        public bool IsEnum => _dataType == OperjParameterDataType.Enumerable;
        public bool IsText => _dataType == OperjParameterDataType.Text;
        public bool IsNumber => _dataType == OperjParameterDataType.Numeric;
        public bool IsDateTime => _dataType == OperjParameterDataType.DateTime;
        public bool IsEquipment => _dataType == OperjParameterDataType.Eqipment;
        public bool IsBoolean => _dataType == OperjParameterDataType.Boolean;

        public DateTime? DateTimeValue
        {
            // Derived from the Value text on every read through OperjParameterValue, so it has no
            // storage of its own.
            get => OperjParameterValue.ParseDateTime(Value);
            set
            {
                var oldValue = DateTimeValue;
                // Compares the parsed dates, so a new value equal to the current one changes
                // nothing. Otherwise the formatted text goes through the Value setter, which also
                // syncs the record and calls OnValueChanged.
                if (Equals(oldValue, value)) return;

                Value = OperjParameterValue.FormatDateTime(value);
                NotifyOfPropertyChange(() => DateTimeValue);
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DateTimeValue)));
            }
        }

        public bool IsOptional
        {
            get => _isOptional;
            set
            {
                if (_isOptional == value) return;
                _isOptional = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsOptional)));
            }
        }

        public bool HasValidationError
        {
            get => _hasValidationError;
            set
            {
                if (_hasValidationError == value) return;
                _hasValidationError = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(HasValidationError)));
                NotifyOfPropertyChange(() => HasValidationError);
            }
        }
    }
}
