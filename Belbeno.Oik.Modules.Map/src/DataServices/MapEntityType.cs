namespace Belbeno.Oik.Modules.Map.DataServices;

/// <summary>
/// Numbers are explicit and not contiguous: 2, 3 and 10 to 103 are unused.
/// </summary>
public enum MapEntityType
{
    Unknown = 0,
    // Точка
    Point = 1,
    // Прямоугольник
    Rectangle = 4,
    // Эллипс
    Ellipse = 5,
    // Линия
    Line = 6,
    // Полилиния
    Polyline = 7,
    // Полигон
    Polygon = 8,
    // Path 
    Path = 9,
    TemplatedRectangle = 104
}
