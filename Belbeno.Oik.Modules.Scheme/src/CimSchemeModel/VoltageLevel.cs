using Belbeno.Oik.Modules.Scheme.Model;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel;

/// <summary>
/// Уровень напряжения CIM-схемы (ключ стиля напряжения и его цвет)
/// </summary>
public class VoltageLevel {
    public string Key { get; }
    public SKColor Color { get; }

    public VoltageLevel(string key, string color) {
        Key = key;
        Color = Util.GetSkColor(color);
    }
}
