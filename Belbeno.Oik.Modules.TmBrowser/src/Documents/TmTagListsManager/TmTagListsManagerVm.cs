/*
 * View model for the side panel that manages user tag lists. On activation it loads own and
 * foreign lists from the database service into two bindable collections of Item. Each Item borrows
 * its commands from this class, so add, remove, open, property and content editing all run here
 * and then adjust the collections. Infrastructure and shell are resolved only when MEF satisfies
 * imports, and the commands use them afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using AutoMapper;
using Caliburn.Micro;
using Belbeno.Oik.Modules.TmBrowser.DataPresentation;
using Belbeno.Oik.Modules.TmBrowser.Editors.TagCollectionEditor;
using Belbeno.Oik.Modules.TmBrowser.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using Tin.Core;
using Tin.Core.Commands;

namespace Belbeno.Oik.Modules.TmBrowser.Documents.TmTagListsManager
{
  /// <summary>
  /// NonShared creation gives each import its own instance with its own collections and cached
  /// editor.
  /// </summary>
  [Export(typeof(ITmTagListsManager)), PartCreationPolicy(CreationPolicy.NonShared)]
  [SideDocument(FactoryId = FactoryIds.TmTagListsManager, DocumentType = typeof(ITmTagListsManager), FactoryName = "Настройка пользовательских списков", Sides = Sides.Right, StaysOpen = true)]
  [ViewType(typeof(TmTagListsManagerView))]
  public class TmTagListsManagerVm : Document, IPartImportsSatisfiedNotification, ITmTagListsManager
  {
    private IInfrastructure _infr;
    private IShell _shell;

    public IInfrastructure Infr { get { return _infr; } }

    private readonly BindableCollection<Item> _ownItems = new BindableCollection<Item>();

    public BindableCollection<Item> OwnItems { get { return _ownItems; } }

    private readonly BindableCollection<Item> _foreignItems = new BindableCollection<Item>();

    public BindableCollection<Item> ForeignItems { get { return _foreignItems; } }

    /// <summary>
    /// Computed from the count; the change notification is raised from PopulateItemsAsync.
    /// </summary>
    public bool HasForeignItems { get { return _foreignItems.Count != 0; } }

    private bool _isAddDialogVisible;
    public bool IsAddDialogVisible
    {
      get { return _isAddDialogVisible; }
      set
      {
        if (_isAddDialogVisible == value) return;
        this.SetPropertyValue(ref _isAddDialogVisible, value);
        OnPropertyChanged(() => IsAddDialogVisible);
      }
    }

    private string _newName;

    public string NewName
    {
      get { return _newName; }
      set
      {
        if(string.Equals(_newName, value, StringComparison.Ordinal)) return;
        this.SetPropertyValue(ref _newName, value);
        OnPropertyChanged(() => NewName);
      }
    }


    public ICommand ToggleAddDialogCommand { get; }

    public ICommand AddItemCommand { get; }

    /// <summary>
    /// Focus is requested only when the dialog has just become visible, and only if a view is
    /// attached.
    /// </summary>
    private void ToggleAddDialog()
    {
      IsAddDialogVisible = !IsAddDialogVisible;
      if (IsAddDialogVisible)
      {
        _view?.SetFocusToNewNameTextBox();
      }
    }

    public ICommand ItemRemoveCommand { get; }
    public ICommand ItemOpenInNewTabCommand { get; }
    public ICommand ItemEditPropertiesCommand { get; }
    public ICommand EditContentCommand { get; }

    public TmTagListsManagerVm()
    {
      ToggleAddDialogCommand = new RelayCommand(p => { ToggleAddDialog(); });
      AddItemCommand = new RelayCommand(async p =>
      {
        // The list is created from the current NewName with false as the second argument. It is
        // inserted at index 0, so the newest list appears first among own items.
        var newItemDto = await Infr.DbService.AddTmTagList(_newName, false);
        var newItem = new Item(this, newItemDto);
        _ownItems.Insert(0, newItem);
      });

      ItemOpenInNewTabCommand = RelayCommand.Create((Item item) =>
      {
        // Opens the tag-list document in a new tab; the context carries only the list id.
        _shell.OpenDocumentInNewTab(VarKeys.TmTagLists, documentContext: new TmTagListsContext() { Id = item.Id });
      });
      ItemRemoveCommand = RelayCommand.Create<Item>(async item =>
      {
        // If the user declines, nothing changes. The item leaves the collection only after the
        // delete call completes.
        if(!_infr.WindowModalService.Confirm("Подтвердите удаление списка " + item.Name, "Удалить"))
          return;
        await _infr.DbService.DeleteTmTagList(item.Id);
        _ownItems.Remove(item);
      });
      ItemEditPropertiesCommand = RelayCommand.Create<Item>(async item =>
      {
        // A false result skips the database write; the flag asks the editor to restore the item's
        // original data in that case.
        if(!item.EditModal(restoreOriginalDataWhenCancel: true))
          return;
        // Maps the edited item back to a record so that id, name and public flag can be sent.
        var dto = Infr.Mapper.Map<EditableTagList, TmTagListDto>(item);
        await _infr.DbService.UpdateTmTagListInfo(dto.Id, dto.Name, dto.IsPublic);
      });

      EditContentCommand = RelayCommand.Create<Item>(async item =>
      {
        var tags = await _infr.DbService.GetTmTagListTags(item.Id);
        // The three tag sequences are merged and sorted, so concat order does not matter: Item1
        // {5}, Item2 {2}, Item3 {9} gives 2, 5, 9.
        var addrs = tags.Item2.Concat(tags.Item1).Concat(tags.Item3).OrderBy(it => it);

        (bool, IEnumerable<TmAddr>, IEnumerable<TmAddr>, IEnumerable<TmAddr>) result;
        // When kept, one editor instance is created lazily and is not disposed on close, so it is
        // reused across edits until the panel deactivates.
        if (IsKeepCollectionEditor)
        {
          if (_memCollectionEditor == null)
            _memCollectionEditor = new TagCollectionEditorVm() { IsDisposeOnModalWindowClose = false };
          result = await _memCollectionEditor.ShowModalImplV1(item.Name, addrs);
        }
        else
        {
          result = await TagCollectionEditorVm.ShowModal(item.Name, addrs);
        }

        // A false first flag means no write; otherwise the three returned address sets are sent
        // together.
        if (!result.Item1)
          return;
        await _infr.DbService.UpdateTmTagListTags(item.Id, result.Item2, result.Item3, result.Item4);
      });
    }


    private TagCollectionEditorVm _memCollectionEditor = null;

    public bool IsKeepCollectionEditor
    {
      get { return _isKeepCollectionEditor; }
      set
      {
        if(_isKeepCollectionEditor == value) return;
        _isKeepCollectionEditor = value;
        OnPropertyChanged(() => IsKeepCollectionEditor);
      }
    }

    /// <summary>
    /// Reuse of the collection editor is on by default.
    /// </summary>
    private bool _isKeepCollectionEditor = true;

    /// <summary>The view's "вернуться": the canvas workspace the panel sits in goes back a page.</summary>
    public async Task GoBack()
    {
      if (ModelUtility.FindAncestor<IWorkspace>(Parent) is ICanvasWorkspace workspace) await workspace.GoBack();
    }

    #region Text

    public override string GetFullDisplayName() { return "Настройка пользовательских списков"; }

    protected override string GetShortDisplayName() { return "Настройка пользовательских списков"; }

    #endregion

    #region WPF infr

    /// <summary>
    /// Forces the panel view type regardless of naming conventions.
    /// </summary>
    protected override void OnBaseCreated()
    {
      base.OnBaseCreated();
      OverrideViewType(typeof(TmTagListsManagerView));
    }

    /// <summary>
    /// MEF calls this after imports; _infr and _shell are null until then.
    /// </summary>
    void IPartImportsSatisfiedNotification.OnImportsSatisfied()
    {
      _infr = IoC.Get<IInfrastructure>();
      _shell = _infr.Shell;
    }

    private ITmTagListsManagerView _view;

    protected override void OnViewAttached(object view, object context)
    {
      // One view per instance: attaching a different view after the first throws.
      if (_view != null && view != _view) Throws.Error();
      _view = view as ITmTagListsManagerView;
      // The attached view must implement ITmTagListsManagerView, or this check fails.
      Requires.Reference.NotNull(_view, "View");
    }

    protected override void OnViewLoaded(object view)
    {
      base.OnViewLoaded(view);
      // Runs after OnViewAttached, so _view is already set here.
      _view.OnModelLoaded(this);
    }

    public override object GetView(object context = null)
    {
      // Returns the cached view so the framework does not build a second one.
      return _view ?? base.GetView(context);
    }

    #endregion

    protected override void OnActivate()
    {
      base.OnActivate();
      // Loading is not awaited; activation returns while the lists load.
      PopulateItemsAsync();
    }


    protected override void OnDeactivate(bool close)
    {
      // Dropping the kept editor means the next content edit after reactivation creates a fresh
      // one.
      _memCollectionEditor = null;
      base.OnDeactivate(close);
    }

    private bool _inPopulate;

    private async Task PopulateItemsAsync()
    {
      // A call made while loading is in progress returns at once, so overlapping activations do
      // not load twice.
      if(_inPopulate) return;
      _inPopulate = true;
      try
      {
        // Both lists are built off-screen first, so the visible collections are cleared and
        // refilled only after both loads succeed; a null result counts as empty.
        var tmpOwnItems = new List<Item>();
        var ownDtos = await _infr.DbService.GetOwnTmTagLists();
        ownDtos?.ForEach(dto => tmpOwnItems.Add(new Item(this, dto)));


        var tmpForeignItems = new List<Item>();
        var foreignDtos = await _infr.DbService.GetForeignTmTagLists();
        foreignDtos?.ForEach(dto => tmpForeignItems.Add(new Item(this, dto)));


        _ownItems.Clear();
        _foreignItems.Clear();

        _ownItems.AddRange(tmpOwnItems);
        // With no foreign lists the method returns here, leaving the foreign collection empty
        // after the clear; the finally block still resets the flag.
        if(tmpForeignItems.Count <= 0) return;
        _foreignItems.AddRange(tmpForeignItems);
        NotifyOfPropertyChange(() => HasForeignItems);
      }
      finally { _inPopulate = false; }
    }
  }
}
