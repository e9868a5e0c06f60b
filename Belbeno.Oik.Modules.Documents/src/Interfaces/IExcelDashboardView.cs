/*
 * Declares the view side of the spreadsheet dashboard. It receives its view model, a theme, a
 * visible area size and a print title, and it reports the selected cell as a CellIndex.
 */
using AppBaseNs.Interfaces;
using System.Runtime.CompilerServices;
using Tin.Core;
using AppBaseNs.DataPresentation;
using Telerik.Windows.Controls;
using Telerik.Windows.Documents.Spreadsheet.Model;

namespace Belbeno.Oik.Modules.Documents.Interfaces {
    /* Начало DynVM-модели интерфейса "IExcelDashboardView" */
    public interface IExcelDashboardView {
    	/* Свойства и методы  */
       void OnModelLoaded(IExcelDashboardDocument viewModel);
       void SetTheme(SettingsTheme themeId);
       /// <summary>
       /// The column count comes before the row count.
       /// </summary>
       void SetVisibleSize(int columnsCount, int rowsCount);
       CellIndex GetSelectedCellIndex();
       void Print(string title);

    }
    /* Конец модели интерфейса "IExcelDashboardView" */
}
