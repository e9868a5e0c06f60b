/*
 * Kinds of geocoded place from House through Country, each with a Russian Description label.
 */
using System.ComponentModel;

namespace Belbeno.Oik.Modules.Map.V2Model;

public enum MapGeocodingType
{
    /// <summary>
    /// Unknown is 0, the default of an unset MapGeocodingType.
    /// </summary>
    [Description("")]
    Unknown,

    [Description("Дом")]
    House,

    [Description("Улица")]
    Street,
    
    [Description("Местность")]
    Locality,
    
    [Description("Город")]
    City,
    
    [Description("Регион")]
    Region,
    
    [Description("Страна")]
    Country,
}
