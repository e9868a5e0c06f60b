/*
 * View model for searching the owning scheme document. Typed text is debounced for 500 ms before
 * the search runs, while toggling case sensitivity or whole-word matching searches at once. Each
 * search replaces the bound result list. Choosing a result asks the owner to focus that element,
 * and a toast is shown if it cannot. SetOwner must be called before any search or focus request,
 * since both use the owner without a null check.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading;
using System.Windows.Controls;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Scheme.Interfaces;
using Belbeno.Oik.Modules.Scheme.SchemeModel;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using FocusManager = System.Windows.Input.FocusManager;

namespace Belbeno.Oik.Modules.Scheme.Documents.SchemeSearch;

[RegularDocumentAttribute(FactoryId = FactoryIds.SchemeSearch, DocumentType = typeof(ISchemeSearchDocument), FactoryName = "Поиск по схеме")]
[Export(typeof(ISchemeSearchDocument))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class SchemeSearchDocumentViewModel : Document, ISchemeSearchDocument
{
    #region Поля

    private ISchemeDocument? _owner = null;
    private CancellationTokenSource? _debounceCts;
    private string? _searchText = string.Empty;
    private bool _isSearchCaseSensitive = false;
    private bool _isSearchWholeWord = false;

    #endregion

    #region Свойства

    public string? SearchText
    {
        get => _searchText;
        set
        {
            // Ordinal comparison means a change in letter case alone counts as new text and
            // restarts the debounce.
            if (string.Equals(_searchText, value, StringComparison.Ordinal))
                return;
            _searchText = value;
            OnSearchTextChanged();
            OnPropertyChanged();
        }
    }

    public bool IsSearchCaseSensitive
    {
        get => _isSearchCaseSensitive;
        set
        {
            if (_isSearchCaseSensitive == value)
                return;
            _isSearchCaseSensitive = value;
            OnIsSearchCaseSensitiveChanged();
            OnPropertyChanged();
        }
    }

    public bool IsSearchWholeWord
    {
        get => _isSearchWholeWord;
        set
        {
            if (_isSearchWholeWord == value)
                return;
            _isSearchWholeWord = value;
            OnIsSearchWholeWordChanged();
            OnPropertyChanged();
        }
    }

    public IObservableCollection<SearchResult> SearchItems { get; } = new BindableCollection<SearchResult>();

    #endregion

    [ImportingConstructor]
    public SchemeSearchDocumentViewModel()
    {
        DisplayName = "Поиск по схеме";
    }

    protected override void OnDeactivate(bool close)
    {
        if (close)
        {
            // Cancelling on close stops a pending debounced search from running after the document
            // has closed.
            _debounceCts?.Cancel();
            _debounceCts?.Dispose();
        }

        base.OnDeactivate(close);
    }

    public ISchemeSearchDocument SetOwner(ISchemeDocument owner)
    {
        _owner = owner;
        return this;
    }

    private async void OnSearchTextChanged()
    {
        // Each change cancels the previous delay and starts a new one. If "abc" is typed quickly,
        // only one search runs, 500 ms after the "c".
        _debounceCts?.Cancel();
        _debounceCts = new CancellationTokenSource();
        var token = _debounceCts.Token;

        try
        {
            await Task.Delay(500, token);
            // A cancel can arrive after the delay has finished but before this continuation
            // resumes. This check drops the stale search in that case.
            token.ThrowIfCancellationRequested();
            Search();
        }
        catch (OperationCanceledException)
        {

        }
    }

    private void OnIsSearchCaseSensitiveChanged()
    {
        Search();
    }

    private void OnIsSearchWholeWordChanged()
    {
        Search();
    }

    private void Search()
    {
        // The full result list is fetched first, and only then is the collection cleared and
        // refilled with it.
        List<SearchResult> searchResult = _owner!.FindElementsBySearch(SearchText, IsSearchCaseSensitive, IsSearchWholeWord);
        SearchItems.Clear();
        SearchItems.AddRange(searchResult);
    }

    public void FocusOnElement(SearchResult searchItem)
    {
        if (!_owner!.TryFocusOnElement(searchItem.Element))
        {
            ShowToast("Элемент не найден на схеме");
        }
    }
}
