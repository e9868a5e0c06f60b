/*
 * Holds a LocationCollection for an editor, with the same set, text and null rules as the
 * single-location editor, but uses null rather than an empty value as its no-data state. SetData
 * stores a non-empty collection, turns a null or empty one into null when IsNullInputAllowed, and
 * throws BelbenoException otherwise. AsString reads and writes the collection as text with
 * reversed set to true, through LocationCollection's ToString and Parse overloads.
 */
using System;
using System.Globalization;
using AppBaseNs.DataPresentation;
using Belbeno.Oik.Utils;
using Telerik.Windows.Controls.Map;

namespace Belbeno.Oik.Modules.Map.Editors
{
    internal class EditableLocationCollection : EditableModel
    {
        private LocationCollection _data;
        public bool IsNullInputAllowed { get; }
        public EditableLocationCollection(bool isNullInputAllowed = false)
            : base()
        {
            IsNullInputAllowed = isNullInputAllowed;
        }

        public void SetData(LocationCollection data, bool callRefresh = false)
        {
            // Null and empty collections are handled alike, and both end up stored as null.
            if (!data.IsNullOrEmpty())
            {
                UnsafeSetData(data);
            }
            else if (IsNullInputAllowed)
            {
                UnsafeSetData(null);
            }
            else
            {
                throw new BelbenoException($"введены некорректные данные");
            }

            if (callRefresh) Refresh();
        }

        public void UnsafeSetData(LocationCollection data)
        {
            _data = data;
        }

        public LocationCollection GetData()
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
            // Returns null rather than an empty string when there are no points.
            if (IsNull) return null;
            return _data.ToString(provider, reversed);
        }

        public void SetAsString(string value, bool reversed, bool errorToNull)
        {
            // Empty text is handled before parsing, so clearing the field maps to SetNull and
            // still obeys IsNullInputAllowed.
            if (string.IsNullOrEmpty(value))
            {
                SetNull();
                return;
            }
            LocationCollection l;
            try
            {
                l = LocationCollection.Parse(value, reversed);
            }
            catch (Exception ex)
            {
                // errorToNull turns a parse failure into SetNull; without it the original
                // exception propagates.
                if (errorToNull)
                {
                    SetNull();
                    return;
                }
                throw;
            }
            SetData(l, callRefresh: true);
        }

        public void SetNull()
        {
            SetData(null);
        }

        /// <summary>
        /// True both for null and for a collection with no points.
        /// </summary>
        public bool IsNull => _data.IsNullOrEmpty();
    }
}
