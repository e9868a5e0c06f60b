/*
 * Modal dialog that exports CIM data from the database into an indented XML file chosen by the
 * user. The export command asks for a file name, stores it in _filePath and runs the work inside a
 * progress dialog. A nested context opens the connection, creates the XML writer and writes
 * classes, base voltages, substations and conducting equipment in that order under one root
 * element. _filePath doubles as a busy flag: it is non-null only while an export is pending or
 * running, and it is reset when the export finishes or fails to start.
 */
using AppBaseNs.IO;
using AppBaseNs.DataServices;
using Caliburn.Micro;
using Tin.Core.Commands;
using AppBaseNs.Interfaces;
using System.Windows.Input;
using Npgsql;
using System.Data;
using System.Xml;

namespace AppBaseNs.Ui.Dialogs;

public class CimExportDialog : DialogBase
{
  /// <summary>
  /// Target file of the export in progress; null means no export is running, and ExportToFile uses
  /// this to refuse a second start.
  /// </summary>
  private string? _filePath;

  /// <summary>
  /// Creates a fresh dialog each time and shows it through the global modal service resolved from
  /// the IoC container.
  /// </summary>
  public static void ShowModal()
  {
    var model = new CimExportDialog();
    IoC.Get<IGlobalModalService>().ShowModal(model);
  }

  public ICommand ExportToFileCommand { get; }

  public CimExportDialog()
  {
    DisplayName = "Экспорт CIM";
    ExportToFileCommand = new RelayCommand(_ => ExportToFile());
  }

  /// <summary>
  /// Binds the dialog to CimExportDialogView explicitly, after the base creation logic has run.
  /// </summary>
  protected override void OnBaseCreated()
  {
    base.OnBaseCreated();
    OverrideViewType(typeof(CimExportDialogView));
  }

  private void ExportToFile()
  {
    // Ignores the command while a previous export still holds a file path, and returns quietly if
    // the user cancels the save dialog.
    if (_filePath is not null) return;
    if (!Infrastructure.TryGetSaveFileName("xml", "Xml|*.xml", "oikclient10_cim_tmp", out var fileName, "Экспортировать в файл"))
      return;
    _filePath = fileName;
    try
    {
      // DoExport runs as the progress dialog's work and DoExportDone receives its outcome; on this
      // path the busy flag is cleared inside InnerContext.DoExport.
      ProcessDialog.ShowModal($"Экспорт CIM в файл {_filePath}", AllowType.True, DoExport, DoExportDone, double.NaN, double.NaN);
    }
    catch (Exception)
    {
      // Releases the busy flag if the progress dialog could not be shown, then rethrows so the
      // caller still sees the failure.
      _filePath = null;
      throw;
    }
  }

  /// <summary>
  /// Wraps one export run in a context that owns the main database connection and is disposed when
  /// the run ends, whether it succeeds, fails or is cancelled.
  /// </summary>
  private async Task DoExport(IProcessDialogApi processDialog)
  {
    using var context = new InnerContext(this, processDialog);
    await context.DoExport();
  }

  private void DoExportDone(IProcessDialogApi processDialog, ProcessResult processResult, Exception? exception)
  {
    processDialog.AddMessageSync($"My Result: {processResult}, {exception}", 0);
  }

  /// <summary>
  /// Holds the per-run state, the main connection and the XML writer, so the section writers share
  /// them without storing them on the dialog.
  /// </summary>
  private class InnerContext : IDisposable
  {
    private readonly CimExportDialog _owner;
    private readonly IProcessDialogApi _processDialog;
    private IInfrastructure Infrastructure => _owner.Infrastructure;
    private IOikSqlConnection? _sqlConnection;
    private XmlWriter? _xmlWriter;

    public InnerContext(CimExportDialog owner, IProcessDialogApi processDialog)
    {
      _owner = owner;
      _processDialog = processDialog;
    }

    /// <summary>
    /// Opens the connection before creating the file, so a connection failure creates no file; the
    /// writer is closed in a finally block, so a partly written file is still released on error or
    /// cancellation.
    /// </summary>
    public async Task DoExport()
    {
      try
      {
        _sqlConnection = Infrastructure.CreateOikSqlConnection();
        _sqlConnection.Label = "CIM-Export";
        await _sqlConnection.OpenAsync(_processDialog.CancellationToken).ConfigureAwait(false);
        // Async must be enabled, otherwise XmlWriter throws on the WriteEndElementAsync calls used
        // throughout the export.
        var writerSettings = new XmlWriterSettings
        {
          Async = true,
          Indent = true,
          IndentChars = " "
        };
        _xmlWriter = XmlWriter.Create(_owner._filePath!, writerSettings);
        try
        {
          _xmlWriter.WriteStartElement("root");
          await DoExportClasses();
          await DoExportBaseVoltages();
          await DoExportSubstations();
          await DoExportConductingEquipments();
          await _xmlWriter.WriteEndElementAsync();
        }
        finally
        {
          _xmlWriter.Close();
        }
      }
      finally
      {
        // Clears the owner's busy flag whatever the outcome, allowing the next export.
        _owner._filePath = null;
      }
    }

    /// <summary>
    /// Writes one i element per CIM class inside classes; the wrapper opens on the first row and
    /// closes only if a row was read, so an empty table produces no element at all.
    /// </summary>
    private async Task DoExportClasses()
    {
      await using var command = _sqlConnection!.CreateCommand();
      command.CommandText = "SELECT id,name,category,modus_type,is_switch FROM oik_cim_class ORDER BY category, id";
      await using var reader = command.ExecuteReader(CommandBehavior.Default);
      using var reaper = new NpgsqlDataReaderProxy(reader);
      int rowCount = 0;
      while (await reaper.ReadAsync(_processDialog.CancellationToken))
      {
        if (++rowCount == 1)
          _xmlWriter!.WriteStartElement("classes");
        // Columns are read in SELECT order through the proxy's Next getters, so these reads must
        // match the column list exactly.
        int id = reaper.GetInt32Next();
        string name = reaper.GetStringNext()!;
        int category = reaper.GetInt32Next();
        int modusType = reaper.GetInt32Next();
        bool isSwitch = reaper.GetBooleanNext();
        _xmlWriter!.WriteStartElement("i");
        _xmlWriter!.WriteAttribute("category", category);
        _xmlWriter!.WriteAttribute("id", id);
        _xmlWriter!.WriteAttributeString("name", name);
        _xmlWriter!.WriteAttributeIfNotDefault("modusType", modusType, 0);
        _xmlWriter!.WriteAttributeIfNotDefault("isSwitch", isSwitch);
        await _xmlWriter.WriteEndElementAsync();
      }
      if (rowCount > 0)
        await _xmlWriter!.WriteEndElementAsync();
      // Checked again after the section, so a cancellation request stops the export before the
      // next section starts.
      _processDialog.ThrowIfCancellationRequested();
    }

    /// <summary>
    /// Same pattern as the classes section for basevoltages, ordered by voltage, with GUID ids.
    /// </summary>
    private async Task DoExportBaseVoltages()
    {
      await using var command = _sqlConnection!.CreateCommand();
      command.CommandText = "SELECT id, name, modus_key, voltage_in_volts FROM oik_cim_basevoltage ORDER BY voltage_in_volts";
      await using var reader = command.ExecuteReader(CommandBehavior.Default);
      using var reaper = new NpgsqlDataReaderProxy(reader);
      int rowCount = 0;
      while (await reaper.ReadAsync(_processDialog.CancellationToken))
      {
        if (++rowCount == 1)
          _xmlWriter!.WriteStartElement("basevoltages");
        var id = reaper.GetGuidNext();
        string name = reaper.GetStringNext()!;
        string modus_key = reaper.GetStringNext()!;
        int voltage_in_volts = reaper.GetInt32Next();
        _xmlWriter!.WriteStartElement("i");
        _xmlWriter!.WriteAttribute("id", id);
        _xmlWriter!.WriteAttributeString("name", name);
        _xmlWriter!.WriteAttributeIfNotDefault("modusKey", modus_key);
        _xmlWriter!.WriteAttribute("voltageInVolts", voltage_in_volts);
        await _xmlWriter.WriteEndElementAsync();
      }
      if (rowCount > 0)
        await _xmlWriter!.WriteEndElementAsync();
      _processDialog.ThrowIfCancellationRequested();
    }

    /// <summary>
    /// Same pattern for substations; schemeId is omitted when it is 0, and the number of written
    /// rows is reported to the progress dialog.
    /// </summary>
    private async Task DoExportSubstations()
    {
      await using var command = _sqlConnection!.CreateCommand();
      command.CommandText = "SELECT id, name, scheme_id FROM oik_cim_substation ORDER BY scheme_id";
      await using var reader = command.ExecuteReader(CommandBehavior.Default);
      using var reaper = new NpgsqlDataReaderProxy(reader);
      int rowCount = 0;
      while (await reaper.ReadAsync(_processDialog.CancellationToken))
      {
        if (++rowCount == 1)
          _xmlWriter!.WriteStartElement("substations");
        var id = reaper.GetGuidNext();
        string name = reaper.GetStringNext()!;
        int scheme_id = reaper.GetInt32Next();
        _xmlWriter!.WriteStartElement("i");
        _xmlWriter!.WriteAttribute("id", id);
        _xmlWriter!.WriteAttributeString("name", name);
        _xmlWriter!.WriteAttributeIfNotDefault("schemeId", scheme_id, 0);
        await _xmlWriter.WriteEndElementAsync();
      }
      if (rowCount > 0)
      {
        await _xmlWriter!.WriteEndElementAsync();
        await _processDialog.AddMessage($"[Substations] Импортировано: {rowCount}", 0);
      }
      _processDialog.ThrowIfCancellationRequested();
    }

    /// <summary>
    /// Writes equipment of category 2 for schemes 40 and 65535, grouping consecutive rows into
    /// ConductingEquipments elements and nesting each item's terminals inside its i element.
    /// </summary>
    private async Task DoExportConductingEquipments()
    {

      NpgsqlDataReaderProxy? readerProxy = null;

      #region sqlConnection2

      // A second connection is needed because the main connection keeps the equipment reader open
      // for the whole loop, and Npgsql allows only one open reader per connection; the terminals
      // query is prepared once and re-run with a new parameter value for each equipment row.
      using var sqlConnection2 = Infrastructure.CreateOikSqlConnection();
      sqlConnection2.Label = "CIM-Export-2";
      await sqlConnection2.OpenAsync(_processDialog.CancellationToken).ConfigureAwait(false);
      await using var terminalsCommand = sqlConnection2.CreateCommand();
      terminalsCommand.CommandText = "SELECT id, sequence_number, basevoltage_id, cn_id FROM oik_cim_terminal WHERE equipment_id = @equipment_id ORDER BY sequence_number";
      var terminalsPar = terminalsCommand.Parameters.Add("equipment_id", NpgsqlTypes.NpgsqlDbType.Uuid);
      terminalsCommand.Prepare();

      #endregion
      #region sqlConnection

      await using var command = _sqlConnection!.CreateCommand();
      command.CommandText = @"SELECT id, name, scheme_id, substation_id, container_id, basevoltage_id, voltage_in_volts, class_id , scheme_item_type, scheme_item_subtype, scheme_item_id , tmlink FROM oik_cim_equipment WHERE category=2 AND scheme_id IN (40, 65535) ORDER BY scheme_id, substation_id, container_id, basevoltage_id, class_id ";
      await using var reader = command.ExecuteReader(CommandBehavior.Default);
      using var reaper = new NpgsqlDataReaderProxy(reader);
      int group_rowCount = 0;
      int group_scheme_id = 0;
      Guid group_container_id = Guid.Empty;
      Guid group_basevoltage_id = Guid.Empty;
      int group_class_id = 0;
      int rowCount = 0;

      while (await reaper.ReadAsync(_processDialog.CancellationToken))
      {
        var id = reaper.GetGuidNext();
        string name = reaper.GetStringNext()!;
        int schemeId = reaper.GetInt32Next();
        var substation_id = reaper.GetNullableGuidNext();
        var container_id = reaper.GetNullableGuidNext();
        var basevoltage_id = reaper.GetNullableGuidNext();
        int voltageInVolts = reaper.GetInt32Next();
        int class_id = reaper.GetInt32Next();
        int scheme_item_type = reaper.GetInt32Next();
        int scheme_item_subtype = reaper.GetInt32Next();
        int scheme_item_id = reaper.GetInt32Next();
        string tmlink = reaper.GetStringNext()!;

        // Rows with a non-positive scheme are skipped before counting, which also keeps
        // group_scheme_id non-zero once a group exists.
        if (schemeId <= 0)
          continue;

        rowCount++;
        // A new group starts on the first counted row, while group_scheme_id is still 0, or when
        // the scheme, container, base voltage or class changes; the open group element is closed
        // first. Example: three rows with classes 5, 5, 7 under the same scheme, container and
        // voltage give two elements holding two items and one item.
        if (group_scheme_id == 0 || schemeId != group_scheme_id || container_id != group_container_id || basevoltage_id != group_basevoltage_id || class_id != group_class_id)
        {
          if (group_rowCount > 0)
            await _xmlWriter!.WriteEndElementAsync();
          group_rowCount = 0;
          group_scheme_id = schemeId;
          group_container_id = container_id ?? Guid.Empty;
          group_basevoltage_id = basevoltage_id ?? Guid.Empty;
          group_class_id = class_id;
        }
        // Group attributes, substation_id included, are taken from the group's first row only.
        if (++group_rowCount == 1)
        {
          _xmlWriter!.WriteStartElement("ConductingEquipments");
          _xmlWriter.WriteAttribute("schemeId", schemeId);
          _xmlWriter.WriteAttribute("voltageInVolts", voltageInVolts);
          _xmlWriter.WriteAttribute("class_id", class_id);
          _xmlWriter.WriteAttribute("substation_id", substation_id);
          _xmlWriter.WriteAttribute("container_id", container_id);
          _xmlWriter.WriteAttribute("basevoltage_id", basevoltage_id);
        }
        _xmlWriter!.WriteStartElement("i");
        _xmlWriter.WriteAttribute("id", id);
        _xmlWriter.WriteAttributeString("name", name);
        _xmlWriter.WriteAttributeIfNotDefault("scheme_item_type", scheme_item_type, 0);
        _xmlWriter.WriteAttributeIfNotDefault("scheme_item_subtype", scheme_item_subtype, 0);
        _xmlWriter.WriteAttributeIfNotDefault("scheme_item_id", scheme_item_id, 0);
        _xmlWriter.WriteAttributeIfNotDefault("tmlink", tmlink);


        #region terminalsCommand

        // terminalsReader is disposed at the end of each loop pass, before the command runs again
        // for the next equipment id; the single proxy is pointed at each new reader instead of
        // being recreated.
        terminalsPar.Value = id;
        await using var terminalsReader = terminalsCommand.ExecuteReader(CommandBehavior.Default);
        if (readerProxy is null)
          readerProxy = new NpgsqlDataReaderProxy(terminalsReader);
        else
          readerProxy.ChangeReader(terminalsReader);
        {
          int terminalCount = 0;
          while (await readerProxy.ReadAsync(_processDialog.CancellationToken))
          {
            var terminal_id = readerProxy.GetGuidNext();
            int terminal_sequence_number = readerProxy.GetInt32Next();
            var basevoltage2_id = readerProxy.GetNullableGuidNext();
            var cn_id = readerProxy.GetNullableGuidNext();
            if (++terminalCount == 1)
              _xmlWriter!.WriteStartElement("Terminals");
            _xmlWriter!.WriteStartElement("t");
            _xmlWriter.WriteAttribute("id", terminal_id);
            _xmlWriter.WriteAttribute("sequence_number", terminal_sequence_number);
            // A terminal's base voltage is written only when it differs from its equipment's, so
            // readers of the file fall back to the equipment value.
            if (basevoltage_id != basevoltage2_id)
              _xmlWriter.WriteAttribute("basevoltage_id", basevoltage2_id);
            _xmlWriter.WriteAttribute("cn_id", cn_id);
            await _xmlWriter.WriteEndElementAsync();
          }
          if (terminalCount > 0)
            await _xmlWriter!.WriteEndElementAsync();
        }

        #endregion

        // Closes the equipment's i element, which stays open until here so that its Terminals
        // child is written inside it.
        await _xmlWriter.WriteEndElementAsync();
      }
      // Closes the last group, which no later key change would close.
      if (group_rowCount > 0)
        await _xmlWriter!.WriteEndElementAsync();
      if (rowCount > 0)
        await _processDialog.AddMessage($"[ConductingEquipments] Импортировано: {rowCount}", 0);
      _processDialog.ThrowIfCancellationRequested();
      #endregion
    }

    #region Dispose pattern

    public bool IsDisposed { get; private set; }

    public void Dispose()
    {
      Dispose(true);
    }

    ~InnerContext()
    {
      Dispose(false);
    }

    /// <summary>
    /// Finalizer calls (disposing false) do nothing; an explicit Dispose releases the connection
    /// once, suppresses finalization and marks the context disposed, so repeated calls are no-ops.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (!disposing)
        return;
      if (IsDisposed)
        return;
      ReleaseManagedResources();
      GC.SuppressFinalize(this);
      IsDisposed = true;
    }

    /// <summary>
    /// Only the main connection is released here; the XML writer is closed by DoExport and the
    /// second connection by its own using declaration.
    /// </summary>
    protected virtual void ReleaseManagedResources()
    {
      _sqlConnection?.Dispose();
    }

    #endregion
  }
}
