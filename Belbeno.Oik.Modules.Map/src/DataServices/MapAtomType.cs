namespace Belbeno.Oik.Modules.Map.DataServices;
public enum MapAtomType
{
    /// <summary>
    /// Zero is the default, so an uninitialised value reads as Unknown.
    /// </summary>
    Unknown = 0,
    // Маркер в точке
    PointMarker = 1,
    // Текст в точке
    PointText = 2,
    // Тэг в точке
    PointTag = 3,
    // Виджет в точке
    PointWidget = 4
}
