/*
 * A named, orderable tag with an active flag, exposed as bindable properties. Each setter does
 * nothing when the new value equals the current one, comparing Name ordinally. Otherwise it raises
 * PropertyChanged for that single property.
 */
using System;
using System.ComponentModel;
using Caliburn.Micro;

namespace Belbeno.Oik.Modules.Documents.Models
{
    public class OperjTag : PropertyChangedBase
    {
        private Guid _id;
        /// <summary>
        /// Starts as an empty string rather than null. Assigning null is accepted and raises a
        /// notification, since ordinal comparison treats it as different from the empty string.
        /// </summary>
        private string _name = string.Empty;
        private int _orderIx;
        private bool _isActive;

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

        public string Name
        {
            get => _name;
            set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal)) return;
                _name = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Name)));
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
    }
}
