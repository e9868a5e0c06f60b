namespace Belbeno.Oik.Modules.GeneralWidgets;

/// <summary>
/// The module's tooltip and message texts (its resource table), one readable text per key.
/// </summary>
internal static class Resources
{
    internal static string GeneralWidgets_WidgetTooltips_CurrentUser => "Текущий пользователь";

    internal static string GeneralWidgets_WidgetTooltips_CurrentUserCategory => "Категория текущего пользователя";

    internal static string GeneralWidgets_WidgetMessages_ValueNotSet => "Не задано";

    internal static string Widgets_WidgetTooltip_ApplyProfile => "Применить профиль";

    internal static string Widgets_WidgetTooltip_OpenProfileManagementSettings => "Открыть управление профилями";
}
