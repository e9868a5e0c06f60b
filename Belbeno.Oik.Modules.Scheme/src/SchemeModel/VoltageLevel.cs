using Belbeno.Oik.Modules.Scheme.Model;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel;

/// <summary>
/// Уровень напряжения (для систем энергетики)
/// </summary>
public class VoltageLevel {
    
    /// <summary>
    /// Количественное обозначение уровня напряжения (в кВ)
    /// </summary>
    public string Name { get; }
    
    /// <summary>
    /// Цвет отображения уровня напряжения
    /// </summary>
    public SKColor Color { get; }

    /// <summary>
    /// Инициализирует новый экземпляр класса
    /// </summary>
    /// <param name="name">Количественное обозначение уровня напряжения (в кВ)</param>
    /// <param name="color">Цвет отображения уровня напряжения</param>
    public VoltageLevel(string name, string color) {
        // The color string is converted once, when the object is built. Color is read-only, so a
        // level's color cannot change afterwards.
        Name = name;
        Color = Util.GetSkColor(color);
    }
}
