using System;
using System.Collections.Generic;
using System.Linq;
using AppBaseNs.DataServices;
using Belbeno.Oik.Utils;

namespace AppBaseNs.Ui.SingletonDocuments.ReferenceData.PlacardTypes;

/// <summary>
/// Вариант действия типа плаката.
/// </summary>
public sealed class PlacardActionOption
{
    /// <summary>
    /// Действие типа плаката.
    /// </summary>
    public PlacardAction Action { get; }

    /// <summary>
    /// Название действия.
    /// </summary>
    public string Title { get; }

    /// <summary>
    /// Конструктор.
    /// </summary>
    /// <param name="action">Действие типа плаката.</param>
    /// <param name="title">Название действия.</param>
    private PlacardActionOption(PlacardAction action, string title)
    {
        Action = action;
        Title = title;
    }

    /// <summary>
    /// Создает коллекцию действий типа плаката.
    /// </summary>
    /// <returns>Коллекция действий.</returns>
    public static IReadOnlyCollection<PlacardActionOption> CreateCollection()
    {
        // One option is listed per enum value, in declared order, so a new action value appears
        // without code changes here.
        return Enum.GetValues<PlacardAction>()
            .Select(action => new PlacardActionOption(action, GetTitle(action)))
            .ToList();
    }

    /// <summary>
    /// Возвращает название действия.
    /// </summary>
    /// <param name="action">Действие типа плаката.</param>
    /// <returns>Название действия.</returns>
    private static string GetTitle(PlacardAction action)
    {
        var title = action.GetDescription();

        // A value without a description gets a fixed title, so the list never shows an empty
        // entry.
        return string.IsNullOrEmpty(title)
            ? "Без действия"
            : title;
    }
}
