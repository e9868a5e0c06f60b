/*
 * Lets the user browse telemetry channels and the RTUs of a chosen channel, both loaded from the
 * data API, and copy a tag address to the clipboard. Channels are reloaded on every activation.
 * DisplayRtus drops responses that arrive after a newer request has started. SetOwner must be
 * called before CopyToClipboard, because the confirmation toast goes through the owner.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Scheme.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.Documents.SchemeTmTreeBrowser
{
    /// <summary>
    /// Модель вида документа "Показывает дерево параметров телеметрии для привязки"
    /// </summary>
    [RegularDocument(FactoryId = FactoryIds.SchemeTmTreeBrowser,
        DocumentType = typeof(ISchemeTmTreeBrowserDocument),
        FactoryName = "База телеметрии для привязок схемы")]
    [Export(typeof(ISchemeTmTreeBrowserDocument))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class SchemeTmTreeBrowserDocumentViewModel
            : AppBaseNs.ShellServices.Document,
              ISchemeTmTreeBrowserDocument
    {
        private readonly IInfrastructure _infr;
        private readonly IOikDataApi _api;

        /// <summary>
        /// The owning scheme document, set by SetOwner and used to show the clipboard toast.
        /// </summary>
        private ISchemeSvgDocument _owner;

        public IObservableCollection<TmChannel> Channels { get; } = new BindableCollection<TmChannel>();

        public IObservableCollection<TmRtu> Rtus { get; } = new BindableCollection<TmRtu>();

        public IObservableCollection<TmStatus> Statuses { get; } = new BindableCollection<TmStatus>();

        public IObservableCollection<TmAnalog> Analogs { get; } = new BindableCollection<TmAnalog>();

        private bool _displayStatusesToggled;
        /// <summary>
        /// A change notification is raised only when the value actually changes, which avoids
        /// redundant binding updates.
        /// </summary>
        public bool DisplayStatusesToggled
        {
            get => _displayStatusesToggled;
            set
            {
                if (_displayStatusesToggled == value)
                    return;
                _displayStatusesToggled = value;
                OnPropertyChanged(nameof(DisplayStatusesToggled));
            }
        }

        private bool _displayAnalogsToggled;
        public bool DisplayAnalogsToggled
        {
            get => _displayAnalogsToggled;
            set
            {
                if (_displayAnalogsToggled == value)
                    return;
                _displayAnalogsToggled = value;
                OnPropertyChanged(nameof(DisplayAnalogsToggled));
            }
        }

        private TmChannel _selectedChannel;
        public TmChannel SelectedChannel
        {
            get => _selectedChannel;
            set
            {
                // Equals copes with null on either side, so clearing the selection also notifies.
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
                OnPropertyChanged(nameof(SelectedRtu));
            }
        }

        [ImportingConstructor]
        public SchemeTmTreeBrowserDocumentViewModel(IInfrastructure infr, IOikDataApi api)
        {
            _infr = infr;
            _api = api;

            DisplayName = "База телеметрии для привязок схемы";
            // The setter runs after field initialization, where the value is false, so it raises a
            // notification and statuses start out shown.
            DisplayStatusesToggled = true;
        }

        public void SetOwner(ISchemeSvgDocument owner)
        {
            _owner = owner;
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            // Channels are requested again on every activation, so the list stays in step with the
            // server.
            DisplayChannels();
        }

        /// <summary>
        /// The list is cleared first and stays empty until the awaited API result is added. This is
        /// async void, so its exceptions do not reach the caller.
        /// </summary>
        public async void DisplayChannels()
        {
            Channels.Clear();
            Channels.AddRange(await _api.GetTmTreeChannels());
        }

        /// <summary>
        /// Sequence number of the latest RTU request, used to recognise stale responses.
        /// </summary>
        private int _rtusRequest;

        public async void DisplayRtus(TmChannel channel)
        {
            // For example, a call for channel A takes request 1 and a call for channel B takes
            // request 2. When A's reply arrives, 1 does not equal 2, so it is dropped and only B's
            // RTUs are shown.
            var request = ++_rtusRequest;
            Console.WriteLine(channel);
            Console.WriteLine(channel?.ChannelId);

            // The list is cleared before the null check, so passing null simply empties it.
            Rtus.Clear();

            if (channel == null)
                return;

            var rtus = await _api.GetTmTreeRtus(channel.ChannelId);
            if (request != _rtusRequest)
                return;
            // A null result from the API is treated as an empty list.
            Rtus.AddRange(rtus ?? Array.Empty<TmRtu>());
        }

        public void CopyToClipboard(TmTag tmTag)
        {
            Clipboard.SetDataObject(AppBaseNs.DataPresentation.AppDataFormats.CreateDataObject(tmTag.TmAddr));
            // This throws if SetOwner has not been called, because _owner is still null.
            _owner.ShowToast($"Адрес {tmTag.TmAddr} скопирован в буфер обмена");
        }
    }
}
