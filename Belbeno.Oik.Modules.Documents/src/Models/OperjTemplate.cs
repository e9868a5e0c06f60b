/*
 * Describes a template as bindable properties: identity, name, template text, active flag, colour
 * and binding kind. Setters raise PropertyChanged only on an actual change, with strings compared
 * ordinally, so repeating the same assignment is silent. No parsing or validation happens here;
 * the text and colour are kept exactly as given.
 */
using System;
using System.ComponentModel;
using AppBaseNs.DataServices;
using Caliburn.Micro;

namespace Belbeno.Oik.Modules.Documents.Models
{
    public class OperjTemplate : PropertyChangedBase
    {
        private Guid _id;
        private string _name = string.Empty;
        private string _templateText = string.Empty;
        private bool _isActive;
        /// <summary>
        /// Unlike the other strings, the colour starts as null, so a template with no colour
        /// assigned reports null rather than an empty string.
        /// </summary>
        private string _color;
        /// <summary>
        /// Holds the enum's zero value until set.
        /// </summary>
        private OperjBindingKind _bindingKind;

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

        public string TemplateText
        {
            get => _templateText;
            set
            {
                if (string.Equals(_templateText, value, StringComparison.Ordinal)) return;
                _templateText = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TemplateText)));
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

        public string Color
        {
            get => _color;
            set
            {
                if (string.Equals(_color, value, StringComparison.Ordinal)) return;
                _color = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Color)));
            }
        }

        public OperjBindingKind BindingKind
        {
            get => _bindingKind;
            set
            {
                if (_bindingKind == value) return;
                _bindingKind = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(BindingKind)));
            }
        }
    }
}
