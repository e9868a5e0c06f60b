using Belbeno.Oik.Web.ClientX.Resources.Localization;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme;

/// <summary>
/// Режимы привязки в РЕДАКТОРЕ МНЕМОСХЕМ
/// </summary>
public enum SchemeBindingsMode
{
    /// <summary>
    /// Показать всё и только всё, без фильтрации
    /// </summary>
    None = 0,

    /// <summary>
    /// Телеизмерения
    /// </summary>
    Measurement = 10,

    /// <summary>
    /// Метки повреждений
    /// </summary>
    DamageLocation = 20,

    /// <summary>
    /// Технические параметры
    /// </summary>
    TechParam = 30,

    /// <summary>
    /// Документация РЗА
    /// </summary>
    RelayProtection = 40,

    /// <summary>
    /// Режимы работы
    /// </summary>
    Regime = 50,

    /// <summary>
    /// Переносные заземления
    /// </summary>
    PortableGround = 60
}

public static class SchemeBindingsModeExtensions
{
    /// <summary>
    /// Maps each mode to its localized name. Any value not listed, such as a cast integer, falls
    /// back to the enum's own text so the selector never shows an empty entry.
    /// </summary>
    public static string ToDisplayName(this SchemeBindingsMode value) =>
        value switch
        {
            SchemeBindingsMode.None => L.Scheme__BindingsMode_None,
            SchemeBindingsMode.Measurement => L.Scheme__BindingsMode_Measurement,
            SchemeBindingsMode.DamageLocation => L.Scheme__BindingsMode_DamageLocation,
            SchemeBindingsMode.TechParam => L.Scheme__BindingsMode_TechParam,
            SchemeBindingsMode.RelayProtection => L.Scheme__BindingsMode_RelayProtection,
            SchemeBindingsMode.Regime => L.Scheme__BindingsMode_Regime,
            SchemeBindingsMode.PortableGround => L.Scheme__BindingsMode_PortableGround,
            _ => $"{value}"
        };
}
