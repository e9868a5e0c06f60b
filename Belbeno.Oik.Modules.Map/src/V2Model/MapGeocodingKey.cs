/*
 * Category keys for geocoding results. Each key carries a Russian display label in a
 * System.ComponentModel Description attribute, which is read by reflection and not taken from the
 * member name.
 */
using System.ComponentModel;

namespace Belbeno.Oik.Modules.Map.V2Model;

/// <summary>
/// Values are implicit and sequential: Unknown is 0 and is also the default of an unset field,
/// Advertising is 1 and Waterway is 32. Inserting or reordering members therefore changes the
/// number of every member after the change.
/// </summary>
public enum MapGeocodingKey
{
    [Description("")]
    Unknown,

    [Description("Реклама")]
    Advertising,

    [Description("Тросовый транспорт")]
    AerialWay,

    [Description("Воздушный транспорт")]
    AeroWay,

    [Description("Инфраструктура")]
    Amenity,

    [Description("Преграда")]
    Barrier,

    [Description("Граница")]
    Boundary,

    [Description("Здание")]
    Building,

    [Description("Клуб")]
    Club,

    [Description("Мастерская")]
    Craft,

    /// <summary>
    /// Enum.Parse and ToString use member names exactly, so the underscores in Departures_Board,
    /// Man_Made and Public_Transport are part of the text these names match or produce.
    /// </summary>
    [Description("Информационное табло")]
    Departures_Board,

    [Description("Образование")]
    Education,

    [Description("Аварийная инфраструктура")]
    Emergency,

    [Description("Геология")]
    Geological,

    [Description("Здравоохранение")]
    Healthcare,

    [Description("Дорога")]
    Highway,

    [Description("Исторический объект")]
    Historic,

    [Description("Покрытие")]
    LandCover,

    [Description("Землепользование")]
    LandUse,

    [Description("Отдых")]
    Leisure,

    [Description("Сооружение")]
    Man_Made,
    
    [Description("Военное сооружение")]
    Military,
    
    [Description("Природный объект")]
    Natural,
    
    [Description("Офис")]
    Office,
    
    [Description("Место")]
    Place,
    
    [Description("Электроснабжение")]
    Power,
    
    [Description("Общественный транспорт")]
    Public_Transport,
    
    [Description("Рельсовый транспорт")]
    Railway,
    
    [Description("Маршрут")]
    Route,
    
    [Description("Магазин")]
    Shop,
    
    [Description("Телекоммуникации")]
    Telecom,
    
    [Description("Туризм")]
    Tourism,
    
    [Description("Гидрография")]
    Waterway
}
