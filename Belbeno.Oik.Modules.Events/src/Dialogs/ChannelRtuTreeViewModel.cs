/*
 * Presents a dialog tree of channels and their RTUs with check boxes, and converts between that
 * tree and a selection map keyed by channel id. The tree is read once, asynchronously, from the
 * database service into RootNode and TopNodes. A selection given before loading ends is held and
 * applied afterwards, and until then GetSelection returns the held value. In the map, a null set
 * marks a fully checked channel and a set lists the checked RTU ids of a partly checked one;
 * absent channels are unchecked.
 */
using System;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.Threading.Tasks;
using AppBaseNs;
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;
using AppBaseNs.Ui.Dialogs;
using Caliburn.Micro;
using Belbeno.Oik.Utils;

namespace Belbeno.Oik.Modules.Events.Dialogs
{
    [Export(typeof(ChannelRtuTreeViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ViewType(typeof(CheckNodeTreeView))]
    public class ChannelRtuTreeViewModel : DialogBase
    {
        #region Fields

        /// <summary>
        /// Инициализация выбора каналов и rtu
        /// </summary>
        Dictionary<int, HashSet<int>> _initialSelection;

        bool _isDataLoaded;

        /// <summary>
        /// Guards the load so it starts at most once, even while the first read is still pending.
        /// </summary>
        bool _isLoadInitialized;

        public bool IsDataLoaded
        {
            get => _isDataLoaded;
            private set
            {
                // Skipping equal values avoids redundant change notifications and requery passes.
                if (_isDataLoaded == value) return;

                _isDataLoaded = value;
                NotifyOfPropertyChange(() => IsDataLoaded);
                // Makes WPF re-evaluate command CanExecute so commands depending on loaded data
                // refresh.
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Корневой узел
        /// </summary>
        public CheckNode RootNode { get; } = new(null);

        public BindableCollection<CheckNode> TopNodes { get; } = new();
        #endregion

        #region Constructors
        public ChannelRtuTreeViewModel()
        {
        }
        #endregion

        #region Methods Protected
        public override void OnTestShowDialogBefore()
        {
            // Not awaited; repeated calls return at once because of the load guard.
            LoadDataAsync();
        }

        private static async void InitializationHandler(object state)
        {
            // Any state other than this view model is ignored.
            if (state is not ChannelRtuTreeViewModel viewModel) return;

            await viewModel.LoadDataAsync();
        }

        private async Task LoadDataAsync()
        {
            if (_isLoadInitialized) return;

            // Set before the await so a second call made during the read stops at the guard.
            _isLoadInitialized = true;
            var channels = await Infrastructure.DbService.DbReadChannelAndRtuTree(RootNode);
            // If the dialog is disposing when the read completes, results are dropped and
            // IsDataLoaded stays false.
            if (InDisposing) return;

            RootNode.SubNodes.AddRange(channels);
            TopNodes.AddRange(channels);
            // A selection stored by SetSelection during loading is applied once and then
            // discarded.
            if (_initialSelection != null)
            {
                WriteSelectionToNodes(_initialSelection);
                _initialSelection = null;
            }

            OnUIThread(() => IsDataLoaded = true);
        }
        #endregion

        #region AsyncHandlers
        public void SetSelection(Dictionary<int, HashSet<int>> selection)
        {
            if (!_isDataLoaded)
            {
                _initialSelection = selection;
                return;
            }

            WriteSelectionToNodes(selection);
        }

        private void WriteSelectionToNodes(Dictionary<int, HashSet<int>> selection)
        {
            WriteSelectionToNodes(TopNodes, selection);
        }

        public Dictionary<int, HashSet<int>> GetSelection(out string digest)
        {
            digest = null;

            // Before loading, the pending selection is returned unchanged and digest stays null.
            if (!_isDataLoaded) return _initialSelection;

            if (CheckNode.IsAllTheSameOfCheck(TopNodes)) return null;

            List<string> digestList = [];
            Dictionary<int, HashSet<int>> selection = [];

            TopNodes.ForEach(
                (channel) =>
                {
                    // A null IsChecked is the partial state, handled by the default branch.
                    switch (channel.IsChecked)
                    {
                        case true:
                            selection.Add(channel.Id, null);
                            digestList.Add(channel.Name);
                            break;

                        case false:
                            break;

                        default:
                            // A partly checked channel with no checked RTUs still gets an entry,
                            // with an empty set.
                            HashSet<int> rtus = [];
                            if (channel.HasSubNodes)
                            {
                                var enumerator = channel.SubNodes.GetEnumerator();
                                while (enumerator.MoveNext())
                                {
                                    var rtu = enumerator.Current;
                                    // RTUs whose IsChecked is null or false are skipped.
                                    if (!rtu.IsChecked.GetValueOrDefault()) continue;

                                    rtus.Add(rtu.Id);
                                    digestList.Add(channel.Name + "\\" + rtu.Name);
                                }
                            }

                            selection.Add(channel.Id, rtus);
                            break;
                    }
                }
            );

            // Keeps four entries and marks the rest: with six entries the digest becomes "A; B\r1;
            // B\r2; C; ...".
            if (digestList.Count > 4)
            {
                digestList.RemoveRange(4, digestList.Count - 4);
                digestList.Add("...");
            }

            digest = string.Join("; ", digestList);
            return selection;
        }

        private static void WriteSelectionToNodes(IEnumerable<CheckNode> channels, Dictionary<int, HashSet<int>> selection)
        {
            CheckNode rtuNode = default;
            foreach (var channel in channels)
            {
                // A null selection or a missing channel id leaves that channel unchecked.
                if (selection?.TryGetValue(channel.Id, out var rtus) != true)
                {
                    channel.IsChecked = false;
                    continue;
                }

                if (rtus == null)
                {
                    channel.IsChecked = true;
                    continue;
                }

                foreach (var rtuId in rtus)
                {
                    // RTU ids that match no node under the channel are ignored.
                    if (channel.TryGetSubNode(rtuId, out rtuNode))
                    {
                        rtuNode.IsChecked = true;
                    }
                }
            }
        }

        public void SelectAll()
        {
            RootNode.IsChecked = true;
        }

        public void UnselectAll()
        {
            RootNode.IsChecked = false;
        }
        #endregion
    }
}
