/*
 * Gives a diagnostic panel for running SQL typed or selected in an editor against PostgreSQL
 * through Npgsql, over a fresh connection, a pooled one or one kept in a field and reused. Each
 * run goes through GetSqlConnection, which sets up and opens the wrapper and can record the server
 * process id in the view model. ExecSql_ResultTable disables the exec buttons while it picks a
 * synchronous reader, asynchronous reader or data adapter path. The reader paths build a DataTable
 * from the column schema, and UpdateSqlResult shows it in the grid. A CancellationTokenSource,
 * replaced before each asynchronous run, lets Cancel stop reading, while CancelPid and KillPid act
 * on the recorded server process from a second connection.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using Belbeno.Oik.Tm.Utils;
using Belbeno.Oik.Utils;

using Caliburn.Micro;

using Npgsql;
using Belbeno.Oik.Tm;
using AppBaseNs.InfrastructureNs;
using AppBaseNs.Interfaces;
using NpgsqlTypes;
using Serilog.Events;
using Tin.Core;


namespace AppBaseNs.Ui.Documents.AppMonitor;

internal partial class AppMonitorDocumentView : UserControl {

    #region =====================================  вложенные объекты и прочее  =======================================

    /// <summary>
    /// Gates the exec buttons during a run: the setter acts only when the value changes and enables
    /// the buttons exactly when the flag is false. If UnlockButtons re-enables them mid-run and
    /// another run starts, the flag is already true, so the setter returns early and the buttons
    /// stay enabled.
    /// </summary>
    private bool InResultWaiting {
        get => _inResultWaiting;
        set {
            if (_inResultWaiting == value) return;
            _inResultWaiting = value;
            UpdateExecButtons(!value);
        }
    }

    private void UpdateExecButtons(bool isEnabled) {
        ExecButton1.IsEnabled = ExecButton2.IsEnabled = ExecButton3.IsEnabled = isEnabled;
    }
    #endregion

    #region --------------------------  поля  --------------------------
    /// <summary>
    /// Obtained from the IoC container in the constructor and cast to the concrete Infrastructure
    /// type, because ReOpenSqlRedirector and ConnectionIdentityPrefix are used through it.
    /// </summary>
    private readonly Infrastructure _infr;

    private AppMonitorDocumentViewModel _viewModel;

    private bool _inResultWaiting;

    /// <summary>
    /// Holds the reused connection from GetSqlConnectionSingleton; it is null until first use and
    /// after CloseSqlConnectionSingleton.
    /// </summary>
    private IOikSqlConnection _sqlConnection;

    private bool _isDevServerDirect;

    /// <summary>
    /// Selects a point where the reader code reopens the SQL redirector or cancels the operation: 1
    /// and 2 in both reader paths, 11 and 13 only in the async path; 0 triggers none of them.
    /// </summary>
    private int _testFaultPoint;

    /// <summary>
    /// Picks the result path in ExecSql_ResultTable: 1 is the synchronous reader, 2 the async
    /// reader, and any other value the data adapter.
    /// </summary>
    private int _execImplementation = 2;

    /// <summary>
    /// Chooses the Cancel overload in CancelAsyncOperation; values outside 1 to 3 make cancelling
    /// do nothing.
    /// </summary>
    private int _cancelKind = 1;

    /// <summary>
    /// Replaced by PrepareAsyncOperation at the start of every async reader run, so Cancel always
    /// targets the latest run.
    /// </summary>
    private CancellationTokenSource _stopCts;
    private CancellationTokenRegistration _ctRegistration;

    /// <summary>
    /// The table last shown in the grid; UpdateSqlResult compares the next table's columns against
    /// it.
    /// </summary>
    private DataTable _resultTable;
    #endregion


    #region --------------------------  ctor  --------------------------
    public AppMonitorDocumentView() {
        InitializeComponent();

        _infr = (Infrastructure)IoC.Get<IInfrastructure>();
    }
    #endregion


    #region ============================  методы для модели родительского окна  ===============================

    internal void OnModelLoaded(AppMonitorDocumentViewModel viewModel) {


        _viewModel = viewModel;

        Examples1ToCommandText();

    }

    public void OnRefresh() {
    }

    /// <summary>
    /// Disposes the reused connection; pooled and per-click connections are disposed by their own
    /// using scopes.
    /// </summary>
    public void OnDispose() {
        CloseSqlConnectionSingleton();

    }


    #endregion

    #region --------------------  работа с подключением к БД  ---------------------
    private void CloseSqlConnectionSingleton() {
        _sqlConnection?.Dispose();
        _sqlConnection = null;
    }


    /// <summary>
    /// Every property is set before Open so it applies to the session being opened.
    /// PostgresException is rethrown as a plain Exception that carries only its message.
    /// </summary>
    private IOikSqlConnection GetSqlConnection(bool usePool, bool queryPid, string? directConnectionString = null) {

        try {

            var sqlConnection = new OikSqlConnection(_infr, usePool) {
                IsPrintNotice = true,
                IsPrintNotification = true,
                Label = "iQuery", IsDebugMode = true,
                OikDebugLevel = _viewModel.OikDebugLevel,
                VerbosityGroup = _viewModel.SqlMessagesVerbosityGroup,
                ClientMinMessagesDebugLevel = _viewModel.ClientMinMessagesDebugLevel
            };

            // The direct connection string must be set before Open to take effect; its host is the
            // OIK_DEV_SERVER_HOST setting (this machine by default).
            if (_isDevServerDirect)
                sqlConnection.DirectConnectionString =
        $"""
        Host={Environment.GetEnvironmentVariable("OIK_DEV_SERVER_HOST") ?? "127.0.0.1"};
                  Port=5432;
                  Database=oikdb;
                  Username=postgres;
                  Password=YOUR_PASSWORD; 
                  Pooling=false
        """;

            // The direct connection string above is assigned before this call for the same reason.
            sqlConnection.Open();

            // для диагностики
            if (_viewModel.MagicNumber == 100) {
                sqlConnection.VerbosityGroup = 1;
                sqlConnection.OikDebugLevel = 500;
                sqlConnection.ClientMinMessagesDebugLevel = 3;

                using var cmd = new NpgsqlCommand("set oik.debug_level = 500; set client_min_messages = DEBUG3; set log_min_messages = DEBUG2; set log_statement = 'mod'", sqlConnection.DbConnection);

                cmd.ExecuteNonQuery();
            }

            // The process id is stored in the view model so that CancelPid and KillPid know which
            // backend to act on; a null result is stored as 0, which those handlers treat as none.
            if (queryPid) {
                using var cmd = new NpgsqlCommand("select pg_backend_pid()", sqlConnection.DbConnection);
                var scalar = (int?)cmd.ExecuteScalar() ?? 0;

                _viewModel.CurrentPid = scalar;
            }

            return sqlConnection;

        } catch (PostgresException ex) {
            throw new Exception(ex.Message);
        }
        
    }

    /// <summary>
    /// Returns the kept connection, creating a non-pooled one that also records its pid if none
    /// exists. With doCheck, a cheap round trip tests the connection first; if it throws, the error
    /// goes to the console and the connection is disposed and replaced.
    /// </summary>
    private IOikSqlConnection GetSqlConnectionSingleton(bool doCheck) {

        if (_sqlConnection != null) {

            if (doCheck) {
                try {

                    using var cmd = new NpgsqlCommand("select pg_backend_pid()", _sqlConnection.DbConnection);
                    var scalar = (int?)cmd.ExecuteScalar() ?? 0;

                    return _sqlConnection;

                } catch (Exception ex) {
                    Console.WriteLine(ex);
                }

                CloseSqlConnectionSingleton();
            } else {
                return _sqlConnection;
            }

        }

        _sqlConnection = GetSqlConnection(false, true);
        return _sqlConnection;

    }


    /// <summary>
    /// Clears every Npgsql connection pool in the process, not just this view's connections.
    /// </summary>
    private void ClearPool_Click(object sender, RoutedEventArgs e) {

        NpgsqlConnection.ClearAllPools();

    }

    #endregion

    #region  --------------------------  НОВОЕ ПОДКЛЮЧЕНИЕ  -------------------------------
    /// <summary>
    /// A selection takes priority, so one statement can be run out of a script; with no selection
    /// the editor's current text is used.
    /// </summary>
    private string GetCommandText() {
        var commandText = this.SqlTextBox.SelectedText;
        if (string.IsNullOrEmpty(commandText)) commandText = this.SqlTextBox.CurrentText;
        return commandText;
    }

    /// <summary>
    /// The using scope spans the await, so the connection is disposed only after the result is
    /// shown.
    /// </summary>
    private async void ExecSql_ResultTable_NewConnection_Click(object sender, RoutedEventArgs e) {

        using var sqlConnection = GetSqlConnection(false, true);

        await ExecSql_ResultTable(sqlConnection, GetCommandText());
    }

    /// <summary>
    /// Runs the synchronous reader directly on the UI thread and skips ExecSql_ResultTable, so the
    /// buttons are not disabled and the window blocks until the read ends.
    /// </summary>
    private void ExecSql_ResultTable_NewConnection_Sync_Click(object sender, RoutedEventArgs e) {

        using var sqlConnection = GetSqlConnection(false, true);

        ExecSql_ResultTable_UseReader_Sync(sqlConnection, GetCommandText());
    }

    private void ExecSql_NoResultTable_NewConnection_Click(object sender, RoutedEventArgs e) {
        using var sqlConnection = GetSqlConnection(false, false);
        ExecSql_NoResultTable(sqlConnection, GetCommandText());
    }

    #endregion

    #region --------------------------  ПУЛИНГ  -------------------------------
    private async void ExecSql_ResultTable_Pool_Click(object sender, RoutedEventArgs e) {

        using var sqlConnection = GetSqlConnection(true, true);

        await ExecSql_ResultTable(sqlConnection, GetCommandText());

    }

    #endregion

    #region -------------------------  ОДИН И ТОТ ЖЕ  -------------------------------
    private async void ExecSql_ResultTable_Singleton_Click(object sender, RoutedEventArgs e) {

        await ExecSql_ResultTable(GetSqlConnectionSingleton(true), GetCommandText());
    }
    private void ExecSql_NoResultTable_Singleton_Click(object sender, RoutedEventArgs e) {
        ExecSql_NoResultTable(GetSqlConnectionSingleton(true), GetCommandText());
    }

    private void CloseSingletonConnection_Click(object sender, RoutedEventArgs e) {
        CloseSqlConnectionSingleton();
    }
    #endregion

    #region --------------------------  ПРИМЕРЫ  --------------------------------
    private void Examples1_Click(object sender, RoutedEventArgs e) {
        Examples1ToCommandText();
    }

    private void Examples2_Click(object sender, RoutedEventArgs e) {

        Examples2ToCommandText();

    }
    #endregion

    #region --------------------------  РАЗНОЕ  --------------------------------
    private void ReOpenSqlRedirector_Click(object sender, RoutedEventArgs e) {
        _infr.ReOpenSqlRedirector(false);
    }
    #endregion



    #region --------------------------  ВЫПОЛНЕНИЕ ЗАПРОСОВ К БД  --------------------------------

    #region ------------------------------  БЕЗ РЕЗУЛЬТАТА  -------------------------------

    /// <summary>
    /// Runs the command without reading rows; errors are shown in a message box rather than
    /// rethrown, so callers continue normally.
    /// </summary>
    private void ExecSql_NoResultTable(IOikSqlConnection sqlConnection, string commandText) {

        try {
            var dbConnection = sqlConnection.DbConnection;

            using var cmd = new NpgsqlCommand(commandText, dbConnection);

            cmd.ExecuteNonQuery();

        } catch (Exception exception) {
            ShowException(exception);
        }
    }

    #endregion

    #region ------------------------  С РЕЗУЛЬТАТОМ В ТАБЛИЦУ  ----------------
    /// <summary>
    /// The short delay yields to the dispatcher so the disabled buttons are rendered before a path
    /// that may block the UI thread begins. The finally block re-enables them even if a path
    /// throws.
    /// </summary>
    private async Task ExecSql_ResultTable(IOikSqlConnection sqlConnection, string commandText) {

        InResultWaiting = true;

        await Task.Delay(10);

        try {

            switch (_execImplementation) {
                case 1:
                    ExecSql_ResultTable_UseReader_Sync(sqlConnection, commandText);
                    break;
                case 2:
                    await ExecSql_ResultTable_UseReader_Async(sqlConnection, commandText); break;
                default:
                    ExecSql_ResultTable_UseAdapter(sqlConnection, commandText); break;
            }


        } finally {
            InResultWaiting = false;
        }
    }

    /// <summary>
    /// Lets NpgsqlDataAdapter.Fill build the columns and rows itself, with none of the fault
    /// points, progress logging or cancellation of the reader paths.
    /// </summary>
    private void ExecSql_ResultTable_UseAdapter(IOikSqlConnection sqlConnection, string commandText) {

        var resultTable = new DataTable();

        try {
            var dbConnection = sqlConnection.DbConnection;

            using (var cmd = new NpgsqlCommand(commandText, dbConnection)) {

                var adapter = new NpgsqlDataAdapter(cmd);

                adapter.Fill(resultTable);
            }

            UpdateSqlResult(resultTable);

        } catch (Exception exception) {
            ShowException(exception);
        }

    }

    /// <summary>
    /// Builds the columns from the reader's schema before reading, so each row's object array lines
    /// up with them by position. Nothing is shown if an error occurs partway.
    /// </summary>
    private void ExecSql_ResultTable_UseReader_Sync(IOikSqlConnection sqlConnection, string commandText) {

        var resultTable = new DataTable();

        try {
            var dbConnection = sqlConnection.DbConnection;

            using var cmd = new NpgsqlCommand(commandText, dbConnection);

            Console.WriteLine("cmd.ExecuteReader() BEG -----");
            using (var reader = cmd.ExecuteReader()) {
                Console.WriteLine("cmd.ExecuteReader() END -----");

                if (_testFaultPoint == 1)
                    _infr.ReOpenSqlRedirector(false);

                var columns = reader.GetColumnSchema();

                foreach (var column in columns)
                    resultTable.Columns.Add(column.ColumnName, column.DataType);


                // One buffer is reused for every row; DataRowCollection.Add copies the values into
                // the new row, so overwriting it on the next read is harmless.
                var values = new object[reader.FieldCount];

                var rows = 0;
                while (reader.Read()) {

                    if (_testFaultPoint == 2)
                        _infr.ReOpenSqlRedirector(false);


                    reader.GetValues(values);

                    resultTable.Rows.Add(values);

                    // The pre-increment logs at rows 1, 1001, 2001 and so on; the line after the
                    // loop gives the final count.
                    if (++rows % 1000 == 1)
                        Console.WriteLine($"Считано строк: {rows}");

                }
                Console.WriteLine($"Считано строк: {rows}");
            }

            UpdateSqlResult(resultTable);

        } catch (Exception exception) {
            ShowException(exception);
        }
    }
    #endregion

    #region ----------------------  АСИНХРОННОЕ ВЫПОЛНЕНИЕ С ПОЛУЧЕНИЕМ РЕЗУЛЬТАТА В ТАБЛИЦУ  ----------------------------

    private async Task ExecSql_ResultTable_UseReader_Async(IOikSqlConnection sqlConnection, string commandText) {

        var dbConnection = sqlConnection.DbConnection;

        await using var cmd = new NpgsqlCommand(commandText, dbConnection);

        await ExecSql_ResultTable_UseReader_AsyncCore(cmd);

    }

    /// <summary>
    /// Shared by the button path and the x1 tests, which pass commands with parameters. A fresh
    /// token is prepared first, so a cancel left over from an earlier run does not stop this one.
    /// </summary>
    private async Task ExecSql_ResultTable_UseReader_AsyncCore(NpgsqlCommand cmd) {

        PrepareAsyncOperation();

        var table = new DataTable();

        // Set only once the schema has been turned into columns, so whatever rows were read are
        // still shown after an error. For example, if reading fails after 2500 rows, the error box
        // appears and the grid then shows those 2500 rows.
        var tableGot = false;
        var rowCount = 0;

        try {

            JoLog.Write(LogEventLevel.Information, 51, 1, "cmd.ExecuteReaderAsync() BEG -----", null, false);


            var readerTask = cmd.ExecuteReaderAsync(_stopCts.Token);

            if (_testFaultPoint == 11) CancelAsyncOperation();

            // ConfigureAwait(true) resumes on the UI thread, which the grid update at the end
            // needs.
            var configuredReaderTask = readerTask.ConfigureAwait(true);

            var readerTaskStatus = readerTask.Status;

            // MagicNumber 1 cancels right after the reader is requested and before it is awaited.
            if (_viewModel.MagicNumber == 1) CancelAsyncOperation();

            NpgsqlDataReader? reader0 = await configuredReaderTask;

            if (_testFaultPoint == 13) CancelAsyncOperation();

            try {
                JoLog.Write(LogEventLevel.Information, 51, 1, "cmd.ExecuteReaderAsync() END -----", null, false);

                if (_testFaultPoint == 1)
                    _infr.ReOpenSqlRedirector(false);

                // The finally below disposes the reader even when this return leaves early.
                if (reader0 is not NpgsqlDataReader reader) return;

                var columns = reader.GetColumnSchema();
                foreach (var column in columns)
                    table.Columns.Add(column.ColumnName, column.DataType);
                tableGot = true;


                var values = new object[reader.FieldCount];

                // When _cancelImplementation is 1 the loop breaks once cancellation is seen, and
                // at 2 it also cancels the command on the server. For other values, stopping is
                // left to the token passed to ReadAsync.
                while (await reader.ReadAsync(_stopCts.Token)) {
                    if (_stopCts.IsCancellationRequested) {
                        if (_cancelImplementation == 1) break;
                        if (_cancelImplementation == 2) {
                            cmd.Cancel();
                            break;
                        }
                    }

                    if (_testFaultPoint == 2)
                        _infr.ReOpenSqlRedirector(false);


                    reader.GetValues(values);

                    table.Rows.Add(values);

                    if (++rowCount % 1000 == 1)
                        JoLog.Write(LogEventLevel.Information, 51, 1, $"Считано строк: {rowCount}", null, false);
                }
            } finally {
                reader0.Dispose();
            }


        } catch (Exception exception) {
            ShowException(exception);
        }

        if (tableGot) {
            JoLog.Write(LogEventLevel.Information, 51, 1, $"Загружено строк: {rowCount}", null, false);

            UpdateSqlResult(table);
        }

    }

    /// <summary>
    /// Disposes the previous source before making a new one, so one source is alive at a time per
    /// view.
    /// </summary>
    private void PrepareAsyncOperation() {

        _stopCts?.Dispose();
        _stopCts = new CancellationTokenSource();

    }

    /// <summary>
    /// Static, so the setting is shared by every instance of this view.
    /// </summary>
    private static int _cancelImplementation = 0;

    /// <summary>
    /// Does nothing when no run has been prepared or cancellation was already requested. With
    /// Cancel(true), an exception from a registered callback propagates immediately, while
    /// Cancel(false), like Cancel(), runs all callbacks and then throws them together.
    /// </summary>
    private void CancelAsyncOperation() {
        if (_stopCts == null) return;
        if (_stopCts.IsCancellationRequested) return;

        switch (_cancelKind) {

            case 1:
                _stopCts.Cancel();
                break;

            case 2:
                _stopCts.Cancel(false);
                break;
            case 3:
                _stopCts.Cancel(true);
                break;
        }

    }

    private void Cancel_Click(object sender, RoutedEventArgs e) {
        CancelAsyncOperation();
    }

    /// <summary>
    /// Uses a separate pooled connection, because the recorded session may be busy with the query
    /// being cancelled. pg_cancel_backend stops only the current query, and the session stays open.
    /// </summary>
    private void CancelPid_Click(object sender, RoutedEventArgs e) {

        var pid = _viewModel.CurrentPid;
        if (pid == 0) return;
        using var sc = GetSqlConnection(true, false);
        ExecSql_NoResultTable(sc, $"select pg_cancel_backend({pid})");

    }

    /// <summary>
    /// pg_terminate_backend ends the recorded session as a whole, so that connection fails on its
    /// next use; the reused one is then replaced by GetSqlConnectionSingleton's check.
    /// </summary>
    private void KillPid_Click(object sender, RoutedEventArgs e) {

        var pid = _viewModel.CurrentPid;
        if (pid == 0) return;
        using var sc = GetSqlConnection(true, false);
        ExecSql_NoResultTable(sc, $"select pg_terminate_backend({pid})");
    }

    /// <summary>
    /// Re-enables the buttons without resetting InResultWaiting.
    /// </summary>
    private void UnlockButtons_Click(object sender, RoutedEventArgs e) {
        UpdateExecButtons(true);
    }


    #endregion

    #region -------------------------------- РЕЗУЛЬТАТ  ----------------------
    /// <summary>
    /// Отображение таблицы
    /// </summary>
    private void UpdateSqlResult(DataTable table) {

        var oldColumns = SqlResultDataGrid.Columns.ToArray();
        if (oldColumns != null && _resultTable != null && IsTheSameColumns(_resultTable, table)) {

            if (SqlResultDataGrid.AutoGenerateColumns) { // если таблица создалась?
                var columns = SqlResultDataGrid.Columns.OrderBy(it => it.DisplayIndex).ToArray();
                SqlResultDataGrid.AutoGenerateColumns = false;
                SqlResultDataGrid.Columns.AddRange(columns);

            }
        } else
            SqlResultDataGrid.AutoGenerateColumns = true;


        SqlResultDataGrid.ItemsSource = table.DefaultView;
        _resultTable = table;

    }

    /// <summary>
    /// Compares by position, so a table with columns (id int, name text) matches another with the
    /// same pair but not one with (name text, id int), which fails at index 0.
    /// </summary>
    private static bool IsTheSameColumns(DataTable table1, DataTable table2) {
        if (table1 == null || table2 == null) return false;

        if (table1.Columns.Count != table2.Columns.Count) return false;

        for (var i = 0; i < table1.Columns.Count; i++) {
            var dc1 = table1.Columns[i];
            var dc2 = table2.Columns[i];
            if (dc1.ColumnName != dc2.ColumnName) return false;
            if (dc1.DataType != dc2.DataType) return false;
        }
        return true;
    }



    /// <summary>
    /// Writes the exception to the console and shows its lines in an error message box; callers
    /// catch and pass errors here instead of rethrowing.
    /// </summary>
    private void ShowException(Exception exception) {

        exception.WriteExceptionToConsole();

        MessageBoxUtils.ShowList(exception.ExceptionToStrings(), "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
    }
    #endregion
    #endregion

    #region  --------------------  остальные события  ---------------------

    private void ConsoleWriteLine_Click(object sender, RoutedEventArgs e) {
        Console.WriteLine();
    }




    /// <summary>
    /// Fills the editor with sample queries; lines starting with -- are SQL comments, so they run
    /// only after the user removes the prefix or selects the text behind it.
    /// </summary>
    private void Examples1ToCommandText() {
        var sb = new StringBuilder();

        var fieldsStart = "pid, state, application_name, query_start, query, wait_event_type, wait_event, client_hostname, client_port";

        // Single quotes in the prefix are doubled so the LIKE literal stays valid SQL. The
        // trailing % matches every application name that starts with it.
        sb.AppendLine($"SELECT {fieldsStart} FROM pg_stat_activity WHERE application_name LIKE '{_infr.ConnectionIdentityPrefix?.Replace("'", "''")}%' ORDER BY query_start DESC;");

        sb.AppendLine("--SELECT pid, state, application_name, query_start, query, wait_event_type, wait_event, client_hostname, client_port FROM pg_stat_activity ORDER BY application_name;");

        sb.AppendLine("--SELECT pid, state, application_name, query_start, query, wait_event_type, wait_event, client_hostname, client_port FROM pg_stat_activity WHERE state='active' ORDER BY application_name;");
        sb.AppendLine("--SELECT * FROM pg_stat_activity ORDER BY application_name;");

        sb.AppendLine("--select pg_cancel_backend(pid);");
        sb.AppendLine("--select pg_terminate_backend(pid)");
        sb.AppendLine("--select pg_reload_conf();");
        sb.AppendLine("--select * from pg_settings;");
        sb.AppendLine("--select * from pg_settings where name like '%time%';");
        sb.AppendLine("--select * from pg_file_settings;");
        sb.AppendLine("--select pg_backend_pid(), user, inet_client_addr(), inet_client_port(), inet_server_addr(), inet_server_port();");
        sb.AppendLine("--select * from oik_retro; show all;");
        sb.AppendLine("");

        sb.AppendLine("select pg_backend_pid();");

        sb.AppendLine(
@"SELECT * FROM oik_cur_ts WHERE update_time > '20/04/2028 12:00'::timestamp;"
        );

        sb.AppendLine(
@"SELECT * FROM oik_event_log WHERE update_time > '20/04/2028 12:00'::timestamp;"
        );

        sb.AppendLine(
@"SELECT * FROM oik_event_log WHERE update_time >= '20/04/2028 12:00';"
);


        SqlTextBox.Text = sb.ToString();

    }

    private void Examples2ToCommandText() {
        var sb = new StringBuilder();

        sb.AppendLine(
@"SELECT right(elix::text,16) as elix_right, 
  update_time, rec_type, rec_type_name, rec_state, cmd_result, rec_state_text,
  fix_time, rec_text, user_name, ts_add_flags :: text, 
  flags, LPAD(to_hex(flags),8,'0') as flagsx, 
  v_s2, right(LPAD(to_hex(v_s2::int),4,'0'),4) as v_s2x,
  name, tma_str, class_id, group_id, v_code, v_val, alarm_id, alarm_active
FROM oik_event_log_elix 
WHERE elix >= '\x00 00 00 00 00 00 00 00 1c30 0000 00 00 00 00'
LIMIT 100;"
        );

        SqlTextBox.Text = sb.ToString();

    }

    /// <summary>
    /// Runs the same pg_stat_activity query as the first example over a fresh non-pooled
    /// connection; that session matches the filter too, when its application name carries the
    /// prefix, and then appears in the result.
    /// </summary>
    private async void ShowMyConnections_Click(object sender, RoutedEventArgs e) {

        using var sqlConnection = GetSqlConnection(false, false);

        var sb = new StringBuilder();

        var fieldsStart = "pid, state, application_name, query_start, query, wait_event_type, wait_event, client_hostname, client_port";
        sb.AppendLine($"SELECT {fieldsStart} FROM pg_stat_activity WHERE application_name LIKE '{_infr.ConnectionIdentityPrefix?.Replace("'", "''")}%' ORDER BY query_start DESC;");

        await ExecSql_ResultTable(sqlConnection, sb.ToString());

    }

    /// <summary>
    /// Static selector for x1_Click: 1 runs the single array query, 2 the prepared query; other
    /// values run nothing.
    /// </summary>
    private static int _x1Code = 1;

    private async void x1_Click(object sender, RoutedEventArgs e) {

        if (_x1Code == 1) {
            await x1_test1();
        } else if (_x1Code == 2) {
            await x1_test2();
        }


    }

    /// <summary>
    /// Binds the C# int array as a PostgreSQL integer array, which ANY then matches against each
    /// element.
    /// </summary>
    private async Task x1_test1() {

        using var sqlConnection = GetSqlConnection(false, false);

        sqlConnection.OikDebugLevel = 500;

        var dbConnection = sqlConnection.DbConnection;

        await using var cmd = new NpgsqlCommand(@"select * from oik_chn where ch = ANY(@arr);", dbConnection);

        var arr = new[] { 1, 2, 3 };

        cmd.Parameters.AddWithValue("arr", NpgsqlDbType.Array | NpgsqlDbType.Integer, arr);

        await ExecSql_ResultTable_UseReader_AsyncCore(cmd);



    }

    /// <summary>
    /// The parameter is added with its type and no value before Prepare, so the statement is
    /// prepared once. Each of the three runs then only swaps the array value, and each run replaces
    /// the grid with its own result.
    /// </summary>
    private async Task x1_test2() {

        using var sqlConnection = GetSqlConnection(false, false);

        sqlConnection.OikDebugLevel = 500;

        var dbConnection = sqlConnection.DbConnection;

        await using var cmd = new NpgsqlCommand(@"select * from oik_chn where ch = ANY(@arr);", dbConnection);

        cmd.Parameters.Add("arr", NpgsqlDbType.Array | NpgsqlDbType.Integer);

        cmd.Prepare();

        cmd.Parameters["arr"].Value = new[] { 1, 2, 3 };
        await ExecSql_ResultTable_UseReader_AsyncCore(cmd);

        cmd.Parameters["arr"].Value = new[] { 4, 5, 6 };
        await ExecSql_ResultTable_UseReader_AsyncCore(cmd);

        cmd.Parameters["arr"].Value = new[] { 7, 8, 9 };
        await ExecSql_ResultTable_UseReader_AsyncCore(cmd);


    }
    #endregion

    /// <summary>
    /// Forces a full garbage collection at once.
    /// </summary>
    private void Button1_Click(object sender, RoutedEventArgs e) {
        GC.Collect();
    }

    private void Button2_Click(object sender, RoutedEventArgs e) {

    }

    private void Button3_Click(object sender, RoutedEventArgs e) {

    }
}
