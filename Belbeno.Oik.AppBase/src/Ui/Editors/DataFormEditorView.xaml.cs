/*
 * Code-behind that links the data form's edit events to the editor document it receives in
 * OnModelLoaded. A committed edit calls DoOk, any other ending calls DoCancel, and field
 * auto-generation is forwarded so the document can adjust fields.
 */
using System.ComponentModel;
using System.Windows.Controls;
using AppBaseNs.Interfaces;
using Caliburn.Micro;
using Serilog.Events;
using Telerik.Windows.Controls.Data.DataForm;

namespace AppBaseNs.Ui.Editors;

public partial class DataFormEditorView : UserControl, IDataFormEditorView
{
    private IDataFormEditorDocument _viewModel;

    public DataFormEditorView()
    {
        InitializeComponent();
    }

    public void OnModelLoaded(IDataFormEditorDocument viewModel)
    {
        _viewModel = viewModel;
    }

    private void DataForm_OnEditEnding(object sender, EditEndingEventArgs e)
    {
        JoLog.Write(LogEventLevel.Information, 99, 10, () => $"DataForm_OnEditEnding EditAction = {e.EditAction}");
    }

    private void DataForm_OnEditEnded(object sender, EditEndedEventArgs e)
    {
        // Any edit action other than Commit, cancel included, ends in DoCancel, and this needs
        // OnModelLoaded to have set the view model first.
        if (e.EditAction == EditAction.Commit)
        {
            _viewModel.DoOk();
        }
        else
        {
            _viewModel.DoCancel();
        }
    }

    private void DataForm_OnAutoGeneratingField(object sender, AutoGeneratingFieldEventArgs e)
    {
        _viewModel?.OnAutoGeneratingField(e);
    }

    private void DataForm_OnBeginningEdit(object sender, CancelEventArgs e)
    {
        JoLog.Write(LogEventLevel.Information, 99, 10, () => $"DataForm_OnBeginningEdit");
    }
}
