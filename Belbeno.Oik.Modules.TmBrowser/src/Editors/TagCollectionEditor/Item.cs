/*
 * Wraps one TmTag as a bindable row for the tag collection editor. It exposes the tag's address,
 * typed views through TmStatus, TmAnalog and TmAccum casts, and whether the row sits in the
 * editor's result collection. Its add and remove commands are taken from the owning
 * TagCollectionEditorVm, so every row fires the same handlers, and those handlers flip
 * InResultCollection. A static counter numbers instances for ToString.
 */
using AppBaseNs.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using System.Windows.Input;
using Tin.Core;

namespace Belbeno.Oik.Modules.TmBrowser.Editors.TagCollectionEditor;

public class Item : ModelBase
{
  /// <summary>
  /// Static and never reset: the first Item in the process gets 1, the next 2, and so on across
  /// every editor instance.
  /// </summary>
  private static int _nppNext = 1;
  private readonly int _npp;

  private TmTag _tmTag;
  private bool _inResultCollection;

  public ICommand AddToResultCommand { get; }
  public ICommand RemoveFromResultCommand { get; }

  public TmTag TmTag
  {
    get => _tmTag;
    // TmAddr, the typed casts and TypeChRtuPoint are all computed from _tmTag, so each is notified
    // after the reference changes.
    private set
    {
      if (Equals(_tmTag, value))
        return;

      SetPropertyReference(ref _tmTag, value, (oldValue, newValue) =>
      {
        switch (newValue)
        {
          case TmStatus _: NotifyOfPropertyChange(nameof(TmStatus)); break;
          case TmAnalog _: NotifyOfPropertyChange(nameof(TmAnalog)); break;
          case TmAccum _: NotifyOfPropertyChange(nameof(TmAccum)); break;
        }
      });

      OnPropertyChanged(nameof(TmAddr));
      OnPropertyChanged(nameof(TmStatus));
      OnPropertyChanged(nameof(TmAnalog));
      OnPropertyChanged(nameof(TmAccum));
      OnPropertyChanged(nameof(TypeChRtuPoint));
      OnPropertyChanged(nameof(TmTag));
    }
  }

  public TmAddr TmAddr => _tmTag.TmAddr;

  /// <summary>
  /// Each returns null unless _tmTag is of that exact type family, through the as cast.
  /// </summary>
  public TmStatus TmStatus => _tmTag as TmStatus;
  public TmAnalog TmAnalog => _tmTag as TmAnalog;
  public TmAccum TmAccum => _tmTag as TmAccum;
  /// <summary>
  /// Built anew on every read from the tag's Type and its address's Ch, Rtu and Point.
  /// </summary>
  public TypeChRtuPoint TypeChRtuPoint => new(_tmTag.Type, _tmTag.TmAddr.Ch, _tmTag.TmAddr.Rtu, _tmTag.TmAddr.Point);

  public bool InResultCollection
  {
    get => _inResultCollection;
    set
    {
      if (_inResultCollection == value) 
        return;

      SetPropertyValue(ref _inResultCollection, value, nameof(InResultCollection));
      OnPropertyChanged(nameof(InResultCollection));
    }
  }

  /// <summary>
  /// Backing fields are set directly, so construction raises no change notifications. The owner
  /// must already have created both commands.
  /// </summary>
  public Item(TagCollectionEditorVm owner, TmTag tmTag, bool inResultCollection)
  {
    _npp = _nppNext++;

    _tmTag = tmTag;
    _inResultCollection = inResultCollection;

    AddToResultCommand = owner.ItemAddToResultCommand;
    RemoveFromResultCommand = owner.ItemRemoveFromResultCommand;
  }

  public override string ToString()
  {
    return $"{_npp} {_tmTag.TmAddr}";
  }

  /// <summary>
  /// Compares Type, Ch and Rtu but not Point, so every point under one key conforms. The editor
  /// uses this to find result rows belonging to a source-list cache key.
  /// </summary>
  public bool IsConform(ChRtuType key)
  {
    if (_tmTag.TmAddr.Type != key.Type)
      return false;
    if (_tmTag.TmAddr.Ch != key.Ch)
      return false;
    if (_tmTag.TmAddr.Rtu != key.Rtu)
      return false;

    return true;
  }
}
