/*
 * Loads the scheme list from the database service and opens the scheme the user selects. The
 * constructor starts the load, which fills SchemesCatalog while IsBusy is true. OnSelected sends
 * scheme files to a new tab when the shell's alternative modifier is on, and to this tab
 * otherwise. If a scheme document is linked, its side screen is hidden before the scheme opens.
 */
using System;

using System.ComponentModel;
using System.ComponentModel.Composition;

using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;

using Caliburn.Micro;

using Belbeno.Oik.Modules.Scheme.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.Documents.SchemeCatalog
{
    [Export(typeof(ISchemeCatalogDocument))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class SchemeCatalogDocumentViewModel : Document, ISchemeCatalogDocument
    {
        private readonly IInfrastructure _infr;
        private readonly IShell _shell;

        /// <summary>
        /// Null until SetSchemeDocument is called. A non-null value makes OpenInThisTab load the
        /// scheme into that document's side-screen flow rather than through the shell.
        /// </summary>
        private ISchemeDocument _schemeDocument;
        private bool _isBusy;

        public IObservableCollection<SchemeCatalogItemDto> SchemesCatalog { get; }

        public bool IsBusy
        {
            get => _isBusy;
            // Raises PropertyChanged only when the value actually changes, so assigning the same
            // value again sends no notification.
            set
            {
                if (_isBusy == value) return;
                _isBusy = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsBusy)));
            }
        }

        [ImportingConstructor]
        public SchemeCatalogDocumentViewModel(IShell shell, IInfrastructure infr)
        {
            _shell = shell;
            _infr = infr;
            DisplayName = "Список схем";

            SchemesCatalog = new BindableCollection<SchemeCatalogItemDto>();

            // The load is async void and is not awaited, so the constructor returns before the
            // catalog is filled. IsBusy is already true at that point, because it is set before
            // the first await.
            PopulateSchemeCatalogItems();
        }

        private async void PopulateSchemeCatalogItems()
        {
            IsBusy = true;
            try
            {
                SchemesCatalog.Clear();
                SchemesCatalog.AddRange(await _infr.DbService.GetCatalog());
            }
            catch (Exception)
            {
                // The catalog stays empty when the query fails.
            }
            finally
            {
                IsBusy = false;
            }
        }
        public void OnSelected(SchemeCatalogItemDto dto)
        {
            // Only scheme file items open. Any other catalog item, or null, is ignored.
            if (!(dto is SchemeFileDto scheme)) return;
            if (_shell.IsAlternativeModifierOn())
            {
                OpenInNewTab(scheme);
                return;
            }

            OpenInThisTab(scheme);
        }

        public void SetSchemeDocument(ISchemeDocument document)
        {
            _schemeDocument = document;
        }

        public void OpenInThisTab(SchemeFileDto scheme)
        {
            if (scheme == null) return;

            var key = new VarKey(scheme.Id.ToString());

            //если равно null, то открыто в другом окне
            if (_schemeDocument != null)
            {
                _schemeDocument.HideSideScreen();
                _schemeDocument.OpenNewSchemeFromSideCatalog(key);
            }
            else
                _shell.OpenDocumentInThisTab(TryGetWorkspaceHolder(), VarKeys.Scheme, key, null);
        }
        public void OpenInNewTab(SchemeFileDto scheme)
        {
            if (scheme == null) return;
            
            //если равно null, то открыто в другом окне
            if(_schemeDocument != null)
                _schemeDocument.HideSideScreen();

            _shell.OpenDocumentInNewTab(VarKeys.Scheme, new VarKey((scheme.Id).ToString()), null, true);
        }

        /// <summary>
        /// Joins Id and Name with a semicolon; for example, Id 42 and Name Main give "42;Main".
        /// </summary>
        public void CopyToClipboard(SchemeCatalogItemDto scheme) => System.Windows.Clipboard.SetText($"{scheme.Id};{scheme.Name}");
    }
}
