/*
 * Code-behind for a Telerik RadSpreadsheet control that hands user actions to an
 * IExcelDashboardDocument view model and carries out view requests from it, such as theme icons,
 * visible size, printing and reading the selected cell. The spreadsheet event handlers call
 * _viewModel directly, so OnModelLoaded has to run before the user can interact with the sheet.
 * Spreadsheet error notifications are turned into view-model toasts, and the built-in message is
 * suppressed.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;

using AppBaseNs.DataPresentation;

using Belbeno.Oik.Modules.Documents.Interfaces;

using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Spreadsheet;
using Telerik.Windows.Controls.Spreadsheet.Worksheets;
using Telerik.Windows.Documents.Spreadsheet.FormatProviders;
using Telerik.Windows.Documents.Spreadsheet.FormatProviders.Pdf;
using Telerik.Windows.Documents.Spreadsheet.Model;

namespace Belbeno.Oik.Modules.Documents.Documents.ExcelDashboard
{
    public partial class ExcelDashboardDocumentView : UserControl, IExcelDashboardView
    {
        private IExcelDashboardDocument _viewModel;

        public ExcelDashboardDocumentView()
        {
            InitializeComponent();
        }

        public void OnModelLoaded(IExcelDashboardDocument viewModel)
        {
            _viewModel = viewModel;
        }

        public void SetTheme(SettingsTheme themeId)
        {
            IconSources.ChangeIconsSet(themeId.IsDarkSubset() ? IconsSet.Dark : IconsSet.Light);
        }

        public void SetVisibleSize(int columnsCount, int rowsCount)
        {
            // A zero or negative count leaves the spreadsheet's current visible size unchanged.
            if (columnsCount <= 0 || rowsCount <= 0)
                return;

            RadSpreadsheet.VisibleSize = new SizeI(columnsCount, rowsCount);
        }

        public void Print(string title)
        {
            // Only the active worksheet is printed, not the whole workbook.
            var settings = new PrintWhatSettings(ExportWhat.ActiveSheet, false);
            RadSpreadsheet.Print(settings, title);
        }

        public CellIndex GetSelectedCellIndex()
        {
            return RadSpreadsheet.ActiveWorksheetEditor.Selection.ActiveRange.ActiveCellIndex;
        }

        private void RadContextMenu_Opening(object sender, RadRoutedEventArgs e)
        {
            // Opening events raised by any sender other than a RadContextMenu are ignored.
            if (!(sender is RadContextMenu))
                return;

            // The view model decides whether the menu may appear; marking the event handled when
            // it refuses stops the menu from opening.
            if (!_viewModel.TryOpenContextMenu())
                e.Handled = true;
        }

        private void RadSpreadsheet_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A click is forwarded only when the element directly under the pointer is the
            // worksheet editor presenter itself, so clicks elsewhere in the control are not
            // reported as cell clicks.
            if (e.MouseDevice.DirectlyOver is NormalWorksheetEditorPresenter)
                _viewModel.HandleCellClick();
        }

        private void RadSpreadsheet_OnMessageShowing(object sender, MessageShowingEventArgs e)
        {
            // The notification type is matched by the suffix of its name, so any type whose name
            // ends in "Error" is caught. IsHandled suppresses the spreadsheet's own message, and
            // the text is shown as a toast instead; other notification types keep their default
            // display.
            if (e.NotificationType.ToString().EndsWith("Error"))
            {
                e.IsHandled = true;
                _viewModel.ShowToastError(e.Content);
            }
        }

        private void RadSpreadsheet_OnWorkbookContentChanged(object sender, EventArgs e)
        {
            _viewModel.HandleContentChanged();
        }
    }
}
