/*
 * Holds one option of an enumerable parameter and is the element type of
 * OperjParameter.EnumValues, carrying an identity, a code, a label and an ordering index. Each
 * setter raises PropertyChanged only when the value actually changes. Strings are compared
 * ordinally, so assigning the same text again is silent, while differing case counts as a change.
 */
using System;
using System.ComponentModel;
using Caliburn.Micro;

namespace Belbeno.Oik.Modules.Documents.Models
{
    public class OperjParameterEnum : PropertyChangedBase
    {
        private Guid _id;
        /// <summary>
        /// ParameterId is stored on its own; nothing here checks that it matches the parameter
        /// whose EnumValues list holds this option.
        /// </summary>
        private Guid _parameterId;
        private string _code = string.Empty;
        private string _label = string.Empty;
        private int _orderIx;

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

        public Guid ParameterId
        {
            get => _parameterId;
            set
            {
                if (_parameterId == value) return;
                _parameterId = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ParameterId)));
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

        public string Label
        {
            get => _label;
            set
            {
                if (string.Equals(_label, value, StringComparison.Ordinal)) return;
                _label = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Label)));
            }
        }

        public int OrderIx
        {
            get => _orderIx;
            set
            {
                if (_orderIx == value) return;
                _orderIx = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(OrderIx)));
            }
        }
    }
}
