/*
 * View model for choosing one equipment node from the CIM model tree, exported per request.
 * SetOptions loads the tree from the infrastructure data context and stores the default id. Once
 * the view has loaded, that id is looked up and the view is asked to show it. FindNext builds the
 * match list lazily and cycles through it, and any change to the query, the search flags or the
 * tree drops the cached matches. Ok is possible only with an equipment node selected, and its Id
 * is copied into EquipmentId when Ok begins.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Caliburn.Micro;
using Tin.Core;
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;

namespace AppBaseNs.Ui.Dialogs
{
  [Export(typeof(ISelectCimEquipment))]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  public class SelectCimEquipmentViewModel : DialogBase, ISelectCimEquipment
  {
    #region Constructors

    [ImportingConstructor]
    public SelectCimEquipmentViewModel(IInfrastructure infr)
    {
      _infr = infr;
    }

    public ISelectCimEquipment SetOptions(SelectCimEquipmentOptions options)
    {
      OkButtonContent = options.OkButtonContent ?? "Выбрать оборудование";
      CancelButtonContent = options.CancelButtonContent ?? "Отмена";
      _defaultEquipmentId = options.DefaultEquipmentId;

      // Дерево оборудования CIM-модели
      Tree.Clear();
      // With no CIM model the tree stays empty, so search finds nothing and no default can be
      // shown.
      if (_infr.DataContext.CimModel != null)
      {
        Tree.AddRange(_infr.DataContext.CimModel.Tree);
      }
      
      InvalidateSearch();
      return this;
    }

    protected override void OnViewLoaded(object view)
    {
      base.OnViewLoaded(view);
      _view = view as ISelectCimEquipmentView;
      // Default selection waits until here because the view must exist to expand and select tree
      // items. If the view does not implement ISelectCimEquipmentView, _view is null and the ?.
      // calls skip showing.
      if (_defaultEquipmentId != null)
      {
        SelectDefaultEquipment(_defaultEquipmentId.Value);
      }
    }

    #endregion

    #region Реализация ISelectCimEquipment

    readonly IInfrastructure _infr;

    public override DialogOptions GetDialogOptions()
      => new DialogOptions(DialogHeaderType.NormalHeader, false) 
      {
        CloseWhenEnter = false,
      };

    ISelectCimEquipmentView _view;

    CimEquipmentNode _selectedEquipment;
    public CimEquipmentNode SelectedEquipment
    {
      get => _selectedEquipment;
      set
      {
        this.SetPropertyValue(ref _selectedEquipment, value, nameof(SelectedEquipment));
        NotifyOfPropertyChange(() => CanDoOk);
      }
    }

    string _searchText;
    public string SearchText
    {
      get => _searchText;
      set
      {
        this.SetPropertyValue(ref _searchText, value, nameof(SearchText));
        InvalidateSearch();
      }
    }

    private bool _isSearchCaseSensitive;
    public bool IsSearchCaseSensitive
    {
      get => _isSearchCaseSensitive;
      set
      {
        this.SetPropertyValue(ref _isSearchCaseSensitive, value, nameof(IsSearchCaseSensitive));
        InvalidateSearch();
      }
    }

    private bool _isSearchWholeWord;
    public bool IsSearchWholeWord
    {
      get => _isSearchWholeWord;
      set
      {
        this.SetPropertyValue(ref _isSearchWholeWord, value, nameof(IsSearchWholeWord));
        InvalidateSearch();
      }
    }

    public Guid? EquipmentId { get; private set; }

    public IObservableCollection<CimTreeNode> Tree { get; } = new BindableCollection<CimTreeNode>();

    #endregion

    #region Поиск оборудования в дереве

    readonly List<CimEquipmentNode> _searchMatches = new List<CimEquipmentNode>();
    int _searchMatchIndex = -1;
    Guid? _defaultEquipmentId;

    void SelectDefaultEquipment(Guid equipmentId)
    {
      // An id that is not in the tree leaves the selection unchanged and shows no message.
      CimEquipmentNode node = CimTreeUtil.FindFirstEquipmentById(Tree, equipmentId);
      if (node == null)
      {
        return;
      }
      _view?.ShowSearchMatch(CimTreeUtil.BuildPathToRoot(node));
    }

    public void FindNext()
    {
      string query = SearchText?.Trim();
      if (string.IsNullOrEmpty(query))
      {
        ShowToast("Введите текст для поиска");  
        return;
      }
      // Matches are computed only while the cache is empty, that is on the first press after a
      // change. Later presses step through the same list.
      if (_searchMatches.Count == 0)
      {
        _searchMatches.AddRange(CimTreeUtil.FindMatches(Tree, query, IsSearchCaseSensitive, IsSearchWholeWord));
        _searchMatchIndex = -1;
      }
      if (_searchMatches.Count == 0)
      {
        ShowToast("Оборудование по поиску не найдено");
        return;
      }
      // The index wraps around. With 3 matches it goes from -1 to 0, 1, 2, then back to 0.
      _searchMatchIndex = (_searchMatchIndex + 1) % _searchMatches.Count;
      _view?.ShowSearchMatch(CimTreeUtil.BuildPathToRoot(_searchMatches[_searchMatchIndex]));
    }

    void InvalidateSearch()
    {
      // Called by each search-setting setter and by SetOptions, so matches from an earlier query
      // or tree are never reused.
      _searchMatches.Clear();
      _searchMatchIndex = -1;
    }

    #endregion

    #region Обработчик Ok

    protected override bool ValidateOk()
    {
      // Validation fails without a selected equipment node, before the base validation runs.
      if (SelectedEquipment == null)
      {
        return false;
      }
      return base.ValidateOk();
    }

    public override void OnOkBegin()
    {
      // EquipmentId is assigned only here, so it stays null unless Ok begins.
      EquipmentId = SelectedEquipment?.Id;
      base.OnOkBegin();
    }

    public bool CanDoOk => SelectedEquipment != null;

    #endregion
  }
}
