using Belbeno.Oik.Modules.Scheme.CimSchemeModel;
using Belbeno.Oik.Utils;
using Caliburn.Micro;

namespace Belbeno.Oik.Modules.Scheme.Documents.CimScheme
{
    /// <summary>
    /// Selectable item for one binding mode. Identity is the mode Id alone, so IsChecked never
    /// affects equality.
    /// </summary>
    public class CimSchemeBindingMode : PropertyChangedBase
    {
        private bool _isChecked;

        public CimSchemeBindingsMode Id { get; }

        public CimSchemeBindingMode(CimSchemeBindingsMode id)
        {
            Id = id;
        }

        public string Name
        {
            get
            {
                return Id.GetDescription();
            }
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                // Returning early on an unchanged value avoids a second notification under
                // IsChecked.
                if (_isChecked == value)
                    return;
                Set(ref _isChecked, value, nameof(IsChecked));
                NotifyOfPropertyChange(nameof(IsChecked));
            }
        }
        /// <summary>
        /// The hash uses only Id so it stays consistent with Equals. Two items with the same mode
        /// hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        /// <summary>Compares to another object</summary>
        /// <param name="obj">The object to compare to.</param>
        /// <returns>True is the objects are equal.</returns>
        /// <remarks>Overridden to return true if the underlying values are equal.</remarks>
        public override bool Equals(object obj)
        {
            // Equality also accepts a bare CimSchemeBindingsMode, so a list of items can be
            // searched by enum value. Any other type, or null, is unequal.
            return (obj is CimSchemeBindingMode) ? Equals((CimSchemeBindingMode)obj)
                : (obj is CimSchemeBindingsMode) ? Equals((CimSchemeBindingsMode)obj)
                : false;
        }

        public bool Equals(CimSchemeBindingMode other)
        {
            // A null other yields false, because a non-null enum never equals a null value.
            return Id == other?.Id;
        }

        public bool Equals(CimSchemeBindingsMode other)
        {
            return Id == other;
        }

    }
}
