/*
 * Shows a live trace panel for one telemetry point, with a titled header, toggles for the receive
 * and send trace kinds, a start/stop trace button, a clear button and a scrolling list of
 * messages. Messages come in through an event bus subscription and go into a bounded concurrent
 * queue, and a flag marks the view as stale. An update service, built with a one-second interval
 * and UpdateView as its callback, re-renders only when that flag is set. When Options changes, any
 * running trace is stopped, the connection is looked up again by pipe name and the list is
 * emptied.
 */
using System.Collections.Concurrent;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Resources.Localization;
using Belbeno.Oik.Webadmin.Services;
using Belbeno.Oik.Webadmin.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Belbeno.Oik.Webadmin.Components.TmsMonitor;



public class TmsMonitorTrace : OikComponent
{
  private ITmsConnection? _tmsConn;
  private UpdateService _updateService = null!;
  /// <summary>
  /// Set by HandleTraceMessage and Clear, and reset by UpdateView, so a burst of messages between
  /// ticks causes a single render.
  /// </summary>
  private bool _updateNeeded = false;
  private bool _isTracing = false;
  /// <summary>
  /// Set in SetParametersAsync before base assigns the new values, so OnParametersSetAsync knows it
  /// must reset; cleared once the reset has run.
  /// </summary>
  private bool _parameterChanged = false;

  [Inject] public IEventBus EventBus { get; set; } = null!;
  [Inject] public IJsInterop JsInterop { get; set; } = null!;

  [Parameter] public string PipeName { get; set; } = string.Empty;
  [Parameter, EditorRequired] public TmsTraceOptions? Options { get; set; } = null;

  /// <summary>
  /// Enqueuing from the event handler can overlap BuildRenderTree, which enumerates a point-in-time
  /// snapshot of this queue.
  /// </summary>
  private ConcurrentQueue<TmsTraceMessage> _traceQueue = new();

  /// <summary>
  /// Maximum number of messages kept; beyond it the oldest are dropped.
  /// </summary>
  private int _queueLimit = 1000;


  /// <summary>
  /// Only TelReceive and TelSend have toggle buttons, so the relay and queue flags stay set for
  /// every trace started here.
  /// </summary>
  private TmTraceTypes _traceTypes = TmTraceTypes.TelSend |
                                     TmTraceTypes.TelReceive |
                                     TmTraceTypes.TelRelayReceive |
                                     TmTraceTypes.TelRelaySend |
                                     TmTraceTypes.TelQueue;

  private string Headline
  {
    get
    {
      if (Options is not null)
      {
        return Options.Title;
      }
      else
      {
        return string.Empty;
      }
    }
  }

  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {
    builder.OpenElement(0, "div");
    builder.AddAttribute(1, "class", "py-1 flex flex-col flex-grow");

    builder.OpenComponent<MonitorTableHeader>(2);
    builder.AddComponentParameter(3, "WithoutBorder", true);
    builder.AddAttribute(4, "ChildContent", (RenderFragment)(header =>
    {
      header.OpenElement(5, "div");
      header.AddAttribute(6, "class", "flex px-5.5 items-center");
      header.AddContent(7, string.Format(L.Monitors__TraceTitle, Headline));
      header.CloseElement();
    }));
    builder.CloseComponent();
    builder.AddMarkupContent(8, "\n\n  ");

    builder.OpenElement(9, "div");
    builder.AddAttribute(10, "class", "flex w-full px-5.5 py-2 bg-[#3D3E42]");

    builder.OpenComponent<ButtonToggle>(11);
    builder.AddComponentParameter(12, "Icon", (IBelbenoSvgIcon)BelbenoSvgIcons.TraceIn);
    builder.AddComponentParameter(13, "IsActive", _traceTypes.HasFlag(TmTraceTypes.TelReceive));
    builder.AddComponentParameter(14, "Clicked",
      EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleTraceType(TmTraceTypes.TelReceive)));
    builder.AddComponentParameter(15, "title", L.Button_Receiving);
    builder.AddComponentParameter(16, "class", "mr-1");
    builder.CloseComponent();
    builder.AddMarkupContent(17, "\n    ");

    builder.OpenComponent<ButtonToggle>(18);
    builder.AddComponentParameter(19, "Icon", (IBelbenoSvgIcon)BelbenoSvgIcons.TraceOut);
    builder.AddComponentParameter(20, "IsActive", _traceTypes.HasFlag(TmTraceTypes.TelSend));
    builder.AddComponentParameter(21, "Clicked",
      EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleTraceType(TmTraceTypes.TelSend)));
    builder.AddComponentParameter(22, "title", L.Button_Relay);
    builder.AddComponentParameter(23, "class", "mr-1");
    builder.CloseComponent();
    builder.AddMarkupContent(24, "\n\n    ");

    builder.OpenComponent<ButtonMonitorTrace>(25);
    builder.AddComponentParameter(26, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleTrace));
    builder.AddComponentParameter(27, "IsActive", _isTracing);
    builder.AddComponentParameter(28, "title", L.Button__Trace);
    builder.AddComponentParameter(29, "class", "mr-10");
    builder.CloseComponent();
    builder.AddMarkupContent(30, "\n\n    ");

    builder.OpenComponent<ToolbarClear>(31);
    builder.AddComponentParameter(32, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, Clear));
    builder.CloseComponent();

    builder.CloseElement();
    builder.AddMarkupContent(33, "\n\n  ");

    builder.OpenElement(34, "div");
    builder.AddAttribute(35, "class", "flex flex-col flex-grow px-5.5 py-2.5 bg-property-grid-input-bg \n              text-sm text-text-color font-mono \n              overflow-y-auto thin-scrollbar");
    foreach (TmsTraceMessage msg in _traceQueue)
    {
      // Any other kind, such as relay or queue messages, is listed without an arrow glyph.
      BelbenoGlyph glyph = msg.Type switch
      {
        TmTraceTypes.TelReceive => BelbenoGlyph.ArrowLeft,
        TmTraceTypes.TelSend    => BelbenoGlyph.ArrowRight,
        _                       => BelbenoGlyph.None
      };

      builder.OpenElement(36, "div");
      builder.AddAttribute(37, "class", "flex");
      builder.OpenComponent<IconBelbeno>(38);
      builder.AddComponentParameter(39, "Glyph", glyph);
      builder.AddComponentParameter(40, "class", "mr-2");
      builder.CloseComponent();
      builder.AddMarkupContent(41, "\n          ");
      builder.OpenElement(42, "span");
      builder.AddContent(43, msg.Text);
      builder.CloseElement();
      builder.CloseElement();
    }
    // Empty anchor at the end of the list, scrolled into view by OnAfterRenderAsync while tracing.
    builder.AddMarkupContent(44, "<div class=\"flex\" id=\"trace-end\"></div>");
    builder.CloseElement();

    builder.CloseElement();
  }

  public override async Task SetParametersAsync(ParameterView parameters)
  {
    // This is the incoming Options value, read before base applies it, so it can be compared with
    // the value still held by the component.
    TmsTraceOptions? old = parameters.GetValueOrDefault<TmsTraceOptions>(nameof(Options));
    Task stopping = Task.CompletedTask;

    if (old != this.Options)
    {
      _parameterChanged = true;
      // The running trace is stopped with the connection and options it was started with.
      stopping = StopTracer();
      // Cleared at once so the StopTracer call in OnParametersSetAsync does nothing and the trace
      // isn't stopped twice.
      _isTracing = false;
    }
    await base.SetParametersAsync(parameters);
    // Awaited only after the base call, so applying parameters isn't held up by the stop request;
    // a failure from stopping surfaces here.
    await stopping;
  }

  protected override async Task OnParametersSetAsync()
  {
    if (!_parameterChanged)
    {
      return;
    }
    // The connection is looked up again because the new options may belong to a different pipe.
    _tmsConn = OikConn.GetTmsConnection(this.PipeName);
    _traceQueue.Clear();
    _updateNeeded = false;

    await StopTracer();
    _isTracing = false;

    _parameterChanged = false;
  }

  protected override void OnInitialized()
  {
    // The service is created before subscribing, so a message handled right away finds a valid
    // update service.
    _updateService = new UpdateService(TimeSpan.FromSeconds(1), UpdateView);
    EventBus.Subscribe<TmsTraceMessageEvent>(HandleTraceMessage);
    _updateService.Start();
  }

  protected override async Task OnAfterRenderAsync(bool firstRender)
  {
    // Auto-scroll happens only while tracing, so a stopped list keeps the position the user
    // scrolled to.
    if (_isTracing)
    {
      await JsInterop.ScrollIntoView("trace-end");
    }
  }

  private async Task ToggleTrace()
  {
    // Without a connection or options there is nothing to trace, and the button does nothing.
    if (_tmsConn is null || Options is null)
    {
      return;
    }
    if (_isTracing)
    {
      await _tmsConn.StopTrace(Options.Ch, Options.Rtu, Options.Point, Options.Type);
    }
    else
    {
      await _tmsConn.StartTrace(Options.Ch, Options.Rtu, Options.Point, Options.Type, _traceTypes);
    }
    // Flipped only after the call completes, so if it throws, the button state still matches the
    // trace.
    _isTracing = !_isTracing;
  }

  private async Task ToggleTraceType(TmTraceTypes type)
  {

    // XOR toggles a single flag. For example, the default set XOR TelReceive removes receive, and
    // a second click adds it back. The set changes even when not tracing, so the next start uses
    // it.
    _traceTypes ^= type;
    if (!_isTracing || _tmsConn is null || Options is null)
    {
      return;
    }

    // A running trace is restarted so the new flag set takes effect at once.
    await _tmsConn.RestartTrace(Options.Ch, Options.Rtu, Options.Point, Options.Type, _traceTypes);
    return;
  }


  private async Task UpdateView()
  {
    if (!_updateNeeded)
    {
      return;
    }
    _updateNeeded = false;
    // Called from the update service callback, so rendering is marshalled onto the component's
    // dispatcher.
    await InvokeAsync(StateHasChanged);
  }

  private void HandleTraceMessage(TmsTraceMessageEvent ev)
  {
    foreach (TmsTraceMessage msg in ev.Messages)
    {
      // Keeps the queue at _queueLimit. With 1000 messages queued, each new one first drops the
      // oldest.
      if (_traceQueue.Count >= _queueLimit)
      {
        _traceQueue.TryDequeue(out _);
      }
      _traceQueue.Enqueue(msg);
    }
    _updateNeeded = true;
  }

  private void Clear()
  {
    _traceQueue.Clear();
    // The cleared list shows on the next update tick, not immediately.
    _updateNeeded = true;
  }

  private async Task StopTracer()
  {
    if (_tmsConn is not null &&
        Options is not null &&
        _isTracing && Options.Type != TmType.Undefined)
    {
      await _tmsConn.StopTrace(Options.Ch, Options.Rtu, Options.Point, Options.Type);
    }
  }

  protected override async ValueTask DisposeAsyncCore()
  {
    // Unsubscribing first means no new messages arrive while the trace is being stopped.
    EventBus.Unsubscribe<TmsTraceMessageEvent>(HandleTraceMessage);
    await StopTracer();

    if (_updateService is not null)
    {
      await _updateService.DisposeAsync();
    }
  }
}
