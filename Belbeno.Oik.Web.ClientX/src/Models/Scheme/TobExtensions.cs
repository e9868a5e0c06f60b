using Belbeno.Oik.Web.ClientX.Models.Tm;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme
{
    public static class TobExtensions
    {
        /// <summary>
        /// Возвращает имя ТОБ: из предписанного, затем из элемента, у которого есть ссылка, иначе из Path</summary>
        public static string GetDisplayName(this Tob tob)
        {
            if (!string.IsNullOrEmpty(tob.Name))
            {
                return tob.Name;
            }

            // A referenced element is used only when it has a non-empty display name; otherwise
            // the name falls through to NameOrDefault.
            if (tob.Reference is Element element && !string.IsNullOrEmpty(element.DisplayName))
            {
                return element.DisplayName;
            }

            return tob.NameOrDefault;
        }
    }
}
