/*
 * Looks up resource strings for the culture in L.Culture and falls back to the key itself when no
 * entry exists. The Try variants also report whether an entry was found, and one of them reads the
 * Telerik message resources instead.
 */
using Belbeno.Oik.Webadmin.Resources.Localization;

namespace Belbeno.Oik.Webadmin.Utils {
    public static class LocalizationUtil {
        public static string GetLocalizedName(string recordName) {
            var culture = L.Culture;
            return L.ResourceManager.GetString(recordName, culture) ?? recordName;
        }

        public static bool TryGetTelerikLocalizedName(string recordName, out string value) {
            var culture = L.Culture;
            var result = TelerikMessages.ResourceManager.GetString(recordName, culture);
            value = result ?? recordName;
            return result != null;
        }
        public static bool TryGetLocalizedName(string recordName, out string value) {
            var culture = L.Culture;
            var result = L.ResourceManager.GetString(recordName, culture);
            value = result ?? recordName;
            return result != null;
        }

        /// <summary>
        /// For example, the name "Root" looks up "MsTreeNodePresentation__Name_Root".
        /// </summary>
        public static string GetMsTreeNodeName(string name) {
            return GetLocalizedName("MsTreeNodePresentation__Name_" + name);
        }
    }
}
