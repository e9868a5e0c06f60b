/*
 * Implements the Telerik WPF report viewer's text resource interface with fixed Russian captions,
 * tooltips, messages and accessibility labels. Each property returns a constant, so the class
 * holds no state and every instance gives the same texts. Several values carry composite-format
 * placeholders such as {0} and {1}, which the viewer fills in. Three tooltips hold two texts
 * separated by a vertical bar.
 */
using Microsoft.Win32.SafeHandles;
using Telerik.Reporting.Processing.Data;
using Telerik.ReportViewer.Wpf;

namespace AppNs.TelerikExtensions
{
    public class MyTextResources : ITextResources
    {
        public string AllFiles
        {
            get { return "Все файлы"; }
        }

        public string BackToolTip
        {
            get { return "Назад"; }
        }

        public string CancelButtonText
        {
            get { return "Отмена"; }
        }

        public string CurrentPageToolTip
        {
            get { return "Текущая страница"; }
        }

        public string DocumentMapToolTip
        {
            // Two variants split by a vertical bar: the first closes the document map and the
            // second opens it. The same hide-first, show-second order is used for parameters and
            // print preview.
            get { return "Закрыть схему документа|Открыть  документа"; }
        }

        public string ExportError
        {
            get { return "Ошибка экспорта"; }
        }

        public string ExportingMessage
        {
            // {0} is left for a value inserted at run time; keep it when editing the text, or that
            // value will not appear.
            get { return "Экспорт в {0}…"; }
        }

        public string ExportToolTip
        {
            get { return "Экспорт"; }
        }

        public string FirstPageToolTip
        {
            get { return "Первая страница"; }
        }

        public string ForwardToolTip
        {
            get { return "Вперёд"; }
        }

        public string LabelOf
        {
            // The word for "of", as in page 3 of 10.
            get { return "из"; }
        }

        public string LastPageToolTip
        {
            get { return "Последняя страница"; }
        }

        public string LoadingPageMessage
        {
            // Progress messages end with a single ellipsis character rather than three dots.
            get { return "Загрузка страницы…"; }
        }

        public string NextPageToolTip
        {
            get { return "Следующая страница"; }
        }

        public string NoPageToDisplay
        {
            // Same text as ReportParametersNullText, meaning no data.
            get { return "Нет данных"; }
        }

        public string NoReportError
        {
            get { return "Нет отчёта"; }
        }

        public string PageNumberGreaterThanRangeError
        {
            // Messages for a page number above the page count or below the first page, which is
            // numbered 1.
            get { return "Номер страницы больше, чем количество страниц"; }
        }

        public string PageNumberLessThanRangeError
        {
            get { return "Номер страницы должен начинаться с 1"; }
        }

        public string PageSetupToolTip
        {
            get { return "Настройки страницы"; }
        }

        public string ParametersToolTip
        {
            // Hide text first and show text second, separated by a vertical bar as in
            // DocumentMapToolTip.
            get { return "Скрыть параметры|Показать параметры"; }
        }

        public string PreviewButtonText
        {
            get { return "Предварительный просмотр"; }
        }

        public string PreviousPageToolTip
        {
            get { return "Предыдущая страница"; }
        }

        public string PrintPreviewToolTip
        {
            get { return "Закрыть предварительный просмотр|Предварительный просмотр"; }
        }

        public string PrintToolTip
        {
            get { return "Печать"; }
        }

        public string ProcessingReportMessage
        {
            // Shown while the report is being built.
            get { return "Построение отчета…"; }
        }

        public string RefreshToolTip
        {
            get { return "Обновить"; }
        }

        public string StopToolTip
        {
            get { return "Остановить"; }
        }

        public string ReportParametersAreaValidationError
        {
            // Validation texts: a short one for the parameters area and a longer one saying that
            // one or more parameters are missing or invalid.
            get { return "Отсутствует или неверное значение параметра"; }
        }

        public string ReportParametersNullText
        {
            get { return "Нет данных"; }
        }

        public string ReportParametersSelectAllText
        {
            get { return "Выделить всё"; }
        }

        public string ReportParametersValidationError
        {
            get { return "Один или несколько параметров не установлены или имеют недопустимые значения"; }
        }

        public string InvalidValueForParameter
        {
            // The quoted {0} stands for the parameter whose value was rejected.
            get { return "Неверное значение параметра '{0}'"; }
        }

        public string TotalPagesToolTip
        {
            get { return "Всего страниц"; }
        }

        public string UpdatingParametersMessage
        {
            get { return "Обновление параметров…  "; }
        }

        public string ZoomToolTip
        {
            get { return "Масштаб"; }
        }

        public string ZoomToPageWidth
        {
            // Zoom presets for fitting the page width and showing the whole page.
            get { return "По ширине страницы"; }
        }

        public string ZoomToWholePage
        {
            get { return "Страница целиком"; }
        }

        public string SessionExpired
        {
            get { return "Сессия истекла"; }
        }

        #region Accessibility Strings

        /// <summary>
        /// Labels for the viewer's accessibility tree follow: areas, parameter kinds, page
        /// controls, toolbar and states.
        /// </summary>
        public string AccessibilityReportContentsArea
        {
            get { return "Область содержимого отчета"; }
        }

        public string AccessibilityDocumentMapArea
        {
            get { return "Область схемы документа"; }
        }

        public string AccessibilityParametersArea
        {
            // {0} is filled with the number of parameters, so 3 gives "Область параметров.
            // Содержит 3 параметров".
            get { return "Область параметров. Содержит {0} параметров"; }
        }

        public string AccessibilityParameter
        {
            get { return "Параметр"; }
        }

        public string AccessibilityParameterText
        {
            // Parameter type names: text, boolean, date-time, numeric, and the two multi-value
            // kinds.
            get { return "Текст"; }
        }

        public string AccessibilityParameterBoolean
        {
            get { return "Логический"; }
        }

        public string AccessibilityParameterDateTime
        {
            get { return "Дата-время"; }
        }

        public string AccessibilityParameterNumerical
        {
            get { return "Числовой"; }
        }

        public string AccessibilityParameterMultiSelect
        {
            get { return "Множественный выбор"; }
        }

        public string AccessibilityParameterMultiValue
        {
            get { return "Многозначный"; }
        }

        public string AccessibilityParameterErrorMessage
        {
            get { return "Сообщение об ошибке"; }
        }

        public string AccessibilityPageNumberEditor
        {
            get { return "Изменить номер страницы"; }
        }

        public string AccessibilityPageNumberSelector
        {
            // Takes two values: with {0}=2 and {1}=5 the text ends "Отображение страницы 2 из 5",
            // that is, page 2 of 5.
            get { return "Выбор номера страницы. Отображение страницы {0} из {1}"; }
        }

        public string AccessibilityReportViewerToolbar
        {
            get { return "Панель инструментов"; }
        }

        public string AccessibilityStatus
        {
            get { return "Статус"; }
        }

        public string AccessibilityStatusEnabled
        {
            get { return "Включен"; }
        }

        public string AccessibilityStatusDisabled
        {
            get { return "Отключен"; }
        }

        public string AccessibilityToolbarButtonToggleParameters
        {
            get { return "Отображение области параметров"; }
        }

        public string AccessibilityToolbarButtonToggleDocumentMap
        {
            get { return "Отображение схемы документа"; }
        }

        public string AccessibilityStateChecked
        {
            // The checked and unchecked states read as select and clear selection.
            get { return "Выбрать"; }
        }

        public string AccessibilityStateUnchecked
        {
            get { return "Снять выбор"; }
        }

        public string SearchCaptionLabel
        {
            // Texts for searching within report content start here.
            get { return "Поиск"; }
        }

        public string SearchToolTip
        {
            get { return "Поиск по содержанию отчета"; }
        }

        public string SearchStopToolTip
        {
            get { return "Остановить поиск"; }
        }

        public string SearchMatchCaseToolTip
        {
            // Options of the search: match case, whole word and regular expressions.
            get { return "Учитывать регистр"; }
        }

        public string SearchMatchWholeWordToolTip
        {
            get { return "Слово целиком"; }
        }

        public string SearchUseRegexToolTip
        {
            get { return "Использовать регулярные выражения"; }
        }

        public string SearchNoMetadata
        {
            get { return "Не включать метаданные в поиск"; }
        }

        public string SearchNoResults
        {
            get { return "Нет результата"; }
        }

        public string SearchResultsFormatString
        {
            // With {0}=3 and {1}=10 the result reads "Результат 3 из 10", that is, match 3 of 10.
            get { return "Результат {0} из {1}"; }
        }
        #endregion
    }
}
