/*
 * Popup that debugs a calc script through the server API in one of two ways. It either attaches a
 * tracer to the running server that matches PipeName#FileName, or it uploads the item's script
 * under a random name and starts a syntax-check, dry-run or run test. Both paths register a tracer
 * and start a one-second polling loop. The loop appends log records to a list capped at 500 lines
 * and re-renders. Stop, closing and disposal all end the timer, stop a test run and delete its
 * upload, and stop the trace. The loop then restarts any process that a Run test stopped.
 */
using System.Text;
using Belbeno.Oik.Tm;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Resources;
using Belbeno.Oik.Webadmin.Shared;
using Belbeno.Oik.Webadmin.Utils;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Belbeno.Oik.Webadmin.Pages.Settings.CalcConfig
{
    public class CalcConfigDebug : OikComponent
    {
        /// <summary>
        /// Last Item seen by OnParametersSet, compared with == so that the log is cleared only when
        /// a different item arrives.
        /// </summary>
        private CalcTreeItem? _item;

        /// <summary>
        /// Lines shown in the window. The polling loop appends to it and trims it to the newest
        /// 500. The clear button, a mode change and a new item empty it.
        /// </summary>
        private readonly List<TmServerLogRecord> _traceLog = [];

        /// <summary>
        /// Set only for test runs started by TestCalcFile. Stop reads it to end the test process
        /// and delete the uploaded script, then sets it back to null.
        /// </summary>
        private DebugTraceItem? _traceItem;

        /// <summary>
        /// Starts as Trace, the enum's zero value, so the trace mode is selected when the popup
        /// first opens.
        /// </summary>
        private DebugType _selectedType;

        /// <summary>
        /// Non-null while a polling session runs. It disables the start button, enables the pause
        /// button, and turns on auto-scroll in OnAfterRenderAsync.
        /// </summary>
        private PeriodicTimer? _refreshTimer;

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // Without an item the popup is not rendered at all.
            if (Item == null)
            {
                return;
            }

            __builder.OpenComponent<global::Belbeno.Oik.Webadmin.Components.PopupWindow>(0);
            __builder.AddComponentParameter(1, "Visible", (object?)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(Visible));
            __builder.AddComponentParameter(2, "VisibleChanged", (object?)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<bool>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>((object)this, VisibleChanged)));
            __builder.AddComponentParameter(3, "CloseOnOverlayClick", (object?)true);
            __builder.AddComponentParameter(4, "HasXButton", (object?)true);
            __builder.AddComponentParameter(5, "Title", (object?)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(global::Belbeno.Oik.Webadmin.Resources.Localization.L.Button__Debug));
            // Closing goes through OnClose, so any running session is stopped before the parent is
            // told the popup is hidden.
            __builder.AddComponentParameter(6, "Closed", (object?)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create((object)this, new Func<System.Threading.Tasks.Task>(this.OnClose))));
            __builder.AddComponentParameter(7, "class", (object?)"h-[831px] max-h-[831px] w-[774px] max-w-[774px]");
            __builder.AddAttribute(8, "ChildContent", (RenderFragment)((__builder2) =>
            {
                __builder2.OpenElement(9, "div");
                __builder2.AddAttribute(10, "class", "grid grid-cols-2 gap-y-[1px] gap-x-[18px] mb-4 px-4.5");
                // All four radio items share the debugType group. Each one's Checked comes from
                // _selectedType, and each click goes through OnSelectorClick.
                __builder2.OpenComponent<global::Belbeno.Oik.Webadmin.Components.PopupRadioItem>(11);
                __builder2.AddComponentParameter(12, "GroupName", (object?)"debugType");
                __builder2.AddComponentParameter(13, "Label", (object?)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(global::Belbeno.Oik.Webadmin.Resources.Localization.L.CalcConfig__Radio_TraceRunning));
                __builder2.AddComponentParameter(14, "Checked", (object?)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(_selectedType == DebugType.Trace));
                __builder2.AddComponentParameter(15, "Clicked", (object?)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create((object)this, (Func<System.Threading.Tasks.Task>)(() => OnSelectorClick(DebugType.Trace)))));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(16, "\n    ");
                __builder2.OpenComponent<global::Belbeno.Oik.Webadmin.Components.PopupRadioItem>(17);
                __builder2.AddComponentParameter(18, "GroupName", (object?)"debugType");
                __builder2.AddComponentParameter(19, "Label", (object?)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(global::Belbeno.Oik.Webadmin.Resources.Localization.L.CalcConfig__Radio_CheckSyntax));
                __builder2.AddComponentParameter(20, "Checked", (object?)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(_selectedType == DebugType.CheckSyntax));
                __builder2.AddComponentParameter(21, "Clicked", (object?)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create((object)this, (Func<System.Threading.Tasks.Task>)(() => OnSelectorClick(DebugType.CheckSyntax)))));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(22, "\n\n    ");
                __builder2.OpenComponent<global::Belbeno.Oik.Webadmin.Components.PopupRadioItem>(23);
                __builder2.AddComponentParameter(24, "GroupName", (object?)"debugType");
                __builder2.AddComponentParameter(25, "Label", (object?)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(global::Belbeno.Oik.Webadmin.Resources.Localization.L.CalcConfig__Radio_DryRun));
                __builder2.AddComponentParameter(26, "Checked", (object?)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(_selectedType == DebugType.DryRun));
                __builder2.AddComponentParameter(27, "Clicked", (object?)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create((object)this, (Func<System.Threading.Tasks.Task>)(() => OnSelectorClick(DebugType.DryRun)))));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(28, "\n    ");
                __builder2.OpenComponent<global::Belbeno.Oik.Webadmin.Components.PopupRadioItem>(29);
                __builder2.AddComponentParameter(30, "GroupName", (object?)"debugType");
                __builder2.AddComponentParameter(31, "Label", (object?)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(global::Belbeno.Oik.Webadmin.Resources.Localization.L.CalcConfig__Radio_Run));
                __builder2.AddComponentParameter(32, "Checked", (object?)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(_selectedType == DebugType.Run));
                __builder2.AddComponentParameter(33, "Clicked", (object?)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create((object)this, (Func<System.Threading.Tasks.Task>)(() => OnSelectorClick(DebugType.Run)))));
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(34, "\n\n  ");
                __builder2.OpenElement(35, "div");
                __builder2.AddAttribute(36, "class", "flex flex-grow bg-property-grid-input-bg relative overflow-hidden max-h-[675px]");
                __builder2.OpenElement(37, "div");
                __builder2.AddAttribute(38, "class", "flex absolute top-6 right-6");
                __builder2.OpenElement(39, "button");
                __builder2.AddAttribute(40, "class", "flex items-center group mr-4 focus:outline-none");
                // The start button is disabled while a session runs, so the UI cannot start a
                // second polling loop on top of the first.
                __builder2.AddAttribute(41, "disabled", !(_refreshTimer == null));
                __builder2.AddAttribute(42, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>((object)this, new Func<System.Threading.Tasks.Task>(OnStart)));
                __builder2.OpenComponent<global::Belbeno.Oik.Webadmin.Components.BelbenoSvgIcon>(43);
                __builder2.AddComponentParameter(44, "class", (object?)"w-4 h-4 fill-button-color\n                               group-hover:fill-button-flat-hover-color\n                               transition duration-300\n                               group-active:fill-button-flat-pressed-color                                       \n                               group-disabled:fill-button-flat-disabled-color\n                               group-disabled:cursor-not-allowed");
                __builder2.AddComponentParameter(45, "Icon", (object?)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<IBelbenoSvgIcon>(global::Belbeno.Oik.Webadmin.Models.BelbenoSvgIcons.Play));
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(46, "\n\n      ");
                __builder2.OpenElement(47, "button");
                __builder2.AddAttribute(48, "class", "flex items-center group mr-2");
                // The pause button is enabled only during a session and calls Stop.
                __builder2.AddAttribute(49, "disabled", _refreshTimer == null);
                __builder2.AddAttribute(50, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>((object)this, new Func<System.Threading.Tasks.Task>(Stop)));
                __builder2.OpenComponent<global::Belbeno.Oik.Webadmin.Components.BelbenoSvgIcon>(51);
                __builder2.AddComponentParameter(52, "class", (object?)"w-4 h-4 fill-button-color\n                               group-hover:fill-button-flat-hover-color\n                               transition duration-300\n                               group-active:fill-button-flat-pressed-color                                       \n                               group-disabled:fill-button-flat-disabled-color\n                               group-disabled:cursor-not-allowed");
                __builder2.AddComponentParameter(53, "Icon", (object?)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<IBelbenoSvgIcon>(global::Belbeno.Oik.Webadmin.Models.BelbenoSvgIcons.Pause));
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(54, "\n\n      ");
                __builder2.OpenElement(55, "button");
                __builder2.AddAttribute(56, "class", "flex items-center group");
                // Clearing only empties the local list. Polling continues if a session is active,
                // and new lines keep arriving.
                __builder2.AddAttribute(57, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>((object)this, (Action)(() => _traceLog.Clear())));
                __builder2.OpenComponent<global::Belbeno.Oik.Webadmin.Components.BelbenoSvgIcon>(58);
                __builder2.AddComponentParameter(59, "class", (object?)"w-7 h-7 fill-button-color\n                               group-hover:fill-button-flat-hover-color\n                               transition duration-300\n                               group-active:fill-button-flat-pressed-color                                       \n                               group-disabled:fill-button-flat-disabled-color\n                               group-disabled:cursor-not-allowed\n                               group-hover:rotate-[-90deg]");
                __builder2.AddComponentParameter(60, "Icon", (object?)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<IBelbenoSvgIcon>(global::Belbeno.Oik.Webadmin.Models.BelbenoSvgIcons.Clear));
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(61, "\n\n    ");
                __builder2.OpenElement(62, "div");
                __builder2.AddAttribute(63, "class", "flex-grow flex-grow overflow-auto thin-scrollbar px-6 py-2.5");
                __builder2.OpenElement(64, "div");
                __builder2.AddAttribute(65, "class", "flex flex-col");
                // Each record renders as its timestamp string followed by its message, in a
                // monospace row.
                foreach (TmServerLogRecord record in _traceLog)
                {
                    __builder2.OpenElement(66, "div");
                    __builder2.AddAttribute(67, "class", "flex font-mono");
                    __builder2.OpenElement(68, "span");
                    __builder2.AddAttribute(69, "class", "mr-3");
                    __builder2.AddContent(70, record.DateTimeString);
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(71, "\n            ");
                    __builder2.OpenElement(72, "span");
                    __builder2.AddContent(73, record.Message);
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }
                // Marker element that OnAfterRenderAsync scrolls into view, so the newest line
                // stays visible.
                __builder2.AddMarkupContent(74, "<div id=\"trace-end\"></div>");
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
            }
            ));
            __builder.CloseComponent();
        }

        [Inject]
        public ILogger<CalcConfigDebug> Logger { get; set; } = null!;

        [Inject]
        public IJsInterop JsInterop { get; set; } = null!;

        /// <summary>
        /// Used in the remote TM_SERVER/PipeName path for uploaded scripts, and in the
        /// PipeName#FileName pattern that finds the running process and server.
        /// </summary>
        [Parameter]
        [EditorRequired]
        public string PipeName { get; set; } = null!;

        [Parameter]
        [EditorRequired]
        public required CalcTreeItem Item { get; set; }

        [Parameter]
        [EditorRequired]
        public required bool Visible { get; set; }

        [Parameter]
        public required EventCallback<bool> VisibleChanged { get; set; }

        /// <summary>
        /// Scrolls to the trace-end marker after every render while a session runs. Renders while
        /// idle do not scroll, so the user can read the log freely after stopping.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (_refreshTimer == null)
            {
                return;
            }

            await JsInterop.ScrollIntoView("trace-end");
        }

        protected override void OnParametersSet()
        {
            // Re-rendering with the same item keeps the collected lines. Only a different item
            // resets the log.
            if (Item == _item)
            {
                return;
            }

            _traceLog.Clear();

            _item = Item;
        }

        private async Task OnStart()
        {
            if (Item == null)
            {
                return;
            }

            // Trace (0) attaches to the already running process. The other three modes upload the
            // script and start a separate test run.
            switch (_selectedType)
            {
                case DebugType.Trace:
                    await Trace();
                    break;
                default:
                    await TestCalcFile(_selectedType);
                    break;
            }
        }

        /// <summary>
        /// Picking the mode that is already selected does nothing. A different mode first stops any
        /// running session, so lines from the old mode stop arriving, then clears the log.
        /// </summary>
        private async Task OnSelectorClick(DebugType selectedType)
        {
            if (_selectedType == selectedType)
            {
                return;
            }

            if (_refreshTimer != null)
            {
                await Stop();
            }

            _traceLog.Clear();
            _selectedType = selectedType;
            StateHasChanged();
        }

        /// <summary>
        /// Test-run path: upload the script, stop the live process when the mode is Run, start the
        /// test, then register a tracer for it and begin polling.
        /// </summary>
        private async Task TestCalcFile(DebugType debugType)
        {
            // A missing item or missing script content ends here without any message.
            if (Item is not { FileContent: not null })
            {
                return;
            }

            // Every start gets a fresh random name, which becomes the script's file name under
            // TM_SERVER/PipeName on the server.
            var tempCalcFile = Path.GetRandomFileName();
            var isScriptPut = await TryPutTemporaryScript(Item.FileContent, tempCalcFile);
            if (!isScriptPut)
            {
                return;
            }

            string? stoppedProcess = null;
            // Only Run stops the live process for this script. Its identifier is kept so that it
            // can be restarted if the test fails to start, or when polling ends.
            if (debugType == DebugType.Run)
            {
                stoppedProcess = await StopProcess(Item.FileName);
            }

            (uint status, string _, ulong handle, uint processId) = await OikConn.CfsApi.StartTestTmcalc(PipeName, tempCalcFile, (uint)debugType);
            // The mode was sent to StartTestTmcalc as its enum number, for example DryRun as 3. A
            // non-zero status means the test did not start: the uploaded script is deleted, any
            // stopped process is restarted, and no session begins.
            if (status != 0)
            {
                await OikConn.CfsApi.DeleteFile(Path.Combine("TM_SERVER", PipeName, tempCalcFile));
                if (stoppedProcess != null)
                {
                    await OikConn.CfsApi.PmonRestartProcess(stoppedProcess);
                }

                return;
            }

            // Stop later needs the handle and process id to end the test and the temporary name to
            // delete the uploaded script.
            _traceItem = new DebugTraceItem
            {
                ProcessId = processId,
                Handle = handle,
                TemporaryFilePath = tempCalcFile,
                Type = debugType
            };

            // The record itself serves as the trace target, carrying the test's process id with
            // empty names and a zero thread id.
            await OikConn.CfsApi.RegisterTmServerTracer(_traceItem);
            // stoppedProcess is passed to the polling loop, which restarts it after the loop
            // finishes.
            StartRefreshTime(stoppedProcess);
        }

        /// <summary>
        /// Writes the script as UTF-8 to a randomly named local temp file and uploads it to
        /// TM_SERVER/PipeName/tempCalcFile. It then deletes the local copy whether or not the
        /// upload reports success.
        /// </summary>
        private async Task<bool> TryPutTemporaryScript(string fileContent, string tempCalcFile)
        {
            var localFile = Path.Combine(DirectoriesUtil.TempPath, Path.GetRandomFileName());
            await File.WriteAllTextAsync(localFile, fileContent, Encoding.UTF8);
            var (isPut, error) = await OikConn.CfsApi.PutFile(localFile, Path.Combine("TM_SERVER", PipeName, tempCalcFile));
            File.Delete(localFile);
            
            if (isPut)
            {
                return true;
            }

            // On failure it shows an error toast and logs the error returned by PutFile. Returning
            // false makes TestCalcFile abort before anything is started.
            PopupService.ShowToastError("");
            Logger.LogError("{methodName}: {error}", nameof(TryPutTemporaryScript), error);
            return false;
        }

        /// <summary>
        /// Looks up the process by its command line. For example, PipeName P1 and FileName a.cal
        /// give "tmcalc_pc P1#a.cal -FILEa.cal". If found, it stops the process and returns the
        /// lookup's result string for a later restart. Otherwise it returns null, so nothing is
        /// restarted.
        /// </summary>
        private async Task<string?> StopProcess(string fileName)
        {
            (bool isChecked, string resultString) = await OikConn.CfsApi.PmonCheckProcess($"tmcalc_pc {PipeName}#{fileName} -FILE{fileName}");
            if (!isChecked)
            {
                return null;
            }

            await OikConn.CfsApi.PmonStopProcess(resultString);
            return resultString;
        }

        /// <summary>
        /// Trace mode attaches to an already running server whose display name contains
        /// PipeName#FileName. No file is uploaded and no process is stopped.
        /// </summary>
        private async Task Trace()
        {
            if (Item == null)
            {
                return;
            }

            var servers = await OikConn.CfsApi.GetTmServers();
            if (servers == null)
            {
                return;
            }

            // SingleOrDefault throws if more than one server name contains the pattern. With no
            // match, as with a null server list, the method returns without starting a session.
            var server = servers.SingleOrDefault(x => x.DisplayName.Contains($"{PipeName}#{Item.FileName}"));
            if (server == null)
            {
                return;
            }

            await OikConn.CfsApi.RegisterTmServerTracer(server);
            // No process was stopped, so the polling loop gets nothing to restart.
            StartRefreshTime();
        }

        /// <summary>
        /// Disposes the timer first, which ends the polling loop at its next wait. A test run is
        /// then ended and its uploaded script deleted. The tracer is stopped whenever Stop runs,
        /// even if no session was active.
        /// </summary>
        private async Task Stop()
        {
            StopTimer();
            // _traceItem is null in trace mode, so only test runs take this branch.
            if (_traceItem is { Type: not DebugType.Trace })
            {
                await OikConn.CfsApi.StopTestTmcalc(_traceItem.Handle, _traceItem.ProcessId);
                await OikConn.CfsApi.DeleteFile(Path.Combine("TM_SERVER", PipeName, _traceItem.TemporaryFilePath));
            }

            await OikConn.CfsApi.StopTmServerTrace();
            _traceItem = null;
        }

        /// <summary>
        /// Polls once at once, then once per second until StopTimer disposes the timer. At that
        /// point WaitForNextTickAsync returns false and the loop exits, after which a process
        /// stopped for a Run test is restarted. Being async void, it hands control back to its
        /// caller at the first await that yields.
        /// </summary>
        private async void StartRefreshTime(string? stoppedProcess = null)
        {
            // The timer is assigned before the first await, so the session counts as active for
            // the buttons and auto-scroll straight away.
            _refreshTimer = new PeriodicTimer(TimeSpan.FromSeconds(1));
            do
            {
                var message = await OikConn.CfsApi.TraceTmServerLogRecords();
                if (message != null)
                {
                    // Records whose message starts with '#' are not shown.
                    foreach (var textLog in message.Where(textLog => !textLog.Message.StartsWith('#')))
                    {
                        _traceLog.Add(textLog);
                    }

                    // Keeps only the newest 500 lines. For example, with 530 lines RemoveRange(0,
                    // 30) drops the 30 oldest.
                    if (_traceLog.Count > 500)
                    {
                        _traceLog.RemoveRange(0, _traceLog.Count - 500);
                    }

                    // This loop runs outside any UI event callback, so the component has to be
                    // told explicitly to re-render.
                    StateHasChanged();
                }
            } while (_refreshTimer is not null && await _refreshTimer.WaitForNextTickAsync());

            // Trace sessions and non-Run tests pass no process, so nothing is restarted for them.
            if (stoppedProcess == null)
            {
                return;
            }

            await OikConn.CfsApi.PmonRestartProcess(stoppedProcess);
        }

        /// <summary>
        /// Disposing the timer makes a pending or later WaitForNextTickAsync return false, which
        /// ends the polling loop. Clearing the field re-enables the start button and stops the
        /// auto-scroll.
        /// </summary>
        private void StopTimer()
        {
            if (_refreshTimer == null)
            {
                return;
            }

            _refreshTimer?.Dispose();
            _refreshTimer = null;
        }

        /// <summary>
        /// Stops any session before telling the parent that the popup is hidden.
        /// </summary>
        private async Task OnClose()
        {
            await Stop();
            await VisibleChanged.InvokeAsync(false);
        }

        /// <summary>
        /// Disposal stops any session too, so the tracer, the test process and the uploaded script
        /// are cleaned up when the component goes away.
        /// </summary>
        protected override async ValueTask DisposeAsyncCore()
        {
            await Stop();
            await base.DisposeAsyncCore();
        }

        /// <summary>
        /// The numbers are what StartTestTmcalc receives as the test mode: CheckSyntax 1, Run 2,
        /// DryRun 3. Trace, 0, only reaches the attach path in OnStart and is never sent there.
        /// </summary>
        private enum DebugType : uint
        {
            Trace,
            CheckSyntax,
            Run,
            DryRun
        }

        /// <summary>
        /// Trace target for a test run. It holds the handle, process id and temporary file name
        /// that Stop needs, and reports empty names and a zero thread id.
        /// </summary>
        private record DebugTraceItem : ITmServerTraceable
        {
            public DebugType Type { get; init; }

            public ulong Handle { get; init; }

            public string TemporaryFilePath { get; init; } = string.Empty;

            public string Name => string.Empty;

            public string Comment => string.Empty;

            public uint ProcessId { get; init; }

            public uint ThreadId => 0;

            public string DisplayName => string.Empty;
        }
    }
}
