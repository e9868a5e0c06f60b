using System.Windows;

namespace AppBaseNs.Resources;

/// <summary>
/// Ключи ресурсов, которые невозможно сделать статическими (не XAML)
/// </summary>
public static class CrKeys
{
    /// <summary>
    /// Цвет шрифта (значение ключа - ResourceDescriptor)
    /// </summary>
    public static ComponentResourceKey FontColor = new (typeof(CrKeys), "FontColor");

    /// <summary>
    /// Полупрозрачный цвет шрифта (значение ключа - ResourceDescriptor)
    /// </summary>
    public static ComponentResourceKey FontSemiOpaqueColor = new (typeof(CrKeys), "FontSemiOpaqueColor");
           
    /// <summary>
    /// Цвет фона ячейки таблицы (значение ключа - ResourceDescriptor)
    /// </summary>
    public static ComponentResourceKey BgColor = new (typeof(CrKeys), "BgColor");

    /// <summary>
    /// Кисть скрытия (значение ключа - ResourceDescriptor)
    /// </summary>
    public static ComponentResourceKey HidingBrush = new (typeof(CrKeys), "HidingBrush");
}
