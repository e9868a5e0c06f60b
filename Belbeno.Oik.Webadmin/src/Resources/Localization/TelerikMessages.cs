using System.Globalization;
using System.Resources;

namespace Belbeno.Oik.Webadmin.Resources.Localization
{
    /// <summary>
    /// Texts of the Telerik components (TelerikMessages.resx; none set, the components keep their own).
    /// </summary>
    public static class TelerikMessages
    {
        private static ResourceManager _resourceManager;

        public static ResourceManager ResourceManager =>
            _resourceManager ??= new ResourceManager("Belbeno.Oik.Webadmin.Resources.Localization.TelerikMessages", typeof(TelerikMessages).Assembly);

        public static CultureInfo Culture { get; set; }
    }
}
