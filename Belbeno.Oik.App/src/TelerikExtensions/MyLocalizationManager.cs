/*
 * Supplies Russian interface texts for Telerik controls by overriding the string lookup of
 * Telerik's LocalizationManager. A listed key returns fixed text, and any other key falls through
 * to the base manager.
 */
using Telerik.Windows.Controls;

namespace AppNs.TelerikExtensions
{
    public class MyLocalizationManager : LocalizationManager
    {
        public override string GetStringOverride(string key)
        {
            // Keys are matched by exact, case-sensitive string comparison. A null key matches no
            // case and also reaches the base call.
            switch (key)
            {
                // Color selector captions: theme colors, automatic color, recently used colors and
                // standard colors.
                case "ColorSelectorMainPaletteHeaderText":
                    return "Цвета темы";
                case "ColorSelectorAutomaticColorText":
                    return "Авто";
                case "ColorSelectorRecentColorsHeaderText":
                    return "Недавно используемые цвета";
                case "ColorSelectorStandardPaletteHeaderText":
                    return "Стандартные цвета";
                // Shared captions for closing, date entry, errors and today's date.
                case "Close":
                    return "Закрыть";
                case "EnterDate":
                    return "Укажите дату";
                case "Error":
                    return "Ошибка";
                case "Today":
                    return "Сегодня";
                // Grid view texts start here; the new-row prompt asks the user to click to add a
                // row.
                case "GridViewAlwaysVisibleNewRow":
                    return "Нажмите для добавления новой строки";
                case "GridViewClearFilter":
                    return "Очистить фильтр";
                case "GridViewFilter":
                    return "Применить фильтр";
                case "GridViewFilterAnd":
                    return "И";
                // Names of the filter comparison operators, from contains through not empty.
                case "GridViewFilterContains":
                    return "Содержит";
                case "GridViewFilterDoesNotContain":
                    return "Не содержит";
                case "GridViewFilterEndsWith":
                    return "Заканчивается на";
                case "GridViewFilterIsContainedIn":
                    return "Содержится в";
                case "GridViewFilterIsEqualTo":
                    return "Равно";
                case "GridViewFilterIsGreaterThan":
                    return "Больше чем";
                case "GridViewFilterIsGreaterThanOrEqualTo":
                    return "Больше чем или равно";
                case "GridViewFilterIsNotContainedIn":
                    return "Не содержится в";
                case "GridViewFilterIsLessThan":
                    return "Меньше чем";
                case "GridViewFilterIsLessThanOrEqualTo":
                    return "Меньше чем или равно";
                case "GridViewFilterIsNotEqualTo":
                    return "Не равно";
                case "GridViewFilterMatchCase":
                    return "С учетом регистра";
                case "GridViewFilterOr":
                    return "ИЛИ";
                case "GridViewFilterSelectAll":
                    return "Выбрать все";
                case "GridViewFilterShowRowsWithValueThat":
                    return "Показать строки со значением";
                case "GridViewFilterStartsWith":
                    return "Начинается с";
                case "GridViewFilterIsNull":
                    return "Нулевой";
                case "GridViewFilterIsNotNull":
                    return "Не нулевой";
                case "GridViewFilterIsEmpty":
                    return "Пустой";
                case "GridViewFilterIsNotEmpty":
                    return "Не пустой";
                // Placeholders for null and empty-string cells among the distinct filter values;
                // the square brackets are part of the shown text.
                case "GridViewFilterDistinctValueNull":
                    return "[нет]";
                case "GridViewFilterDistinctValueStringEmpty":
                    return "[пусто]";
                // The group panel prompts the user to drag a column header there, and has headings
                // for before and after grouping.
                case "GridViewGroupPanelText":
                    return "Перетащите заголовок столбца, чтобы сгруппировать по столбцу";
                case "GridViewGroupPanelTopText":
                    return "Заголовок группы";
                case "GridViewGroupPanelTopTextGrouped":
                    return "Сгруппировано по:";
                case "GridViewSearchPanelTopText":
                    return "Полнотекстовый поиск";
                // Tooltip of the grid's column selection button.
                case "GridViewColumnsSelectionButtonTooltip":
                    return "Выберите столбцы";
                // Find and replace texts for the syntax editor. The F3 and Shift + F3 hints exist
                // only inside these captions, so changing them here binds no keys.
                case "SyntaxEditor_Find":
                    return "Найти...";
                case "SyntaxEditor_FindAll":
                    return "Найти все";
                case "SyntaxEditor_FindNext":
                    return "Найти следующее вхождение (F3)";
                case "SyntaxEditor_FindPrevious":
                    return "Найти предыдущее вхождение (Shift + F3)";
                case "SyntaxEditor_Replace":
                    return "Заменить";
                case "SyntaxEditor_ReplaceAll":
                    return "Заменить все";
                case "SyntaxEditor_ReplaceWith":
                    return "Заменить...";
            }
            // Any key not listed above keeps whatever text the base manager supplies.
            return base.GetStringOverride(key);
        }
    }
}
