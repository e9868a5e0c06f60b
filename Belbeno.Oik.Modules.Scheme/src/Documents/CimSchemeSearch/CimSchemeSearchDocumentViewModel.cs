/*
 * A document view model that searches the elements of an owning CIM scheme and shows the matches.
 * Changes to the search text are debounced: each change cancels the pending 500 ms delay and
 * starts a new one, so only the last edit within the window runs a search. Toggling case
 * sensitivity or whole-word matching searches at once. Search asks the owner for matches and
 * replaces SearchItems with them. FocusOnElement asks the owner to show a result and displays a
 * toast when that fails. SetOwner must be called before any search or focus, because both
 * dereference owner with !.
 */
using System.ComponentModel.Composition;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Scheme.CimSchemeModel;
using Belbeno.Oik.Modules.Scheme.Interfaces;
using Belbeno.Oik.Modules.Scheme.Model;

namespace Belbeno.Oik.Modules.Scheme.Documents.CimSchemeSearch
{
    [Export(typeof(ICimSchemeSearchDocument))]
    [RegularDocument(
        FactoryId = FactoryIds.CimSchemeSearch,
        DocumentType = typeof(ICimSchemeSearchDocument),
        FactoryName = "Поиск по CIM-схеме")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class CimSchemeSearchDocumentViewModel :
        Document,
        ICimSchemeSearchDocument
    {
        #region Private backing fields

        private ICimSchemeDocument? owner;
        private string? searchText;
        private bool isSearchCaseSensitive;
        private bool isSearchWholeWord;

        #endregion

        public string? SearchText
        {
            get => searchText;
            set
            {
                if (string.Equals(searchText, value, StringComparison.Ordinal))
                {
                    return;
                }

                searchText = value;
                // This only starts the debounce delay. The search runs later and reads whatever
                // SearchText holds at that time.
                OnSearchTextChanged();
                OnPropertyChanged(nameof(SearchText));
            }
        }

        public bool IsSearchCaseSensitive
        {
            get => isSearchCaseSensitive;
            set
            {
                if (isSearchCaseSensitive == value)
                {
                    return;
                }

                isSearchCaseSensitive = value;
                OnIsSearchCaseSensitiveChanged();
                OnPropertyChanged(nameof(IsSearchCaseSensitive));
            }
        }

        public bool IsSearchWholeWord
        {
            get => isSearchWholeWord;
            set
            {
                if (isSearchWholeWord == value)
                {
                    return;
                }

                isSearchWholeWord = value;
                OnIsSearchWholeWordChanged();
                OnPropertyChanged(nameof(IsSearchWholeWord));
            }
        }

        public IObservableCollection<SearchResult> SearchItems { get; } =
            new BindableCollection<SearchResult>();

        /// <summary>
        /// Holds the cancellation source for the pending debounce delay; each text change replaces
        /// it.
        /// </summary>
        private CancellationTokenSource? _debounceCts;

        public CimSchemeSearchDocumentViewModel()
        {
            DisplayName = "Поиск по CIM-схеме";
        }

        protected override void OnDeactivate(bool close)
        {
            if (close)
            {
                // Cancelling on close stops a pending delay, so no search runs after the document
                // closes.
                _debounceCts?.Cancel();
                _debounceCts?.Dispose();
            }

            base.OnDeactivate(close);
        }

        public ICimSchemeSearchDocument SetOwner(ICimSchemeDocument owner)
        {
            this.owner = owner;
            return this;
        }

        private async void OnSearchTextChanged()
        {
            // Cancelling the previous source ends its pending delay. For example, typing "ab" and
            // then "abc" 200 ms later cancels the first wait, and one search with "abc" runs about
            // 500 ms after the second change.
            _debounceCts?.Cancel();
            _debounceCts = new CancellationTokenSource();
            var token = _debounceCts.Token;

            try
            {
                await Task.Delay(500, token);
                // This catches a cancel that arrives after the delay has finished but before the
                // continuation runs.
                token.ThrowIfCancellationRequested();

                Search();
            }
            catch (OperationCanceledException)
            {
            }
        }

        private void OnIsSearchCaseSensitiveChanged()
        {
            // Option toggles skip the debounce and search at once with the current text.
            Search();
        }

        private void OnIsSearchWholeWordChanged()
        {
            Search();
        }

        private void Search()
        {
            // SearchText may be null and is passed to the owner unchanged.
            var result = owner!.FindElementsBySearch(
                SearchText,
                IsSearchCaseSensitive,
                IsSearchWholeWord);

            // Clearing and then adding replaces the whole result list, so no entries from the
            // previous search remain.
            SearchItems.Clear();
            SearchItems.AddRange(result);
        }

        public void FocusOnElement(SearchResult searchItem)
        {
            var result = owner!.TryFocusOnElement(searchItem.Element);

            // Only a result equal to false shows the toast.
            if (result == false)
            {
                ShowToast("Элемент не найден на схеме");
            }
        }
    }
}
