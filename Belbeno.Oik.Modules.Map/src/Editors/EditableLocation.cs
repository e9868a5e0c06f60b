/*
 * Holds one map Location for an editor, with validation on every set, a text form for binding and
 * a backup copy. SetData is the gate for checked writes: a non-empty value is stored, an empty one
 * becomes Location.Empty only when IsNullInputAllowed, and otherwise it throws BelbenoException.
 * The AsString property parses text through SetAsString and formats it through GetAsString, both
 * with longitude first. SaveToBackup and RestoreFromBackup are the EditableModel overrides that
 * snapshot and put back the stored value.
 */
using System;
using System.Globalization;
using AppBaseNs.DataPresentation;
using Belbeno.Oik.Utils;
using Telerik.Windows.Controls.Map;

namespace Belbeno.Oik.Modules.Map.Editors
{
    internal class EditableLocation : EditableModel
    {
        private Location _data;
        private Location _backupData;
        public bool IsNullInputAllowed { get; }
        public EditableLocation(bool isNullInputAllowed = false)
            : base()
        {
            IsNullInputAllowed = isNullInputAllowed;
        }

        /// <summary>
        /// Refresh runs only when callRefresh is true, and only after the value has been stored;
        /// when SetData throws, neither the store nor the refresh happens.
        /// </summary>
        public void SetData(Location data, bool callRefresh = false)
        {
            if (!data.IsEmpty)
            {
                UnsafeSetData(data);
            }
            else if (IsNullInputAllowed)
            {
                UnsafeSetData(Location.Empty);
            }
            else
            {
                throw new BelbenoException($"введены некорректные данные");
            }

            if (callRefresh) Refresh();
        }

        /// <summary>
        /// Stores without the empty-value check, so it ignores IsNullInputAllowed.
        /// </summary>
        public void UnsafeSetData(Location data)
        {
            _data = data;
        }

        public Location GetData()
        {
            return _data;
        }

        public string AsString
        {
            get => GetAsString(true);
            set => SetAsString(value, true, false);
        }

        public string GetAsString(bool reversed)
        {
            return GetAsString(reversed, CultureInfo.InvariantCulture);
        }

        public string GetAsString(bool reversed, IFormatProvider provider)
        {
            // Picks the pair separator from the provider's decimal separator so the two cannot
            // clash. With InvariantCulture ('.'), longitude 37.6 and latitude 55.7 in reversed
            // order give "37.6, 55.7"; a provider that uses ',' gives "37,6; 55,7".
            var separator = (provider.GetFormat(typeof(NumberFormatInfo)) as NumberFormatInfo) is {NumberDecimalSeparator: ","} ? ";" : ",";
            if (reversed)
            {
                return _data.Longitude.ToString(provider) + separator + " " + _data.Latitude.ToString(provider);
            }
            return _data.Latitude.ToString(provider) + separator + " " + _data.Longitude.ToString(provider);
        }

        public void SetAsString(string value, bool reversed, bool errorToNull)
        {
            Location l;
            try
            {
                l = Location.Parse(value, CultureInfo.InvariantCulture);
                // Swaps the two parsed coordinates, so reversed text is read in the same order
                // that GetAsString(reversed: true) writes it.
                if (reversed)
                {
                    l = new Location(l.Longitude, l.Latitude);
                }
            }
            catch (Exception ex)
            {
                // With errorToNull a parse failure clears the value instead of rethrowing. SetNull
                // goes through SetData, so this path still throws when IsNullInputAllowed is
                // false.
                if (errorToNull)
                {
                    SetNull();
                    return;
                }
                throw;
            }
            SetData(l, callRefresh: true);
        }

        /// <summary>
        /// Stores Location.Empty through SetData without calling Refresh.
        /// </summary>
        public void SetNull()
        {
            SetData(Location.Empty);
        }

        public bool IsNull => _data.IsEmpty;

        public override void SaveToBackup()
        {
            _backupData = _data;
        }
        public override void RestoreFromBackup()
        {
            _data = _backupData;
            // Restoring calls Refresh, while SaveToBackup does not.
            Refresh();
        }
    }
}
