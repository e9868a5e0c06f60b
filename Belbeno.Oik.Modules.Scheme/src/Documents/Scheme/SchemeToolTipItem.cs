using System.Windows;
using System.Windows.Controls;
using Belbeno.Oik.Tm.Interfaces;
using AppBaseNs.DataPresentation;

namespace Belbeno.Oik.Modules.Scheme.Documents.Scheme;

/// <summary>
/// Пункт подсказки к схеме
/// </summary>
public class SchemeToolTipItem
{
}

/// <summary>
/// Тег о абонентском пункте
/// </summary>
public class SchemeToolTipItemTob : SchemeToolTipItem
{
    /// <summary>
    /// Название
    /// </summary>
    public string? Name { get; set; }
}

/// <summary>
/// Тег из БДРВ
/// </summary>
public class SchemeToolTipItemTmTag : SchemeToolTipItem
{
    /// <summary>
    /// Тег
    /// </summary>
    public TmTag? TmTag { get; set; }
}

/// <summary>
/// Техпараметр
/// </summary>
public class SchemeToolTipItemTechParam : SchemeToolTipItem
{
    /// <summary>
    /// Название
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// Значение
    /// </summary>
    public string? Value { get; set; }
}

/// <summary>
/// Привязка к схеме для перехода на документ
/// </summary>
public class SchemeToolTipItemDocumentForClick : SchemeToolTipItem
{
    /// <summary>
    /// Название
    /// </summary>
    public string? Name { get; set; }
}

/// <summary>
/// Привязка к схеме для перехода на процесс обеспечения выполнения функций АСУД
/// </summary>
public class SchemeToolTipItemProcessForClick : SchemeToolTipItem
{
    /// <summary>
    /// Название
    /// </summary>
    public string? Name { get; set; }
}

/// <summary>
/// Привязка к схеме для запуска скрипта
/// </summary>
public class SchemeToolTipItemScriptForClick : SchemeToolTipItem
{
    /// <summary>
    /// Название
    /// </summary>
    public string? Name { get; set; }
}

/// <summary>
/// Привязка к схеме для перехода по гиперссылке
/// </summary>
public class SchemeToolTipItemHyperlink : SchemeToolTipItem
{
    /// <summary>
    /// Название
    /// </summary>
    public string? Name { get; set; }
}

/// <summary>
/// Плакат
/// </summary>
public class SchemeToolTipItemPlacard : SchemeToolTipItem
{
    /// <summary>
    /// Плакат
    /// </summary>
    public Placard? Placard { get; set; }
}

/// <summary>
/// Разделитель
/// </summary>
public class SchemeToolTipItemSeparator : SchemeToolTipItem
{
}

/// <summary>
/// Селектор шаблонов
/// </summary>
public class SchemeToolTipItemTemplateSelector : DataTemplateSelector
{
    #region public and private fields, properties, indexer

    /// <summary>
    /// Шаблон для элементов Tob
    /// </summary>
    public DataTemplate? TobTemplate { get; set; }

    /// <summary>
    /// Шаблон для тегов БДРВ
    /// </summary>
    public DataTemplate? TmTagTemplate { get; set; }

    /// <summary>
    /// Шаблон для техпараметров
    /// </summary>
    public DataTemplate? TechParamTemplate { get; set; }

    /// <summary>
    /// Шаблон для перехода на документ
    /// </summary>
    public DataTemplate? DocumentForClickTemplate { get; set; }

    /// <summary>
    /// Шаблон для запуска процесса
    /// </summary>
    public DataTemplate? ProcessForClickTemplate { get; set; }

    /// <summary>
    /// Шаблон для запуска скрипта
    /// </summary>
    public DataTemplate? ScriptForClickTemplate { get; set; }

    /// <summary>
    /// Шаблон для перехода по гиперссылке
    /// </summary>
    public DataTemplate? HyperlinkTemplate { get; set; }

    /// <summary>
    /// Шаблон для плакатов
    /// </summary>
    public DataTemplate? PlacardTemplate { get; set; }

    /// <summary>
    /// Шаблон для разделителя
    /// </summary>
    public DataTemplate? SeparatorTemplate { get; set; }

    #endregion

    #region public and internal functions

    /// <inheritdoc />
    public override DataTemplate? SelectTemplate(object item, DependencyObject container)
    {
        // Matching is by runtime type; an unknown item, or a template left unset, yields null and
        // WPF falls back to default rendering.
        return item switch
        {
            SchemeToolTipItemTob => TobTemplate,
            SchemeToolTipItemTmTag => TmTagTemplate,
            SchemeToolTipItemTechParam => TechParamTemplate,
            SchemeToolTipItemDocumentForClick => DocumentForClickTemplate,
            SchemeToolTipItemProcessForClick => ProcessForClickTemplate,
            SchemeToolTipItemScriptForClick => ScriptForClickTemplate,
            SchemeToolTipItemHyperlink => HyperlinkTemplate,
            SchemeToolTipItemPlacard => PlacardTemplate,
            SchemeToolTipItemSeparator => SeparatorTemplate, 
            _ => null
        };
    }

    #endregion
}
