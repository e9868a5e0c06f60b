/*
 * Dialog view model for editing a user list of tag addresses. ShowModal sets the title and turns
 * the incoming addresses into Item rows in ResultItems, reusing cached source rows and fetching
 * data for new tags through IOikDataApi. It then shows the dialog and, on confirmation, splits the
 * rows by type into three address lists. While the dialog is open, the user picks a channel, an
 * Rtu and a tag type, and LoadTags fills SourceItems from a cache keyed by Ch, Rtu and Type.
 * Source and result lists share Item instances, so a row's InResultCollection flag reflects its
 * membership in ResultItems.
 */
using AutoMapper;
using Caliburn.Micro;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Belbeno.Oik.Modules.TmBrowser.Interfaces;
using Tin.Core.Commands;
using AppBaseNs.Interfaces;
using AppBaseNs.Ui.Dialogs;

namespace Belbeno.Oik.Modules.TmBrowser.Editors.TagCollectionEditor;

public sealed class TagCollectionEditorVm : DialogBase, ITagCollectionEditor
{
  private readonly IOikDataApi _api;

  /// <summary>
  /// On cancel, ok is false and all three lists are null. Otherwise ss, cc and mm hold the Status,
  /// Analog and Accum addresses respectively.
  /// </summary>
  public static async Task<(bool ok,
    IEnumerable<TmAddr> ss, IEnumerable<TmAddr> cc, IEnumerable<TmAddr> mm)>
    ShowModal(string listName, IEnumerable<TmAddr> addrCollection)
  {
    var instance = new TagCollectionEditorVm();

    return await instance.ShowModalImplV1(listName, addrCollection);
  }

  public TagCollectionEditorVm()
  {
    Width = 1100;
    Height = 800;
    DisplayName = "Пользовательский список";

    _api = IoC.Get<IOikDataApi>();

    // The flag check keeps a row from being added twice. Removal has no such check and simply
    // clears the flag.
    ItemAddToResultCommand = RelayCommand.Create<Item>(item =>
   {
     if (item.InResultCollection == true)
       return;

     ResultItems.Add(item);
     item.InResultCollection = true;
   });

    ItemRemoveFromResultCommand = RelayCommand.Create<Item>(item =>
   {
     ResultItems.Remove(item);
     item.InResultCollection = false;
   });
  }

  protected override void OnBaseCreated()
  {
    base.OnBaseCreated();
    OverrideViewType(typeof(TagCollectionEditorView));
  }

  protected override void OnInitialize()
  {
    base.OnInitialize();
    // LoadChannels is async void, so initialization finishes before the channels arrive.
    LoadChannels();
  }

  protected override void OnActivate()
  {
    base.OnActivate();
  }




  private void AssignName(string name)
  {
    DisplayName = $"Пользовательский список - {name}";
  }

  private async Task AssignResultItems(IEnumerable<TmAddr> addrCollection)
  {
    // Clearing and resetting every cached row's flag makes a repeated call start from an empty
    // result. Cache values are null for keys whose load found no tags, hence the skip.
    ResultItems.Clear();

    // Сбрасываем признак "В результирующей коллекции"
    foreach (var itemsCollection in _sourceItemsCache.Values)
    {
      if (itemsCollection == null)
        continue;

      foreach (var item in itemsCollection)
        item.InResultCollection = false;
    }

    // Если коллекция тэгов не задана (в этот момент результирующей коллекции не существует)
    if (addrCollection == null)
      return;

    var resultItems = new List<Item>();
    var statuses = new List<TmStatus>();
    var newAnalogs = new List<TmAnalog>();
    var newAccums = new List<TmAccum>();

    // Результирующая коллекция 
    foreach (var addr in addrCollection)
    {
      // The key is built in the same order as in LoadTags, so a row already shown in the source
      // list is reused rather than duplicated.
      var cacheKey = new ChRtuType(addr.Ch, addr.Rtu, addr.Type);
      Item item = null;

      // Попытаемся найти this в кэше загруженных sourceItems
      if (_sourceItemsCache.TryGetValue(cacheKey, out var items))
        if (items != null)
          item = items.FirstOrDefault(it => it.TmTag.TmAddr.Point == addr.Point);

      // В кэше нет, нужно создать.
      if (item == null)
      {
        TmTag tmTag;

        switch (addr.Type)
        {
          case TmType.Status:
            tmTag = new TmStatus(addr);
            statuses.Add((TmStatus)tmTag);
            break;

          case TmType.Analog:
            tmTag = new TmAnalog(addr);
            newAnalogs.Add((TmAnalog)tmTag);
            break;

          case TmType.Accum:
            tmTag = new TmAccum(addr);
            newAccums.Add((TmAccum)tmTag);
            break;

          default:
            // continue acts on the foreach loop, so addresses of any other type are dropped and
            // appear in no output list.
            continue;
        }

        item = new Item(this, tmTag, true);
      }

      // На случай, если нашли в кэше
      item.InResultCollection = true;

      resultItems.Add(item);
    }

    // New tags are batched by type, so there are at most three API calls. Rows reach ResultItems
    // only after all of these calls complete.
    if (statuses.Count != 0)
      await _api.UpdateTagsPropertiesAndClassData(statuses);
    if (newAnalogs.Count != 0)
      await _api.UpdateTagsPropertiesAndClassData(newAnalogs);
    if (newAccums.Count != 0)
      await _api.UpdateTagsPropertiesAndClassData(newAccums);

    ResultItems.AddRange(resultItems);
  }

  public async Task<(bool ok,
      IEnumerable<TmAddr> ss, IEnumerable<TmAddr> cc, IEnumerable<TmAddr> mm)>
      ShowModalImplV1(string listName, IEnumerable<TmAddr> addrCollection)
  {
    AssignName(listName);
    await AssignResultItems(addrCollection);

    // Only a false result cancels the dialog. Within each output list, order follows ResultItems.
    if (IoC.Get<IGlobalModalService>().ShowModal(this) == false)
      return (ok: false, ss: null, cc: null, mm: null);

    var sList = new List<TmAddr>();
    var cList = new List<TmAddr>();
    var mList = new List<TmAddr>();

    foreach (var item in ResultItems)
    {
      switch (item.TmTag.Type)
      {
        case TmType.Status: sList.Add(item.TmAddr); break;
        case TmType.Analog: cList.Add(item.TmAddr); break;
        case TmType.Accum: mList.Add(item.TmAddr); break;
      }
    }

    return (ok: true, ss: sList, cc: cList, mm: mList);
  }

  protected override bool ValidateOk()
  {
    // Confirmation is always accepted, even when the result is empty.
    return true;
  }

  #region Список выбора
  /// <summary>
  /// A null value marks a key whose load returned no tags. It is cached too, so that key is not
  /// requested again.
  /// </summary>
  private readonly Dictionary<ChRtuType, IReadOnlyCollection<Item>> _sourceItemsCache = new();

  public IObservableCollection<TmChannel> Channels { get; } = new BindableCollection<TmChannel>();
  public IObservableCollection<TmRtu> Rtus { get; } = new BindableCollection<TmRtu>();

  private TmChannel _selectedChannel;
  public TmChannel SelectedChannel
  {
    get => _selectedChannel;
    set
    {
      if (Equals(_selectedChannel, value)) 
        return;

      _selectedChannel = value;
      OnPropertyChanged(nameof(SelectedChannel));
    }
  }

  private TmRtu _selectedRtu;
  public TmRtu SelectedRtu
  {
    get => _selectedRtu;
    set
    {
      if (Equals(_selectedRtu, value)) 
        return;

      _selectedRtu = value;
      // IsRtuSelected is derived from SelectedRtu, so both are notified together.
      OnPropertyChanged(nameof(IsRtuSelected));
      OnPropertyChanged(nameof(SelectedRtu));
    }
  }

  public bool IsRtuSelected => SelectedRtu != null;

  public async void LoadChannels()
  {
    Channels.Clear();
    // A null reply from the API is treated as an empty list.
    Channels.AddRange(await _api.GetTmTreeChannels() ?? []);
  }

  public async void LoadRtus()
  {
    // Rtus is cleared before the channel check, so with no channel selected the list ends up
    // empty.
    Rtus.Clear();

    if (SelectedChannel == null)
      return;

    Rtus.AddRange(await _api.GetTmTreeRtus(SelectedChannel.ChannelId) ?? []);
  }

  #endregion

  #region Доступные сигналы

  private TmType _sourceItemsType = TmType.Status;

  public IObservableCollection<Item> SourceItems { get; } = new BindableCollection<Item>();
  public IObservableCollection<Item> ResultItems { get; } = new BindableCollection<Item>();

  public TmType SourceItemsType
  {
    get => _sourceItemsType;
    private set
    {
      if (_sourceItemsType == value)
        return;

      // All three check flags are derived from the type, so each is notified, and the source list
      // reloads at once for the new type.
      _sourceItemsType = value;
      OnPropertyChanged(nameof(IsStatusesChecked));
      OnPropertyChanged(nameof(IsAnalogsChecked));
      OnPropertyChanged(nameof(IsAccumsChecked));
      OnPropertyChanged(nameof(SourceItemsType));

      LoadTags();
    }
  }

  public bool IsStatusesChecked
  {
    get => _sourceItemsType == TmType.Status;
    set
    {
      if (value == IsStatusesChecked)
        return;

      // Unchecking changes nothing. The notification below makes a bound toggle read back its true
      // state, so only checking a flag switches SourceItemsType.
      if (value == true)
        SourceItemsType = TmType.Status;

      // Просто уведомляем о необходимости перечитать значение это свойства
      OnPropertyChanged(nameof(IsStatusesChecked));
    }
  }

  public bool IsAnalogsChecked
  {
    get => _sourceItemsType == TmType.Analog;
    set
    {
      if (value == IsAnalogsChecked)
        return;

      // Follows the same pattern as IsStatusesChecked.
      if (value == true)
        SourceItemsType = TmType.Analog;

      // Просто уведомляем о необходимости перечитать значение это свойства
      OnPropertyChanged(nameof(IsAnalogsChecked));
    }
  }

  public bool IsAccumsChecked
  {
    get => _sourceItemsType == TmType.Accum;
    set
    {
      if (value == IsAccumsChecked)
        return;

      // Follows the same pattern as IsStatusesChecked.
      if (value == true)
        SourceItemsType = TmType.Accum;

      // Просто уведомляем о необходимости перечитать значение это свойства
      OnPropertyChanged(nameof(IsAccumsChecked));
    }
  }

  /// <summary>
  /// Each LoadTags call takes the next number. A call whose number is no longer current after its
  /// await leaves SourceItems alone.
  /// </summary>
  private int _loadTagsVersion;

  /// <summary>
  /// async void: only the latest call fills SourceItems, and a key cached meanwhile by another call
  /// is reused.
  /// </summary>
  public async void LoadTags()
  {
    // Example: a first call takes 3, and a second call takes 4 while the first is still awaiting.
    // When the first resumes, 3 differs from 4, so it returns without filling the list.
    var version = ++_loadTagsVersion;
    SourceItems.Clear();

    if (SelectedRtu == null || SourceItemsType == TmType.None)
      return;

    var cacheKey = new ChRtuType((ushort)SelectedRtu.ChannelId, (ushort)SelectedRtu.RtuId, SourceItemsType);

    if (!_sourceItemsCache.TryGetValue(cacheKey, out var items))
    {
      items = await PrepareSourceItems(cacheKey);
      // A stale call still stores its result, so the next visit to this key needs no load.
      if (!_sourceItemsCache.TryAdd(cacheKey, items))
        items = _sourceItemsCache[cacheKey];
    }

    if (version != _loadTagsVersion)
      return;

    if (items != null)
      SourceItems.AddRange(items);
  }

  // Подготавливаемые sourceItems для тэгов определенного типа, канала и КП
  private async Task<IReadOnlyCollection<Item>> PrepareSourceItems(ChRtuType key)
  {
    IReadOnlyCollection<TmTag> tags = null;

    switch (key.Type)
    {
      case TmType.Status:
        tags = await _api.GetTmTreeStatuses(key.Ch, key.Rtu);
        break;

      case TmType.Analog:
        tags = await _api.GetTmTreeAnalogs(SelectedRtu.ChannelId, SelectedRtu.RtuId);
        break;

      case TmType.Accum:
        tags = await _api.GetTmTreeAccums(SelectedRtu.ChannelId, SelectedRtu.RtuId);
        break;
    }

    // A null or empty reply, or a type with no case above, yields null.
    if (tags == null || tags.Count == 0)
      return null;

    // The Where query is lazy and is evaluated against ResultItems during ToArray below. Matching
    // result rows are reused, so the same instance appears in both lists and keeps its flag.
    var relevantItems = FindResultItems(key);

    // Создаем вью-модели
    return tags
      .Select(tag => FindOrCreateItem(tag, relevantItems))
      .ToArray();
  }

  private Item FindOrCreateItem(TmTag tag, IEnumerable<Item> relevantItems)
  {
    // Point alone is compared because relevantItems are already limited to the key's Type, Ch and
    // Rtu.
    var item = relevantItems?.FirstOrDefault(it => it.TmTag.TmAddr.Point == tag.TmAddr.Point);

    if (item == null)
      item = new Item(this, tag, inResultCollection: false);

    return item;
  }

  private IEnumerable<Item> FindResultItems(ChRtuType key)
  {
    return ResultItems.Where(it => it.IsConform(key));
  }
  #endregion

  #region Команды

  public ICommand ItemRemoveFromResultCommand { get; }
  public ICommand ItemAddToResultCommand { get; }

  #endregion

  public void ClearResultItems()
  {
    // Flags are reset before clearing, so rows still shown in SourceItems display as not included.
    ResultItems.ForEach(item => item.InResultCollection = false);
    ResultItems.Clear();
  }
}
