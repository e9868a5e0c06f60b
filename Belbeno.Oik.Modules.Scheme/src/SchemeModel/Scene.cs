/*
 * Builds one page of a scheme from JSON and keeps it live. The constructor deserializes the
 * content, fills voltage levels, detail levels and images, and turns each JSON item into an
 * Element subclass through CreateElementFromTypeAndSubtype and HandleElement. It then indexes the
 * elements by id, sorts them by Z and computes the scene bound. Bindings attach telemetry tags and
 * Tob objects; tags with the same address are shared through the IndexedTm* dictionaries, and
 * their PropertyChanged notifications are re-raised through the scene's typed event collections.
 * Update methods push records, topology statuses and customizations into elements, and Paint,
 * PaintToStream and PaintUnacked render SortedElements in Z order with Skia. Lookup and search
 * helpers resolve elements by id, name, Tob, CIM GUID, cursor position or text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.Scheme.Model;
using Belbeno.Oik.Modules.Scheme.SchemeModel.Elements;
using Belbeno.Oik.Modules.Scheme.Services;
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Utils;
using Belbeno.Oik.Utils;
using Belbeno.Oik.Utils.Services;
using Newtonsoft.Json;
using Serilog;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel
{
    public partial class Scene
    {
        /// <summary>
        /// Null until InitScriptEngine runs, and every script-facing member null-propagates. A
        /// scene without a script still works: IsScriptInit and IsScriptTickEnabled return false,
        /// and IsScriptFunctionEnabled returns true.
        /// </summary>
        private SchemeScriptEngine _scriptEngine;
        /// <summary>
        /// Scene units by which SetBound pulls the union of element bounds inward on each side.
        /// </summary>
        public const float BoundMargin = 50;

        public int Id { get; }

        public int PageId { get; }

        /// <summary>
        /// Keyed by the integer from TmAddr.ToTma(). The binding handlers and AddTmTagListBinding
        /// reuse the entry for an address already seen, so all bindings to one address share a
        /// single TmStatus object. UpdateChangedTmStatuses updates that object in place.
        /// </summary>
        public Dictionary<int, TmStatus> IndexedTmStatuses { get; } = new Dictionary<int, TmStatus>();

        /// <summary>
        /// Same sharing rule as IndexedTmStatuses, for analog tags.
        /// </summary>
        public Dictionary<int, TmAnalog> IndexedTmAnalogs { get; } = new Dictionary<int, TmAnalog>();

        /// <summary>
        /// Same sharing rule as IndexedTmStatuses, for accumulator tags.
        /// </summary>
        public Dictionary<int, TmAccum> IndexedTmAccums { get; } = new Dictionary<int, TmAccum>();

        /// <summary>
        /// One entry per AddTmTagListBinding call, holding the same shared tag objects as the
        /// indexes above.
        /// </summary>
        public List<SchemeTmTagList> TmTagLists { get; } = new List<SchemeTmTagList>();

        /// <summary>
        /// True once any tag has been indexed, whether through AddBinding or AddTmTagListBinding.
        /// </summary>
        public bool HasTelemetry => IndexedTmStatuses.Count > 0 ||
                                    IndexedTmAnalogs.Count > 0 ||
                                    IndexedTmAccums.Count > 0;

        public EventHandlerCollection<TmStatus> TmStatusChanged { get; }

        public EventHandlerCollection<TmAnalog> TmAnalogChanged { get; }

        public EventHandlerCollection<TmAccum> TmAccumChanged { get; }

        /// <summary>
        /// Filled by PrepareSortedElements in ascending Z. Drawing walks it forward, so later
        /// elements paint over earlier ones; hit testing walks it backward, so the topmost element
        /// is found first.
        /// </summary>
        public List<Element> SortedElements { get; } = new List<Element>();

        /// <summary>
        /// Keyed by element id. AddElement logs a second element with an id already present and
        /// leaves it out, keeping the first.
        /// </summary>
        public Dictionary<int, Element> IndexedElements { get; } = new Dictionary<int, Element>();

        public Dictionary<string, VoltageLevel> VoltageLevels { get; } = new Dictionary<string, VoltageLevel>();

        public Dictionary<int, DetailLevel> DetailLevels { get; } = new Dictionary<int, DetailLevel>();

        /// <summary>
        /// Keyed by image hash, which Image elements store to find their picture data.
        /// </summary>
        public Dictionary<string, ImageCache> Images { get; } = new Dictionary<string, ImageCache>();

        /// <summary>
        /// Every Tob registered by InitTobs or by a parent binding; the topology methods walk this
        /// list rather than the elements.
        /// </summary>
        public List<Tob> Tobs { get; } = new List<Tob>();

        /// <summary>
        /// Applied by UpdateElementsWithCustomizations; AddCustomization ignores null entries.
        /// </summary>
        public List<SchemeCustomization> Customizations { get; } = new List<SchemeCustomization>();

        public SchemeLevel Level { get; private set; }

        public SchemeFlags Flags { get; private set; }

        public string Version { get; private set; }

        public string FullVersion { get; set; }

        /// <summary>
        /// Decides whether HandleElement reads parent Tob references and whether
        /// FindElementsByCimGuid also matches elements through their Tob.
        /// </summary>
        public bool UsesParentBindings => Flags.HasFlag(SchemeFlags.UseParentBindings);

        public string Title { get; private set; }

        /// <summary>
        /// InitTobs does nothing unless this is true.
        /// </summary>
        public bool IsInModel { get; set; }

        /// <summary>
        /// Zero means not overridden; only OverrideUpdateInterval and OverrideTickInterval change
        /// these values.
        /// </summary>
        public int OverridenUpdateInterval { get; private set; } = 0;
        public int OverridenTickInterval { get; private set; } = 0;

        /// <summary>
        /// Last scale passed to Paint, PaintToStream or NotifyOfSchemeScaleChanged.
        /// </summary>
        public float SchemeCurrentScale { get; private set; }

        public ILogger Logger { get; }

        public void ClearBindings() => SortedElements.ForEach(b => b.ClearBindings());

        /// <summary>
        /// The element is found by the Tob's object id, and a binding whose Tob is null or not on
        /// this page is dropped. Each of the three tag handlers checks the runtime type of
        /// binding.TmTag, so at most one of them acts; the parent handler runs independently and
        /// may replace element.Tob. The element receives the binding last, after its TmTag has been
        /// swapped to the shared indexed instance.
        /// </summary>
        public void AddBinding(TobBinding binding)
        {
            var element = FindElementByTob(binding.Tob);
            if (element == null)
                return;

            HandleTmStatusBinding(element, binding);
            HandleTmAnalogBinding(element, binding);
            HandleTmAccumBinding(element, binding);
            HandleParentBinding(element, binding);
            element.AddBinding(binding);
        }

        /// <summary>
        /// Registers a named group of tag addresses for one element. Each address reuses an already
        /// indexed tag, or creates and indexes a new one, so the list holds the same objects that
        /// the update methods change. Unlike AddBinding, no tag here becomes an element's main tag,
        /// and AddTmTagToUsedForScene is not called for these tags.
        /// </summary>
        public void AddTmTagListBinding(TobBinding binding,
            Guid id, string name,
            List<TmAddr> statuses, List<TmAddr> analogs, List<TmAddr> accums)
        {
            var element = FindElementByTob(binding.Tob);
            if (element == null)
                return;

            var schemeTmTagList = new SchemeTmTagList { Id = id, Name = name };
            foreach (var tmAddr in statuses)
            {
                var tma = tmAddr.ToTma();
                if (!IndexedTmStatuses.TryGetValue(tma, out var tmTag))
                {
                    tmTag = new TmStatus(tmAddr);
                    IndexedTmStatuses.Add(tma, tmTag);
                }

                schemeTmTagList.TmStatuses.Add(tmTag);
            }

            foreach (var tmAddr in analogs)
            {
                var tma = tmAddr.ToTma();
                if (!IndexedTmAnalogs.TryGetValue(tma, out var tmTag))
                {
                    tmTag = new TmAnalog(tmAddr);
                    IndexedTmAnalogs.Add(tma, tmTag);
                }

                schemeTmTagList.TmAnalogs.Add(tmTag);
            }

            foreach (var tmAddr in accums)
            {
                var tma = tmAddr.ToTma();
                if (!IndexedTmAccums.TryGetValue(tma, out var tmTag))
                {
                    tmTag = new TmAccum(tmAddr);
                    IndexedTmAccums.Add(tma, tmTag);
                }

                schemeTmTagList.TmAccums.Add(tmTag);
            }

            TmTagLists.Add(schemeTmTagList);
            element.AddBinding(binding);
        }

        /// <summary>
        /// If a status with the same address is already indexed, the binding is redirected to it;
        /// otherwise the binding's own tag becomes the indexed one. TuObject, DitDevice,
        /// AdcuNormalState and MasterDispatchState bindings register the element as a user of the
        /// tag. Only TuObject also makes the tag the element's MainTmStatus. Other binding types
        /// still get the tag indexed and updated.
        /// </summary>
        private void HandleTmStatusBinding(Element element, TobBinding binding)
        {
            if (!(binding.TmTag is TmStatus tmStatus))
                return;

            var tma = tmStatus.TmAddr.ToTma();
            if (IndexedTmStatuses.TryGetValue(tma, out var foundTmStatus))
            {
                binding.TmTag = foundTmStatus;
            }
            else
            {
                foundTmStatus = tmStatus;
                IndexedTmStatuses.Add(tma, foundTmStatus);
            }

            if (binding.BindingType == TobBindingType.TuObject)
            {
                AddTmTagToUsedForScene(element, foundTmStatus);
                element.MainTmStatus = foundTmStatus;
            }
            else if (binding.BindingType == TobBindingType.DitDevice ||
                     binding.BindingType == TobBindingType.AdcuNormalState ||
                     binding.BindingType == TobBindingType.MasterDispatchState)
            {
                AddTmTagToUsedForScene(element, foundTmStatus);
            }
        }

        /// <summary>
        /// Analog counterpart of HandleTmStatusBinding: it deduplicates by address, and only a
        /// MeasuringInstrument binding registers the element and sets MainTmAnalog.
        /// </summary>
        private void HandleTmAnalogBinding(Element element, TobBinding binding)
        {
            if (!(binding.TmTag is TmAnalog tmAnalog))
                return;

            var tma = tmAnalog.TmAddr.ToTma();
            if (IndexedTmAnalogs.TryGetValue(tma, out var foundTmAnalog))
            {
                binding.TmTag = foundTmAnalog;
            }
            else
            {
                foundTmAnalog = tmAnalog;
                IndexedTmAnalogs.Add(tma, foundTmAnalog);
            }

            if (binding.BindingType == TobBindingType.MeasuringInstrument)
            {
                AddTmTagToUsedForScene(element, foundTmAnalog);
                element.MainTmAnalog = foundTmAnalog;
            }
        }

        /// <summary>
        /// Accumulator counterpart of HandleTmStatusBinding; only a TiQuality binding registers the
        /// element and sets MainTmAccum.
        /// </summary>
        private void HandleTmAccumBinding(Element element, TobBinding binding)
        {
            if (!(binding.TmTag is TmAccum tmAccum))
                return;

            var tma = tmAccum.TmAddr.ToTma();
            if (IndexedTmAccums.TryGetValue(tma, out var foundTmAccum))
            {
                binding.TmTag = foundTmAccum;
            }
            else
            {
                foundTmAccum = tmAccum;
                IndexedTmAccums.Add(tma, foundTmAccum);
            }

            if (binding.BindingType == TobBindingType.TiQuality)
            {
                AddTmTagToUsedForScene(element, foundTmAccum);
                element.MainTmAccum = foundTmAccum;
            }
        }

        /// <summary>
        /// With a parent Tob, the element takes that Tob over, so topology updates addressed to the
        /// parent reach this element. AddTobToUsedForScene also records the Tob in Tobs and
        /// subscribes to it.
        /// </summary>
        private void HandleParentBinding(Element element, TobBinding binding)
        {
            if (binding.ParentTob == null)
                return;

            AddTobToUsedForScene(element, binding.ParentTob);
            element.Tob = binding.ParentTob;
        }

        /// <summary>
        /// Reference doubles as a first-use marker. When it is null, the list is created and
        /// OnTmChanged is subscribed, once per tag; later calls only append the element. Example:
        /// two TuObject bindings to one address leave one handler and a two-element list. If
        /// Reference holds something other than a List&lt;Element&gt;, the element is not recorded.
        /// </summary>
        private void AddTmTagToUsedForScene(Element element, TmTag tmTag)
        {
            if (tmTag.Reference == null)
            {
                tmTag.Reference = new List<Element>();
                tmTag.PropertyChanged += OnTmChanged;
            }

            (tmTag.Reference as List<Element>)?.Add(element);
        }

        /// <summary>
        /// Each call appends to Tobs and attaches another handler. Tob.Reference holds a single
        /// element, so a later call with the same Tob replaces it.
        /// </summary>
        private void AddTobToUsedForScene(Element element, Tob tob)
        {
            Tobs.Add(tob);
            tob.Reference = element;
            tob.PropertyChanged += OnTmChanged;
        }

        /// <summary>
        /// Turns PropertyChanged from any subscribed tag or Tob into a raise on the typed event
        /// collection for its class; senders of other types are ignored.
        /// </summary>
        private void OnTmChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (sender)
            {
                case TmStatus tmStatus:
                    TmStatusChanged.RaiseOnCurrentThread(tmStatus);
                    break;
                case TmAnalog tmAnalog:
                    TmAnalogChanged.RaiseOnCurrentThread(tmAnalog);
                    break;
                case TmAccum tmAccum:
                    TmAccumChanged.RaiseOnCurrentThread(tmAccum);
                    break;
                case Tob tob:
                    TobChanged.RaiseOnCurrentThread(tob);
                    break;
            }
        }

        /// <summary>
        /// Records whose address has no indexed tag are skipped. Known tags are updated in place,
        /// so every element sharing that tag object sees the new value.
        /// </summary>
        public void UpdateChangedTmStatuses(IReadOnlyCollection<TmStatusRecord> tmStatuses)
        {
            foreach (var tmStatusRecord in tmStatuses)
                if (IndexedTmStatuses.TryGetValue(tmStatusRecord.Tma, out TmStatus tmStatus))
                    tmStatus.UpdateValueFromRecord(tmStatusRecord);
        }

        /// <summary>
        /// Same lookup-and-update rule as UpdateChangedTmStatuses, for analog records.
        /// </summary>
        public void UpdateChangedTmAnalogs(IReadOnlyCollection<TmAnalogRecord> tmAnalogs)
        {
            foreach (var tmAnalogRecord in tmAnalogs)
                if (IndexedTmAnalogs.TryGetValue(tmAnalogRecord.Tma, out TmAnalog tmAnalog))
                    tmAnalog.UpdateValueFromRecord(tmAnalogRecord);
        }

        /// <summary>
        /// Same lookup-and-update rule as UpdateChangedTmStatuses, for accumulator records.
        /// </summary>
        public void UpdateChangedTmAccums(IReadOnlyCollection<TmAccumRecord> tmAccums)
        {
            foreach (var tmAccumRecord in tmAccums)
                if (IndexedTmAccums.TryGetValue(tmAccumRecord.Tma, out TmAccum tmAccum))
                    tmAccum.UpdateValueFromRecord(tmAccumRecord);
        }

        /// <summary>
        /// Runs only for scenes in the model. Each element gets a new Tob built from the scene id,
        /// its type and its id, replacing any Tob set by a parent binding, and the Tob is
        /// subscribed for changes. Every call appends new Tobs to Tobs.
        /// </summary>
        public void InitTobs()
        {
            if (!IsInModel)
                return;

            foreach (var element in SortedElements)
            {
                var tob = new Tob(Id, element.Type, element.Id, null);
                element.Tob = tob;
                AddTobToUsedForScene(element, tob);
            }
        }

        /// <summary>
        /// Only initialized Tobs are set to Off; uninitialized ones keep their state.
        /// </summary>
        public void ClearAllElementsTopology()
        {
            foreach (var tob in Tobs)
                if (tob.IsInit)
                    tob.UpdateTopologyStatus(CimTopologyStatus.Off);
        }

        /// <summary>
        /// One changed GUID may map to several elements, as FindElementsByCimGuid shows; elements
        /// without a Tob are skipped.
        /// </summary>
        public void UpdateChangedElementsTopology(Dictionary<Guid, CimTopologyStatus> changedElements)
        {
            foreach (var changedElement in changedElements)
            foreach (var element in FindElementsByCimGuid(changedElement.Key))
                element.Tob?.UpdateTopologyStatus(changedElement.Value);
        }

        /// <summary>
        /// Walks Tobs, not SortedElements. An element is refreshed only if it is reached through an
        /// initialized Tob whose Reference implements IDependableOnTopologyElement.
        /// </summary>
        public void UpdateElementsWithTobs()
        {
            foreach (var tob in Tobs)
                if (tob.IsInit && tob.Reference is Element element &&
                    element is IDependableOnTopologyElement dependableElement)
                    dependableElement.UpdateTopology();
        }

        /// <summary>
        /// Refreshes text only for elements that hold a main analog or accumulator tag and also
        /// implement IAnalogElement.
        /// </summary>
        public void UpdateElementsWithTmAnalogsAndAccums()
        {
            foreach (var element in SortedElements)
                if ((element.HasMainTmAnalog || element.HasMainTmAccum) && element is IAnalogElement analogElement)
                    analogElement.UpdateText();
        }

        /// <summary>
        /// Customizations are applied in ascending Order, and each one is offered to every element.
        /// OrderBy is stable, so equal Order values keep the order they were added in, and a later
        /// customization acts after an earlier one on the same element.
        /// </summary>
        public void UpdateElementsWithCustomizations()
        {
            foreach (var customization in Customizations.OrderBy(c => c.Order))
            foreach (var element in SortedElements)
                element.HandleCustomizationIfNeeded(customization);
        }

        public void ClearPlacards()
        {
            foreach (var element in SortedElements)
                element.ClearPlacards();
        }

        /// <summary>
        /// Replaces the current placards rather than adding to them: all are cleared first, then
        /// each placard goes to the element found by its Tob. Placards with no matching element are
        /// dropped.
        /// </summary>
        public void SetPlacards(List<Placard> placards)
        {
            ClearPlacards();
            foreach (var placard in placards)
                FindElementByTob(placard.Tob)?.AddPlacard(placard);
        }

        public void ClearPermittedGrounds()
        {
            foreach (var element in SortedElements)
                element.ClearPermittedGround();
        }

        /// <summary>
        /// Same replace semantics as SetPlacards. Every permitted ground gets the same type, plus
        /// its own placard's position and scale.
        /// </summary>
        public void SetPermittedGrounds(List<Placard> permittedGrounds, PlacardType type)
        {
            ClearPermittedGrounds();
            foreach (var permittedGround in permittedGrounds)
                FindElementByTob(permittedGround.Tob)?.AddPermittedGround(type, permittedGround.Position,
                    permittedGround.Scale);
        }

        /// <summary>
        /// Appends without clearing; the constructor calls it once, after all elements are added.
        /// OrderBy is stable, so elements with equal Z keep dictionary enumeration order.
        /// </summary>
        public void PrepareSortedElements()
        {
            SortedElements.AddRange(IndexedElements.Values.OrderBy(el => el.Z));
        }

        public bool IsModusVersionAtLeast(string fullVersion)
        {
            // Dot-separated parts are compared numerically: "5.9" ranks below "5.20", and an empty
            // FullVersion ranks below any version.
            var ownParts = (FullVersion ?? "").Split('.');
            var otherParts = (fullVersion ?? "").Split('.');
            for (var i = 0; i < Math.Max(ownParts.Length, otherParts.Length); i++)
            {
                var own = i < ownParts.Length ? ownParts[i] : "0";
                var other = i < otherParts.Length ? otherParts[i] : "0";
                var cmp = int.TryParse(own, out var ownNum) && int.TryParse(other, out var otherNum)
                    ? ownNum.CompareTo(otherNum)
                    : string.CompareOrdinal(own, other);
                if (cmp != 0)
                    return cmp > 0;
            }

            return true;
        }

        /// <summary>
        /// Paint and PaintToStream also set the scale on every render, but only this method
        /// notifies the script engine.
        /// </summary>
        public void NotifyOfSchemeScaleChanged(float scale)
        {
            SchemeCurrentScale = scale;
            _scriptEngine?.NotifyOfSchemeScaleChanged();
        }

        public void OverrideUpdateInterval(int interval) => OverridenUpdateInterval = interval;

        public void OverrideTickInterval(int interval) => OverridenTickInterval = interval;

        /// <summary>
        /// Replaces any previous engine; the new engine receives this scene and the script text.
        /// </summary>
        public void InitScriptEngine(IInfrastructure infr, Guid docId, string script)
        {
            _scriptEngine = new SchemeScriptEngine(infr, this, docId, script);
        }

        public bool IsScriptInit() => _scriptEngine?.IsInit ?? false;

        public void InvokeScriptUpdate() => _scriptEngine?.InvokeUpdate();

        public void InvokeScriptTick() => _scriptEngine?.InvokeTick();

        public void InvokeScriptFunction(string functionInfo) => _scriptEngine?.InvokeScriptFunction(functionInfo);

        /// <summary>
        /// Without a script engine, every function counts as enabled.
        /// </summary>
        public bool IsScriptFunctionEnabled(string functionInfo) =>
            _scriptEngine?.IsScriptFunctionEnabled(functionInfo) ?? true;

        public SchemeBindingsMode BindingsMode { get; set; }

        private TmAddr _tmAddrToHighlight;
        private Tob _tobToHighlight;
        private Element _elementToHighlight;


        /// <summary>
        /// A TmAddr target and a Tob target exclude each other: setting one clears the other. Paint
        /// marks elements bound to the target only in edit mode.
        /// </summary>
        public void SetTmAddrForQuickBinding(TmAddr tmAddr)
        {
            _tmAddrToHighlight = tmAddr;
            _tobToHighlight = null;
            UpdateElementsForHighlightMode();
        }

        public void SetTmAddrListForQuickBinding(List<TmAddr> tmAddrList)
        {
            _tmAddrToHighlight = null;
            _tobToHighlight = null;
            UpdateElementsForHighlightMode();
        }

        /// <summary>
        /// Tob counterpart of SetTmAddrForQuickBinding; the TmAddr target is cleared.
        /// </summary>
        public void SetTobForQuickBinding(Tob tob)
        {
            _tobToHighlight = tob;
            _tmAddrToHighlight = null;
            UpdateElementsForHighlightMode();
        }

        /// <summary>
        /// Clears both quick binding targets; the element refresh then reports no selection unless
        /// a binding highlight is still on.
        /// </summary>
        public void ClearQuickBinding()
        {
            _tmAddrToHighlight = null;
            _tobToHighlight = null;
            UpdateElementsForHighlightMode();
        }

        public bool IsEditMode { get; set; }

        public SchemeSettings SchemeSettings { get; set; }

        public bool IsScriptTickEnabled => _scriptEngine?.IsTickEnabled ?? false;

        public EventHandlerCollection<Tob> TobChanged { get; }

        public EventHandlerCollection<Element, (string property, string text)> ScriptPropertyChanged { get; }

        public EventHandlerCollection<string> ScriptMessageLogged { get; }

        public int SizeX { get; private set; }
        public int SizeY { get; private set; }

        public SKColor BgColor { get; private set; }

        /// <summary>
        /// Inverse of BgColor, used as the fallback colour for transformer windings. The
        /// transparent variant has alpha 80 of 255.
        /// </summary>
        public SKColor InvertedBgColor { get; private set; }
        public SKColor InvertedBgColorTransparent { get; private set; }

        /// <summary>
        /// Union of element bounds reduced by BoundMargin, computed by SetBound once the elements
        /// are sorted.
        /// </summary>
        public SKRect Bound { get; private set; }

        public bool IsHighlightPermittedGroundActive { get; private set; }

        public bool IsHighlightParentBindingActive { get; private set; }

        public bool IsHighlightMainStatusBindingActive { get; private set; }

        public bool IsHighlightMainAnalogBindingActive { get; private set; }

        public bool IsHighlightExtraBindingActive { get; private set; }

        public bool IsHighlightAbnormalStatusesActive { get; private set; }

        public bool IsHighlightNormalOffForNonGroundingStatusesActive { get; private set; }

        public bool IsOutputDebugInformationActive { get; private set; }

        public bool IsSpecificHighlightActive { get; private set; }

        /// <summary>
        /// &amp;&amp; binds tighter than ||. In PortableGround mode permitted grounds show in any
        /// mode; in other modes they show only in edit mode with the highlight switched on.
        /// </summary>
        private bool ShowPermittedGrounds => BindingsMode == SchemeBindingsMode.PortableGround ||
                                             IsEditMode && IsHighlightPermittedGroundActive;

        /// <summary>
        /// Translate then Scale places scene point p at screen point x + p·scale, and
        /// GetCanvasScreen inverts this mapping to cull elements. Rendering runs in layers: element
        /// bodies and subscripts in Z order, then all placards, then selection marks, then overlay
        /// marks. Overlays therefore always lie above every element. They are gathered during the
        /// element pass and painted afterwards.
        /// </summary>
        public void Paint(SKCanvas canvas, float x, float y, float scale, int canvasWidth, int canvasHeight)
        {
            SchemeCurrentScale = scale;
            var sw = Stopwatch.StartNew();

            canvas.Clear(BgColor);
            canvas.Translate(x, y);
            canvas.Scale(scale);

            var placards = new List<Element>();
            var permittedGroundElements = new List<Element>();
            var extraBindingElements = new List<Element>();
            var mainStatusBindingElements = new List<Element>();
            var mainAnalogBindingElements = new List<Element>();
            var parentBindingElements = new List<Element>();
            var quickBindingElements = new List<Element>();
            var anormalStatusElements = new List<Element>();
            var normalOffForNonGroundingStatusesElements = new List<Element>();

            var count = 0;

            foreach (var element in SortedElements)
            {
                // Hidden elements, elements outside the visible scene rectangle, and elements
                // whose detail level is not shown at this scale are neither drawn nor counted.
                if (element.IsHidden || !element.IsVisibleOnScreen(GetCanvasScreen(x, y, scale, canvasWidth, canvasHeight)) ||
                    !element.IsDetailLevelVisibleNow(scale))
                    continue;

                count++;

                // Dummy elements are drawn without the per-element transform and never collect
                // placards.
                if (element.IsDummy)
                    element.PaintDummy(canvas);
                else
                {
                    // Save and Restore confine the element's own translate, rotate, mirror and
                    // scale to its body. The subscript is painted after the restore, in plain
                    // scene coordinates.
                    canvas.Save();
                    TransformForElement(canvas, element);
                    element.Paint(canvas);
                    canvas.Restore();

                    element.PaintSubscript(canvas);

                    if (element.HasPlacards)
                        placards.Add(element);
                }

                // Elements that already carry a ground placard get no permitted-ground mark.
                if (ShowPermittedGrounds && element.IsGroundPermitted && !element.HasGroundPlacard)
                    permittedGroundElements.Add(element);

                // Binding overlays are collected only in edit mode and status overlays only
                // outside it, so the two groups never show together.
                if (IsEditMode)
                {
                    if (IsHighlightExtraBindingActive && SchemeBindingsService.HasExtraBinding(element.Bindings))
                        extraBindingElements.Add(element);

                    if (IsHighlightMainStatusBindingActive &&
                        SchemeBindingsService.HasMainTmStatusBinding(element.Bindings))
                        mainStatusBindingElements.Add(element);

                    if (IsHighlightMainAnalogBindingActive &&
                        SchemeBindingsService.HasMainTmAnalogBinding(element.Bindings))
                        mainAnalogBindingElements.Add(element);

                    if (IsHighlightParentBindingActive &&
                        SchemeBindingsService.HasParentBinding(element.Bindings))
                        parentBindingElements.Add(element);

                    // Only one of the two quick binding targets is non-null at a time, so at most
                    // one of these checks applies.
                    if (_tmAddrToHighlight != null && SchemeBindingsService.HasSpecificTmAddrBinding(element.Bindings, _tmAddrToHighlight))
                        quickBindingElements.Add(element);

                    if (_tobToHighlight != null && SchemeBindingsService.HasSpecificParentTobBinding(element.Bindings, _tobToHighlight))
                        quickBindingElements.Add(element);
                }
                else
                {
                    // Grounding devices are excluded from the normal-off overlay; the element must
                    // also have a main status.
                    if (IsHighlightNormalOffForNonGroundingStatusesActive &&
                        !(element is IGroundingDeviceElement) &&
                        element.HasMainTmStatus &&
                        element.MainTmStatus.IsNormalStatusOff)
                        normalOffForNonGroundingStatusesElements.Add(element);

                    if (IsHighlightAbnormalStatusesActive &&
                        element.HasMainTmStatus &&
                        element.MainTmStatus.IsAbnormal)
                        anormalStatusElements.Add(element);
                }
            }

            foreach (var element in placards)
                element.PaintPlacards(canvas);

            // Selection marks come after placards so placards do not cover them.
            _elementToHighlight?.PaintIsSelected(canvas);
            _multiSelectedElements.ForEach(el => el.PaintIsSelected(canvas));

            // Overlay draw order decides which mark lies on top where marks overlap; normal-off
            // marks are drawn last.
            permittedGroundElements.ForEach(el => el.PermittedGround.Paint(canvas));
            quickBindingElements.ForEach(el => el.PaintHasQuickBinding(canvas));
            extraBindingElements.ForEach(el => el.PaintHasExtraBinding(canvas));
            mainStatusBindingElements.ForEach(el => el.PaintHasMainStatusBinding(canvas));
            mainAnalogBindingElements.ForEach(el => el.PaintHasMainAnalogBinding(canvas));
            parentBindingElements.ForEach(el => el.PaintHasParentBinding(canvas));
            anormalStatusElements.ForEach(el => el.PaintHasAbnormalStatus(canvas));
            normalOffForNonGroundingStatusesElements.ForEach(el => el.PaintHasNormalOffStatus(canvas));

            var elapsedMs = sw.ElapsedMilliseconds;
            Logger.Debug("Canvas draw: elements {Elements}, elapsed {Elapsed} ms", count, elapsedMs);

            // ResetMatrix drops the pan and zoom, so the debug lines sit at fixed pixel positions
            // in the top-left corner, 25 pixels apart.
            if (IsOutputDebugInformationActive)
            {
                canvas.ResetMatrix();

                using (var paint = new SKPaint())
                {
                    paint.Typeface = FontUtil.GetTypeface(true, false);
                    paint.TextSize = 16;
                    paint.Color = SKColors.Red;
                    canvas.DrawText($"{(int)x}:{(int)y}     {scale:0.00}", new SKPoint(20, 30), paint);
                    canvas.DrawText($"{Level}     {Flags}", new SKPoint(20, 55), paint);
                    canvas.DrawText($"Элем.: {count}     ТС: {IndexedTmStatuses.Count}     ТИ: {IndexedTmAnalogs.Count}     Топол.: {Tobs.Count}", new SKPoint(20, 80), paint);
                    canvas.DrawText($"Время:  {elapsedMs} мс", new SKPoint(20, 105), paint);
                }
            }
        }

        /// <summary>
        /// Renders the same element and placard layers as Paint, without selection or overlay
        /// marks, to an offscreen surface and writes it as PNG. A width or height of -1 means SizeX
        /// or SizeY; with all defaults, the whole page is drawn at scale 1 from the origin.
        /// </summary>
        public void PaintToStream(Stream outputStream,
            float x = 0, float y = 0, float scale = 1,
            int canvasWidth = -1, int canvasHeight = -1)
        {
            SchemeCurrentScale = scale;

            if (canvasWidth == -1) canvasWidth = SizeX;
            if (canvasHeight == -1) canvasHeight = SizeY;

            using (var surface = SKSurface.Create(new SKImageInfo(canvasWidth, canvasHeight)))
            {
                var canvas = surface.Canvas;

                canvas.Clear(BgColor);
                canvas.Translate(x, y);
                canvas.Scale(scale);

                var placards = new List<Element>();

                foreach (var element in SortedElements)
                {
                    if (element.IsHidden || !element.IsVisibleOnScreen(GetCanvasScreen(x, y, scale, canvasWidth, canvasHeight)) ||
                        !element.IsDetailLevelVisibleNow(scale))
                        continue;

                    if (element.IsDummy)
                        element.PaintDummy(canvas);
                    else
                    {
                        canvas.Save();
                        TransformForElement(canvas, element);
                        element.Paint(canvas);
                        canvas.Restore();

                        element.PaintSubscript(canvas);

                        if (element.Placards != null)
                            placards.Add(element);
                    }
                }

                foreach (var element in placards)
                    element.PaintPlacards(canvas);

                // The timestamp uses local time and is drawn after ResetMatrix, at a fixed pixel
                // position.
                if (SchemeSettings.SchemeAddTimestampToStream)
                {
                    canvas.ResetMatrix();

                    using (var paint = new SKPaint())
                    {
                        paint.Typeface = FontUtil.GetTypeface(false, false);
                        paint.TextSize = 12;
                        paint.Color = Draw.ColorDateTime;
                        canvas.DrawText(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"), new SKPoint(10, 20), paint);
                    }
                }

                // The snapshot captures the surface after all drawing, and the encoded bytes are
                // written to outputStream.
                using (var image = surface.Snapshot())
                using (var data = image.Encode(SKEncodedImageFormat.Png, 100))
                    data.SaveTo(outputStream);
            }
        }

        /// <summary>
        /// Draws only the marks for unacknowledged states, on a canvas cleared to transparent, with
        /// the same pan and zoom as Paint, so the layer can be laid over the main drawing. The
        /// background style fills each rectangle. Both border styles use the same red stroke, 3
        /// units wide and scaled with the canvas.
        /// </summary>
        public void PaintUnacked(SKCanvas canvas, float x, float y, float scale, int canvasWidth, int canvasHeight)
        {
            // Returns before clearing, so with None the unacked layer is left as it was
            // drawn last time.
            if (SchemeSettings.SchemeUnackedStyle == SettingsSchemeUnackedStyle.None)
                return;

            canvas.Clear();
            canvas.Translate(x, y);
            canvas.Scale(scale);

            using (var paint = new SKPaint())
            {
                switch (SchemeSettings.SchemeUnackedStyle)
                {
                    case SettingsSchemeUnackedStyle.BlinkingRedBackground:
                        paint.IsStroke = false;
                        paint.Color = SKColors.Red;
                        break;
                    case SettingsSchemeUnackedStyle.BlinkingRedBorder:
                    case SettingsSchemeUnackedStyle.ConstantRedBorder:
                        paint.IsStroke = true;
                        paint.StrokeWidth = 3;
                        paint.Color = SKColors.Red;
                        break;
                }

                foreach (var element in SortedElements)
                {
                    // Only non-dummy elements whose main status is unacknowledged and which are
                    // currently visible are marked.
                    if (element.IsDummy || element.MainTmStatus == null)
                        continue;

                    if (!element.MainTmStatus.IsUnacked ||
                        element.IsHidden ||
                        !element.IsVisibleOnScreen(GetCanvasScreen(x, y, scale, canvasWidth, canvasHeight)) ||
                        !element.IsDetailLevelVisibleNow(scale))
                        continue;

                    // SKRect is a struct, so Inflate grows only this local copy, by 2 units on
                    // each side, and leaves the element's bound unchanged.
                    var bound = element.Bound;
                    bound.Inflate(2, 2);
                    canvas.DrawRect(bound, paint);
                }
            }
        }

        /// <summary>
        /// Takes the union of all element bounds, then pulls it inward by BoundMargin on each side.
        /// Example: elements spanning 0 to 1000 horizontally and 0 to 600 vertically give Bound
        /// (50, 50, 950, 550). Right and bottom start from 0, so before the margin they are never
        /// below 0.
        /// </summary>
        public void SetBound()
        {
            var left = float.MaxValue;
            var top = float.MaxValue;
            var right = 0f;
            var bottom = 0f;

            foreach (var element in SortedElements)
            {
                if (element.Bound.Left < left) left = element.Bound.Left;
                if (element.Bound.Top < top) top = element.Bound.Top;
                if (element.Bound.Right > right) right = element.Bound.Right;
                if (element.Bound.Bottom > bottom) bottom = element.Bound.Bottom;
            }

            Bound = new SKRect(left + BoundMargin, top + BoundMargin, right - BoundMargin, bottom - BoundMargin);
        }

        /// <summary>
        /// Tests the visible scene rectangle against the margin-reduced Bound. A view that shows
        /// only the outer 50 units of the drawing counts as showing nothing.
        /// </summary>
        public bool IsAnythingVisibleOnCanvasScreen(float x, float y, float scale, int canvasWidth, int canvasHeight)
        {
            var scene = GetCanvasScreen(x, y, scale, canvasWidth, canvasHeight);

            return scene.IntersectsWith(Bound);
        }

        /// <summary>
        /// Converts the canvas in pixels back to scene coordinates. Example: x -100, y -50, scale 2
        /// and an 800 by 600 canvas give left 50, top 25, right 450, bottom 325.
        /// </summary>
        private static SKRect GetCanvasScreen(float x, float y, float scale, int canvasWidth, int canvasHeight) =>
            new SKRect(-x / scale, -y / scale, -x / scale + canvasWidth / scale,
                -y / scale + canvasHeight / scale);

        /// <summary>
        /// Order matters. Translating to the anchor first makes rotation and mirroring happen about
        /// the element's anchor; mirroring then applies in the rotated frame, and scaling comes
        /// last.
        /// </summary>
        private static void TransformForElement(SKCanvas canvas, Element element)
        {
            TranslateForElement(canvas, element);
            RotateForElement(canvas, element);
            MirrorForElement(canvas, element);
            ScaleForElement(canvas, element);
        }

        /// <summary>
        /// XY elements are anchored at X,Y; all other elements at their first point X1,Y1.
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
            // Rotation applies only when the element allows it and the angle is non-zero.
            if (element.IsRotateEnabled && element.RotateAngle != 0)
                canvas.RotateDegrees(element.RotateAngle);
        }

        private static void MirrorForElement(SKCanvas canvas, Element element)
        {
            // Mirroring flips the x axis only, and only when the element both allows it and is
            // marked mirrored.
            if (element.IsMirrorEnabled && element.IsMirrored)
                canvas.Scale(-1, 1);
        }

        /// <summary>
        /// ScalePower 0 skips scaling; other powers are converted through Modus.GetScale.
        /// </summary>
        private static void ScaleForElement(SKCanvas canvas, Element element)
        {
            if (element.ScalePower != 0)
                canvas.Scale(Modus.GetScale(element.ScalePower));
        }

        public void SetIsOutputDebugInformation(bool isActive) => IsOutputDebugInformationActive = isActive;

        /// <summary>
        /// This setter and the next four each refresh every element's highlight state through
        /// UpdateElementsForHighlightMode.
        /// </summary>
        public void SetIsHighlightPermittedGroundActive(bool isActive)
        {
            IsHighlightPermittedGroundActive = isActive;
            UpdateElementsForHighlightMode();
        }

        public void SetIsHighlightParentBindingActive(bool isActive)
        {
            IsHighlightParentBindingActive = isActive;
            UpdateElementsForHighlightMode();
        }

        public void SetIsHighlightMainStatusBindingActive(bool isActive)
        {
            IsHighlightMainStatusBindingActive = isActive;
            UpdateElementsForHighlightMode();
        }

        public void SetIsHighlightMainAnalogBindingActive(bool isActive)
        {
            IsHighlightMainAnalogBindingActive = isActive;
            UpdateElementsForHighlightMode();
        }

        public void SetIsHighlightExtraBindingActive(bool isActive)
        {
            IsHighlightExtraBindingActive = isActive;
            UpdateElementsForHighlightMode();
        }

        /// <summary>
        /// The abnormal and normal-off flags are read only by Paint outside edit mode, so these two
        /// setters trigger no element refresh.
        /// </summary>
        public void SetIsHighlightAbnormalStatusesActive(bool isActive) => IsHighlightAbnormalStatusesActive = isActive;

        public void SetIsHighlightNormalOffForNonGroundingStatusesActive(bool isActive) =>
            IsHighlightNormalOffForNonGroundingStatusesActive = isActive;

        public void SetElementToHighlight(Element element) => _elementToHighlight = element;

        /// <summary>
        /// Clears every element's specific-highlight mark first, so the new list replaces the
        /// previous trace. IsSpecificHighlightActive becomes true even for an empty list or GUIDs
        /// that match nothing.
        /// </summary>
        public void SetTopologyTraceElementsToHighlight(List<Guid> elementIds)
        {
            ClearTopologyTraceElementsToHighlight();

            foreach (var id in elementIds)
            foreach (var element in FindElementsByCimGuid(id))
            {
                element.IsSpecificHighlighted = true;
            }

            IsSpecificHighlightActive = true;
        }

        public void ClearTopologyTraceElementsToHighlight()
        {
            IsSpecificHighlightActive = false;

            foreach (var element in SortedElements)
            {
                element.IsSpecificHighlighted = false;
            }
        }

        /// <summary>
        /// Shares IsSpecificHighlighted with the topology trace, so highlighting a placard element
        /// clears any trace, and a new trace clears this mark.
        /// </summary>
        public void SetElementWithPlacardToHighlight(Element element)
        {
            ClearElementWithPlacardToHighlight();

            element.IsSpecificHighlighted = true;
            IsSpecificHighlightActive = true;
        }

        public void ClearElementWithPlacardToHighlight()
        {
            IsSpecificHighlightActive = false;

            foreach (var element in SortedElements)
            {
                element.IsSpecificHighlighted = false;
            }
        }

        public void ClearElementToHighlight() => _elementToHighlight = null;

        /// <summary>
        /// elementsSelected is true when any edit-mode binding highlight is on or a quick binding
        /// target is set; every element receives the same flag.
        /// </summary>
        private void UpdateElementsForHighlightMode()
        {
            var elementsSelected = IsHighlightPermittedGroundActive || IsHighlightParentBindingActive ||
                                   IsHighlightMainStatusBindingActive || IsHighlightMainAnalogBindingActive ||
                                   IsHighlightExtraBindingActive ||
                                   _tmAddrToHighlight != null || _tobToHighlight != null;
            foreach (var element in SortedElements)
            {
                element.UpdateForHighlightMode(elementsSelected);
            }
        }

        /// <summary>
        /// Base for the public constructor: it creates every event collection and starts with a
        /// logger that discards output, so these members are usable before the real logger is
        /// assigned.
        /// </summary>
        private Scene()
        {
            TmStatusChanged = new EventHandlerCollection<TmStatus>();
            TmAnalogChanged = new EventHandlerCollection<TmAnalog>();
            TmAccumChanged = new EventHandlerCollection<TmAccum>();
            TobChanged = new EventHandlerCollection<Tob>();
            ScriptPropertyChanged = new EventHandlerCollection<Element, (string property, string text)>();
            ScriptMessageLogged = new EventHandlerCollection<string>();
            Logger = Serilog.Core.Logger.None;
        }

        /// <summary>
        /// Parses page pageId of the JSON content into this scene. Invalid JSON, content without
        /// pages, or a missing page raise SchemeParserException. The helpers run in a fixed order:
        /// the lookups used by GetColor and HandleElement are filled before elements are read, and
        /// SetBound runs after the elements are sorted. parsedPages is replaced with the titles of
        /// the leading pages flagged Parsed.
        /// </summary>
        public Scene(int id, string content, int pageId, ref List<string> parsedPages,
            SchemeSettings schemeSettings, ILogger logger) : this()
        {
            Logger = logger;
            // The font choice goes to the static Modus type before any element is created. A null
            // settings object or an unlisted font calls the override with null. The settings are
            // stored even when null.
            void SetSchemeSettingsForFont()
            {
                switch (schemeSettings?.SchemeFont)
                {
                    case SettingsSchemeFont.Arial:
                        Modus.OverrideDefaultFontFamily("Arial", false);
                        break;
                    case SettingsSchemeFont.ArialNarrow:
                        Modus.OverrideDefaultFontFamily("ArialNarrow", true);
                        break;
                    case SettingsSchemeFont.Roboto:
                        Modus.OverrideDefaultFontFamily("Roboto", false);
                        break;
                    default:
                        Modus.OverrideDefaultFontFamily(null, false);
                        break;
                }

                SchemeSettings = schemeSettings;
            }

            // FullVersion has to be set before elements are read, because Text elements call
            // IsModusVersionAtLeast. InvertedBgColor has to exist before transformer windings use
            // it as their fallback. A missing page colour defaults to white.
            void SetProperties(ref JsonScheme jsonScheme, ref JsonSchemePage jsonPage)
            {
                Version = jsonScheme.Version ?? "";
                FullVersion = jsonScheme.FullVersion ?? "";
                Title = jsonPage.Title ?? "Схема";
                SizeX = jsonPage.SizeX ?? 0;
                SizeY = jsonPage.SizeY ?? 0;
                Flags = (SchemeFlags)(jsonPage.Flags ?? 0);
                Level = (SchemeLevel)(jsonPage.Level ?? 0);

                BgColor = GetColor(jsonPage.BgCol ?? "FFFFFF");
                InvertedBgColor = Util.GetInvertedSkColor(BgColor);
                InvertedBgColorTransparent = InvertedBgColor.WithAlpha(80);
            }

            // Runs first so that GetColor can resolve voltage level names while page properties
            // and elements are read. Entries without a name or colour are skipped. ToDictionary
            // throws on two entries with the same name, which ends the constructor.
            void SetVoltageLevels(ref JsonScheme jsonScheme)
            {
                if (jsonScheme.VoltageLevels == null)
                    return;

                VoltageLevels.AddRange(
                    jsonScheme.VoltageLevels.Where(vl => vl.N != null && vl.Col != null)
                        .ToDictionary(vl => vl.N, vl => new VoltageLevel(vl.N, vl.Col)));
            }

            // Entries need both a name and an id; the id becomes the key that elements reference
            // through Dl. ToDictionary throws on duplicate ids.
            void SetDetailLevels(ref JsonScheme jsonScheme)
            {
                if (jsonScheme.DetailLevels == null)
                    return;

                DetailLevels.AddRange(
                    jsonScheme.DetailLevels.Where(vl => vl.N != null && vl.Id.HasValue)
                        .ToDictionary(vl => vl.Id.Value,
                            vl => new DetailLevel(vl.Id ?? 0, vl.N, vl.MinScale, vl.Hidden)));
            }

            // Entries without a hash or data are skipped; duplicate hashes throw in ToDictionary.
            void SetImages(ref JsonScheme jsonScheme)
            {
                if (jsonScheme.Images == null)
                    return;

                Images.AddRange(
                    jsonScheme.Images.Where(vl => vl.Hash != null && vl.B64 != null)
                        .ToDictionary(vl => vl.Hash, vl => new ImageCache(vl.Hash, vl.B64)));
            }

            // Each type group carries the type id for all of its items. Items of an unknown type,
            // or with a hidden detail level, are skipped; the rest are indexed and then sorted by
            // Z once.
            void SetTypesAndElements(ref JsonScheme jsonScheme, ref JsonSchemePage jsonPage)
            {
                if (jsonPage.Types == null)
                    return;

                foreach (var type in jsonPage.Types)
                {
                    var typeKind = type.Id;
                    if (type.I == null)
                        continue;

                    foreach (var jsonElement in type.I)
                    {
                        var subtype = jsonElement.Sub;

                        var element = CreateElementFromTypeAndSubtype(typeKind, subtype);

                        if (element == null)
                            continue;

                        if (!HandleElement(jsonElement, typeKind, subtype, element))
                            continue;

                        AddElement(element);
                    }
                }

                PrepareSortedElements();
            }

            SetSchemeSettingsForFont();
            JsonScheme jsonScheme;
            try
            {
                jsonScheme = JsonConvert.DeserializeObject<JsonScheme>(content);
            }
            catch (Exception exception)
            {
                // Any deserialization error is rethrown as SchemeParserException carrying the
                // original message.
                throw new SchemeParserException("Некорректный формат файла схемы: " + exception.Message);
            }

            Id = id;
            PageId = pageId;
            // Content that deserializes to null ends in the missing-pages case.
            var jsonPages = jsonScheme?.Pages;
            if (jsonPages == null)
                throw new SchemeParserException("Некорректный формат файла схемы: отсутствуют страницы");

            // ElementAtOrDefault returns null for a negative or too large pageId and for a null
            // page entry, so all three cases end here.
            if (jsonPages.ElementAtOrDefault(pageId) == null)
                throw new SchemeParserException("Некорректный формат файла схемы: отсутствует запрошенная страница");

            var jsonPage = jsonPages[pageId];

            SetVoltageLevels(ref jsonScheme);
            SetProperties(ref jsonScheme, ref jsonPage);
            SetDetailLevels(ref jsonScheme);
            SetImages(ref jsonScheme);
            
            SetTypesAndElements(ref jsonScheme, ref jsonPage);
            SetBound();

            // Collects titles only up to the first page without the Parsed flag. Example: flags
            // Parsed, Parsed, none, Parsed give two titles. Untitled pages get the default title.
            parsedPages = new List<string>();
            foreach (var page in jsonPages)
            {
                var flags = (SchemeFlags)(page.Flags ?? 0);
                if (!flags.HasFlag(SchemeFlags.Parsed))
                    break;

                parsedPages.Add(page.Title ?? "Схема");
            }
        }

        /// <summary>
        /// Maps a Modus type id and an optional subtype to a new element instance. A null or
        /// unlisted subtype takes the default branch. An unlisted type returns null, and the
        /// constructor skips that item. Several type ids share one class; Switch2Line and
        /// Switch3Ends, for example, both build a Transformer.
        /// </summary>
        internal static Element CreateElementFromTypeAndSubtype(ushort type, byte? subtype)
        {
            switch ((ModusElement)type)
            {
                case ModusElement.Line:
                    return new Line();
                case ModusElement.Arrow:
                    return new Arrow();
                case ModusElement.Rectangle:
                    return new Rectangle();
                case ModusElement.Circle:
                    return new Circle();
                case ModusElement.Text:
                    return new Text();
                case ModusElement.Transformer:
                    return new Transformer();
                case ModusElement.Point:
                    switch (subtype)
                    {
                        case 2:
                            return new PointBusBar();
                        case 3:
                            return new PointBearing();
                        default:
                            return new Point();
                    }

                case ModusElement.Arc:
                    return new Arc();
                case ModusElement.BitmapFile:
                case ModusElement.Pixmap:
                    return new Image();
                case ModusElement.NonIntersection:
                    return new NonIntersection();
                case ModusElement.Label:
                    return new Label();
                case ModusElement.Fastening:
                    return new Fastening();
                case ModusElement.Junction:
                    return new Junction();
                case ModusElement.AirLine:
                    return new AirLine();
                case ModusElement.CableLine:
                    return new CableLine();
                case ModusElement.BusBar:
                    return new BusBar();
                case ModusElement.PipeLine:
                    return new PipeLine();
                case ModusElement.ForkBus:
                    switch (subtype)
                    {
                        case 2:
                            return new ForkSection();
                        case 3:
                            return new ForkCablePack();
                        default:
                            return new ForkBus();
                    }

                case ModusElement.CommunicationLine:
                    return new CommunicationLine();
                case ModusElement.LinkBetweenSchemes:
                    switch (subtype)
                    {
                        case 3:
                            return new LinkCable();
                        default:
                            return new LinkAir();
                    }

                case ModusElement.OvervoltageSuppressor:
                    return new OvervoltageSuppressor();
                case ModusElement.Earthing:
                    return new Earthing();
                case ModusElement.MuftEnd:
                    switch (subtype)
                    {
                        case 2:
                            return new MuftEndDirect();
                        case 3:
                            return new MuftEndBranch();
                        case 4:
                            return new MuftLineJoint();
                        case 5:
                            return new MuftLineBranch();
                        default:
                            return new MuftEnd();
                    }

                case ModusElement.Coil:
                    switch (subtype)
                    {
                        case 2:
                            return new CoilCore();
                        default:
                            return new Coil();
                    }

                case ModusElement.CurrentTransformer:
                    return new CurrentTransformer();
                case ModusElement.Discharger:
                    switch (subtype)
                    {
                        case 2:
                            return new DischargerTube();
                        case 3:
                            return new DischargerValve();
                        case 4:
                            return new DischargerSphere();
                        case 5:
                            return new DischargerArc();
                        case 6:
                            return new DischargerCommon();
                        default:
                            return new DischargerSparkGap();
                    }

                case ModusElement.Spc:
                    switch (subtype)
                    {
                        case 2:
                            return new Compensator();
                        case 3:
                            return new CapacitorBank();
                        default:
                            return new Generator();
                    }

                case ModusElement.Reactance:
                    switch (subtype)
                    {
                        case 2:
                            return new ReactanceDouble();
                        default:
                            return new Reactance();
                    }

                case ModusElement.Motor:
                    switch (subtype)
                    {
                        case 2:
                            return new MotorSync();
                        case 3:
                            return new MotorAsync();
                        case 4:
                            return new Motor();
                        default:
                            return new MotorDirect();
                    }

                case ModusElement.Breaker:
                    return new Breaker();
                case ModusElement.LoadBreaker:
                    return new LoadBreaker();
                case ModusElement.DrawoutBreaker:
                    return new DrawoutBreaker();
                case ModusElement.DoublePoleSwitch:
                    return new DoublePoleSwitch();
                case ModusElement.Disconnector:
                // Subtypes 2 and 3 of either disconnector kind build a Separator.
                case ModusElement.Disconnector2:
                    switch (subtype)
                    {
                        case 2:
                        case 3:
                            return new Separator();
                        default:
                            return new Disconnector();
                    }

                case ModusElement.Switch2Line:
                    return new Transformer();
                case ModusElement.DrawoutDisconnector:
                    return new DrawoutDisconnector();
                case ModusElement.DrawoutSeparator:
                    return new DrawoutSeparator();
                case ModusElement.Chassis:
                    return new Chassis();
                case ModusElement.DrawoutContact:
                    return new DrawoutContact();
                case ModusElement.GroundDisconnector:
                    return new GroundDisconnector();
                case ModusElement.VoltageTransformer:
                    return new VoltageTransformer();
                case ModusElement.DispatcherRelation:
                    return new Disconnector();
                case ModusElement.Board:
                case ModusElement.GraphicBoard:
                    return new Board();
                case ModusElement.Lamp:
                    return new Lamp();
                case ModusElement.Blinker:
                    return new Blinker();
                case ModusElement.Handle:
                    return new Handle();
                case ModusElement.Button:
                    switch (subtype)
                    {
                        case 2:
                            return new ButtonOrdinal();
                        case 3:
                            return new ButtonRed();
                        default:
                            return new ButtonKey();
                    }

                case ModusElement.Indicator:
                case ModusElement.CompactIndicator:
                    return new DigitalDevice();
                case ModusElement.TimeInterval:
                    return new Bearing();
                case ModusElement.DrawoutNeutral:
                    return new DrawoutFuse();
                case ModusElement.OperativeSwitch:
                    return new Disconnector();
                case ModusElement.MasterDispatchSwitch:
                case ModusElement.InternalPhones:
                case ModusElement.Switch2Value:
                    return new Separator();
                case ModusElement.FuseSwitch:
                    return new FuseDisconnector();
                case ModusElement.DischargerUnit:
                    switch (subtype)
                    {
                        case 2:
                            return new DischargerTubeWithEarthing();
                        case 3:
                            return new DischargerValveWithEarthing();
                        case 5:
                            return new DischargerCommonWithEarthing();
                        case 6:
                            return new DischargerArcWithEarthing();
                        case 4:
                            return new OvervoltageSuppressor2WithEarthing();
                        default:
                            return new OvervoltageSuppressor1WithEarthing();
                    }

                case ModusElement.Switch3Ends:
                    return new Transformer();
                case ModusElement.Battery:
                    switch (subtype)
                    {
                        case 2:
                        case 3:
                            return new CapacitorBankSmallCapacitors();
                        case 4:
                            return new CapacitorBankBigCapacitors();
                        default:
                            return new CapacitorBank();
                    }

                case ModusElement.SpcUnit:
                    return new Generator();
                case ModusElement.SpcGenerator:
                    return new Compensator();
                case ModusElement.GroundInterlockedFusePart:
                    return new Fuse();
                case ModusElement.Pump:
                    return new Pump();
                case ModusElement.PipeValve:
                    switch (subtype)
                    {
                        case 2:
                            return new PipePlugFlanged();
                        case 3:
                            return new PipePlugThreaded();
                        default:
                            return new PipePlug();
                    }

                case ModusElement.PipeGate:
                    return new Valve();
                case ModusElement.UnionPipe:
                    switch (subtype)
                    {
                        case 2:
                            return new PipeConnectorFlanged();
                        case 3:
                            return new PipeConnectorUnion();
                        case 4:
                            return new PipeConnectorMuft();
                        default:
                            return new PipeConnector();
                    }

                case ModusElement.PipeHeatVentValve:
                    return new Valve();
                case ModusElement.Container:
                    return new Elements.Container();
                case ModusElement.GraphicTable:
                    return new Table();
                case ModusElement.Substation:
                    return new Substation();
                case ModusElement.SwitchOilGodet:
                    switch (subtype)
                    {
                        case 2:
                            return new Mtp();
                        case 3:
                            return new Ktp1();
                        case 4:
                            return new Rp();
                        default:
                            return new Ktp();
                    }

                case ModusElement.OilTransformGodet:
                    switch (subtype)
                    {
                        case 2:
                            return new Ztp2();
                        default:
                            return new Ztp1();
                    }

                case ModusElement.Capacitor:
                    return new Capacitor();
                case ModusElement.Filter:
                    return new Filter();
                case ModusElement.ShuntingReactor:
                    return new ReactanceShunting();
                case ModusElement.ShortCircuiter:
                    return new ShortCircuitor();
                default:
                    return null;
            }
        }

        /// <summary>
        /// The bound is prepared before indexing so that it exists for SetBound and for culling.
        /// Dictionary.Add throws on a duplicate id; the exception is logged together with the
        /// already indexed element and then swallowed. The first element stays indexed, and the
        /// second is left out while still pointing to this scene.
        /// </summary>
        public void AddElement(Element element)
        {
            element.PrepareBound();
            element.Scene = this;

            try
            {
                IndexedElements.Add(element.Id, element);
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "Error adding element {Element}", element);

                if (IndexedElements.TryGetValue(element.Id, out var foundElement))
                    Logger.Error("Already indexed element {Element}", foundElement);
            }
        }

        public void AddCustomization(SchemeCustomization customization)
        {
            if (customization == null)
                return;

            Customizations.Add(customization);
        }

        /// <summary>
        /// Hit test in two passes, each from topmost to bottommost: first permitted-ground marks
        /// and placards, then element bodies. A placard of a lower element therefore wins over the
        /// body of a higher one. Hidden elements and elements below their detail scale are always
        /// ignored. Elements with pointer events disabled are ignored outside edit mode.
        /// </summary>
        public Element FindElementUnderCursor(float x, float y, float sceneScale)
        {
            for (var i = SortedElements.Count - 1; i >= 0; i--)
                if (!SortedElements[i].IsHidden && SortedElements[i].IsDetailLevelVisibleNow(sceneScale))
                    if (IsEditMode || !SortedElements[i].ArePointerEventsDisabled)
                    {
                        if (ShowPermittedGrounds && SortedElements[i].PermittedGround != null)
                        {
                            var bound = SortedElements[i].PermittedGround.Bound;
                            if (bound.Contains(x, y))
                                return SortedElements[i];
                        }

                        foreach (var placard in SortedElements[i].Placards)
                        {
                            var bound = placard.Bound;
                            if (bound.Contains(x, y))
                                return SortedElements[i];
                        }
                    }

            for (var i = SortedElements.Count - 1; i >= 0; i--)
                if (!SortedElements[i].IsHidden && SortedElements[i].IsDetailLevelVisibleNow(sceneScale))
                    if (IsEditMode || !SortedElements[i].ArePointerEventsDisabled)
                        if (SortedElements[i].ContainsPoint(x, y))
                            return SortedElements[i];

            return null;
        }

        /// <summary>
        /// LastOrDefault returns the topmost element whose main address matches; a null address
        /// returns null at once.
        /// </summary>
        public Element FindElementWithTmAddr(TmAddr addr)
        {
            return addr == null ? null : SortedElements.LastOrDefault(element => element.MainTmAddr == addr);
        }

        /// <summary>
        /// Returns null for an unknown id rather than throwing.
        /// </summary>
        public Element FindElementById(int id) => IndexedElements.TryGetValue(id, out var element) ? element : null;

        public bool HasElement(int id) => IndexedElements.ContainsKey(id);

        /// <summary>
        /// Ищет элементы, содержащие привязку к объекту CIM
        /// </summary>
        /// <param name="id">GUID объекта CIM</param>
        public List<Element> FindElementsByCimGuid(Guid id)
        {
            // Decoding the GUID yields a scheme id and an object id; a GUID that does not decode
            // gives an empty list. The element with that id is added only when the scheme id
            // matches this scene. With parent bindings, elements whose Tob points at the same
            // scheme and object are added as well.
            var result = new List<Element>();

            if (!GuidUtil.TryDecodeCimEquipment(id, out var schemeId, out var objectId))
                return result;

            if (schemeId == Id && IndexedElements.TryGetValue(objectId, out var firstElement))
                result.Add(firstElement);

            if (!UsesParentBindings)
                return result;

            foreach (var element in SortedElements)
                if (element.Tob != null && element.Tob.Scheme == schemeId && element.Tob.Object == objectId)
                    result.Add(element);

            return result;
        }

        /// <summary>
        /// First element in Z order with the given name; FindElementByHyperlink uses the same
        /// lookup.
        /// </summary>
        public Element FindElementByName(string name) => SortedElements.FirstOrDefault(element => element.Name == name);

        /// <summary>
        /// Matches by the Tob's object id alone; its scheme id is not compared.
        /// </summary>
        public Element FindElementByTob(Tob tob) => tob == null ? null : FindElementById(tob.Object);

        public Element FindElementByHyperlink(string link) => FindElementByName(link);

        /// <summary>
        /// Distinct names, longest first, with ties broken by descending string order. Example:
        /// "6", "110", "35", "10" give "110", "35", "10", "6".
        /// </summary>
        public List<string> GetAllVoltageLevelsNames() => SortedElements.Where(element => element.VoltageLevel != null)
            .Select(element => element.VoltageLevel.Name).Distinct().OrderByDescending(name => name.Length)
            .ThenByDescending(name => name).ToList();

        public List<Element> FindElementsByType(int type) => SortedElements.Where(el => el.Type == type).ToList();

        /// <summary>
        /// Blank text returns an empty list. Text of the form id:N or type:N runs the special query
        /// and skips text matching. Otherwise analog elements are searched in their main text and
        /// other elements in their subscript text. Results come sorted by Relevance, highest first.
        /// </summary>
        public List<SearchResult> FindElementsBySearch(string searchText, bool isCaseSensitive, bool isWholeWord)
        {
            var result = new List<SearchResult>();

            if (string.IsNullOrWhiteSpace(searchText))
                return result;

            // A special query returns only its own results, even when nothing matches.
            if (TryParseSpecialQuery(searchText, out var searchQuery))
            {
                switch (searchQuery.Type)
                {
                    case SearchSpecialQueryType.Id:
                        var element = FindElementById(searchQuery.Value);
                        if (element != null)
                            result.Add(new SearchResult(element));
                        break;
                    case SearchSpecialQueryType.Type:
                        result.AddRange(FindElementsByType(searchQuery.Value).Select(el => new SearchResult(el)));
                        break;
                }

                return result;
            }

            Regex regex = null;

            // Whole-word mode escapes the text and wraps it in \b boundaries, so "10" matches in
            // "10 kV" but not in "110 kV".
            if (isWholeWord)
                regex = new Regex($"\\b{Regex.Escape(searchText)}\\b",
                    isCaseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase);

            var stringComparison = isCaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;

            foreach (var element in SortedElements)
            {
                // An AnalogElement is searched only in MainText, never in its subscript.
                if (element is AnalogElement analogElement)
                    FindInText(element, analogElement.MainText);
                else if (element.Subscript?.Text != null)
                    FindInText(element, element.Subscript.Text);
            }

            return result.OrderByDescending(r => r.Relevance).ToList();

            void FindInText(Element element, string text)
            {
                // With whole-word off, a plain substring test runs with the chosen case rule. The
                // regex is non-null whenever whole-word is on.
                var success = !isWholeWord ? text.Contains(searchText, stringComparison) : regex?.IsMatch(text) ?? false;

                if (success)
                    result.Add(new SearchResult(element, text, Relevance(text)));
            }

            float Relevance(string foundText)
            {
                // The share of the found text taken by the search text. "TV" inside the
                // eight-character "TV-10 kV" gives 0.25; an exact match gives 1.
                return (float)searchText.Length / foundText.Length;
            }
        }

        /// <summary>
        /// Exactly one colon is required, the prefix is compared ignoring case, and the value must
        /// parse as an int. Examples: "ID:42" finds element 42, while "type:abc" or "a:b:c" fall
        /// back to plain text search.
        /// </summary>
        private static bool TryParseSpecialQuery(string searchText, out SearchSpecialQuery query)
        {
            var mods = searchText.Split(':');
            if (mods.Length == 2)
            {
                if (mods[0].EqualsIgnoreCase("id") && int.TryParse(mods[1], out var idValue))
                {
                    query = new SearchSpecialQuery { Type = SearchSpecialQueryType.Id, Value = idValue };
                    return true;
                }

                if (mods[0].EqualsIgnoreCase("type") && int.TryParse(mods[1], out var typeValue))
                {
                    query = new SearchSpecialQuery { Type = SearchSpecialQueryType.Type, Value = typeValue };
                    return true;
                }
            }

            query = null;
            return false;
        }

        /// <summary>
        /// Copies one JSON item onto the element in stages: geometry and colours, detail and
        /// voltage levels, default Z, static address or parent Tob, type-specific fields,
        /// subscript, and point list. It returns false when the element's detail level is hidden,
        /// and the element is then left out. Missing numeric fields default to 0 unless noted.
        /// </summary>
        private bool HandleElement(JsonSchemeElement jsonElement, ushort type, byte? subtype, Element element)
        {
            element.Scheme = (ushort)Id;
            element.Type = type;
            element.Subtype = subtype ?? 0;

            element.Id = jsonElement.Id ?? 0;
            element.X = jsonElement.X ?? 0;
            element.Y = jsonElement.Y ?? 0;
            element.X1 = jsonElement.X1 ?? 0;
            element.Y1 = jsonElement.Y1 ?? 0;
            element.X2 = jsonElement.X2 ?? 0;
            element.Y2 = jsonElement.Y2 ?? 0;
            element.Z = jsonElement.Z ?? 0;
            element.RotateAngle = jsonElement.Rot ?? 0;
            element.IsMirrored = (jsonElement.Mir ?? 0) > 0;
            element.ScalePower = jsonElement.Sc ?? 0;

            element.BgColor = GetColor(jsonElement.BgCol);
            element.BorderColor = GetColor(jsonElement.BrdCol);

            element.DispatchLeader = jsonElement.DLead;
            element.DispatchArea = jsonElement.DArea;
            element.DispatchController = jsonElement.DCont;

            element.Name = jsonElement.N;
            element.ArePointerEventsDisabled = (jsonElement.PeNone ?? 0) > 0;
            element.DeprecatedModusHyperlink = jsonElement.Link;
            element.DeprecatedModusActiveZone = jsonElement.AZone;

            // An id or name not found in the dictionaries leaves the level null.
            if (jsonElement.Dl != null)
                element.DetailLevel = DetailLevels.GetValueOrDefault(jsonElement.Dl.Value);

            if (jsonElement.U != null)
                element.VoltageLevel = VoltageLevels.GetValueOrDefault(jsonElement.U);

            if (element.DetailLevel?.IsHidden ?? false)
                return false;

            element.MinScaleFromDetailLevel = element.DetailLevel?.MinScale ?? 0;

            // A voltage level colour takes precedence over the element's own Col.
            element.ColorDefault = element.VoltageLevel?.Color ?? GetColor(jsonElement.Col);
            element.Color = element.ColorDefault;

            // Z 0 means unset. The default for the element's class name comes from Modus.Z, and a
            // class name missing there keeps 0.
            if (element.Z == 0)
            {
                Modus.Z.TryGetValue(element.GetType().Name, out var z);
                element.Z = z;
            }

            // A status address is tried before an analog one. A parent Tob is read only when
            // neither parses and the scene uses parent bindings.
            if (TmAddr.TryParse(jsonElement.Ts, out var tmAddrStatic, TmType.Status) ||
                TmAddr.TryParse(jsonElement.Ti, out tmAddrStatic, TmType.Analog))
                element.DeprecatedModusTmAddr = tmAddrStatic;
            else if (UsesParentBindings && Tob.TryParse(jsonElement.Tob, out var parentTob))
                element.DeprecatedModusParentTob = parentTob;

            // A switch on type patterns runs only the first matching case, so an element matching
            // several patterns gets only that case's settings. BusBar, Junction, AirLine,
            // CableLine, LinkAir, LinkCable and CommunicationLine keep a null weight when none is
            // given; Substation, Line, Arrow, Rectangle and Circle default to 1.
            switch (element)
            {
                case BusBar busBar:
                    busBar.Weight = jsonElement.Weight;
                    break;
                case Junction junction:
                    junction.Weight = jsonElement.Weight;
                    break;
                case AirLine airLine:
                    airLine.Weight = jsonElement.Weight;
                    break;
                case CableLine cableLine:
                    cableLine.Weight = jsonElement.Weight;
                    break;
                case LinkAir linkAir:
                    linkAir.Weight = jsonElement.Weight;
                    break;
                case LinkCable linkCable:
                    linkCable.Weight = jsonElement.Weight;
                    break;
                case CommunicationLine communicationLine:
                    communicationLine.Weight = jsonElement.Weight;
                    break;
                case Substation substation:
                    substation.Weight = jsonElement.Weight ?? 1;
                    break;
                case Line line:
                    line.Weight = jsonElement.Weight ?? 1;
                    line.Style = (Modus.LineStyle)(jsonElement.St ?? 1);
                    break;
                case Arrow arrow:
                    arrow.Weight = jsonElement.Weight ?? 1;
                    arrow.Style = (Modus.LineStyle)(jsonElement.St ?? 1);
                    arrow.ArrowType = (Modus.ArrowType)(subtype ?? 0);
                    break;
                case Rectangle rectangle:
                    rectangle.Weight = jsonElement.Weight ?? 1;
                    rectangle.Style = (Modus.LineStyle)(jsonElement.St ?? 1);
                    break;
                case Circle circle:
                    circle.Weight = jsonElement.Weight ?? 1;
                    circle.Style = (Modus.LineStyle)(jsonElement.St ?? 1);
                    break;
                case Text text:
                    // "#x9" in stored text becomes a line break; labels and table cells get the
                    // same replacement.
                    text.MainText = (jsonElement.T ?? "").Replace("#x9", "\n");
                    text.Style = (Modus.TextStyles)(jsonElement.Styl ?? 0);
                    // A missing or non-positive size falls back to 8.
                    text.FontSize = jsonElement.Size is > 0 ? jsonElement.Size.Value : 8;
                    text.TextAlignment = (Modus.TextAlignment)(jsonElement.Al ?? (byte)Modus.TextAlignment.Left);
                    text.HorizontalAlignment = (Modus.ExtraHorizontalAlignment)(jsonElement.EHal ?? 0);
                    text.VerticalAlignment = (Modus.ExtraVerticalAlignment)(jsonElement.EVal ?? 0);
                    // Angle is subtracted from the rotation already set from Rot.
                    text.RotateAngle -= jsonElement.Angle ?? 0;
                    if (!IsModusVersionAtLeast("5.20.1.26"))
                        text.UpdateOffsetForOldModus();
                    break;
                case Label label:
                    label.MainText = (jsonElement.T ?? "").Replace("#x9", "\n");
                    label.FontSize = jsonElement.Size is > 0 ? jsonElement.Size.Value : 8;
                    label.RotateAngle -= jsonElement.Angle ?? 0;
                    break;
                case VoltageTransformer voltageTransformer:
                    voltageTransformer.WindingsCount = jsonElement.WCount ?? 2;
                    break;
                case Transformer transformer:
                    transformer.Mode = (Modus.TransformerModes)(jsonElement.TrMode ?? 0);
                    transformer.WindingsCount = jsonElement.WCount ?? 2;
                    transformer.Windings = new List<Transformer.Winding>();
                    jsonElement.W?.ForEach(winding =>
                    {
                        // A winding with no voltage level name, or an unknown one, takes the
                        // inverted background colour.
                        var voltageLevel = winding.U != null ? VoltageLevels.GetValOrDef(winding.U) : null;

                        transformer.Windings.Add(new Transformer.Winding
                        {
                            VoltageLevel = voltageLevel,
                            ColorDefault = voltageLevel?.Color ?? InvertedBgColor,
                            Color = voltageLevel?.Color ?? InvertedBgColor,
                            Connector = (Modus.WindingConnector)(winding.Conn ?? 0),
                            Scheme = (Modus.WindingScheme)(winding.Sch ?? 0),
                            TapArrow = (Modus.WindingTapArrow)(winding.Tap ?? 0)
                        });
                    });
                    break;
                case DigitalDevice ditDevice:
                    // The displayed text starts as "???", and both colour fields come from VCol
                    // rather than from Col.
                    ditDevice.MainText = "???";
                    ditDevice.Color = GetColor(jsonElement.VCol);
                    ditDevice.ColorDefault = GetColor(jsonElement.VCol);
                    ditDevice.Precision = jsonElement.Acc ?? 0;
                    ditDevice.FontSize = jsonElement.Size is > 0 ? jsonElement.Size.Value : 8;
                    ditDevice.Unit = jsonElement.Unit ?? "";
                    ditDevice.UnitColor = GetColor(jsonElement.UCol);
                    ditDevice.FlowDirection = (Modus.FlowDirection)(jsonElement.Flow ?? 0);
                    ditDevice.FlowColor = GetColor(jsonElement.FlowCol);
                    ditDevice.Format = jsonElement.Format;
                    break;
                case Lamp lamp:
                    lamp.ColorOn = GetColor(jsonElement.OnCol ?? "008000");
                    lamp.ColorOff = GetColor(jsonElement.OffCol ?? "FF0000");
                    break;
                case Board board:
                    board.ColorBgOn = GetColor(jsonElement.OnBgCol ?? "008000");
                    board.ColorBgOff = GetColor(jsonElement.OffBgCol ?? "FF0000");
                    board.ColorTextOn = GetColor(jsonElement.OnCol ?? "000000");
                    board.ColorTextOff = GetColor(jsonElement.OffCol ?? "000000");
                    board.TextOn = jsonElement.OnT ?? "";
                    board.TextOff = jsonElement.OffT ?? "";
                    board.FontSize = jsonElement.Size is > 0 ? jsonElement.Size.Value : 8;
                    break;
                case Blinker blinker:
                    blinker.ColorBgOn = GetColor(jsonElement.OnBgCol ?? "FFFFFF");
                    blinker.ColorBgOff = GetColor(jsonElement.OffBgCol ?? jsonElement.Col ?? "000000");
                    break;
                case Handle handle:
                    handle.FlagColor = GetColor(jsonElement.FlCol ?? "FF0000");
                    handle.FlagPosition = jsonElement.FlPos;
                    handle.PositionNamesColor = GetColor(jsonElement.PosNCol ?? "000000");
                    handle.ArePositionNamesVisible = (jsonElement.PosNShow ?? 0) > 0;
                    if (string.IsNullOrEmpty(jsonElement.PosN)) break;
                    // Position names are split on "#", and the first and last pieces are skipped.
                    // A "1;" or "0;" prefix marks the on or off position and is cut from the name.
                    // An unprefixed name fills On first, then Off. Example: "#1;Closed#0;Open#"
                    // sets PositionOn to 0 named "Closed" and PositionOff to 1 named "Open".
                    var positionNames = jsonElement.PosN.Split("#");
                    for (var i = 1; i < positionNames.Length - 1; i++)
                    {
                        if (string.IsNullOrEmpty(positionNames[i])) continue; // свойство присутствует, но не задано

                        if (positionNames[i] == (i - 1).ToString()) continue; // подпись совпадает с индексом

                        if (positionNames[i].StartsWith("1;"))
                        {
                            handle.PositionOn = i - 1;
                            handle.PositionNames[i - 1] =
                                positionNames[i][2..^0];
                        }
                        else if (positionNames[i].StartsWith("0;"))
                        {
                            handle.PositionOff = i - 1;
                            handle.PositionNames[i - 1] =
                                positionNames[i][2..^0];
                        }
                        else
                        {
                            if (handle.PositionOn == null) // если уже задано, считать, что Off установлен ранее
                                handle.PositionOn = i - 1;
                            else if (handle.PositionOff == null)
                                handle.PositionOff = i - 1;
                            handle.PositionNames[i - 1] = positionNames[i];
                        }
                    }

                    break;
                case Image image:
                    image.Hash = jsonElement.Hash ?? "";
                    break;
                case Table table:
                    table.TextAlignment = (Modus.TextAlignment)(jsonElement.Al ?? (byte)Modus.TextAlignment.Left);
                    table.TextVerticalAlignment =
                        (Modus.TextVerticalAlignment)(jsonElement.VAl ?? (byte)Modus.TextVerticalAlignment.Top);
                    table.ColumnWidths = jsonElement.TableSizes?.W;
                    table.RowHeights = jsonElement.TableSizes?.H;
                    // A table without its own border colour gets black, replacing the value that
                    // GetColor(null) set earlier.
                    if (jsonElement.BrdCol == null)
                        table.BorderColor = GetColor("000000");
                    // Cells keep the JSON layout: the first dimension is the column, the second
                    // the row. A null or empty array leaves Cells unset.
                    var cells = jsonElement.TableCells;
                    if (cells is { Length: > 0 })
                    {
                        table.Cells = new TableCell[cells.GetLength(0), cells.GetLength(1)];
                        for (var col = 0; col < cells.GetLength(0); col++)
                        {
                            for (var row = 0; row < cells.GetLength(1); row++)
                            {
                                var cell = cells[col, row];
                                table.Cells[col, row] = new TableCell
                                {
                                    Table = table,
                                    IsSpanCell = (cell.IsSpan ?? 0) > 0,
                                    RowSpan = cell.RSpan ?? 0,
                                    ColumnSpan = cell.CSpan ?? 0,
                                    Text = (cell.T ?? "").Replace("#x9", "\n"),
                                    Color = GetColor(cell.Col ?? "000000"),
                                    BgColor = GetColor(cell.BgCol),
                                    FontSize = cell.Size ?? 8,
                                    Style = (Modus.TextStyles)(cell.Styl ?? 0),
                                    Alignment = (Modus.TextAlignment)(cell.Al ?? (byte)Modus.TextAlignment.Left),
                                    VerticalAlignment =
                                        (Modus.TextVerticalAlignment)(cell.VAl ??
                                                                      (byte)Modus.TextVerticalAlignment.Top)
                                };
                            }
                        }
                    }

                    break;
            }

            // Subscript defaults are size 8, position Right, alignment OutLeft and black text.
            if (jsonElement.Subscr != null)
                element.Subscript = new ElementSubscript
                {
                    Element = element,
                    Text = jsonElement.Subscr.T ?? "",
                    FontSize = jsonElement.Subscr.Size ?? 8,
                    RotateAngle = jsonElement.Subscr.Rot ?? 0,
                    ScalePower = jsonElement.Subscr.Sc ?? 0,
                    Position = (Modus.SubscriptPosition)(jsonElement.Subscr.Pos ?? (byte)Modus.SubscriptPosition.Right),
                    Alignment = (Modus.SubscriptAlignment)(jsonElement.Subscr.Al ??
                                                           (byte)Modus.SubscriptAlignment.OutLeft),
                    Style = (Modus.TextStyles)(jsonElement.Subscr.Styl ?? 0),
                    Color = GetColor(jsonElement.Subscr.Col ?? "000000"),
                    BgColor = GetColor(jsonElement.Subscr.BgCol)
                };

            // Each point is read from its first two entries, and a missing entry gives the default
            // value.
            if (element is IXyComplexElement xyElement)
                xyElement.Xy = jsonElement.Xy?.Select(point =>
                    new Util.Xy(point.ElementAtOrDefault(0), point.ElementAtOrDefault(1))).ToList();

            // Resize runs after the point list is set, so it sees the final geometry.
            if (element is IResizableElement resizableElement) resizableElement.Resize();

            // St is the line style for drawing elements and the default state for devices; both
            // default to 1.
            if (element is IDeviceElement deviceElement) deviceElement.DefaultState = jsonElement.St ?? 1;

            return true;
        }

        /// <summary>
        /// A non-null string that Util.GetSkColor turns into SKColor.Empty is tried as a voltage
        /// level name, so items may name a level instead of a colour. If neither matches, the
        /// result stays Empty.
        /// </summary>
        private SKColor GetColor(string s)
        {
            var skColor = Util.GetSkColor(s);
            if (skColor == SKColor.Empty && s != null)
            {
                var vl = VoltageLevels.GetValOrDef(s);
                if (vl != null) skColor = vl.Color;
            }

            return skColor;
        }
    }
}
