using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.Model;

/// <summary>
/// Наборы опций для открытия диалогов.
/// </summary>
public static class SchemeDialogOptions
{
    /// <summary>
    /// Параметры диалога по умолчанию.
    /// </summary>
    public static DialogOptions Default => new(DialogHeaderType.Bar)
    {
        CloseWhenClickOutside = true
    };

    /// <summary>
    /// Параметры диалога линейки.
    /// </summary>
    public static DialogOptions PlacardControl => new(DialogHeaderType.Bar)
    {
        CloseWhenClickOutside = false,
    };
}
