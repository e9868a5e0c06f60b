/*
 * Loads the channel and RTU tree from the database on a thread-pool thread and keeps a
 * channel-to-RTU selection in the check states of that tree's nodes. Until loading finishes,
 * SetSelection and GetSelection work on a held dictionary, which LoadDataAsync writes into the
 * nodes once the tree arrives. After that, the node checks are what the selection is read from. A
 * CheckNodeTreeViewModel dialog edits the same nodes in place, and after it closes
 * AnalyzeSelection recomputes HasSelection and a short text digest. The dialog command stays
 * disabled until IsDataLoaded turns true on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;
using AppBaseNs.Ui.Dialogs;
using AppBaseNs.UiServices;

using Caliburn.Micro;

using Tin.Core.Commands;

namespace Belbeno.Oik.Modules.Events.Misc
{
    public class ChannelRtuSelectionViewModel : InnerScreenLight
    {
        /// <summary>
        /// Holds a selection received before the tree has loaded. It is cleared once it has been
        /// written into the nodes.
        /// </summary>
        private Dictionary<int, HashSet<int>>? _initialSelection;
        private List<CheckNode>? _channels;
        /// <summary>
        /// Created the first time the dialog opens and reused afterwards, so later openings show
        /// the same node objects with their current checks.
        /// </summary>
        private CheckNodeTreeViewModel? _selectionDialog;

        private bool _isDataLoaded;
        private bool _hasSelection;
        private string? _selectionDigest;

        public bool IsDataLoaded
        {
	        get => _isDataLoaded;
			private set
			{
				if (_isDataLoaded == value)
					return;

			    _isDataLoaded = value;
                NotifyOfPropertyChange(nameof(IsDataLoaded));
			    // Makes WPF re-query CanExecute, so the dialog command, which is gated on
			    // _isDataLoaded, becomes enabled once loading ends.
			    CommandManager.InvalidateRequerySuggested();
		    }
        }

        public bool HasSelection
		{
            get => _hasSelection;
			private set
			{
                if (_hasSelection == value)
                    return;

                SetPropertyValue(ref _hasSelection, value);
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(HasSelection)));
            }
        }

		public string? SelectionDigest
		{
            get => _selectionDigest;
			private set
			{
                if (string.Equals(_selectionDigest, value, StringComparison.Ordinal))
                    return;

                SetPropertyValue(ref _selectionDigest, value);
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SelectionDigest)));
            }
        }

		public ICommand ShowSelectionDialogCommand { get; }

        public ChannelRtuSelectionViewModel(IInfrastructure infr)
            : base(infr)
        {
            ShowSelectionDialogCommand = new RelayCommand(p => ShowSelectionDialog(), p => _isDataLoaded);
        }

		public void StartInitialization()
		{
			// The tree is loaded only once, so calls made after a successful load do nothing.
			if (_channels is not null)
                return;

            // Passing this as the state lets the static handler reach the instance from the
            // thread-pool thread.
            ThreadPool.QueueUserWorkItem(InitializationHandler, this);
        }

        private static async void InitializationHandler(object? state)
		{
			var proceed = state as ChannelRtuSelectionViewModel;
			if (proceed is null)
				return;

			await proceed.LoadDataAsync();
		}

        private async Task LoadDataAsync()
		{
            if (_channels is not null)
				return;

            // Retries the read every 200 ms until it succeeds and writes each exception to the
            // console. If disposal has started by the time a read completes, the method returns
            // without applying the held selection or setting IsDataLoaded.
            while (true)
			{
				try
				{
                    _channels = await Infr.DbService.DbReadChannelAndRtuTree();
                    if (InDisposing)
                        return;

                    break;
                }
                catch (Exception ex)
				{
					Console.WriteLine(ex);
				}

                await Task.Delay(200);
            }

			// A selection set before loading is applied here and then dropped, so GetSelection
			// switches to reading the nodes.
			if (_initialSelection is not null)
			{
                WriteSelectionToNodes(_initialSelection);
				_initialSelection = null;
            }

			// IsDataLoaded is set on the UI thread because its setter raises binding and
			// command-requery notifications.
			OnUIThread(() => IsDataLoaded = true);
        }

		public void SetSelection(Dictionary<int, HashSet<int>>? selection)
		{
			// Before loading, the digest only counts dictionary entries, so two channel keys show
			// 2. The name-based digest is built later from the nodes.
			if (!_isDataLoaded)
			{
                _initialSelection = selection;
				if (selection is { Count: > 0 })
				{
                    HasSelection = true;
                    SelectionDigest = $"Количество условий = {selection.Count} ";
                }
				else
				{
                    HasSelection = false;
                    SelectionDigest = null;
                }
				return;
			}

            WriteSelectionToNodes(selection);
        }

		private void WriteSelectionToNodes(Dictionary<int, HashSet<int>>? selection)
        {
			// A null or empty selection clears the channel checks only when a selection currently
			// exists, so an unchanged empty state skips the tree walk.
			if (selection is { Count: > 0 })
			{
                WriteSelectionToNodes(_channels!, selection);
                ProceedSelectionInTree();
            }
			else if (_hasSelection)
			{
                WriteSelectionToNodes(_channels!, null);
                HasSelection = false;
                SelectionDigest = null;
            }
        }

        private void ProceedSelectionInTree()
        {
            AnalyzeSelection(_channels!, out bool hasSelection, out var digest);
            HasSelection = hasSelection;
            SelectionDigest = digest;
		}

		public Dictionary<int, HashSet<int>>? GetSelection()
        {
            // Before loading, returns the held dictionary as it was given.
            if (!_isDataLoaded)
				return _initialSelection;

            // With no selection, returns null rather than an empty dictionary.
            if (!_hasSelection)
				return null;

            // A fully checked channel maps to null, a partly checked channel maps to the set of
            // its checked RTU ids, and an unchecked channel is left out. For example, channel 1
            // fully checked and channel 2 with only RTU 7 checked gives {1: null, 2: {7}}.
            var selection = new Dictionary<int, HashSet<int>>();
            _channels!.ForEach(channel =>
                {
                    if (channel.IsChecked == true)
					{
						selection.Add(channel.Id, null);
                        return;
					}

                    if (channel.IsChecked == null)
                    {
                        var hashIds = new HashSet<int>();
						if (channel.HasSubNodes)
						{
                            foreach (var rtuNode in channel.SubNodes)
                            {
                                if (rtuNode.IsChecked == true)
                                    hashIds.Add(rtuNode.Id);
                            }
                        }

                        selection.Add(channel.Id, hashIds);
                    }
                }
            );

            return selection;
        }

        public void ShowSelectionDialog()
        {
            // Does nothing before loading or when the tree is empty.
            if (!_isDataLoaded || _channels is null || _channels.Count == 0)
                return;

            var dialog = _selectionDialog;
            if (dialog is null)
            {
                dialog = Infr.MakeDocumentByIoC<CheckNodeTreeViewModel>();
                dialog.Width = 600;
                dialog.Height = 600;
                dialog.AddTopNodes(_channels);
                _selectionDialog = dialog;
            }

            Infr.WindowModalService.ShowModal(dialog);
            // The dialog edits node checks in place, so the selection state is rebuilt from the
            // nodes after it closes.
            ProceedSelectionInTree();
        }

		private static void WriteSelectionToNodes(List<CheckNode> channels, Dictionary<int, HashSet<int>>? selection)
        {
            CheckNode? rtu = null;
            foreach (var channel in channels)
            {
                // A channel missing from the selection is unchecked, and when the selection is
                // null every channel is unchecked.
                if (selection is null || !selection.TryGetValue(channel.Id, out var rtuIds))
				{
                    channel.IsChecked = false;
                    continue;
                }

                // A null RTU set means the whole channel is selected.
                if (rtuIds is null)
                {
                    channel.IsChecked = true;
                    continue;
                }

                foreach (var rtuId in rtuIds)
				{
                    // RTU ids that are not found under the channel are ignored.
                    if (channel.TryGetSubNode(rtuId, out rtu))
                        rtu!.IsChecked = true;
                }
            }
        }

        private static void AnalyzeSelection(List<CheckNode> channels, out bool hasSelection, out string? digest)
        {
            hasSelection = false;
            digest = null;

            if (channels is null)
                return;

            // When CheckNode.IsAllTheSameOfCheck reports the channels as uniform, the result is no
            // selection and a null digest.
            if (CheckNode.IsAllTheSameOfCheck(channels))
                return;

            var texts = new List<string>();
			foreach (var channel in channels)
			{
                if (channel.IsChecked == true)
				{
                    hasSelection = true;
                    texts.Add(channel.Name);
                    continue;
                }

                // A partly checked channel sets hasSelection even if none of its sub-nodes adds
                // text. Each checked RTU is added as channel\rtu.
                if (channel.IsChecked == null)
				{
                    hasSelection = true;
                    if (channel.HasSubNodes)
					{
                        foreach (var rtu in channel.SubNodes)
                        {
                            if (rtu.IsChecked == true)
                                texts.Add($"{channel.Name}\\{rtu.Name}");
                        }
                    }
                }
            }

            // Keeps only the first four entries and appends "...". For example, six names become
            // four names plus "...", all joined with "; ".
            if (texts.Count > 4)
            {
                texts.RemoveRange(4, texts.Count - 4);
				texts.Add("...");
            }
			
            digest = string.Join("; ", texts);
        }
    }
}
