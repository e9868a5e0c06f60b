/*
 * Keeps a channel/RTU selection as a plain dictionary and shows it through HasSelection and
 * SelectionDigest, without loading any tree. Each dialog run builds a new ChannelRtuTreeViewModel
 * and seeds it with the stored selection. After the modal closes, it takes back both the selection
 * and the digest the dialog reports. It implements IViewAware itself and holds its view only
 * weakly.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using AppBaseNs.Interfaces;
using Tin.Core;
using Tin.Core.Commands;
using Caliburn.Micro;
using AppBaseNs.TmServices;
using Belbeno.Oik.Modules.Events.Dialogs;

namespace Belbeno.Oik.Modules.Events.Misc
{
  [ViewType(typeof(ChannelRtuSelectionView))]
  public class ChannelRtuSelectionVmLight : ModelBase, IViewAware
  {
    private Dictionary<int, HashSet<int>> _selection;

    private bool _hasSelection;
    private string _selectionDigest;

    /// <summary>
    /// Held weakly so this model does not keep a closed view alive; GetView returns null once the
    /// view is collected.
    /// </summary>
    private WeakReference _viewReference;

    public IInfrastructure Infr { get; }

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

    /// <summary>
    /// Starts with an empty handler, so it can be raised without a null check.
    /// </summary>
    public event EventHandler<ViewAttachedEventArgs> ViewAttached = (s, e) => { };

    public ChannelRtuSelectionVmLight(IInfrastructure infr)
    {
      Infr = infr;

      ShowSelectionDialogCommand = new RelayCommand(p => { ShowSelectionDialog(); });
    }

    public void StartInitialization()
    {
    }

    void IViewAware.AttachView(object view, object context)
    {
      _viewReference = new WeakReference(view);
      object theView = Caliburn.Micro.PlatformProvider.Current.GetFirstNonGeneratedView(view);
      ViewAttached(this, new ViewAttachedEventArgs() { View = theView, Context = context });
    }

    public object GetView(object context = null)
    {
      return _viewReference?.Target;
    }

    public void SetSelection(Dictionary<int, HashSet<int>> selection)
    {
      if (selection != null && selection.Count > 0)
      {
        // Until a dialog run supplies names, the digest only reports how many channel entries the
        // dictionary has.
        SetSelectionCore(selection, $"Количество условий = {selection.Count}");
      }
      else
      {
        SetSelectionCore(null, null);
      }
    }

    private void SetSelectionCore(Dictionary<int, HashSet<int>> selection, string digest)
    {
      _selection = selection;

      // An empty dictionary coming back from the dialog is stored but still reads as no selection.
      HasSelection = selection != null && selection.Count > 0;
      SelectionDigest = digest;
    }

    public Dictionary<int, HashSet<int>> GetSelection()
    {
      return _selection;
    }

    public void ShowSelectionDialog()
    {
      ChannelRtuTreeViewModel dialog = Infr.MakeDocumentByIoC<ChannelRtuTreeViewModel>(null, null);
      dialog.Width = 600;
      dialog.Height = 600;
      dialog.SetSelection(_selection);
      Infr.WindowModalService.ShowModal(dialog);

      Dictionary<int, HashSet<int>> selection = dialog.GetSelection(out string digest);
      SetSelectionCore(selection, digest);
    }
  }
}
