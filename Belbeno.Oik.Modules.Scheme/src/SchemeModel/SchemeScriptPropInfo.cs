namespace Belbeno.Oik.Modules.Scheme.SchemeModel;

/// <summary>
/// Краткая информация о свойстве элементов
/// </summary>
public class SchemeScriptPropInfo {
    
    /// <summary>
    /// Код свойства
    /// </summary>
    public SchemeScriptProp Prop { get; }
    
    /// <summary>
    /// Название
    /// </summary>
    public string Name { get; }
    
    /// <summary>
    /// Описание
    /// </summary>
    public string Description { get; }
    
    /// <summary>
    /// Тип данных
    /// </summary>
    public string DataType { get; }
    
    /// <summary>
    /// Пример значения
    /// </summary>
    public string Example { get; }

    /// <summary>
    /// Инициализирует новый экземпляр класса
    /// </summary>
    /// <param name="prop">Код свойства</param>
    /// <param name="description">Описание</param>
    /// <param name="dataType">Тип данных</param>
    /// <param name="example">Пример значения</param>
    public SchemeScriptPropInfo(SchemeScriptProp prop, string description, string dataType, string example) {
        // The name here stays exactly as the enum member is written, unlike functions and flags,
        // which lower the first letter. Lookup by name is case-insensitive, so this difference
        // only shows in the reference text.
        Prop = prop;
        // If the enum value has no name, the name is an empty string, and TryParseProperty("")
        // would then return that property.
        Name = Enum.GetName(typeof(SchemeScriptProp), prop) ?? string.Empty;
        Description = description;
        DataType = dataType;
        Example = example;
    }
}
