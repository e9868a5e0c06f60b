/*
 * Loads a scheme from XML and draws it. The parsing constructor deserializes the scheme and its
 * style, then builds each node or link through a local factory and fills it from the XML. It
 * indexes elements by Guid, orders them by Z in SortedElements, and computes the scene bound.
 * Telemetry bindings share one tag object per address through the three Indexed dictionaries.
 * Property changes on those shared tags come back through OnTmChanged as the TmStatusChanged,
 * TmAnalogChanged and TmAccumChanged events. Painting, hit-testing, search and topology or
 * customization updates all walk SortedElements, so they only see elements after
 * PrepareSortedElements has run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements;
using Belbeno.Oik.Modules.Scheme.Model;
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using Belbeno.Oik.Utils.Services;
using Newtonsoft.Json;
using Serilog;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel;

public partial class Scene
{
  /// <summary>
  /// Used by SetBound, which moves each edge of the element extent inward by this amount. For
  /// extents 100..900 on X, Bound spans 150..850.
  /// </summary>
  public const float BoundMargin = 50f;
  /// <summary>
  /// Element drawn with the selection overlay in Paint. It is set by SetElementToHighlight, and
  /// null means nothing is highlighted.
  /// </summary>
  private Element _elementToHighlight;

  /// <summary>
  /// True as soon as any binding has registered a tag in one of the three indexes. ClearBindings
  /// leaves these dictionaries as they are.
  /// </summary>
  public bool HasTelemetry => IndexedTmStatuses.Count > 0 || IndexedTmAnalogs.Count > 0 || IndexedTmAccums.Count > 0;

  /// <summary>
  /// Delegates to each element, so it only reaches elements already copied into SortedElements.
  /// </summary>
  public void ClearBindings()
  {
    foreach (Element sortedElement in SortedElements)
      sortedElement.ClearBindings();
  }

  /// <summary>
  /// Builds the binding, then runs all three handlers. Each handler returns at once unless the tag
  /// is of its kind. A handler may replace binding.TmTag with the instance already indexed for that
  /// address. That is why element.AddBinding must come last: the element then stores the shared
  /// tag, and a later update of the shared tag reaches every element bound to that address.
  /// </summary>
  public void AddBinding(
    Element element,
    CimBindingType bindingType,
    TmAddr tmAddr)
  {
    CimBinding binding = new CimBinding()
    {
      EquipmentId = element.Id,
      BindingType = bindingType,
      TmTag = Tm.Interfaces.TmTag.Create(tmAddr)
    };
    HandleTmStatusBinding(element, binding);
    HandleTmAnalogBinding(element, binding);
    HandleTmAccumBinding(element, binding);
    element.AddBinding(binding);
  }

  /// <summary>
  /// The first binding for an address puts its tag into IndexedTmStatuses. Later bindings to the
  /// same ToTma key are redirected to that instance. Only a Main binding makes the tag the
  /// element's MainTmStatus, but the Sd-family bindings also register the element in the tag's
  /// Reference list.
  /// </summary>
  private void HandleTmStatusBinding(Element element, CimBinding binding)
  {
    if (!(binding.TmTag is Tm.Interfaces.TmStatus boundTmStatus))
      return;
    int key = boundTmStatus.TmAddr.ToTma();
    if (!IndexedTmStatuses.TryGetValue(key, out Tm.Interfaces.TmStatus indexedTmStatus))
    {
      indexedTmStatus = boundTmStatus;
      IndexedTmStatuses.Add(key, indexedTmStatus);
    }
    else
      binding.TmTag = indexedTmStatus;
    // A Main binding both subscribes the element and sets the main status. Bindings of other types
    // never change MainTmStatus.
    if (binding.BindingType == CimBindingType.Main)
    {
      AddTmTagToUsedForScene(element, indexedTmStatus);
      element.MainTmStatus = indexedTmStatus;
    }
    // Any binding type other than Main or the three Sd kinds leaves the element out of the tag's
    // Reference list.
    if (binding.BindingType != CimBindingType.Sd && binding.BindingType != CimBindingType.SdSnapshot && binding.BindingType != CimBindingType.SdscCollect)
      return;
    AddTmTagToUsedForScene(element, indexedTmStatus);
  }

  /// <summary>
  /// Same shared-instance indexing as for statuses, keyed by ToTma. Only an AnalogString binding
  /// subscribes the element and sets MainTmAnalog.
  /// </summary>
  private void HandleTmAnalogBinding(Element element, CimBinding binding)
  {
    if (!(binding.TmTag is Tm.Interfaces.TmAnalog boundTmAnalog))
      return;
    int key = boundTmAnalog.TmAddr.ToTma();
    if (!IndexedTmAnalogs.TryGetValue(key, out Tm.Interfaces.TmAnalog indexedTmAnalog))
    {
      indexedTmAnalog = boundTmAnalog;
      IndexedTmAnalogs.Add(key, indexedTmAnalog);
    }
    else
      binding.TmTag = indexedTmAnalog;
    if (binding.BindingType != CimBindingType.AnalogString)
      return;
    AddTmTagToUsedForScene(element, indexedTmAnalog);
    element.MainTmAnalog = indexedTmAnalog;
  }

  /// <summary>
  /// Same scheme for accumulators. Only a Main2 binding subscribes the element and sets
  /// MainTmAccum.
  /// </summary>
  private void HandleTmAccumBinding(Element element, CimBinding binding)
  {
    if (!(binding.TmTag is Tm.Interfaces.TmAccum boundTmAccum))
      return;
    int key = boundTmAccum.TmAddr.ToTma();
    if (!IndexedTmAccums.TryGetValue(key, out Tm.Interfaces.TmAccum indexedTmAccum))
    {
      indexedTmAccum = boundTmAccum;
      IndexedTmAccums.Add(key, indexedTmAccum);
    }
    else
      binding.TmTag = indexedTmAccum;
    if (binding.BindingType != CimBindingType.Main2)
      return;
    AddTmTagToUsedForScene(element, indexedTmAccum);
    element.MainTmAccum = indexedTmAccum;
  }

  /// <summary>
  /// Reference is created lazily as a List&lt;Element&gt;. OnTmChanged is attached only in that
  /// same branch, so each tag gets one handler however many elements it serves. An element bound
  /// twice, for example through Main and Sd, is listed twice. If Reference already holds something
  /// that is not a List&lt;Element&gt;, this call records nothing and attaches no handler.
  /// </summary>
  private void AddTmTagToUsedForScene(Element element, Tm.Interfaces.TmTag tmTag)
  {
    if (tmTag.Reference == null)
    {
      tmTag.Reference = new List<Element>();
      tmTag.PropertyChanged += new PropertyChangedEventHandler(OnTmChanged);
    }
    (tmTag.Reference as List<Element>)?.Add(element);
  }

  /// <summary>
  /// Each record is matched by its Tma against the index, and addresses no element is bound to are
  /// ignored. Updating the shared tag means every element holding it sees the new value. Any
  /// PropertyChanged it raises reaches OnTmChanged if the tag was registered through
  /// AddTmTagToUsedForScene.
  /// </summary>
  public void UpdateChangedTmStatuses(IReadOnlyCollection<TmStatusRecord> tmStatuses)
  {
    foreach (TmStatusRecord tmStatusRecord in tmStatuses)
    {
      if (IndexedTmStatuses.TryGetValue(tmStatusRecord.Tma, out Tm.Interfaces.TmStatus tmStatus))
        tmStatus.UpdateValueFromRecord(tmStatusRecord);
    }
  }

  /// <summary>
  /// Analog counterpart of UpdateChangedTmStatuses. Records whose Tma is not indexed are skipped.
  /// </summary>
  public void UpdateChangedTmAnalogs(IReadOnlyCollection<TmAnalogRecord> tmAnalogs)
  {
    foreach (TmAnalogRecord tmAnalogRecord in tmAnalogs)
    {
      if (IndexedTmAnalogs.TryGetValue(tmAnalogRecord.Tma, out Tm.Interfaces.TmAnalog tmAnalog))
        tmAnalog.UpdateValueFromRecord(tmAnalogRecord);
    }
  }

  /// <summary>
  /// Accumulator counterpart of UpdateChangedTmStatuses. Records whose Tma is not indexed are
  /// skipped.
  /// </summary>
  public void UpdateChangedTmAccums(IReadOnlyCollection<TmAccumRecord> tmAccums)
  {
    foreach (TmAccumRecord tmAccumRecord in tmAccums)
    {
      if (IndexedTmAccums.TryGetValue(tmAccumRecord.Tma, out Tm.Interfaces.TmAccum tmAccum))
        tmAccum.UpdateValueFromRecord(tmAccumRecord);
    }
  }

  /// <summary>
  /// Keyed by TmAddr.ToTma(), one tag instance per address, filled only by HandleTmStatusBinding.
  /// </summary>
  public Dictionary<int, Tm.Interfaces.TmStatus> IndexedTmStatuses { get; } = new Dictionary<int, Tm.Interfaces.TmStatus>();

  public Dictionary<int, Tm.Interfaces.TmAnalog> IndexedTmAnalogs { get; } = new Dictionary<int, Tm.Interfaces.TmAnalog>();

  public Dictionary<int, Tm.Interfaces.TmAccum> IndexedTmAccums { get; } = new Dictionary<int, Tm.Interfaces.TmAccum>();

  /// <summary>
  /// Filled by PrepareSortedElements in ascending Z. Drawing walks it forward, so higher Z paints
  /// later and on top, and hit-testing walks it backward.
  /// </summary>
  public List<Element> SortedElements { get; } = new List<Element>();

  /// <summary>
  /// Filled by AddElement, which rejects a second element with the same Id. PrepareSortedElements
  /// reads its values.
  /// </summary>
  public Dictionary<Guid, Element> IndexedElements { get; } = new Dictionary<Guid, Element>();

  /// <summary>
  /// Keyed by the style's voltage StyleKey. It is used for element colors and as the fallback
  /// lookup in GetColor.
  /// </summary>
  public Dictionary<string, VoltageLevel> VoltageLevels { get; } = new Dictionary<string, VoltageLevel>();

  public Dictionary<int, DetailLevel> DetailLevels { get; } = new Dictionary<int, DetailLevel>();

  /// <summary>
  /// Cache of parsed custom element shapes, filled lazily by TryGetCustomElementsLibItem so each
  /// custom class is parsed once per scene.
  /// </summary>
  public Dictionary<Guid, CustomElementLibItem> CustomElementsLibrary { get; } = new Dictionary<Guid, CustomElementLibItem>();

  public List<SchemeCustomization> Customizations { get; } = new List<SchemeCustomization>();

  public CimSchemeLevel Level { get; private set; } = CimSchemeLevel.Level3;

  public float SchemeCurrentScale { get; private set; }

  /// <summary>
  /// Starts at the drawing default. UpdateElementsWithCustomizations resets it and may override it.
  /// </summary>
  public SKColor ColorIsGrounded { get; private set; } = Draw.ColorIsGroundedDefault;

  public SKColor ColorIsNotVoltaged { get; private set; } = Draw.ColorIsNotVoltagedDefault;

  /// <summary>
  /// Filled by InitElementsScriptEngine and iterated by InvokeScriptsUpdate.
  /// </summary>
  public List<Element> ElementsWithScript { get; } = new List<Element>();

  /// <summary>
  /// Each entry pairs a name with script text. The third one also lists ARG_X and ARG_Y, which
  /// appear as bare names in its content.
  /// </summary>
  public List<SchemeScriptMacro> ScriptMacros { get; } = new List<SchemeScriptMacro>()
  {
    new SchemeScriptMacro()
    {
      Name = "FN_MOVE_ELEMENT",
      Content = "\n        var ts = initTmStatusMain();\n        \n        function update() {\n          if (isTmStatusFlagRaised(ts, tmFlagUnreliable)) {\n          }\n          else if (isTmStatusOn(ts)) {\n            setProperty('x', getProperty('x') + 10);\n            setProperty('y', getProperty('y') + 5);\n          }\n          else {\n            setProperty('x', getProperty('x') - 10);\n            setProperty('y', getProperty('y') - 5);\n          }\n        }"
    },
    new SchemeScriptMacro()
    {
      Name = "FN_MOVE_ELEMENT_WITH_GLOBAL",
      Content = "\n        function update() {\n          if (isTmStatusFlagRaised(_TS, tmFlagUnreliable)) {\n          }\n          else if (isTmStatusOn(_TS)) {\n            setProperty('x', getProperty('x') + 10);\n            setProperty('y', getProperty('y') + 5);\n          }\n          else {\n            setProperty('x', getProperty('x') - 10);\n            setProperty('y', getProperty('y') - 5);\n          }\n        }"
    },
    new SchemeScriptMacro()
    {
      Name = "FN_MOVE_ELEMENT_WITH_AND_ARGS",
      Args = new List<string>()
      {
        "ARG_X",
        "ARG_Y"
      },
      Content = "\n        var ts = initTmStatusMain();\n        \n        function update() {\n          if (isTmStatusFlagRaised(ts, tmFlagUnreliable)) {\n          }\n          else if (isTmStatusOn(ts)) {\n            setProperty('x', getProperty('x') + ARG_X);\n            setProperty('y', getProperty('y') + ARG_Y);\n          }\n          else {\n            setProperty('x', getProperty('x') - ARG_X);\n            setProperty('y', getProperty('y') - ARG_Y);\n          }\n        }"
    }
  };

  /// <summary>
  /// Creates the event collections. The parsing constructor chains here, so the events exist before
  /// any binding or tag change can raise them.
  /// </summary>
  public Scene()
  {
    TmStatusChanged = new EventHandlerCollection<Tm.Interfaces.TmStatus>();
    TmAnalogChanged = new EventHandlerCollection<Tm.Interfaces.TmAnalog>();
    TmAccumChanged = new EventHandlerCollection<Tm.Interfaces.TmAccum>();
    TobChanged = new EventHandlerCollection<Tob>();
    ScriptPropertyChanged = new EventHandlerCollection<Element, (string propertyName, string message)>();
    ScriptMessageLogged = new EventHandlerCollection<string>();
  }

  /// <summary>
  /// PrepareBound runs and Scene is set before indexing, so these happen even when indexing fails.
  /// A duplicate Id makes Dictionary.Add throw. That is caught and logged together with the element
  /// already indexed. The new element is then absent from IndexedElements and therefore from
  /// SortedElements.
  /// </summary>
  public void AddElement(Element element)
  {
    element.PrepareBound();
    element.Scene = this;
    try
    {
      IndexedElements.Add(element.Id, element);
    }
    catch (Exception ex)
    {
      Logger.Error<Element>(ex, "Error adding element {Element}", element);
      if (IndexedElements.TryGetValue(element.Id, out Element indexedElement))
        Logger.Error<Element>("Already indexed element {Element}", indexedElement);
    }
  }

  /// <summary>
  /// Only appends. Nothing changes on screen until UpdateElementsWithCustomizations runs.
  /// </summary>
  public void AddCustomization(SchemeCustomization customization)
  {
    Customizations.Add(customization);
  }

  /// <summary>
  /// Dispatches on the sender's runtime type. The property name is ignored, so every property
  /// change on a registered tag raises the matching event. Senders of any other type are dropped.
  /// </summary>
  private void OnTmChanged(object sender, PropertyChangedEventArgs e)
  {
    switch (sender)
    {
      case Tm.Interfaces.TmStatus tmStatus:
        TmStatusChanged.RaiseOnCurrentThread(tmStatus);
        break;
      case Tm.Interfaces.TmAnalog tmAnalog:
        TmAnalogChanged.RaiseOnCurrentThread(tmAnalog);
        break;
      case Tm.Interfaces.TmAccum tmAccum:
        TmAccumChanged.RaiseOnCurrentThread(tmAccum);
        break;
    }
  }

  /// <summary>
  /// Resets every sorted element to UnknownTopology before a new topology snapshot is applied.
  /// </summary>
  public void ClearAllElementsTopology()
  {
    foreach (Element sortedElement in SortedElements)
      sortedElement.TopologyStatus = CimTopologyStatus.UnknownTopology;
  }

  /// <summary>
  /// Ids with no indexed element yield an empty list, so they are skipped without error.
  /// </summary>
  public void UpdateChangedElementsTopology(
    Dictionary<Guid, CimTopologyStatus> changedElements)
  {
    foreach (KeyValuePair<Guid, CimTopologyStatus> changedElement in changedElements)
    {
      foreach (Element allElementsById in FindAllElementsById(changedElement.Key))
        allElementsById.TopologyStatus = changedElement.Value;
    }
  }

  /// <summary>
  /// Only elements implementing IDependableOnTopologyElement recompute their look from
  /// TopologyStatus.
  /// </summary>
  public void UpdateElementsWithTopology()
  {
    foreach (Element sortedElement in SortedElements)
    {
      if (sortedElement is IDependableOnTopologyElement topologyElement)
        topologyElement.UpdateTopology();
    }
  }

  /// <summary>
  /// An element needs both a main analog or accumulator tag and the IAnalogElement interface for
  /// its text to be refreshed.
  /// </summary>
  public void UpdateElementsWithTmAnalogsAndAccums()
  {
    foreach (Element sortedElement in SortedElements)
    {
      if ((sortedElement.HasMainTmAnalog || sortedElement.HasMainTmAccum) && sortedElement is IAnalogElement analogElement)
        analogElement.UpdateText();
    }
  }

  /// <summary>
  /// With no customizations it returns before touching anything, so colors set earlier stay.
  /// Otherwise both colors go back to their defaults first, so a customization that was removed no
  /// longer applies. When several entries match the same key, the last one wins. Every element then
  /// reapplies its own customizations.
  /// </summary>
  public void UpdateElementsWithCustomizations()
  {
    if (Customizations.Count == 0)
      return;
    ColorIsNotVoltaged = Draw.ColorIsNotVoltagedDefault;
    ColorIsGrounded = Draw.ColorIsGroundedDefault;
    foreach (SchemeCustomization customization in Customizations)
    {
      // The text is lowercased invariantly, so the two recognized keys match in any case. A null
      // VoltageLevel yields null and falls to default.
      switch (customization.VoltageLevel?.ToLowerInvariant())
      {
        case "обесточено":
          ColorIsNotVoltaged = Util.GetSkColor(customization.Color);
          continue;
        case "заземлено":
          ColorIsGrounded = Util.GetSkColor(customization.Color);
          continue;
        default:
          continue;
      }
    }
    foreach (Element sortedElement in SortedElements)
      sortedElement.SetCustomizations();
  }

  /// <summary>
  /// Appends and does not clear, so each call adds every indexed element again. OrderBy is stable,
  /// so equal Z values keep the dictionary's enumeration order.
  /// </summary>
  public void PrepareSortedElements()
  {
    SortedElements.AddRange(IndexedElements.Values.OrderBy(el => el.Z));
  }

  /// <summary>
  /// Comes from the scheme's sheet size when it parses. Otherwise SetBound derives it from the
  /// element extents.
  /// </summary>
  public int SizeX { get; private set; }

  public int SizeY { get; private set; }

  public SKColor BgColor { get; private set; }

  /// <summary>
  /// Derived from BgColor in the constructor. It serves as the fallback color for windings and
  /// transparent topology elements, and its copy at alpha 80 is InvertedBgColorTransparent.
  /// </summary>
  public SKColor InvertedBgColor { get; private set; }

  public SKColor InvertedBgColorTransparent { get; private set; }

  public SKRect Bound { get; private set; }

  public bool IsHighlightAbnormalStatusesActive { get; private set; }

  public bool IsHighlightNormalOffForNonGroundingStatusesActive { get; private set; }

  public bool IsOutputDebugInformationActive { get; private set; }

  public bool IsTopologyTraceActive { get; private set; }

  /// <summary>
  /// Permitted grounds are drawn and hit-tested only in PortableGround bindings mode.
  /// </summary>
  private bool ShowPermittedGrounds => this.BindingsMode == CimSchemeBindingsMode.PortableGround;

  /// <summary>
  /// Clears with BgColor, then applies pan (x, y) and zoom (scale) so elements draw in scene units.
  /// An element is drawn only if it is not hidden, intersects the visible scene rectangle and suits
  /// the detail level for this scale. Overlays are collected in lists and drawn after the loop, so
  /// they sit above every element whatever its Z. They go in this order: placards, highlight,
  /// permitted grounds, abnormal statuses, normal-off statuses.
  /// </summary>
  public void Paint(SKCanvas canvas, float x, float y, float scale, int canvasWidth, int canvasHeight)
  {
    Stopwatch stopwatch = Stopwatch.StartNew();
    SchemeCurrentScale = scale;
    canvas.Clear(BgColor);
    canvas.Translate(x, y);
    canvas.Scale(scale);
    List<Element> elementsWithPlacards = new List<Element>();
    List<Element> elementsWithPermittedGround = new List<Element>();
    List<Element> elementsWithAbnormalStatus = new List<Element>();
    List<Element> elementsWithNormalOffStatus = new List<Element>();
    int visibleElementCount = 0;
    foreach (Element sortedElement in SortedElements)
    {
      // GetCanvasScreen turns the pixel viewport into scene coordinates so it can be compared with
      // element bounds.
      if (!sortedElement.IsHidden && sortedElement.IsVisibleOnScreen(Scene.GetCanvasScreen(x, y, scale, canvasWidth, canvasHeight)) && sortedElement.IsDetailLevelVisibleNow(scale))
      {
        ++visibleElementCount;
        if (sortedElement.IsDummy)
        {
          // Dummies draw in scene coordinates without the per-element transform.
          sortedElement.PaintDummy(canvas);
        }
        else
        {
          // Save and Restore confine the element's translate, rotate, mirror and scale to its own
          // Paint. The label is drawn after Restore, in scene coordinates.
          canvas.Save();
          Scene.TransformForElement(canvas, sortedElement);
          sortedElement.Paint(canvas);
          canvas.Restore();
          sortedElement.PaintLabel(canvas);
          if (sortedElement.HasPlacards)
            elementsWithPlacards.Add(sortedElement);
        }
        // An element whose ground placard is already shown does not also get the permitted-ground
        // marker.
        if (ShowPermittedGrounds && sortedElement.IsGroundPermitted && !sortedElement.HasGroundPlacard)
          elementsWithPermittedGround.Add(sortedElement);
        if (IsHighlightAbnormalStatusesActive && sortedElement.HasMainTmStatus && sortedElement.MainTmStatus.IsAbnormal)
          elementsWithAbnormalStatus.Add(sortedElement);
        // Grounding devices are left out of the normal-off highlight.
        if (IsHighlightNormalOffForNonGroundingStatusesActive && !(sortedElement is IGroundingDeviceElement) && sortedElement.HasMainTmStatus && sortedElement.MainTmStatus.IsNormalStatusOff)
          elementsWithNormalOffStatus.Add(sortedElement);
      }
    }
    foreach (Element element in elementsWithPlacards)
      element.PaintPlacards(canvas);
    // Drawn outside the visibility filters, so a highlighted element gets its overlay even when it
    // is off screen or hidden.
    _elementToHighlight?.PaintIsSelected(canvas);
    elementsWithPermittedGround.ForEach(el => el.PermittedGround.Paint(canvas));
    elementsWithAbnormalStatus.ForEach(el => el.PaintHasAbnormalStatus(canvas));
    elementsWithNormalOffStatus.ForEach(el => el.PaintHasNormalOffStatus(canvas));
    // Measured before the debug text, so the logged time covers the scene only.
    long elapsedMilliseconds = stopwatch.ElapsedMilliseconds;
    Logger.Debug<int, long>("Canvas draw: elements {Elements}, elapsed {Elapsed} ms", visibleElementCount, elapsedMilliseconds);
    if (!IsOutputDebugInformationActive)
      return;
    // ResetMatrix drops pan and zoom, so the debug text stays at fixed pixel positions.
    canvas.ResetMatrix();
    using (SKPaint paint = new SKPaint())
    {
      paint.Typeface = FontUtil.GetTypeface(true, false);
      paint.TextSize = 16f;
      paint.Color = SKColors.Red;
      canvas.DrawText($"{(int) x}:{(int) y}     {scale:0.00}", new SKPoint(20f, 30f), paint);
      canvas.DrawText($"{Level}", new SKPoint(20f, 55f), paint);
      canvas.DrawText($"Элем.: {visibleElementCount}     ТС: {IndexedTmStatuses.Count}     ТИ: {IndexedTmAnalogs.Count}", new SKPoint(20f, 80f), paint);
      canvas.DrawText($"Время:  {elapsedMilliseconds} мс", new SKPoint(20f, 105f), paint);
    }
  }

  /// <summary>
  /// Renders offscreen and writes a PNG to the caller's stream. The stream is not disposed here. A
  /// width or height of -1 means the sheet size, so the defaults render the whole sheet at scale 1
  /// from the origin. Unlike Paint, it draws no highlight, permitted-ground or status overlays.
  /// Placards are chosen by a non-null Placards list rather than HasPlacards.
  /// </summary>
  public void PaintToStream(
    Stream outputStream,
    float x = 0.0f,
    float y = 0.0f,
    float scale = 1f,
    int canvasWidth = -1,
    int canvasHeight = -1)
  {
    SchemeCurrentScale = scale;
    if (canvasWidth == -1)
      canvasWidth = SizeX;
    if (canvasHeight == -1)
      canvasHeight = SizeY;
    using (SKSurface skSurface = SKSurface.Create(new SKImageInfo(canvasWidth, canvasHeight)))
    {
      SKCanvas canvas = skSurface.Canvas;
      canvas.Clear(BgColor);
      canvas.Translate(x, y);
      canvas.Scale(scale);
      List<Element> elementsWithPlacards = new List<Element>();
      foreach (Element sortedElement in SortedElements)
      {
        if (!sortedElement.IsHidden && sortedElement.IsVisibleOnScreen(Scene.GetCanvasScreen(x, y, scale, canvasWidth, canvasHeight)) && sortedElement.IsDetailLevelVisibleNow(scale))
        {
          if (sortedElement.IsDummy)
          {
            sortedElement.PaintDummy(canvas);
          }
          else
          {
            canvas.Save();
            Scene.TransformForElement(canvas, sortedElement);
            sortedElement.Paint(canvas);
            canvas.Restore();
            sortedElement.PaintLabel(canvas);
            if (sortedElement.Placards != null)
              elementsWithPlacards.Add(sortedElement);
          }
        }
      }
      foreach (Element element in elementsWithPlacards)
        element.PaintPlacards(canvas);
      if (SchemeSettings.SchemeAddTimestampToStream)
      {
        canvas.ResetMatrix();
        using (SKPaint paint = new SKPaint())
        {
          paint.Typeface = FontUtil.GetTypeface(false, false);
          paint.TextSize = 12f;
          paint.Color = Draw.ColorDateTime;
          // Local time, drawn after ResetMatrix so it stays at a fixed pixel spot.
          canvas.DrawText(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"), new SKPoint(10f, 20f), paint);
        }
      }
      // The surface is snapshotted only after all drawing, including the timestamp, has finished.
      using (SKImage image = skSurface.Snapshot())
      {
        using (SKData skData = image.Encode(SKEncodedImageFormat.Png, 100))
          skData.SaveTo(outputStream);
      }
    }
  }

  /// <summary>
  /// Draws red marks for unacknowledged main statuses on a separate canvas. Clear() with no color
  /// leaves it transparent, so it can be laid over the scheme. Disabled returns before clearing, so
  /// that canvas keeps whatever it held.
  /// </summary>
  public void PaintUnacked(
    SKCanvas canvas,
    float x,
    float y,
    float scale,
    int canvasWidth,
    int canvasHeight)
  {
    if (SchemeSettings.SchemeUnackedStyle == SettingsSchemeUnackedStyle.Disabled)
      return;
    canvas.Clear();
    canvas.Translate(x, y);
    canvas.Scale(scale);
    using (SKPaint paint = new SKPaint())
    {
      // Fill fills the rectangle. Frame and FrameAnimation both draw a 3-unit outline. Any other
      // style keeps the default paint.
      switch (SchemeSettings.SchemeUnackedStyle)
      {
        case SettingsSchemeUnackedStyle.Fill:
          paint.IsStroke = false;
          paint.Color = SKColors.Red;
          break;
        case SettingsSchemeUnackedStyle.Frame:
        case SettingsSchemeUnackedStyle.FrameAnimation:
          paint.IsStroke = true;
          paint.StrokeWidth = 3f;
          paint.Color = SKColors.Red;
          break;
      }
      foreach (Element sortedElement in SortedElements)
      {
        // Uses the same visibility filters as Paint, plus a non-dummy element with a main status
        // that is unacked.
        if (!sortedElement.IsDummy && sortedElement.MainTmStatus != null && sortedElement.MainTmStatus.IsUnacked && !sortedElement.IsHidden && sortedElement.IsVisibleOnScreen(Scene.GetCanvasScreen(x, y, scale, canvasWidth, canvasHeight)) && sortedElement.IsDetailLevelVisibleNow(scale))
        {
          // Grows the rectangle by 2 units on every side, so Bound 10,10,30,20 becomes 8,8,32,22.
          SKRect rect = sortedElement.Bound;
          rect.Inflate(2f, 2f);
          canvas.DrawRect(rect, paint);
        }
      }
    }
  }

  /// <summary>
  /// Takes the minimum left and top and the maximum right and bottom over all sorted elements, then
  /// applies BoundMargin. The maxima start at 0, so elements lying entirely at negative coordinates
  /// still give a right and bottom of 0. With no elements the minima stay at float.MaxValue.
  /// </summary>
  public void SetBound()
  {
    float minLeft = float.MaxValue;
    float minTop = float.MaxValue;
    float maxRight = 0.0f;
    float maxBottom = 0.0f;
    foreach (Element sortedElement in SortedElements)
    {
      if (sortedElement.Bound.Left < minLeft)
        minLeft = sortedElement.Bound.Left;
      if (sortedElement.Bound.Top < minTop)
        minTop = sortedElement.Bound.Top;
      if (sortedElement.Bound.Right > maxRight)
        maxRight = sortedElement.Bound.Right;
      if (sortedElement.Bound.Bottom > maxBottom)
        maxBottom = sortedElement.Bound.Bottom;
    }
    this.Bound = new SKRect(minLeft + BoundMargin, minTop + BoundMargin, maxRight - BoundMargin, maxBottom - BoundMargin);
    // Size is derived only when both dimensions are still 0, that is when the sheet size did not
    // parse. The values are truncated to int.
    if (SizeX != 0 || SizeY != 0)
      return;
    SizeX = (int) maxRight;
    SizeY = (int) maxBottom;
  }

  /// <summary>
  /// A cheap test against the whole scene bound rather than individual elements.
  /// </summary>
  public bool IsAnythingVisibleOnCanvasScreen(
    float x,
    float y,
    float scale,
    int canvasWidth,
    int canvasHeight)
  {
    return Scene.GetCanvasScreen(x, y, scale, canvasWidth, canvasHeight).IntersectsWith(Bound);
  }

  /// <summary>
  /// Inverts the canvas Translate and Scale. Pixel p maps to scene (p - offset) / scale. With
  /// x=-200, y=-100, scale 2 and an 800x600 canvas this gives left 100, top 50, right 500, bottom
  /// 350.
  /// </summary>
  private static SKRect GetCanvasScreen(
    float x,
    float y,
    float scale,
    int canvasWidth,
    int canvasHeight)
  {
    return new SKRect(-x / scale, -y / scale, -x / scale + canvasWidth / scale, -y / scale + canvasHeight / scale);
  }

  /// <summary>
  /// The order matters. Translating first puts the origin at the element's anchor, so rotation and
  /// scaling happen around that point. Mirroring after rotation flips along the element's own
  /// rotated X axis.
  /// </summary>
  private static void TransformForElement(SKCanvas canvas, Element element)
  {
    Scene.TranslateForElement(canvas, element);
    Scene.RotateForElement(canvas, element);
    Scene.MirrorForElement(canvas, element);
    Scene.ScaleForElement(canvas, element);
  }

  /// <summary>
  /// IXyElement types are anchored at X,Y. The others are anchored at their first point X1,Y1.
  /// </summary>
  private static void TranslateForElement(SKCanvas canvas, Element element)
  {
    if (element is IXyElement)
      canvas.Translate(element.X, element.Y);
    else
      canvas.Translate(element.X1, element.Y1);
  }

  private static void RotateForElement(SKCanvas canvas, Element element)
  {
    if (!element.IsRotateEnabled || element.RotateAngle == 0)
      return;
    canvas.RotateDegrees(element.RotateAngle);
  }

  private static void MirrorForElement(SKCanvas canvas, Element element)
  {
    // Scale(-1, 1) flips horizontally, but only when the element allows mirroring and is mirrored.
    if (!element.IsMirrorEnabled || !element.IsMirrored)
      return;
    canvas.Scale(-1f, 1f);
  }

  /// <summary>
  /// An exact comparison with 1 skips the scale call only for an unscaled element.
  /// </summary>
  private static void ScaleForElement(SKCanvas canvas, Element element)
  {
    if (element.Scale.Equals(1f))
      return;
    canvas.Scale(element.Scale);
  }

  public void SetIsOutputDebugInformation(bool isActive)
  {
    IsOutputDebugInformationActive = isActive;
  }

  public void SetIsHighlightAbnormalStatusesActive(bool isActive)
  {
    IsHighlightAbnormalStatusesActive = isActive;
  }

  public void SetIsHighlightNormalOffForNonGroundingStatusesActive(
    bool isActive)
  {
    IsHighlightNormalOffForNonGroundingStatusesActive = isActive;
  }

  /// <summary>
  /// Paint draws the element's selection marker. Pass null to remove it.
  /// </summary>
  public void SetElementToHighlight(Element element)
  {
    _elementToHighlight = element;
  }

  /// <summary>
  /// Clears every previous flag first, so only the given ids end up marked. The trace counts as
  /// active even when the list is empty.
  /// </summary>
  public void SetTopologyTraceElementsToHighlight(List<Guid> elementIds)
  {
    ClearTopologyTraceElementsToHighlight();
    foreach (Guid elementId in elementIds)
    {
      foreach (Element allElementsById in FindAllElementsById(elementId))
        allElementsById.IsInTopologyTrace = true;
    }
    IsTopologyTraceActive = true;
  }

  public void ClearTopologyTraceElementsToHighlight()
  {
    IsTopologyTraceActive = false;
    foreach (Element sortedElement in SortedElements)
      sortedElement.IsInTopologyTrace = false;
  }

  /// <summary>
  /// Parses the scheme XML and fails with CimSchemeParserException on malformed XML or a wrong
  /// root. It then resolves the scheme's StyleKey in the style dictionary and parses that style.
  /// Next it fills voltage levels, size and colors, and builds the elements. PrepareSortedElements
  /// and SetBound run last. The font override and Id are set only after both XML documents have
  /// parsed.
  /// </summary>
  public Scene(
    Guid id,
    string content,
    Dictionary<string, string> stylesDictionary,
    Dictionary<Guid, string> customElementsLibrary,
    SchemeSettings schemeSettings,
    ILogger logger)
    : this()
  {
    void SetDetailLevels()
    {
    }

    XmlSerializer schemeSerializer = new XmlSerializer(typeof (XmlCimScheme));
    Logger = logger;
    XmlCimScheme deserializedScheme;
    try
    {
      using (StringReader input = new StringReader(content))
      {
        using (XmlReader xmlReader = XmlReader.Create(input))
          deserializedScheme = schemeSerializer.Deserialize(xmlReader) as XmlCimScheme;
      }
    }
    catch (Exception ex)
    {
      throw new CimSchemeParserException("Некорректный формат файла схемы: " + ex.Message);
    }
    // The as-cast yields null when the XML does not deserialize to XmlCimScheme, and that case is
    // treated like a parse error.
    XmlCimScheme xmlCimScheme = deserializedScheme != null ? deserializedScheme : throw new CimSchemeParserException("Некорректный формат файла схемы");
    // The built-ins are merged into the caller's dictionary itself, before the lookup, so a scheme
    // may name Builtin1 or Builtin2.
    stylesDictionary.AddRange(GetBuiltinStyles());
    if (!stylesDictionary.TryGetValue(xmlCimScheme.StyleKey, out string s))
      throw new CimSchemeParserException("Неизвестный идентификатор стиля схемы");
    XmlSerializer styleSerializer = new XmlSerializer(typeof (XmlCimStyle));
    XmlCimStyle deserializedStyle;
    try
    {
      using (StringReader input = new StringReader(s))
      {
        using (XmlReader xmlReader = XmlReader.Create(input))
          deserializedStyle = styleSerializer.Deserialize(xmlReader) as XmlCimStyle;
      }
    }
    catch (Exception ex)
    {
      throw new CimSchemeParserException("Некорректный формат стиля схемы: " + ex.Message);
    }
    XmlCimStyle xmlCimStyle = deserializedStyle != null ? deserializedStyle : throw new CimSchemeParserException("Некорректный формат стиля схемы");
    Id = id;
    // A null schemeSettings goes to the default branch, which passes a null family.
    switch (schemeSettings?.SchemeFont)
    {
      case SettingsSchemeFont.Arial:
        Draw.OverrideDefaultFontFamily("Arial", false);
        break;
      case SettingsSchemeFont.ArialNarrow:
        Draw.OverrideDefaultFontFamily("ArialNarrow", true);
        break;
      case SettingsSchemeFont.Roboto:
        Draw.OverrideDefaultFontFamily("Roboto", false);
        break;
      default:
        Draw.OverrideDefaultFontFamily(null, false);
        break;
    }
    SchemeSettings = schemeSettings;
    // Dictionary.Add throws on a repeated StyleKey. That exception is not wrapped in
    // CimSchemeParserException.
    foreach (XmlCimStyleVoltage voltage in xmlCimStyle.VoltagesGroup.Voltages)
      VoltageLevels.Add(voltage.StyleKey, new VoltageLevel(voltage.StyleKey, voltage.Color));
    // If the sheet size does not parse, SizeX and SizeY stay 0 and SetBound fills them from the
    // elements.
    if (CimUtil.TryParseSheetSize(xmlCimScheme.Size, out int sizeX, out int sizeY))
    {
      SizeX = sizeX;
      SizeY = sizeY;
    }
    BgColor = GetColor(xmlCimStyle.BgColor);
    InvertedBgColor = Util.GetInvertedSkColor(BgColor);
    InvertedBgColorTransparent = InvertedBgColor.WithAlpha(80);
    // Checks the cache first. A missing or null JSON entry returns false, and the factory then
    // yields no element. Malformed JSON or SVG paths throw CimSchemeParserException, which aborts
    // the whole scene. A parsed item is cached under its id.
    bool TryGetCustomElementsLibItem(
      Dictionary<Guid, string> contentDictionary,
      Guid elementId,
      out CustomElementLibItem elementItem)
    {
      if (CustomElementsLibrary.TryGetValue(elementId, out elementItem))
        return true;
      if (!contentDictionary.TryGetValue(elementId, out string elementJson) || elementJson == null)
        return false;
      try
      {
        JsonCimCustomElement elementFromJson = JsonConvert.DeserializeObject<JsonCimCustomElement>(elementJson);
        elementItem = new CustomElementLibItem(elementId, elementFromJson.Width, elementFromJson.Height, CimUtil.ParseSvgPath(elementFromJson.GeometryOn), CimUtil.ParseSvgPath(elementFromJson.GeometryOff));
      }
      catch (Exception ex)
      {
        throw new CimSchemeParserException($"Некорректный пользовательский элемент {elementId}: {ex.Message}", ex);
      }
      this.CustomElementsLibrary.Add(elementId, elementItem);
      return true;
    }

    SetDetailLevels();
    // Flattens all element groups. An entry with both Node and Link set is handled as a node.
    List<XmlCimSchemeElement> list = xmlCimScheme.ElementsGroups.SelectMany(g => g.Elements).ToList();
    foreach (XmlCimSchemeElement xmlCimSchemeElement in list)
    {
      if (xmlCimSchemeElement.Node != null)
        PrepareSchemeNodes(xmlCimSchemeElement.Node, xmlCimSchemeElement.Id);
      else if (xmlCimSchemeElement.Link != null)
        PrepareSchemeLinks(xmlCimSchemeElement.Link, xmlCimSchemeElement.Id);
    }
    // SetBound reads SortedElements, so sorting must come first.
    PrepareSortedElements();
    SetBound();

    // Nodes whose class the factory does not build are dropped silently, as are nodes that fail to
    // fill.
    void PrepareSchemeNodes(XmlCimSchemeNode xmlNode, Guid elementId)
    {
      Element element = ElementFabric(xmlNode.ClassId, xmlNode.FigureId, xmlNode.CustomClassId);
      if (element == null || !FillUniversalElement(xmlNode, elementId, element))
        return;
      AddElement(element);
    }

    // Every link becomes a Junction regardless of its content.
    void PrepareSchemeLinks(XmlCimSchemeLink xmlLink, Guid elementId)
    {
      Junction element = new Junction();
      if (!FillJunctionElement(xmlLink, elementId, element))
        return;
      AddElement(element);
    }

    // Maps a node class to a new element. Several legacy class ids share one element type. Classes
    // that return null produce no element. Unknown or unlisted classes are built only as custom
    // elements from the library.
    Element ElementFabric(NodeClassId classId, string figureId, string customClassId)
    {
      switch (classId)
      {
        case NodeClassId.BusBar:
          return new BusBar();
        case NodeClassId.Image:
          return new Elements.Image();
        case NodeClassId.Figure:
          // Figures are told apart by FigureId. An unrecognised figure name yields no element.
          switch (figureId)
          {
            case "LineH":
              return new FigureLineHorizontal();
            case "LineV":
              return new FigureLineVertical();
            case "PlusLine":
              return new FigurePlus();
            case "XLine":
              return new FigureCross();
            case "LineRight":
              return new FigureArrow();
            case "Rectangle":
              return new FigureRectangle();
            case "RoundedRectangle":
              return new FigureRoundedRectangle();
            case "Circle":
              return new FigureCircle();
            case "Ellipse":
              return new FigureEllipse();
            case "TriangleRight":
              return new FigureTriangle();
            case "FivePointedStar":
              return new FigureStar();
            default:
              return null;
          }
        case NodeClassId.PartDisconnector:
          return null;
        case NodeClassId.PartServiceDisconnector:
          return null;
        case NodeClassId.PartLowFuse:
          return null;
        case NodeClassId.PartHighFuse:
          return null;
        case NodeClassId.GeoPoint:
          return new Point();
        case NodeClassId.NonIntersection:
          return new NonIntersection();
        case NodeClassId.Bearing:
          return new Bearing();
        case NodeClassId.Text:
          return new Text();
        case NodeClassId.PartFeederProtectionsAndAutomatics:
          return null;
        case NodeClassId.DigitalDevice:
          return new DigitalDevice();
        case NodeClassId.Lamp:
          return new Lamp();
        case NodeClassId.Board:
          return new Board();
        case NodeClassId.DischargerEarthing:
          return new Earthing();
        case NodeClassId.DischargerValve:
          return new DischargerValve();
        case NodeClassId.DischargerTube:
          return new DischargerTube();
        case NodeClassId.DischargerSparkGap:
          return new DischargerSparkGap();
        case NodeClassId.DischargerSphere:
          return new DischargerSphere();
        case NodeClassId.DischargerArc:
          return new DischargerArc();
        case NodeClassId.DischargerCommon:
          return new DischargerCommon();
        case NodeClassId.DischargerTubeWithEarthing:
          return new DischargerTubeWithEarthing();
        case NodeClassId.DischargerValveWithEarthing:
          return new DischargerValveWithEarthing();
        case NodeClassId.DischargerCommonWithEarthing:
          return new DischargerCommonWithEarthing();
        case NodeClassId.DischargerArcWithEarthing:
          return new DischargerArcWithEarthing();
        case NodeClassId.OvervoltageSuppressor1WithEarthing:
          return new OvervoltageSuppressor1WithEarthing();
        case NodeClassId.OvervoltageSuppressor2WithEarthing:
          return new OvervoltageSuppressor2WithEarthing();
        case NodeClassId.OvervoltageSuppressor:
          return new OvervoltageSuppressor();
        case NodeClassId.MuftEnd:
          return new MuftEnd();
        case NodeClassId.MuftEndDirect:
          return new MuftEndDirect();
        case NodeClassId.MuftEndBranch:
          return new MuftEndBranch();
        case NodeClassId.MuftHorJoint:
          return null;
        case NodeClassId.MuftHorDirect:
          return null;
        case NodeClassId.MuftLineJoint:
          return new MuftLineJoint();
        case NodeClassId.MuftLineBranch:
          return new MuftLineBranch();
        case NodeClassId.MuftDirectNeutral:
          return new DischargerArcWithEarthing();
        case NodeClassId.ReactanceShunting:
          return new ReactanceShunting();
        case NodeClassId.ReactanceOld:
          return new Reactance();
        case NodeClassId.Reactance:
          return new Reactance();
        case NodeClassId.ReactanceDouble:
          return new ReactanceDouble();
        case NodeClassId.Coil:
          return new Coil();
        case NodeClassId.CoilCore:
          return new CoilCore();
        case NodeClassId.Filter:
          return new Filter();
        case NodeClassId.Capacitor:
          return new Capacitor();
        case NodeClassId.CapacitorBank:
          return new CapacitorBank();
        case NodeClassId.CapacitorBankSmallOld:
        case NodeClassId.CapacitorBankSmall:
          return new CapacitorBankSmallCapacitors();
        case NodeClassId.CapacitorBankBig:
          return new CapacitorBankBigCapacitors();
        case NodeClassId.LineEnd:
          return new Link();
        case NodeClassId.PartControlRSS:
          return null;
        case NodeClassId.PartControlConductor:
          return null;
        case NodeClassId.DrawoutContact:
          return new DrawoutContact();
        case NodeClassId.DrawoutChassis:
          return new Chassis();
        case NodeClassId.DrawoutFuse:
          return new DrawoutFuse();
        case NodeClassId.Fuse:
          return new Fuse();
        case NodeClassId.Breaker:
          return new Breaker();
        case NodeClassId.LoadBreaker:
          return new LoadBreaker();
        case NodeClassId.DrawoutBreaker:
          return new DrawoutBreaker();
        case NodeClassId.WellDisconnector:
          return new Disconnector();
        case NodeClassId.Disconnector:
          return new Disconnector();
        case NodeClassId.DrawoutDisconnector:
          return new DrawoutDisconnector();
        case NodeClassId.Separator:
          return new Separator();
        case NodeClassId.ShortCircuitorWithEarthing:
        case NodeClassId.ShortCircuitor:
          return new ShortCircuitor();
        case NodeClassId.DisconnectorWithEarthing:
          return new DoublePoleSwitch();
        case NodeClassId.SeparatorWithEarthing:
          return new Separator();
        case NodeClassId.DrawoutSeparator:
          return new DrawoutSeparator();
        case NodeClassId.FuseSeparatorWithEarthing:
          return new GroundDisconnector();
        case NodeClassId.GroundDisconnector:
          return new GroundDisconnector();
        case NodeClassId.Generator:
          return new Generator();
        case NodeClassId.Motor:
          return new Motor();
        case NodeClassId.MotorSync:
          return new MotorSync();
        case NodeClassId.MotorAsync:
          return new MotorAsync();
        case NodeClassId.MotorDirect:
          return new MotorDirect();
        case NodeClassId.Compensator:
          return new Compensator();
        case NodeClassId.Transformer2Old:
        case NodeClassId.Transformer2_Dy1:
        case NodeClassId.Transformer2_Yd11:
        case NodeClassId.Transformer2_Yy12:
        case NodeClassId.Transformer2Star90:
        case NodeClassId.Transformer2_Yd5:
        case NodeClassId.Transformer2Star40:
        case NodeClassId.Transformer2:
          return new Transformer();
        case NodeClassId.Autotransformer2_YyOld:
        case NodeClassId.Autotransformer2_Transitive:
        case NodeClassId.Autotransformer2_Yy:
        case NodeClassId.Autotransformer2_Auxiliary:
        case NodeClassId.Autotransformer2_Yd:
        case NodeClassId.Autotransformer1:
        case NodeClassId.Autotransformer2_Rotation:
          // Autotransformer variants reuse Transformer and differ only by this flag.
          return new Transformer() { IsAutoTransformer = true };
        case NodeClassId.Transformer2Aux:
        case NodeClassId.Transformer2AuxOld:
        case NodeClassId.Transformer2AuxYOld:
        case NodeClassId.Transformer1Aux:
          return new Transformer() { IsAuxTransformer = true };
        case NodeClassId.TransformerMeasuring2_Old:
        case NodeClassId.TransformerMeasuring2:
          // Measuring transformers differ only in WindingsCount: 2, 3 or 4.
          return new VoltageTransformer()
          {
            WindingsCount = 2
          };
        case NodeClassId.TransformerMeasuring3_Old:
        case NodeClassId.TransformerMeasuring3:
          return new VoltageTransformer()
          {
            WindingsCount = 3
          };
        case NodeClassId.TransformerMeasuring4_Old:
        case NodeClassId.TransformerMeasuring4:
          return new VoltageTransformer()
          {
            WindingsCount = 4
          };
        case NodeClassId.TransformerCurrent:
          return new CurrentTransformer();
        case NodeClassId.Disconnector2Old:
        case NodeClassId.Disconnector2Phase:
          return new DoublePoleSwitch();
        case NodeClassId.Disconnector2Breaker:
          return new DoublePoleSwitch();
        case NodeClassId.DisconnectorOld:
          return new Disconnector();
        case NodeClassId.DisconnectorMeasuring1_Old:
          return null;
        case NodeClassId.DisconnectorMeasuring2_Old:
          return null;
        case NodeClassId.DisconnectorMeasuring:
          return new FuseDisconnector();
        case NodeClassId.SeparatorOld:
        case NodeClassId.DrawoutSeparatorOld:
        case NodeClassId.Junction:
          return null;
        case NodeClassId.Unknown:
        default:
          // Needs a non-empty customClassId that parses as a Guid and resolves in the library. The
          // lookup can throw on a malformed library entry.
          if (!string.IsNullOrEmpty(customClassId) && Guid.TryParse(customClassId, out Guid customId) && TryGetCustomElementsLibItem(customElementsLibrary, customId, out CustomElementLibItem elementItem))
            return new CustomElement() { LibItem = elementItem };
          return null;
      }
    }

    // Fills a Junction from a link and always returns true. Its color comes from the voltage level
    // if one resolves, else from the link's Color, else from the hex default.
    bool FillJunctionElement(
      XmlCimSchemeLink xmlLink,
      Guid elementId,
      Junction element)
    {
      element.ClassId = NodeClassId.Junction;
      // XML without a Guid falls back to an id built from the integer XML id.
      element.Id = elementId != Guid.Empty ? elementId : Scene.GenerateGuidFromInt(xmlLink.Id);
      element.Scale = 1f;
      if (!string.IsNullOrEmpty(xmlLink.VoltageKey))
        element.VoltageLevel = this.VoltageLevels.GetValOrDef<string, VoltageLevel>(xmlLink.VoltageKey);
      element.ColorDefault = element.VoltageLevel?.Color ?? GetColor(xmlLink.Color ?? "FFFFFF");
      element.Color = element.ColorDefault;

      // Links carry no Z in the XML. A fresh Junction with Z 0 takes 3 from the type map.
      if (element.Z == 0)
      {
        Scene.ElementTypeToZIndexMap.TryGetValue(element.GetType().Name, out ushort zIndex);
        element.Z = zIndex;
      }
      // If the points do not parse, Xy keeps its constructed value. Resize then recomputes
      // geometry from whatever Xy holds.
      if (CimUtil.TryParsePoints(xmlLink.Points, false, out List<Util.Xy> xyList))
        element.Xy = xyList;
      element.Resize();
      return true;
    }

    // Copies common node fields, color, Z, bindings, type-specific settings and label onto the
    // element, and always returns true.
    bool FillUniversalElement(XmlCimSchemeNode xmlNode, Guid elementId, Element element)
    {
      // For XML id 5 and an empty Guid, the id becomes 00000005-0000-0000-0000-000000000000.
      element.Id = elementId != Guid.Empty ? elementId : Scene.GenerateGuidFromInt(xmlNode.Id);
      element.ClassId = xmlNode.ClassId;
      element.RotateAngle = (short) xmlNode.RotateAngle;
      element.Scale = xmlNode.Scale;
      if (CimUtil.TryParseLocation(xmlNode.Location, out float x, out float y))
      {
        element.X = x;
        element.Y = y;
      }
      // The style node is matched by StyleId and may be null. The code below uses ?. for it.
      XmlCimStyleNode stylesNode = xmlCimStyle.NodesGroup.Nodes.FirstOrDefault(st => st.StyleId == xmlNode.StyleId);
      if (!string.IsNullOrEmpty(xmlNode.VoltageKey))
        element.VoltageLevel = this.VoltageLevels.GetValOrDef<string, VoltageLevel>(xmlNode.VoltageKey);
      SKColor color;
      // Precedence runs from the voltage level color, to the node's own Color, to the style node's
      // Color. The last two can also be voltage keys, through GetColor.
      if (element.VoltageLevel == null)
      {
        string defColor = xmlNode.Color ?? stylesNode?.Color;
        color = GetColor(defColor);
      }
      else
        color = element.VoltageLevel.Color;
      SKColor skColor = color;
      // A fully transparent color on a topology-dependent element is replaced with the inverted
      // background, so the element stays visible.
      if (skColor.Alpha == 0 && element is IDependableOnTopologyElement)
        skColor = this.InvertedBgColor;
      element.ColorDefault = skColor;
      element.Color = element.ColorDefault;
      string displayName = xmlNode.DisplayName;
      if (!string.IsNullOrEmpty(displayName))
        element.Name = displayName;
      // A Z of 0 in the XML falls back to the per-type map. Types missing from the map get 0 from
      // TryGetValue.
      element.Z = (ushort) xmlNode.Z;
      if (element.Z == 0)
      {
        Scene.ElementTypeToZIndexMap.TryGetValue(element.GetType().Name, out ushort zIndex);
        element.Z = zIndex;
      }
      // Each address string is tried as a status first, then as an analog. A string that parses as
      // both becomes a status binding. Strings that parse as neither are skipped, and accumulator
      // addresses are never tried here.
      if (xmlNode.BindingsGroup?.Bindings.Count > 0)
      {
        foreach (XmlCimSchemeBinding binding in xmlNode.BindingsGroup.Bindings)
        {
          if (Tm.Interfaces.TmAddr.TryParse(binding.TmAddrString, out TmAddr statusAddr, TmType.Status))
            AddBinding(element, binding.BindingType, statusAddr);
          else if (Tm.Interfaces.TmAddr.TryParse(binding.TmAddrString, out TmAddr analogAddr, TmType.Analog))
            AddBinding(element, binding.BindingType, analogAddr);
        }
      }
      // Cases are tested top to bottom and only the first match runs.
      switch (element)
      {
        case BusBar busBar:
          // Converts centre, width and angle into two end points. With X=100, Y=50, width 40 and
          // angle 0 the ends are (80,50) and (120,50).
          float halfWidthX = xmlNode.Width / 2f * MathUtil.Cos(element.RotateAngle);
          float halfWidthY = xmlNode.Width / 2f * MathUtil.Sin(element.RotateAngle);
          // The angle now lives in the end points. Zero makes RotateForElement skip this element.
          element.RotateAngle = 0;
          busBar.Xy = new List<Util.Xy>()
          {
            new Util.Xy(busBar.X - halfWidthX, busBar.Y - halfWidthY),
            new Util.Xy(busBar.X + halfWidthX, busBar.Y + halfWidthY)
          };
          break;
        case Transformer transformer:
          // Windings are read only when the group has any. WindingsCount comes from the group's
          // Count, cast to byte.
          if (!(xmlNode.WindingsGroup?.Windings.Count > 0))
            break;
          transformer.WindingsCount = (byte) xmlNode.WindingsGroup.Count;
          transformer.Windings = new List<Transformer.Winding>();
          foreach (XmlCimSchemeWinding winding in xmlNode.WindingsGroup.Windings)
          {
            // A winding without a voltage key, or with an unknown one, uses InvertedBgColor.
            VoltageLevel valueOrDef = winding.VoltageKey != null ? this.VoltageLevels.GetValOrDef<string, VoltageLevel>(winding.VoltageKey) : null;
            transformer.Windings.Add(new Transformer.Winding() 
            {
              VoltageLevel = valueOrDef,
              ColorDefault = valueOrDef?.Color ?? this.InvertedBgColor,
              Color = valueOrDef?.Color ?? this.InvertedBgColor,
              Scheme = winding.Type switch {
                          "Y" => Transformer.WindingScheme.Wye,
                          "Yn" => Transformer.WindingScheme.WyeWithNeutral,
                          "Ynz" => Transformer.WindingScheme.WyeWithZero,
                          "D" => Transformer.WindingScheme.Delta,
                          "Do" => Transformer.WindingScheme.DeltaOpened,
                          _ => Transformer.WindingScheme.None
                        }
            });
          }
          break;
        case DigitalDevice digitalDevice:
          // The text shows until telemetry supplies a value. A non-positive width or height falls
          // back to 70 by 30.
          digitalDevice.MainText = "???";
          digitalDevice.Color = GetColor(xmlNode.Color);
          digitalDevice.ColorDefault = GetColor(xmlNode.Color);
          digitalDevice.Precision = (sbyte) xmlNode.Precision;
          digitalDevice.FontSize = xmlNode.FontSize;
          digitalDevice.Unit = xmlNode.Unit;
          digitalDevice.UnitColor = GetColor(xmlNode.UnitColor);
          digitalDevice.BorderColor = SKColors.White;
          digitalDevice.X1 = digitalDevice.X;
          digitalDevice.Y1 = digitalDevice.Y;
          digitalDevice.X2 = digitalDevice.X + (xmlNode.Width > 0f ? xmlNode.Width : 70f);
          digitalDevice.Y2 = digitalDevice.Y + (xmlNode.Height > 0f ? xmlNode.Height : 30f);
          break;
        case Lamp lamp:
          // Missing on and off colors fall back to fixed hex defaults.
          lamp.ColorOn = GetColor(xmlNode.OnColor ?? "008000");
          lamp.ColorOff = GetColor(xmlNode.OffColor ?? "FF0000");
          break;
        case Board board:
          board.ColorBgOn = GetColor(xmlNode.OnBgColor ?? "008000");
          board.ColorBgOff = GetColor(xmlNode.OffBgColor ?? "FF0000");
          board.ColorTextOn = GetColor(xmlNode.OnColor ?? "000000");
          board.ColorTextOff = GetColor(xmlNode.OffColor ?? "000000");
          board.TextOn = xmlNode.OnText ?? "";
          board.TextOff = xmlNode.OffText ?? "";
          // A non-positive font size uses the default, and a non-positive size falls back to 90 by
          // 30.
          board.FontSize = xmlNode.FontSize > 0 ? xmlNode.FontSize : Draw.DefaultFontSize;
          board.X1 = board.X;
          board.Y1 = board.Y;
          board.X2 = board.X + (xmlNode.Width > 0f ? xmlNode.Width : 90f);
          board.Y2 = board.Y + (xmlNode.Height > 0f ? xmlNode.Height : 30f);
          break;
        case Text text:
          // Expects xmlNode.Label to be present for Text nodes, because it is dereferenced without
          // a check.
          text.MainText = xmlNode.Label.Label;
          text.FontSize = xmlNode.Label.FontSize > 0f ? xmlNode.Label.FontSize : Draw.DefaultFontSize;
          text.Color = GetColor(xmlNode.Label.Color ?? stylesNode?.Color);
          text.BgColor = GetColor(xmlNode.Label.BgColor);
          if (xmlNode.Label.IsFontBold)
            text.Style |= Draw.TextStyles.Bold;
          break;
        case Elements.Image image:
          // Content and size are set only when both the image data and the document bounds are
          // present. With X=10 and a bounds width of 200, X2 is 210.
          if (!string.IsNullOrEmpty(xmlNode.ImageSource) && Scene.TryGetDocumentBounds(xmlNode, out SKRect documentBounds))
          {
            image.Content = Convert.FromBase64String(xmlNode.ImageSource);
            image.X1 = image.X;
            image.Y1 = image.Y;
            image.X2 = image.X1 + documentBounds.Width;
            image.Y2 = image.Y1 + documentBounds.Height;
          }
          break;
        case IFigureElement figureElement:
          // Width and height are truncated to int, and line width to byte.
          figureElement.FigureWidth = (int) xmlNode.Width;
          figureElement.FigureHeight = (int) xmlNode.Height;
          figureElement.Weight = (byte) xmlNode.LineWidth;
          if (!string.IsNullOrEmpty(xmlNode.OffFillColor))
            element.BgColor = GetColor(xmlNode.OffFillColor);
          break;
        case CustomElement customElement:
          if (!string.IsNullOrEmpty(xmlNode.OnFillColor))
            customElement.ColorFillOn = GetColor(xmlNode.OnFillColor);
          if (!string.IsNullOrEmpty(xmlNode.OffFillColor))
            customElement.ColorFillOff = GetColor(xmlNode.OffFillColor);
          break;
      }
      // Text elements are excluded because their text was already taken from Label above. Label
      // colors fall back to the style's label colors.
      if (!(element is Text) && xmlNode.Label != null && xmlNode.Label.IsVisible)
      {
        element.Label = new ElementLabel()
        {
          Owner = element,
          Text = xmlNode.Label.Label,
          FontSize = xmlNode.Label.FontSize > 0f ? xmlNode.Label.FontSize : Draw.DefaultFontSize,
          RotateAngle = (short) xmlNode.Label.RotateAngle,
          Color = GetColor(xmlNode.Label.Color ?? stylesNode?.LabelColor),
          BgColor = GetColor(xmlNode.Label.BgColor ?? stylesNode?.LabelBgColor)
        };
        // Position and offsets stay at the label's defaults when the position string does not
        // parse.
        if (CimUtil.TryParseLabelPosition(xmlNode.Label.Position, out LabelPosition labelPosition, out LabelPosition textPosition, out float offsetX, out float offsetY))
        {
          element.Label.Position = labelPosition;
          element.Label.TextPosition = textPosition;
          element.Label.OffsetX = offsetX;
          element.Label.OffsetY = offsetY;
        }
        if (xmlNode.Label.IsFontBold)
          element.Label.Style |= Draw.TextStyles.Bold;
      }
      // Resizing runs after all size-related fields are set.
      if (element is IResizableElement resizableElement)
        resizableElement.Resize();
      if (element is IDeviceElement deviceElement)
        deviceElement.IsOnByDefault = xmlNode.IsOff == 0;
      if (!string.IsNullOrEmpty(xmlNode.Script))
        element.Script = xmlNode.Script;
      return true;
    }
  }

  private static bool TryGetDocumentBounds(XmlCimSchemeNode xmlNode, out SKRect bounds)
  {
    return TryParseBounds(xmlNode.DocumentBounds, out bounds);
  }

  /// <summary>
  /// Leaves bounds as SKRect.Empty when parsing fails.
  /// </summary>
  private static bool TryParseBounds(string value, out SKRect bounds)
  {
    bounds = SKRect.Empty;
    if (!CimUtil.TryParseComplexLocation(value, out float x, out float y, out float width, out float height))
      return false;
    bounds = SKRect.Create(x, y, width, height);
    return true;
  }

  /// <summary>
  /// Parses s as a color. If that yields Empty and s is not null, s is tried as a voltage style
  /// key, so a key that is not a color string takes that level's color.
  /// </summary>
  private SKColor GetColor(string s)
  {
    SKColor color = Util.GetSkColor(s);
    if (color == SKColor.Empty && s != null)
    {
      VoltageLevel voltageLevel = this.VoltageLevels.GetValOrDef<string, VoltageLevel>(s);
      if (voltageLevel != null)
        color = voltageLevel.Color;
    }
    return color;
  }

  /// <summary>
  /// Puts the integer in the first Guid field and zeros everything else.
  /// </summary>
  private static Guid GenerateGuidFromInt(int id) => new Guid(id, 0, 0, new byte[8]);

  /// <summary>
  /// Returns a new dictionary on each call. The keys are the style names a scheme can refer to.
  /// </summary>
  private Dictionary<string, string> GetBuiltinStyles()
  {
    return new Dictionary<string, string>()
    {
      {
        "Builtin1",
        "\n          <root PageBackground=\"#505050\">\n          <voltages>\n          <v StyleKey=\"500\" Color=\"#A50F0A\" />\n          <v StyleKey=\"220\" Color=\"#C8C800\" />\n          <v StyleKey=\"110\" Color=\"#00B4C8\" />\n          <v StyleKey=\"35\" Color=\"#826432\" />\n          <v StyleKey=\"10\" Color=\"#640064\" />\n          <v StyleKey=\"6\" Color=\"#C89664\" />\n          <v StyleKey=\"0.4\" Color=\"#BEBEBE\" />\n          <v StyleKey=\"0\" Color=\"#FFFFFF\" />\n          <v StyleKey=\"Ген\" Color=\"#E646E6\" />\n          </voltages>\n          <nodes>\n          <n StyleId=\"1\" StrokeColor=\"#C4C4C4\" LabelStrokeColor=\"#FFBE00\" />\n          <n StyleId=\"101\" />\n          <n StyleId=\"102\" />\n          <n StyleId=\"103\" />\n          </nodes>\n          <links>\n          <l StyleId=\"1\" Width=\"1.5\" />\n          <l StyleId=\"2\" Width=\"2\" DashArray=\"6 3\" />\n          <l StyleId=\"3\" Width=\"2\" DashArray=\"2 3\" />\n          <l StyleId=\"101\" Width=\"1\" />\n          <l StyleId=\"102\" Width=\"1\" />\n          <l StyleId=\"103\" Width=\"1\" />\n          </links>\n          </root>"
      },
      {
        "Builtin2",
        "\n          <root PageBackground=\"#000000\">\n          <voltages>\n          <v StyleKey=\"500\" />\n          <v StyleKey=\"220\" Color=\"#0099FF\" />\n          <v StyleKey=\"110\" Color=\"#FF0000\" />\n          <v StyleKey=\"35\" Color=\"#00AA00\" />\n          <v StyleKey=\"10\" Color=\"#FF8000\" />\n          <v StyleKey=\"6\" Color=\"#0000FF\" />\n          <v StyleKey=\"0.4\" Color=\"#CC64CC\" />\n          <v StyleKey=\"0\" Color=\"#FFFFFF\" />\n          <v StyleKey=\"Ген\" />\n          </voltages>\n          <nodes>\n          <n StyleId=\"1\" StrokeColor=\"#C4C4C4\" LabelStrokeColor=\"#F3F3EA\" />\n          <n StyleId=\"101\" />\n          <n StyleId=\"102\" />\n          <n StyleId=\"103\" />\n          </nodes>\n          <links>\n          <l StyleId=\"1\" Width=\"1.5\" />\n          <l StyleId=\"2\" Width=\"2\" DashArray=\"6 3\" />\n          <l StyleId=\"3\" Width=\"2\" DashArray=\"2 3\" />\n          <l StyleId=\"101\" Width=\"1\" />\n          <l StyleId=\"102\" Width=\"1\" />\n          <l StyleId=\"103\" Width=\"1\" />\n          </links>\n          </root>"
      }
    };
  }

  /// <summary>
  /// Default drawing order by exact runtime type name, used only when an element's Z is 0. Lower
  /// values draw first, and DigitalDevice and Text sit on top at 99.
  /// </summary>
  private static readonly Dictionary<string, ushort> ElementTypeToZIndexMap = new Dictionary<string, ushort>()
  {
    ["Container"] = 0,
    ["Link"] = 1,
    ["FigureRectangle"] = 1,
    ["FigureRoundedRectangle"] = 1,
    ["FigureArrow"] = 2,
    ["FigureCircle"] = 2,
    ["FigureCross"] = 2,
    ["FigureEllipse"] = 2,
    ["FigureLineHorizontal"] = 2,
    ["FigureLineVertical"] = 2,
    ["FigurePlus"] = 2,
    ["FigureStar"] = 2,
    ["FigureTriangle"] = 2,
    ["AirLine"] = 3,
    ["CableLine"] = 3,
    ["CommunicationLine"] = 3,
    ["ForkBus"] = 3,
    ["ForkCablePack"] = 3,
    ["ForkSection"] = 3,
    ["Junction"] = 3,
    ["PipeLine"] = 3,
    ["PipePlug"] = 3,
    ["PipePlugFlanged"] = 3,
    ["PipePlugThreaded"] = 3,
    ["PipeConnector"] = 3,
    ["PipeConnectorFlanged"] = 3,
    ["PipeConnectorUnion"] = 3,
    ["PipeConnectorMuft"] = 3,
    ["BusBar"] = 4,
    ["Bearing"] = 5,
    ["Capacitor"] = 5,
    ["CapacitorBank"] = 5,
    ["CapacitorBankBigCapacitors"] = 5,
    ["CapacitorBankSmallCapacitors"] = 5,
    ["Coil"] = 5,
    ["Compensator"] = 5,
    ["CurrentTransformer"] = 5,
    ["DischargerArc"] = 5,
    ["DischargerArcWithEarthing"] = 5,
    ["DischargerCommon"] = 5,
    ["DischargerCommonWithEarthing"] = 5,
    ["DischargerSparkGap"] = 5,
    ["DischargerSphere"] = 5,
    ["DischargerTube"] = 5,
    ["DischargerTubeWithEarthing"] = 5,
    ["DischargerValve"] = 5,
    ["DischargerValveWithEarthing"] = 5,
    ["Earthing"] = 5,
    ["Filter"] = 5,
    ["Fuse"] = 5,
    ["Generator"] = 5,
    ["Ktp"] = 5,
    ["Ktp1"] = 5,
    ["Motor"] = 5,
    ["MotorAsync"] = 5,
    ["MotorDirect"] = 5,
    ["MotorSync"] = 5,
    ["Mtp"] = 5,
    ["MuftEnd"] = 5,
    ["MuftEndBranch"] = 5,
    ["MuftEndDirect"] = 5,
    ["MuftLineBranch"] = 5,
    ["MuftLineJoint"] = 5,
    ["OvervoltageSuppressor"] = 5,
    ["OvervoltageSuppressor1WithEarthing"] = 5,
    ["OvervoltageSuppressor2WithEarthing"] = 5,
    ["Reactance"] = 5,
    ["ReactanceDouble"] = 5,
    ["ReactanceShunting"] = 5,
    ["Rp"] = 5,
    ["VoltageTransformer"] = 5,
    ["Ztp1"] = 5,
    ["Ztp2"] = 5,
    ["Substation"] = 5,
    ["CustomElement"] = 5,
    ["Transformer"] = 10,
    ["Board"] = 19,
    ["Lamp"] = 19,
    ["Blinker"] = 19,
    ["ButtonKey"] = 19,
    ["ButtonRed"] = 19,
    ["ButtonOrdinal"] = 19,
    ["Breaker"] = 20,
    ["Chassis"] = 20,
    ["Disconnector"] = 20,
    ["DrawoutBreaker"] = 20,
    ["DrawoutContact"] = 20,
    ["DrawoutDisconnector"] = 20,
    ["DrawoutFuse"] = 20,
    ["DrawoutSeparator"] = 20,
    ["FuseDisconnector"] = 20,
    ["GroundDisconnector"] = 20,
    ["LoadBreaker"] = 20,
    ["Pump"] = 20,
    ["Separator"] = 20,
    ["ShortCircuitor"] = 20,
    ["Valve"] = 20,
    ["DoublePoleSwitch"] = 20,
    ["NonIntersection"] = 30,
    ["Fastening"] = 30,
    ["Point"] = 30,
    ["PointBearing"] = 30,
    ["PointBusBar"] = 30,
    ["DigitalDevice"] = 99,
    ["Text"] = 99,
  };

  /// <summary>
  /// Raised on the calling thread from OnTmChanged.
  /// </summary>
  public EventHandlerCollection<Tm.Interfaces.TmStatus> TmStatusChanged { get; }

  public EventHandlerCollection<Tm.Interfaces.TmAnalog> TmAnalogChanged { get; }

  public EventHandlerCollection<Tm.Interfaces.TmAccum> TmAccumChanged { get; }

  public EventHandlerCollection<Tob> TobChanged { get; }

  public Serilog.ILogger Logger { get; }

  public Guid Id { get; }

  public bool IsInModel { get; set; }

  /// <summary>
  /// PortableGround turns on permitted-ground drawing and hit-testing.
  /// </summary>
  public CimSchemeBindingsMode BindingsMode { get; set; }

  public SchemeSettings SchemeSettings { get; set; }

  public EventHandlerCollection<Element, (string propertyName, string message)> ScriptPropertyChanged { get; }

  public EventHandlerCollection<string> ScriptMessageLogged { get; }

  /// <summary>
  /// Records the new scale.
  /// </summary>
  public void NotifyOfSchemeScaleChanged(float scale)
  {
    SchemeCurrentScale = scale;
  }

  public void InitScriptEngine(AppBaseNs.Interfaces.IInfrastructure infr, string script)
  {
  }

  /// <summary>
  /// Elements with blank scripts are skipped. Only those whose engine initialized and that can
  /// update join ElementsWithScript. The list is appended to and never cleared.
  /// </summary>
  public void InitElementsScriptEngine()
  {
    foreach (Element sortedElement in SortedElements)
    {
      if (!string.IsNullOrWhiteSpace(sortedElement.Script))
      {
        sortedElement.InitScriptEngine();
        if (sortedElement.IsScriptInit && sortedElement.IsScriptUpdatable)
          ElementsWithScript.Add(sortedElement);
      }
    }
  }

  public bool IsScriptInit() => false;

  /// <summary>
  /// Runs the update of each script element collected by InvokeScriptsUpdate's list.
  /// </summary>
  public void InvokeScriptsUpdate()
  {
    foreach (Element element in ElementsWithScript)
      element.InvokeScriptUpdate();
  }

  public void InvokeScriptFunction(string functionInfo)
  {
  }

  /// <summary>
  /// Works in scene units, because points are compared with element bounds. Both passes go from
  /// highest Z down and skip hidden, off-detail and pointer-disabled elements. The first pass
  /// checks overlays, meaning permitted grounds and placards. Those are drawn above all elements,
  /// so they win over any shape below them. The second pass checks element shapes.
  /// </summary>
  public Element FindElementUnderCursor(float x, float y, float sceneScale)
  {
    for (int index = SortedElements.Count - 1; index >= 0; --index)
    {
      if (!SortedElements[index].IsHidden && SortedElements[index].IsDetailLevelVisibleNow(sceneScale) && !SortedElements[index].ArePointerEventsDisabled)
      {
        if (ShowPermittedGrounds && SortedElements[index].PermittedGround != null && SortedElements[index].PermittedGround.Bound.Contains(x, y))
          return SortedElements[index];
        // Expects Placards to be non-null for each element that reaches this loop.
        foreach (ElementPlacard placard in SortedElements[index].Placards)
        {
          if (placard.Bound.Contains(x, y))
            return SortedElements[index];
        }
      }
    }
    for (int index = SortedElements.Count - 1; index >= 0; --index)
    {
      if (!SortedElements[index].IsHidden && SortedElements[index].IsDetailLevelVisibleNow(sceneScale) && !SortedElements[index].ArePointerEventsDisabled && SortedElements[index].ContainsPoint(x, y))
        return SortedElements[index];
    }
    return null;
  }

  public Element FindElementWithTmAddr(TmAddr addr)
  {
    // LastOrDefault returns the topmost element with that address. A null address returns null.
    return addr == null ? null : this.SortedElements.LastOrDefault(element => element.MainTmAddr == addr);
  }

  public Element FindElementById(Guid id)
  {
    return !this.IndexedElements.TryGetValue(id, out Element elementById) ? null : elementById;
  }

  /// <summary>
  /// Returns zero or one element, because ids are unique in IndexedElements.
  /// </summary>
  public List<Element> FindAllElementsById(Guid id)
  {
    List<Element> elementList = new List<Element>();
    if (this.IndexedElements.TryGetValue(id, out Element elementById))
      elementList.Add(elementById);
    return elementList;
  }

  public Element FindElementByName(string name)
  {
    // Returns the first match in Z order, which is the lowest drawn one.
    return this.SortedElements.FirstOrDefault(element => element.Name == name);
  }

  public Element FindElementByHyperlink(string link) => this.FindElementByName(link);

  /// <summary>
  /// Compares the numeric value of ClassId.
  /// </summary>
  public List<Element> FindElementsByType(int type)
  {
    return this.SortedElements.Where(el => (int) el.ClassId == type).ToList();
  }

  /// <summary>
  /// Blank text returns an empty list. Special queries of the form id:&lt;guid&gt; or
  /// type:&lt;int&gt; skip the text search and score 1. Otherwise analog elements are matched on
  /// MainText and others on their label text. Results come back ordered by descending relevance.
  /// </summary>
  public List<SearchResult> FindElementsBySearch(
    string searchText,
    bool isCaseSensitive,
    bool isWholeWord)
  {
    List<SearchResult> result = new List<SearchResult>();
    if (string.IsNullOrWhiteSpace(searchText))
      return result;
    if (Scene.TryParseSpecialQuery(searchText, out SearchSpecialQuery query))
    {
      switch (query.Type)
      {
        case SearchSpecialQueryType.Id:
          Element elementById = this.FindElementById(query.GuidValue);
          if (elementById != null)
          {
            result.Add(new SearchResult(elementById, "", 1f));
            break;
          }
          break;
        case SearchSpecialQueryType.Type:
          result.AddRange(this.FindElementsByType(query.IntValue).Select(el => new SearchResult(el, "", 1f)));
          break;
      }
      return result;
    }
    // Built only for whole-word search. The escaped text is wrapped in word boundaries.
    Regex regex = !isWholeWord ? null : new Regex("\\b" + Regex.Escape(searchText) + "\\b", isCaseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase);
    StringComparison comparison = isCaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
    foreach (Element sortedElement in this.SortedElements)
    {
      if (sortedElement is AnalogElement analogElement)
      {
        Scene.CheckTextMatchesAndAddToResult(sortedElement, analogElement.MainText, searchText, isWholeWord, comparison, regex, result);
      }
      else
      {
        string text = sortedElement.Label?.Text;
        if (text != null)
          Scene.CheckTextMatchesAndAddToResult(sortedElement, text, searchText, isWholeWord, comparison, regex, result);
      }
    }
    return result.OrderByDescending(r => r.Relevance).ToList();
  }

  /// <summary>
  /// Needs exactly one colon and a case-insensitive id or type prefix whose value parses. Anything
  /// else, such as a text with two colons or id:abc, goes to the text search.
  /// </summary>
  private static bool TryParseSpecialQuery(string searchText, out SearchSpecialQuery query)
  {
    string[] mods = searchText.Split(':', StringSplitOptions.None);
    if (mods.Length == 2)
    {
      if (mods[0].EqualsIgnoreCase("id") && Guid.TryParse(mods[1], out Guid idValue))
      {
        query = new SearchSpecialQuery()
        {
          Type = SearchSpecialQueryType.Id,
          GuidValue = idValue
        };
        return true;
      }
      if (mods[0].EqualsIgnoreCase("type") && int.TryParse(mods[1], out int typeValue))
      {
        query = new SearchSpecialQuery()
        {
          Type = SearchSpecialQueryType.Type,
          IntValue = typeValue
        };
        return true;
      }
    }
    query = null;
    return false;
  }

  /// <summary>
  /// The share of the found text covered by the search text. Searching T1 in T1 bay (2 of 6
  /// characters) gives about 0.33, and an exact match gives 1.
  /// </summary>
  private static float GetRelevance(string foundText, string searchText)
  {
    return (float) searchText.Length / foundText.Length;
  }

  /// <summary>
  /// Plain search uses Contains with the chosen comparison, and whole-word search uses the regex.
  /// Each match is added with its text and relevance.
  /// </summary>
  private static void CheckTextMatchesAndAddToResult(
    Element element,
    string text,
    string searchText,
    bool isWholeWord,
    StringComparison comparison,
    Regex regex,
    List<SearchResult> result)
  {
    bool isMatch;
    if (!isWholeWord)
      isMatch = text.Contains(searchText, comparison);
    else
      isMatch = regex != null && regex.IsMatch(text);
    if (!isMatch)
      return;
    result.Add(new SearchResult(element, text, Scene.GetRelevance(text, searchText)));
  }
}
