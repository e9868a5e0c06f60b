/*
 * Code-behind for a WPF user control whose click handlers act through the infrastructure
 * singletons: they toggle the layout-fixed flag, open documents, overviews and workspaces, and
 * load a list of workspaces named in a text file. Two handlers move binary content through the
 * oik_itembynumid table over a connection the infrastructure creates; one stores a chosen file's
 * bytes and the other reads them back and plays them as a wave sound from a stream held in a
 * field. OnModelLoaded must supply the view model before the overview handler takes its non-global
 * path. The remaining private methods chain nested tasks and print thread, scheduler and task
 * details to the console.
 */
#nullable disable
using System;
using System.IO;
using System.Linq;
using System.Media;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using AppBaseNs.Interfaces;
using AppBaseNs.InfrastructureNs;
using AppBaseNs.Utils;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using Npgsql;
using Serilog.Events;
using Telerik.Windows.Controls;
using Telerik.Windows.Persistence;
using Telerik.Windows.Persistence.Services;
using Telerik.Windows.Persistence.Storage;
using Window = System.Windows.Window;
using Application = System.Windows.Application;
using DataFormats = System.Windows.DataFormats;
using TaskScheduler = System.Threading.Tasks.TaskScheduler;

namespace AppNs.Ui.Aaa
{
	/// <summary>
	/// Interaction logic for JoView.xaml
	/// </summary>
	public partial class JoView : UserControl
	{
		#region construction and destruction

		public JoView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Stores the view model; until this runs, _viewModel is null, and Button_Click_5 with a
		/// nonzero number and _fffglobal false calls into it.
		/// </summary>
		public void OnModelLoaded(JoDoc viewModel)
		{
			_viewModel = viewModel;
		}
		#endregion//construction and destruction

		#region event handlers
		private void Button3_Click(object sender, RoutedEventArgs e)
		{
		}

		private void Button4_Click(object sender, RoutedEventArgs e)
		{
			// Flips the flag on the shared singleton, so every reader of IsLayoutFixed sees the
			// new value, not just this control.
			MyInfrastructure.Instance.IsLayoutFixed = !MyInfrastructure.Instance.IsLayoutFixed;
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
		}

		private void Button_Click_4(object sender, RoutedEventArgs e)
		{
		}

		private void Button_Click_7(object sender, RoutedEventArgs e)
		{
			var infr = MyInfrastructure.Instance;
			var window = infr.MakeDocument(new VarKey("D1Input"));
			// The returned task is not awaited, so the handler returns without waiting on it.
			infr.WindowModalService.ShowAsync(window);
		}

		private void Button_Click_6(object sender, RoutedEventArgs e)
		{
			MyInfrastructure.Instance.Shell.SidePanelManager.CloseItems();
			// Forces a full garbage collection immediately after the side panel items are closed.
			GC.Collect();
		}


		private void Button_Click_21(object sender, RoutedEventArgs e)
		{
			var infr = MyInfrastructure.Instance;
			var wsBase = infr.CreateCanvasWorkspace();
			// The workspace is wrapped in a holder with the HideCaption lock severity before it is
			// activated as a tab; Button_Click_22 follows the same steps with a tiles workspace.
			var wsRec = infr.CreateWorkspaceHolder(wsBase, WorkspaceHolderLockSeverity.HideCaption);
			MyInfrastructure.Instance.Shell.ActivateTabWorkspaceHolder(wsRec);
		}

		private void Button_Click_22(object sender, RoutedEventArgs e)
		{
			var infr = MyInfrastructure.Instance;
			var wsBase = infr.CreateTilesWorkspace();
			var wsRec = infr.CreateWorkspaceHolder(wsBase, WorkspaceHolderLockSeverity.HideCaption);
			MyInfrastructure.Instance.Shell.ActivateTabWorkspaceHolder(wsRec);
		}

		private async void LoadWsButton_Click(object sender, RoutedEventArgs e)
		{
			var infr = MyInfrastructure.Instance;
			var collectionName = await infr.WindowModalService.InputStringAsync("Восполнить коллекцию экранов", "ИД коллекции", "1");
			// A null answer ends the handler before any file access; any other string, including
			// an empty one, is turned into a file name.
			if (collectionName == null)
			{
				return;
			}
			var fileName = Infrastructure.BuildWorkspaceCollectionFileName(collectionName);
			// A file that cannot be read is logged to the console and nothing is loaded.
			string[] lines;
			try
			{
				// The file name is resolved relative to the infrastructure's common directory.
				lines = File.ReadAllLines(Path.Combine(infr.CommonDirPath, fileName));
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
				return;
			}
			if (lines.Length == 0)
			{
				return;
			}
			foreach (var line in lines)
			{
				// Lines shorter than 36 characters and lines starting with '-' are skipped; only
				// the first 36 characters are parsed as the id, so a 40-character line with a
				// hyphenated GUID in front loads that workspace and ignores its last four
				// characters.
				if (line.Length >= 36 && line[0] != '-')
				{
					// A 36-character prefix that is not a GUID is skipped.
					if (!Guid.TryParse(line[0..36], out var workspaceId))
					{
						continue;
					}
					try
					{
						// Workspaces are built one after another in file order; the first failure
						// is logged to the console and loading stops, so later lines are not loaded.
						await infr.BuildAndActivateWorkspaceAsyncOld(null, workspaceId, true);
					}
					catch (Exception ex)
					{
						Console.WriteLine(ex);
						return;
					}
				}
			}
		}

		private void SaveBarButton_Click(object sender, RoutedEventArgs e)
		{
		}

		private async void LoadBarButton_Click(object sender, RoutedEventArgs e)
		{
		}

		private void MenuItem1_Click(object sender, RoutedEventArgs e)
		{
		}

		private void SettingsMenuItem_Click(object sender, RoutedEventArgs e)
		{
		}

		private void FullScreenMenuItem_Click(object sender, RoutedEventArgs e)
		{
			var window = Application.Current.MainWindow;
			// MainWindow can be null, for example before a main window exists, so the handler then
			// does nothing.
			if (window == null)
			{
				return;
			}
			// Only Maximized goes to Normal; Normal and Minimized both go to Maximized.
			window.WindowState = window.WindowState != WindowState.Maximized
					? WindowState.Maximized
					: WindowState.Normal;
		}

		private void ExitMenuItem_Click(object sender, RoutedEventArgs e)
		{
			Infrastructure.Instance.CloseApplication();
		}

		#endregion//event handlers

		#region methods

		/// <summary>
		/// Returns a 50 by 50 button with no content, icon or click handler; the caller must add
		/// these.
		/// </summary>
		private RadPathButton CreateButton()
		{
			var button = new RadPathButton
			{
				Width = 50,
				Height = 50,
			};
			return button;
		}

		private string GetGlyph(string hexCode)
		{
			// Expects a code with a three-character prefix followed by four hex digits, e.g.
			// "&#xE10A;" gives U+E10A. Shorter input throws.
			return ((char)int.Parse(hexCode.Substring(3, 4),
					System.Globalization.NumberStyles.HexNumber)).ToString();
		}

		#endregion//methods

		#region data
		/// <summary>
		/// Set only by OnModelLoaded.
		/// </summary>
		private JoDoc _viewModel;
		/// <summary>
		/// Holds the sound bytes being played; Button_Click_1 disposes the previous stream before
		/// replacing it, so at most one is held at a time.
		/// </summary>
		private MemoryStream _memoryStream;
		/// <summary>
		/// Counter that tags each playback's BEG and END log entries with the same number.
		/// </summary>
		private int _tmp2;
		/// <summary>
		/// When true, Button_Click_5 shows the overview through Infrastructure's modal service;
		/// otherwise it uses the view model's relevant modal service.
		/// </summary>
		private bool _fffglobal;

		private static int _tmp = 0;
		/// <summary>
		/// Fallback id for Button_Click_8, shared by every instance of the control; it starts at 2
		/// and advances by one each time the text box gives no integer, so two failures in a row
		/// give 2 and then 3.
		/// </summary>
		private static int _nextId = 2;

		#endregion//data

		private void Xxxx()
		{
			TextBox1Element.DragEnter += TextBox1OnDragEnter;

			// DoDragDrop blocks until the drag operation ends, offering the string "123" as a
			// copy.
			DragDrop.DoDragDrop(TextBox1Element, "123", System.Windows.DragDropEffects.Copy);
		}

		private void TextBox1OnDragEnter(object sender, System.Windows.DragEventArgs dragEventArgs)
		{
		}

		private void MenuItem2_OnClick(object sender, RoutedEventArgs e)
		{
			Application.Current.MainWindow?.Activate();
		}

		private async void MenuItem3_OnClick(object sender, RoutedEventArgs e)
		{
			bool IsWpfCopy = false;

			var dataObj = new DataObject();
			dataObj.SetData("Q1");
			dataObj.GetFormats();
			// False as the second argument means the data does not stay on the clipboard once the
			// application exits.
			Clipboard.SetDataObject(dataObj, IsWpfCopy);

			Clipboard.ContainsData(DataFormats.StringFormat);
			Clipboard.ContainsData(DataFormats.Text);
			Clipboard.ContainsData(DataFormats.UnicodeText);
			Clipboard.ContainsData(DataFormats.OemText);

			var dataObj2 = Clipboard.GetDataObject();
			dataObj2?.GetFormats();

			// SetText replaces the whole clipboard content, so the checks below see the Unicode
			// text rather than "Q1".
			Clipboard.SetText("Hello TextDataFormat.UnicodeText", TextDataFormat.UnicodeText);

			Clipboard.ContainsData(DataFormats.StringFormat);
			Clipboard.ContainsData(DataFormats.Text);
			Clipboard.ContainsData(DataFormats.UnicodeText);
			Clipboard.ContainsData(DataFormats.OemText);

			dataObj2 = Clipboard.GetDataObject();
			dataObj2?.GetFormats();

			// dataObj is still the local object holding "Q1", while dataObj2 reflects the
			// clipboard after SetText.
			dataObj.GetFormats().ForEach(format => { dataObj.GetData(format)?.ToString(); });
			dataObj2?.GetFormats().ForEach(format => { dataObj2.GetData(format)?.ToString(); });

			// Task.Yield returns control to the dispatcher first, so the message box appears from
			// a continuation that runs later.
			await Task.Yield();
			MessageBox.Show("Done");
		}

		private void _radWindow_PreviewClosed(object sender, WindowPreviewClosedEventArgs e)
		{
		}

		private void _radWindow_Closed(object sender, WindowClosedEventArgs e)
		{
		}

		private RadWindow _radWindow;
		private Window _window;

		private void _window_Closed(object sender, EventArgs e)
		{
		}

		private void _window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
		}

		private void Xxxxxxxxxx()
		{
			var ma1 = Telerik.Windows.Controls.Theming.Helpers.ThemeHelper.FocusBrushProperty;
			var ma2 = (((Style)null).Setters.FirstOrDefault() as Setter).Value;
			var ma3 = ((System.Windows.Controls.Control)null).Foreground;
			var ma4 = RenderTransform;
			var ma5 = Telerik.Windows.Controls.Map.MapLayer.HotSpotProperty;
			Telerik.Windows.Controls.Map.KmlReader.Read("");
			Task.Factory.StartNew(() => { });
			Task.Run(() => { });
			TaskScheduler.FromCurrentSynchronizationContext();
			var ma6 = PersistenceManager.StorageIdProperty;
			PersistenceManager.GetStorage().AddItemToStorage("joView", this);
			ServiceProvider.RegisterPersistenceProvider<IPersistenceProvider>(null, null);
			new PersistenceManager().Save(this);
			var storageProvider = new IsolatedStorageProvider();
			storageProvider.LoadFromStorage();
			storageProvider.SaveToStorage();
		}

		private void Side1Button_OnClick(object sender, RoutedEventArgs e)
		{
		}

		private void Side2Button_OnClick(object sender, RoutedEventArgs e)
		{
		}

		private void Button_Click_8(object sender, RoutedEventArgs e)
		{
			var infr = MyInfrastructure.Instance;
			var nextId = -1;
			// Split always yields at least one part, so the first part is always tried: "17|x"
			// gives id 17, while "abc" or an empty text falls back to _nextId.
			var parts = TextBox1Element.Text.Split('|');
			if (parts.Length > 0)
			{
				try
				{
					nextId = int.Parse(parts[0]);
				}
				catch (Exception ex)
				{
					nextId = _nextId++;
				}
			}

			var ofd = new Microsoft.Win32.OpenFileDialog();
			ofd.Filter = "Wav-files (*.wav)|*.wav|All files (*.*)|*.*";
			ofd.InitialDirectory = @"c:\temp\";
			var result = ofd.ShowDialog();
			// Cancelling the dialog ends the handler before any database access.
			if (result != true)
			{
				return;
			}

			var bin2 = File.ReadAllBytes(ofd.FileName);

			using (var oikSqlConnection = infr.CreateOikSqlConnection())
			{
				oikSqlConnection.Open();
				var connection = oikSqlConnection.DbConnection;
				// Inserts with content type 1, the type that Button_Click_1 and ReadSoundFile
				// select on.
				var cmd = new NpgsqlCommand(
						"INSERT INTO oik_itembynumid(id, contenttype, bin1) VALUES(@id, @contenttype, @bin1)", connection);

				cmd.Parameters.AddWithValue("id", NpgsqlTypes.NpgsqlDbType.Integer, nextId);
				cmd.Parameters.AddWithValue("contenttype", NpgsqlTypes.NpgsqlDbType.Integer, (short)1);
				// The parameter size is set to the file's byte length, so the whole file is
				// stored.
				cmd.Parameters.AddWithValue("bin1", NpgsqlTypes.NpgsqlDbType.Bytea, bin2.Length, bin2);

				cmd.ExecuteNonQuery();
				cmd.Dispose();
			}
		}

		private void Button_Click_1(object sender, RoutedEventArgs e)
		{
			var infr = MyInfrastructure.Instance;
			
			var nextId = -1;
			try
			{
				// Any parse failure, including empty text, falls back to id 2 rather than to
				// _nextId.
				nextId = int.Parse(TextBox1Element.Text);
			}
			catch (Exception ex)
			{
				nextId = 2;
			}

			using (var oikSqlConnection = infr.CreateOikSqlConnection())
			{
				oikSqlConnection.Open();
				var connection = oikSqlConnection.DbConnection;
				var cmd = new NpgsqlCommand("SELECT bin1 FROM oik_itembynumid WHERE id=@id AND contenttype=@contenttype", connection);
				cmd.Parameters.AddWithValue("id", NpgsqlTypes.NpgsqlDbType.Integer, nextId);
				cmd.Parameters.AddWithValue("contenttype", NpgsqlTypes.NpgsqlDbType.Integer, 1);
				using (var dataReader = cmd.ExecuteReader(System.Data.CommandBehavior.Default))
				{
					// Only the first matching row is read; with no row nothing is played.
					if (dataReader.Read())
					{
						JoLog.Write(LogEventLevel.Information, 99, 10, () => $"GetAllBytes BEG ");
						var result = NpgsqlExtensions.GetAllBytes(dataReader);
						JoLog.Write(LogEventLevel.Information, 99, 10, () => $"GetAllBytes END ");
						var buf = new byte[2048];
						dataReader.GetBytes(0, 0, buf, 0, buf.Length);

						var inp = dataReader.GetStream(0);
						var ms = new MemoryStream();
						inp.CopyTo(ms);
						var bytes = ms.ToArray();

						_memoryStream?.Dispose();
						_memoryStream = new MyMemoryStream(result);
						// The counter value is captured once so both log entries for this playback
						// carry the same number.
						var local2 = _tmp2++;
						var player = new SoundPlayer(_memoryStream);

						JoLog.Write(LogEventLevel.Information, 99, 10, () => $"Play BEG {local2}");
						// SoundPlayer.Play loads the sound and then plays it on another thread, so
						// the END entry is written while the sound may still be playing.
						player.Play();

						JoLog.Write(LogEventLevel.Information, 99, 10, () => $"Play END {local2}");
					}
				}
				cmd.Dispose();
			}
		}

		private async void Button_Click_5(object sender, RoutedEventArgs e)
		{
			var textNumber = ConvertUtils.ParseInt(TextBox1Element.Text);
			// Zero only constructs and initializes a TrashDocView without showing it.
			if (textNumber == 0)
			{
				var ddd = new TrashDocView();
				ddd.InitializeComponent();
			}
			else
			{
				DocumentOverviewOptions options;
				// 1 targets a fixed global document id, 2 the CimBrowser factory, 3 the About
				// factory, and any other value, such as 7 or -1, the TrashDoc factory.
				switch (textNumber)
				{
					case 1:
						options = new DocumentOverviewOptions
						{
							TargetGlobalDocId = new Guid("{1e24c493-cbf5-4733-a380-0cdc0da1c285}"),
						};
						break;
					case 2:
						options = new DocumentOverviewOptions
						{
							TargetDocFactoryId = VarKeys.CimBrowser,
						};
						break;
					case 3:
						options = new DocumentOverviewOptions
						{
							TargetDocFactoryId = VarKeys.About,
						};
						break;
					default:
						options = new DocumentOverviewOptions
						{
							TargetDocFactoryId = new VarKey("TrashDoc"),
						};
						break;
				}
				if (_fffglobal)
				{
					Infrastructure.Instance.WindowModalService.ShowOverviewModal(options);
				}
				else
				{
					await _viewModel.GetRelevantModalService().ShowOverviewAsync(options);
				}
			}
		}

		/// <summary>
		/// Opens the connection but leaves it open and undisposed; the caller owns it. Returns all
		/// bytes of the first row with content type 1, or null when no row matches.
		/// </summary>
		private byte[] ReadSoundFile(ICommonOikSqlConnection connection, int fileId)
		{
			connection.Open();
			using (var cmd = connection.CreateCommand())
			{
				cmd.CommandText = "SELECT bin1 FROM oik_itembynumid WHERE id=@id AND contenttype=@contenttype";

				cmd.Parameters.AddWithValue("id", NpgsqlTypes.NpgsqlDbType.Integer, fileId);
				cmd.Parameters.AddWithValue("contenttype", NpgsqlTypes.NpgsqlDbType.Integer, 1);
				// The "-", "--" and "---" entries bracket executing the command and reading the
				// first row, so their timestamps show how long each step took.
				JoLog.Write(LogEventLevel.Information, 99, 10, () => $"-");

				using (NpgsqlDataReader dataReader = cmd.ExecuteReader(System.Data.CommandBehavior.Default))
				{
					JoLog.Write(LogEventLevel.Information, 99, 10, () => $"--");

					var hasRow = dataReader.Read();
					JoLog.Write(LogEventLevel.Information, 99, 10, () => $"---");
					if (hasRow)
					{
						return NpgsqlExtensions.GetAllBytes(dataReader);
					}
				}
			}
			return null;
		}

		private async void Button_Click_3(object sender, RoutedEventArgs e)
		{
			var dbService = Infrastructure.Instance.DbService;
			// Each id is read for "integer1" first with the OrNull variant and then with -1 as the
			// third argument; all results are discarded.
			await dbService.ReadVarOrNull<int>(999, "integer1");
			await dbService.ReadVarOrNull<int>(998, "integer1");
			await dbService.ReadVarOrNull<int>(-99, "integer1");
			await dbService.ReadVar<int>(999, "integer1", -1);
			await dbService.ReadVar<int>(998, "integer1", -1);
			await dbService.ReadVar<int>(-99, "integer1", -1);
		}

		private async System.Threading.Tasks.Task EnsureDataForTmTagAsync(
			IOikDataApi api,
			TmTag tmTag)
		{
			// ConfigureAwait(false) keeps the continuation off the caller's context, which nothing
			// after the await needs.
			await api.UpdateTagPropertiesAndClassData(tmTag, PreferApi.Tagval).ConfigureAwait(false);
		}

		private async Task TestTasks()
		{
			var funcName = "=";
			ConsoleWrite($"{funcName} === 0  ===");
			var task11 = DoAsync1();
			ConsoleTask(funcName, task11);
			// Both calls resume on the captured context: ConfigureAwait(true) here behaves like
			// the plain await below, and the printed thread details show it.
			await task11.ConfigureAwait(true);

			ConsoleWrite($"{funcName} === 1  ===");
			var task12 = DoAsync1();
			ConsoleTask(funcName, task12);
			await task12;

			ConsoleWrite($"{funcName} === 3  ===");
		}

		private async Task DoAsync1()
		{
			var funcName = "  DoAsync1";
			ConsoleWrite($"{funcName} === 0 ===");
			var task11 = Task.Run(() =>
			{
				DoJob1();
			});
			ConsoleTask(funcName, task11);
			// After this await the rest of DoAsync1 may run on a pool thread, which ConsoleWrite's
			// thread and scheduler output then reveals.
			await task11.ConfigureAwait(false);

			ConsoleWrite($"{funcName} === 1 ===");
			// Task.Run with an async lambda returns the unwrapped inner task, so awaiting task12
			// waits for both DoJob2 calls.
			var task12 = Task.Run(async () =>
			{
				var subName = "   lambda";
				ConsoleWrite($"{subName} === 0 ===");
				var task21 = DoJob2();
				ConsoleTask(subName, task21);
				await task21;

				ConsoleWrite($"{subName} === 1 ===");
				var task22 = DoJob2();
				ConsoleTask(subName, task22);
				await task22;

				ConsoleWrite($"{subName} === 2 ===");
			});
			ConsoleTask(funcName, task12);
			await task12;

			ConsoleWrite($"{funcName} === 2 ===");
		}

		private void DoJob1()
		{
			ConsoleWrite("    DoJob1");
			// This task is not awaited, so DoSpinOff may print after DoJob1 has returned and even
			// after the next marker in DoAsync1.
			Task.Run(() =>
			{
				DoSpinOff();
			});
		}

		private async Task DoJob2()
		{
			var funcName = "    DoJob2";
			ConsoleWrite($"{funcName} === 0 ===");
			var task11 = Task.Run(() =>
			{
				DoXxx();
			});
			ConsoleTask(funcName, task11);
			// Each DoXxx sleeps 100 ms on a pool thread, so one DoJob2 takes at least 200 ms and
			// the lambda's two calls at least 400 ms.
			await task11;

			ConsoleWrite($"{funcName} === 1 ===");
			var task12 = Task.Run(() =>
			{
				DoXxx();
			});
			ConsoleTask(funcName, task12);
			await task12;

			ConsoleWrite($"{funcName} === 2 ===");
		}

		private void DoXxx()
		{
			ConsoleWrite("       DoXxx");
			Thread.Sleep(100);
		}

		private void DoSpinOff()
		{
			ConsoleWrite("       DoSpinOff");
		}

		private static void ConsoleWrite(string message)
		{
			var curThr = Thread.CurrentThread;
			var context = SynchronizationContext.Current;
			var taskId = Task.CurrentId;
			var curScheduler = TaskScheduler.Current;
			var defaultScheduler = TaskScheduler.Default;
			// Each line gives the message, the current scheduler id, the current task id (empty
			// outside a task), and the thread id, name and background flag.
			var strThr = $@"Thread {curThr.ManagedThreadId} {curThr.Name} IsBackground={curThr.IsBackground}";
			var strSch = curScheduler?.Id;
			Console.WriteLine($@"{message} curSch={strSch} curTask={taskId} {strThr}");
		}

		private static void ConsoleTask(string message, Task task)
		{
			// Status is read at the moment of printing, so depending on timing a new task can show
			// as waiting, running or already completed.
			Console.WriteLine($@"{message} NEW TASK Id={task.Id} Status={task.Status} CO={task.CreationOptions}");
		}

		private void PropertyGridElement_OnAutoGeneratingPropertyDefinition(object sender, Telerik.Windows.Controls.Data.PropertyGrid.AutoGeneratingPropertyDefinitionEventArgs e)
		{
			var parent = e.PropertyDefinition.ParentProperty;
			var boolb2 = Telerik.Windows.Controls.Data.PropertyGrid.AutoBindBehavior.UpdateBindingOnElementLoadedProperty;
		}

		private void PropertyGridElement_OnEditEnded(object sender, Telerik.Windows.Controls.Data.PropertyGrid.PropertyGridEditEndedEventArgs e)
		{

		}

	}
}
