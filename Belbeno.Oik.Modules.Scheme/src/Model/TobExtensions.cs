/*
 * Picks a display name for a Tob: its own Name if non-empty, else the referenced Element's
 * non-empty DisplayName, else NameOrDefault.
 */
using AppBaseNs.DataPresentation;
using Belbeno.Oik.Modules.Scheme.SchemeModel;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.Model
{
    public static class TobExtensions
    {
        public static string GetDisplayName(this Tob tob)
        {
            if (string.IsNullOrEmpty(tob.Name) == false)
            {
                return tob.Name;
            }

            // A reference that is not an Element, or has an empty DisplayName, falls through to
            // NameOrDefault.
            if (tob.Reference is Element element 
                && string.IsNullOrEmpty(element.DisplayName) == false)
            {
                return element.DisplayName;
            }

            return tob.NameOrDefault;
        }
    }
}
