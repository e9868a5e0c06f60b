/*
 * The data form view that sends the form's edit lifecycle to its editor. The editor registers
 * itself through OnModelLoaded. A committed edit then becomes the editor's OK, any other end
 * becomes cancel, and field auto-generation is passed on. Begin and ending events are only logged.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using AppBaseNs.Interfaces;
using Telerik.Windows.Controls.Data.DataForm;
using Serilog.Events;

namespace AppBaseNs.Ui.Editors;

public partial class EditorDataFormView : System.Windows.Controls.UserControl, IEditorDataFormView
{
    /// <summary>
    /// Set by OnModelLoaded; the event handlers below dereference it.
    /// </summary>
    private IEditorDataFormDocument _viewModel;

    public EditorDataFormView()
    {
        InitializeComponent();
    }

    public void OnModelLoaded(IEditorDataFormDocument viewModel)
    {
        _viewModel = viewModel;
    }

    private void DataForm_OnEditEnding(object sender, EditEndingEventArgs e)
    {
        
        JoLog.Write(LogEventLevel.Information, 99, 10, () => $"DataForm_OnEditEnding EditAction = {e.EditAction}");
    }

    private void DataForm_OnEditEnded(object sender, EditEndedEventArgs e)
    {
        
        // Only a Commit action confirms the dialog. Every other edit action cancels it.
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
        // Lets the editor adjust each generated field.
        _viewModel.OnAutoGeneratingField(e);
    }

    private void DataForm_OnBeginningEdit(object sender, CancelEventArgs e)
    {
        JoLog.Write(LogEventLevel.Information, 99, 10, () => "DataForm_OnBeginningEdit");
    }
}
