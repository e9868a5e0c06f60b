/*
 * Lists the element properties that scripts may address, each with a description, a data type
 * label and a sample value. It resolves a property name typed in a script to its code without
 * regard to case. The static constructor fills a dictionary keyed by each entry's Name lowered
 * with invariant culture. TryParseProperty lowers the input the same way, so "scalepower" and
 * "SCALEPOWER" both find ScalePower. Only names present in KnownProperties parse, and any other
 * SchemeScriptProp member returns false.
 */
namespace Belbeno.Oik.Modules.Scheme.SchemeModel;

/// <summary>
/// Справочник свойств элементов доступных скриптам
/// </summary>
public static class SchemeScriptProperties {
    
    /// <summary>
    /// Список свойств, для которых существует краткое описание
    /// </summary>
    public static readonly SchemeScriptPropInfo[] KnownProperties = {
        new(SchemeScriptProp.IsHidden, 
            "Является ли элемент скрытым для отображения", 
            "bool", 
            "true"),
        new(SchemeScriptProp.ArePointerEventsDisabled, 
            "Отключена ли реакция на мышь для элемента", 
            "bool", 
            "true"),
        new(SchemeScriptProp.Z, 
            "Координата z\nЧем выше это число, тем выше элемент на экране относительно других", 
            "uint16", 
            "100"),
        new(SchemeScriptProp.X, 
            "Координата x\nРаботает только для элементов с привязкой к центру", 
            "float", 
            "30"),
        new(SchemeScriptProp.Y, 
            "Координата Y\nРаботает только для элементов с привязкой к центру", 
            "float", 
            "30"),
        new(SchemeScriptProp.X1, 
            "Координата x1\nРаботает только для элементов с привязкой к прямоугольнику", 
            "float", 
            "10"),
        new(SchemeScriptProp.X2, 
            "Координата x2\nРаботает только для элементов с привязкой к прямоугольнику", 
            "float", 
            "50"),
        new(SchemeScriptProp.Y1, 
            "Координата y1\nРаботает только для элементов с привязкой к прямоугольнику", 
            "float", 
            "10"),
        new(SchemeScriptProp.Y2, 
            "Координата y2\nРаботает только для элементов с привязкой к прямоугольнику", 
            "float", 
            "50"),
        new(SchemeScriptProp.IsMirrored, 
            "Является ли элемент развернутым по горизонтальной оси\nРаботает не для всех элементов", 
            "bool", 
            "true"),
        new(SchemeScriptProp.RotateAngle, 
            "Угол поворота элемента (в градусах, по часовой стрелке)\nРаботает не для всех элементов", 
            "int16", 
            "0, 90, 270"),
        new(SchemeScriptProp.ScalePower, 
            "Коэффициент масштаба элемента (от -7 до +7)\nПо формуле Модус: РЕЗУЛЬТАТ = 2^(знач/2)", 
            "int8", 
            "-1, 0, +3"),
        new(SchemeScriptProp.Color, 
            "Основной цвет элемента (в формате #FFFFFF)\nДля разных элементов может иметь разное смысловое значение", 
            "string", 
            "#FF0000"),
        new(SchemeScriptProp.BgColor, 
            "Цвет фона элемента (в формате #FFFFFF)\nРаботает не для всех элементов", 
            "string", 
            "#FF0000"),
        new(SchemeScriptProp.BorderColor, 
            "Цвет границы элемента (в формате #FFFFFF)\nРаботает не для всех элементов", 
            "string", 
            "#FF0000"),
        new(SchemeScriptProp.Text, 
            "Текст элемента\nПоддерживается только для текста, метки и цифрового прибора", 
            "string", 
            "Текст")
    };

    /// <summary>
    /// Справочник свойств элементов в нижнем регистре
    /// </summary>
    private static readonly Dictionary<string, SchemeScriptProp> LowerCaseProperties;

    /// <summary>
    /// Инициализация статических полей класса
    /// </summary>
    static SchemeScriptProperties() {
        // Static field initializers run before the static constructor body. KnownProperties is
        // therefore already filled when this loop reads it.
        LowerCaseProperties = new Dictionary<string, SchemeScriptProp>();
        // Add throws on a repeated key, so two entries whose names differ only in case would fail
        // type initialization. A null name passed to TryParseProperty throws in ToLowerInvariant
        // rather than returning false.
        foreach (var kp in KnownProperties)
            LowerCaseProperties.Add(kp.Name.ToLowerInvariant(), kp.Prop);
    }

    /// <summary>
    /// Разбирает строку с названием свойства элемента
    /// </summary>
    /// <param name="name">Название свойства</param>
    /// <param name="prop">Код свойства</param>
    public static bool TryParseProperty(string name, out SchemeScriptProp prop) => 
        LowerCaseProperties.TryGetValue(name.ToLowerInvariant(), out prop);
}
