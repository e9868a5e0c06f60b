/*
 * Lets the user pick channels and, inside them, RTU sub-nodes, and exposes the choice as a
 * dictionary from channel id to a set of RTU ids. The channel tree is read from the database on a
 * thread-pool thread, with retries. Until it arrives, a selection given to SetSelection is held in
 * _initialSelection and only a count is shown. After loading, the selection lives in the CheckNode
 * check states, and GetSelection and the digest are rebuilt from them. The dialog command stays
 * disabled until IsDataLoaded turns true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AppBaseNs.Interfaces;
using AppBaseNs.Ui.Dialogs;
using Tin.Core;
using Tin.Core.Commands;
using System.Windows.Input;
using System.ComponentModel.Composition;
using AppBaseNs.DataPresentation;
using AppBaseNs.UiServices;
using Caliburn.Micro;

namespace Belbeno.Oik.Modules.Events.Misc
{
  [ViewType(typeof(ChannelRtuSelectionView))]
  public class ChannelRtuSelectionVm : InnerScreenLight
  {
    private Dictionary<int, HashSet<int>> _initialSelection; // null - no changes

    private List<CheckNode> _channels;
    private CheckNodeTreeViewModel _selectionDialog;
    private bool _isDataLoaded;
    private bool _hasSelection;
    private string _selectionDigest;

    public bool IsDataLoaded
    {
      get { return _isDataLoaded; }
      private set
      {
        if (_isDataLoaded == value)
          return;

        _isDataLoaded = value;
        NotifyOfPropertyChange(nameof(IsDataLoaded));
        // Makes WPF re-query CanExecute, so ShowSelectionDialogCommand, whose predicate reads
        // _isDataLoaded, becomes enabled without further input.
        CommandManager.InvalidateRequerySuggested();
      }
    }

    public bool HasSelection
    {
      get { return _hasSelection; }
      private set
      {
        if (_hasSelection == value) return;
        SetPropertyValue(ref _hasSelection, value);
        OnPropertyChanged(nameof(HasSelection));
      }
    }

    public string SelectionDigest
    {
      get { return _selectionDigest; }
      private set
      {
        if (string.Equals(_selectionDigest, value, StringComparison.Ordinal)) return;
        SetPropertyValue(ref _selectionDigest, value);
        OnPropertyChanged(nameof(SelectionDigest));
      }
    }

    public ICommand ShowSelectionDialogCommand { get; }

    public ChannelRtuSelectionVm(IInfrastructure infr) : base(infr)
    {
      ShowSelectionDialogCommand = new RelayCommand(p => { ShowSelectionDialog(); }, p => _isDataLoaded);
    }

    public void StartInitialization()
    {
      // Only the first call starts loading; once _channels is set, later calls do nothing.
      if (_channels != null)
        return;

      ThreadPool.QueueUserWorkItem(InitializationHandler, this);
    }

    private static async void InitializationHandler(object state)
    {
      if (!(state is ChannelRtuSelectionVm vm))
        return;

      await vm.LoadDataAsync();
    }

    private async Task LoadDataAsync()
    {
      if (_channels != null)
        return;

      // Retries every 200 ms until the read succeeds, writing each exception to the console. If
      // the screen is disposing after a successful read, the method returns without applying the
      // selection or setting IsDataLoaded.
      for (; ; )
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

          await Task.Delay(200);
        }
      }

      if (_initialSelection != null)
      {
        WriteSelectionToNodes(_initialSelection);
        _initialSelection = null;
      }

      OnUIThread(() =>
      {
        IsDataLoaded = true;
      });
    }

    public void SetSelection(Dictionary<int, HashSet<int>> selection)
    {
      // Before loading there is no tree, so the dictionary is stored as is and the digest only
      // shows its entry count; channel names replace it once the tree is loaded.
      if (!_isDataLoaded)
      {
        _initialSelection = selection;

        if (selection != null && selection.Count > 0)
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

    private void WriteSelectionToNodes(Dictionary<int, HashSet<int>> selection)
    {
      // A non-empty selection is written and the digest is recomputed from the tree. A null or
      // empty one unchecks every channel, but only when something is currently selected.
      if (selection != null && selection.Count > 0)
      {
        WriteSelectionToNodes(_channels, selection);

        ProceedSelectionInTree();
      }
      else
      {
        if (!_hasSelection)
          return;

        WriteSelectionToNodes(_channels, null);

        HasSelection = false;
        SelectionDigest = null;
      }
    }

    private void ProceedSelectionInTree()
    {
      AnalyzeSelection(_channels, out bool hasSelection, out string selectionDigest);

      HasSelection = hasSelection;
      SelectionDigest = selectionDigest;
    }

    /// <summary>
    /// A fully checked channel maps to null, a partly checked one (IsChecked null) maps to its
    /// checked RTU ids, and unchecked channels are left out. For example, channel 5 fully checked
    /// and channel 7 with RTUs 2 and 3 checked give {5: null, 7: {2, 3}}.
    /// </summary>
    public Dictionary<int, HashSet<int>> GetSelection()
    {
      if (!_isDataLoaded)
        return _initialSelection;

      if (!_hasSelection)
        return null;

      Dictionary<int, HashSet<int>> selection = new Dictionary<int, HashSet<int>>();

      _channels.ForEach(channel =>
      {
        bool? iisChecked = channel.IsChecked;

        if (iisChecked.HasValue)
        {
          if (!iisChecked.Value)
            return;

          selection.Add(channel.Id, null);
          return;
        }

        HashSet<int> rtusIds = new HashSet<int>();

        if (channel.HasSubNodes)
        {
          foreach (CheckNode subNode in channel.SubNodes)
          {
            iisChecked = subNode.IsChecked;
            if (iisChecked == true)
              rtusIds.Add(subNode.Id);
          }
        }

        selection.Add(channel.Id, rtusIds);
      });

      return selection;
    }

    public void ShowSelectionDialog()
    {
      if (!_isDataLoaded || _channels == null || _channels.Count == 0)
        return;

      // The dialog is built once, filled with _channels, and reused on later calls.
      CheckNodeTreeViewModel selectionDialog = _selectionDialog;
      if (selectionDialog == null)
      {
        selectionDialog = Infr.MakeDocumentByIoC<CheckNodeTreeViewModel>(null, null);
        selectionDialog.Width = 600;
        selectionDialog.Height = 600;
        selectionDialog.AddTopNodes(_channels);
        _selectionDialog = selectionDialog;
      }

      Infr.WindowModalService.ShowModal(selectionDialog);

      // After the modal closes, HasSelection and the digest are rebuilt from the channel check
      // states.
      ProceedSelectionInTree();
    }

    /// <summary>
    /// A channel missing from the selection, or every channel when the selection is null, is
    /// unchecked. A channel mapped to null is checked whole. Otherwise each listed RTU id that
    /// matches a sub-node is checked, and ids without a match are skipped.
    /// </summary>
    private static void WriteSelectionToNodes(List<CheckNode> channels,
      Dictionary<int, HashSet<int>> selection)
    {
      foreach (CheckNode channel in channels)
      {
        if (selection == null || !selection.TryGetValue(channel.Id, out HashSet<int> rtusIds))
        {
          channel.IsChecked = false;
          continue;
        }

        if (rtusIds == null)
        {
          channel.IsChecked = true;
          continue;
        }

        foreach (int rtuId in rtusIds)
          if (channel.TryGetSubNode(rtuId, out CheckNode rtu))
            rtu.IsChecked = true;
      }
    }

    /// <summary>
    /// When CheckNode.IsAllTheSameOfCheck reports true, the result is no selection. Otherwise a
    /// fully checked channel adds its name, and a partly checked one adds the channel name, a
    /// backslash and the RTU name for each checked RTU. A partly checked channel counts as a
    /// selection even if it adds no name.
    /// </summary>
    private static void AnalyzeSelection(List<CheckNode> channels, out bool hasSelection, out string digest)
    {
      hasSelection = false;
      digest = null;

      if (channels == null)
        return;

      if (CheckNode.IsAllTheSameOfCheck(channels))
        return;

      List<string> names = new List<string>();
      foreach (CheckNode channel in channels)
      {
        var iisChecked = channel.IsChecked;

        if (iisChecked.HasValue)
        {
          if (iisChecked.Value)
          {
            hasSelection = true;
            names.Add(channel.Name);
          }

          continue;
        }

        hasSelection = true;

        if (channel.HasSubNodes)
        {
          foreach (CheckNode rtu in channel.SubNodes)
          {
            iisChecked = rtu.IsChecked;

            if (iisChecked == true)
              names.Add(channel.Name + "\\" + rtu.Name);
          }
        }
      }

      // Six names become the first four followed by "...", all joined with "; ".
      if (names.Count > 4)
      {
        names.RemoveRange(4, names.Count - 4);
        names.Add("...");
      }

      digest = string.Join("; ", names);
    }
  }
}
