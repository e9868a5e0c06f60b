/*
 * Keeps the core state of a scene: the element indexes, voltage levels, the custom element library
 * and the telemetry tags shared between elements. AddBinding deduplicates each bound tag by its
 * Tma hash into one of three indexes, so all elements bound to one address share a single tag
 * object. Main and lock bindings register the element in that tag's Reference list, and the scene
 * subscribes to the tag once. The Update* methods push incoming records into the shared tags, and
 * their PropertyChanged events refresh analog texts and raise the scene's change events. Elements
 * go in through AddElement, and PrepareSortedElements then builds the Z-ordered list.
 */
using System.ComponentModel;
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Util;
using Newtonsoft.Json;
using Serilog;
using SkiaSharp;

using Belbeno.Oik.Web.ClientX.Models.Scheme;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme;

/// <summary>
/// Класс схемы, содержит информацию об обстановке и ТС схемы.
/// </summary>
public partial class Scene : IDisposable
{
    /// <summary>
    /// Keyed by TmAddr.ToTma(), the same key the incoming records carry in their Tma field.
    /// </summary>
    public Dictionary<int, TmStatus> IndexedTmStatuses { get; }
    
    public Dictionary<int, TmAnalog> IndexedTmAnalogs { get; }

    public Dictionary<int, TmAccum> IndexedTmAccums { get; }

    public bool HasTelemetry => IndexedTmStatuses.Count > 0 
                        || IndexedTmAnalogs.Count > 0 || IndexedTmAccums.Count > 0;
    
    public event Action TmStatusChanged;
    public event Action TmAnalogChanged;
    public event Action TmAccumChanged;

    /// <summary>
    /// Clears only the bindings held by each element. The tag indexes and the tags' Reference lists
    /// stay as they are.
    /// </summary>
    public void ClearBindings()
    {
        foreach (Element element in SortedElements) element.ClearBindings();
    }

    public void AddBinding(Element element, CimBindingType bindingType, TmAddr tmAddr)
    {
        // TmTag.Create decides the tag type, and only the matching handler below acts on it. The
        // handlers run before element.AddBinding, so the element stores the shared indexed
        // instance.
        var cimBinding = new CimBinding { EquipmentId = element.Id, BindingType = bindingType, TmTag = TmTag.Create(tmAddr) };
        
        HandleTmStatusBinding(element, cimBinding);
        HandleTmAnalogBinding(element, cimBinding);
        HandleTmAccumBinding(element, cimBinding);
        
        element.AddBinding(cimBinding);
    }
    
    private void HandleTmStatusBinding(Element element, CimBinding binding)
    {
        if (binding.TmTag is not TmStatus tmStatus) return;
        var hash = tmStatus.TmAddr.ToTma();
        // An existing tag replaces the fresh one. For example, two breakers bound to the same
        // address end up holding one TmStatus object.
        if (IndexedTmStatuses.TryGetValue(hash, out TmStatus indexedStatus))
        {
            binding.TmTag = indexedStatus;
        }
        else
        {
            indexedStatus = tmStatus;
            IndexedTmStatuses.Add(hash, indexedStatus);
        }

        // Only main and lock-type bindings register the element with the tag. Other status
        // bindings are indexed but not tracked per element.
        if (binding.BindingType == CimBindingType.MainTmStatus)
        {
            AddTmTagToUsedForScene(element, indexedStatus);
            element.MainTmStatus = indexedStatus;
        }
        
        if (binding.BindingType is CimBindingType.TmOperLock or CimBindingType.TmGroundOperLock
                                 or CimBindingType.TmEmergencyDelock)
        {
            AddTmTagToUsedForScene(element, indexedStatus);
        }
    }

    private void HandleTmAnalogBinding(Element element, CimBinding binding)
    {
        if (binding.TmTag is not TmAnalog tmAnalog) return;
        var hash = tmAnalog.TmAddr.ToTma();
        if (IndexedTmAnalogs.TryGetValue(hash, out TmAnalog indexedAnalog))
        {
            binding.TmTag = indexedAnalog;
        }
        else
        {
            indexedAnalog = tmAnalog;
            IndexedTmAnalogs.Add(hash, indexedAnalog);
        }
        // Only a main analog binding registers the element and sets MainTmAnalog.
        if (binding.BindingType == CimBindingType.MainTmAnalog)
        {
            AddTmTagToUsedForScene(element, indexedAnalog);
            element.MainTmAnalog = indexedAnalog;
        }
    }
    
    private void HandleTmAccumBinding(Element element, CimBinding binding)
    {
        if (binding.TmTag is not TmAccum tmAccum) return;
        var hash = tmAccum.TmAddr.ToTma();
        if (IndexedTmAccums.TryGetValue(hash, out TmAccum indexedAccum))
        {
            binding.TmTag = indexedAccum;
        }
        else
        {
            indexedAccum = tmAccum;
            IndexedTmAccums.Add(hash, indexedAccum);
        }
        // Only a main accumulator binding registers the element and sets MainTmAccum.
        if (binding.BindingType == CimBindingType.MainTmAccum)
        {
            AddTmTagToUsedForScene(element, indexedAccum);
            element.MainTmAccum = indexedAccum;
        }
    }

    /// <summary>
    /// The Reference list is created on first use, and OnTmChanged is subscribed at the same
    /// moment, so each tag gets the handler exactly once. If Reference holds something other than a
    /// List&lt;Element&gt;, the element is not added.
    /// </summary>
    private void AddTmTagToUsedForScene(Element element, TmTag tmTag)
    {
        if (tmTag.Reference is null)
        {
            tmTag.Reference = new List<Element>();
            tmTag.PropertyChanged += OnTmChanged;
        }

        (tmTag.Reference as List<Element>)?.Add(element);
    }

    public void UpdateChangedTmStatuses(IReadOnlyCollection<TmStatusRecord> tmStatuses)
    {
        foreach (TmStatusRecord tmr in tmStatuses)
        {
            // Records for addresses that this scene never bound are ignored.
            if (!IndexedTmStatuses.TryGetValue(tmr.Tma, out TmStatus indexedTmStatus)) continue;
            indexedTmStatus.UpdateValueFromRecord(tmr);
        }
    }
    
    public void UpdateChangedTmAnalogs(IReadOnlyCollection<TmAnalogRecord> tmAnalogs)
    {
        foreach (TmAnalogRecord tmr in tmAnalogs)
        {
            if (!IndexedTmAnalogs.TryGetValue(tmr.Tma, out TmAnalog indexedTmAnalog)) continue;
            indexedTmAnalog.UpdateValueFromRecord(tmr);
        }
    }
    
    public void UpdateChangedTmAccums(IReadOnlyCollection<TmAccumRecord> tmAccums)
    {
        foreach (TmAccumRecord tmr in tmAccums)
        {
            if (!IndexedTmAccums.TryGetValue(tmr.Tma, out TmAccum indexedTmAccum)) continue;
            indexedTmAccum.UpdateValueFromRecord(tmr);
        }
    }

    public List<Element> SortedElements { get; }
    public Dictionary<Guid, Element> IndexedElements { get; }

    public Dictionary<string, VoltageLevel> VoltageLevels { get; }
    
    public Dictionary<int, DetailLevel> DetailLevels { get; }
    
    public Dictionary<Guid, CustomElementLibItem> CustomElementsLibrary { get; }
    
    public float SchemeCurrentScale { get; private set; }
    
    public Guid Id { get; }
    
    public CimSchemeLevel Level { get; private set; }

    public bool IsInModel { get; set; } = false;

    public SchemeBindingsMode BindingsMode { get; set; } = SchemeBindingsMode.None;

    public SchemeSettings SchemeSettings { get; set; }

    #region Методы создания схемы

    /// <summary>
    /// Bounds are prepared and Scene is set even if indexing fails. An element with a duplicate id
    /// is logged and left unindexed, so it never reaches SortedElements and is never drawn.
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
            Log.Error(exception, "Error adding element {Element}", element);
            // диагностика
            if (IndexedElements.TryGetValue(element.Id, out var indElement))
                Log.Error("Already indexed element {Element}", indElement);
        }
    }

    #endregion

    #region Обработка событий на схеме

    /// <summary>
    /// A status change only raises TmStatusChanged. Analog and accumulator changes first refresh
    /// the text of each referencing IAnalogElement and then raise their own event.
    /// </summary>
    private void OnTmChanged(object sender, PropertyChangedEventArgs e)
    {
        switch (sender)
        {
            case TmStatus:
                TmStatusChanged?.Invoke();
                break;
            case TmAnalog tmAnalog:
                (tmAnalog.Reference as List<Element>)?.ForEach(element =>
                    {
                        if (element is IAnalogElement analogElement)
                            analogElement.UpdateText();
                    }
                );
                TmAnalogChanged?.Invoke();
                break;
            case TmAccum accum:
                (accum.Reference as List<Element>)?.ForEach(element =>
                    {
                        if (element is IAnalogElement analogElement)
                            analogElement.UpdateText();
                    }
                );
                TmAccumChanged?.Invoke();
                break;
        }
    }

    #endregion

    #region Обработка топологии и телеинформации

    /// <summary>
    /// Поставить всем элементам этой схемы статус "под напряжением"
    /// </summary>
    public void ClearAllElementsTopology()
    {
        foreach (Element element in SortedElements)
            element.TopologyStatus = CimTopologyStatus.IsVoltaged;
    }

    /// <summary>
    /// Обновить статусы элементов для этой схемы по переданному справочнику
    /// </summary>
    public void UpdateChangedElementsTopology(Dictionary<Guid, CimTopologyStatus> changedElements)
    {
        // Keys with no element on this scene produce an empty list and are skipped.
        foreach (var kvp in changedElements)
            foreach (Element element in FindAllElementsById(kvp.Key))
                element.TopologyStatus = kvp.Value;
    }

    /// <summary>
    /// Заставить элементы, которые реагируют на топологию, перерисоваться
    /// </summary>
    public void UpdateElementsWithTopology()
    {
        foreach (Element element in SortedElements)
            if (element is IDependableOnTopologyElement teEle) 
                teEle.UpdateTopology();
    }

    /// <summary>
    /// Обновить текст всех аналоговых элементов данной схемы
    /// </summary>
    public void UpdateElementsWithTmAnalogsAndAccums()
    {
        foreach (Element element in SortedElements)
        {
            // Only elements with a main analog or accumulator tag are refreshed.
            if (!element.HasMainTmAnalog && !element.HasMainTmAccum) continue;
            if (element is IAnalogElement analogElement) analogElement.UpdateText();
        }
    }

    #endregion

    #region Вспомогательные методы

    /// <summary>
    /// Получить отсортированный по Z список элементов
    /// </summary>
    public void PrepareSortedElements()
    {
        // OrderBy is stable, so elements with equal Z keep the order in which the dictionary
        // enumerates them.
        SortedElements.AddRange(IndexedElements.Values.OrderBy(el => el.Z));
    }

    /// <summary>
    /// Detaches OnTmChanged from the indexed status and analog tags, so those tags stop calling
    /// into this scene.
    /// </summary>
    public void Dispose()
    {
        foreach (TmStatus tmStatus in IndexedTmStatuses.Values)
            tmStatus.PropertyChanged -= OnTmChanged;
        foreach (TmAnalog tmAnalog in IndexedTmAnalogs.Values)
            tmAnalog.PropertyChanged -= OnTmChanged;
    }

    #endregion
}
