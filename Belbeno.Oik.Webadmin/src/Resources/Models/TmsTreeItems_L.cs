/*
 * Gives the TMS monitor's tree-item texts from the TmsTreeItems_L resources, looked up in Culture.
 */
using System.Globalization;
using System.Resources;

namespace Belbeno.Oik.Webadmin.Resources.Models
{
    /// <summary>
    /// Texts of the TMS monitor's tree items (TmsTreeItems_L.resx).
    /// </summary>
    public static class TmsTreeItems_L
    {
        /// <summary>
        /// Created on first use of ResourceManager.
        /// </summary>
        private static ResourceManager _resourceManager;

        public static ResourceManager ResourceManager =>
            _resourceManager ??= new ResourceManager("Belbeno.Oik.Webadmin.Resources.Models.TmsTreeItems_L", typeof(TmsTreeItems_L).Assembly);

        public static CultureInfo Culture { get; set; }

        /// <summary>
        /// Looked up on each read; a null Culture means the current UI culture.
        /// </summary>
        public static string UserListCategoryItemTitle => ResourceManager.GetString("UserListCategoryItemTitle", Culture);
    }
}
