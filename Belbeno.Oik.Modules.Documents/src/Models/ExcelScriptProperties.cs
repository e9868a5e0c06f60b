/*
 * Lists the cell properties scripts may read or write and maps a property name, in any letter
 * case, to its ExcelScriptProp value for the engine's cell get and set. The lookup table is filled
 * once in the static constructor from KnownProperties, keyed by each entry's name lowered with
 * ToLowerInvariant.
 */
using System;
using System.Collections.Generic;

namespace Belbeno.Oik.Modules.Documents.Models;

public static class ExcelScriptProperties
{
    public static readonly ExcelScriptPropInfo[] KnownProperties =
    [
        new(ExcelScriptProp.Color, "Цвет текста ячейки (задавать в формате #FFFFFF)", "string", "#FF0000"),
        new(ExcelScriptProp.BgColor, "Цвет фона ячейки (задавать в формате #FFFFFF)", "string", "#FF0000"),
        new(ExcelScriptProp.BorderColor, "Цвет границ ячейки (задавать в формате #FFFFFF)", "string", "#FF0000"),
        new(ExcelScriptProp.Text, "Текст ячейки", "string", "Текст"),
        new(ExcelScriptProp.IsBold, "Выделять ли текст полужирным", "bool", "true"),
        new(ExcelScriptProp.IsItalic, "Выделять ли текст курсивом", "bool", "true"),
    ];

    /// <summary>
    /// Dictionary.Add throws on a repeated key, so two entries whose names differ only by case
    /// would fail type initialization.
    /// </summary>
    static readonly Dictionary<string, ExcelScriptProp> LowerCaseProperties;

    static ExcelScriptProperties()
    {
        LowerCaseProperties = new Dictionary<string, ExcelScriptProp>();
        foreach (var propInfo in KnownProperties)
            LowerCaseProperties.Add(propInfo.Name.ToLowerInvariant(), propInfo.Prop);
    }

    public static bool TryParseProperty(string name, out ExcelScriptProp prop)
    {
        // "text", "TEXT" and "Text" all resolve to the same value; a null name throws from
        // ToLowerInvariant instead of returning false.
        return LowerCaseProperties.TryGetValue(name.ToLowerInvariant(), out prop);
    }
}

public class ExcelScriptPropInfo
{
    public ExcelScriptProp Prop { get; }
    public string Name { get; }
    public string Description { get; }
    public string DataType { get; }
    public string Example { get; }

    public ExcelScriptPropInfo(ExcelScriptProp prop, string description, string dataType, string example)
    {
        Prop = prop;
        // Uses the enum member name exactly as declared, unlike function and flag names, which
        // pass through ToLowerFirstChar.
        Name = Enum.GetName(typeof(ExcelScriptProp), prop) ?? string.Empty;
        Description = description;
        DataType = dataType;
        Example = example;
    }
}
