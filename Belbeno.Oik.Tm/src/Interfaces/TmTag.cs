/*
 * Holds a TM point's address, name, flags, change time and class data, and reports changes through
 * INotifyPropertyChanged. Most settable properties write through Set, which stores the value and
 * raises PropertyChanged only when it differs under the default equality comparer. A real change
 * of Flags also raises notices for every flag-derived property that DerivedFromFlags lists, so
 * bound views refresh both the booleans and the letters. Create picks the subclass that matches
 * the address type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Belbeno.Oik.Tm.Interfaces
{
  /// <summary>
  /// A TM point (status, analog or accum) with its address, name, flags and class data.
  /// Raises PropertyChanged for every property a view binds to.
  /// </summary>
  public abstract class TmTag : INotifyPropertyChanged
  {
    private string _name;
    private TmFlags _flags;
    private DateTime? _changeTime;
    private bool _isInit;
    private byte? _classId;
    private bool _hasTmProvider;

    public event PropertyChangedEventHandler PropertyChanged;

    protected TmTag(TmAddr tmAddr)
    {
      // A null address is rejected here because Type, NameOrDefault and ToString dereference
      // TmAddr without checking it.
      TmAddr = tmAddr ?? throw new ArgumentNullException(nameof(tmAddr));
    }

    public TmAddr TmAddr { get; }

    public TmType Type => TmAddr.Type;

    /// <summary>Anything a caller attaches to the tag (a scheme element, a list of them...).</summary>
    public object Reference { get; set; }

    public string Name
    {
      get => _name;
      set => Set(ref _name, value);
    }

    /// <summary>
    /// Falls back to the address text when Name is null or empty, so a point without a name still
    /// shows something.
    /// </summary>
    public string NameOrDefault => string.IsNullOrEmpty(Name) ? TmAddr.ToString() : Name;

    public TmFlags Flags
    {
      get => _flags;
      set
      {
        // OnFlagsChanged runs only when Set reports a real change, so assigning the same flags
        // again raises nothing.
        if (Set(ref _flags, value))
        {
          OnFlagsChanged();
        }
      }
    }

    public DateTime? ChangeTime
    {
      get => _changeTime;
      set => Set(ref _changeTime, value);
    }

    /// <summary>True once a value has been read from the server.</summary>
    public bool IsInit
    {
      get => _isInit;
      set => Set(ref _isInit, value);
    }

    public byte? ClassId
    {
      get => _classId;
      set => Set(ref _classId, value);
    }

    public bool IsClassDataLoaded { get; set; }

    /// <summary>The point has a source (provider) that feeds it on the TM server.</summary>
    public bool HasTmProvider
    {
      get => _hasTmProvider;
      set => Set(ref _hasTmProvider, value);
    }

    public bool IsStatus => Type == TmType.Status;
    public bool IsAnalog => Type == TmType.Analog;
    public bool IsAccum => Type == TmType.Accum;

    /// <summary>The value as a view shows it.</summary>
    public abstract string ValueToDisplay { get; }

    /// <summary>The raised flags as short letters, e.g. "Н Р" (unreliable, manually set).</summary>
    public string FlagsToDisplay
    {
      get
      {
        // Letters are added in this fixed order. Unreliable plus ManuallySet gives "Н Р", and no
        // raised flags gives an empty string.
        var letters = new List<string>();
        if (IsUnreliable) letters.Add("Н");
        if (IsInvalid) letters.Add("НД");
        if (IsAbnormal) letters.Add("А");
        if (IsManuallyBlocked) letters.Add("Б");
        if (IsManuallySet) letters.Add("Р");
        if (IsReserved) letters.Add("Рз");
        if (IsUnacked) letters.Add("К");
        return string.Join(" ", letters);
      }
    }

    /// <summary>
    /// True when any bit of the mask is set, so a combined mask passes if even one of its flags is
    /// raised.
    /// </summary>
    public bool HasFlag(TmFlags flag) => (Flags & flag) != 0;

    public bool IsUnreliable => HasFlag(TmFlags.Unreliable);
    public bool IsInvalid => HasFlag(TmFlags.Invalid);
    public bool IsAbnormal => HasFlag(TmFlags.Abnormal);
    public bool IsManuallyBlocked => HasFlag(TmFlags.ManuallyBlocked);
    public bool IsManuallySet => HasFlag(TmFlags.ManuallySet);
    public bool IsUnacked => HasFlag(TmFlags.Unacked);
    public bool IsReserved => HasFlag(TmFlags.ResChannel);
    public bool IsRequested => HasFlag(TmFlags.Requested);

    public static TmTag Create(TmAddr tma)
    {
      // A null tma gives a null type and falls to the discard arm, so it returns null instead of
      // throwing. An unlisted type also returns null.
      return tma?.Type switch
      {
        TmType.Status => new TmStatus(tma),
        TmType.Analog => new TmAnalog(tma),
        TmType.Accum => new TmAccum(tma),
        _ => null,
      };
    }

    public static TmTag Create(TmType type, int ch, int rtu, int point) => Create(new TmAddr(type, ch, rtu, point));

    public override string ToString() => $"{TmAddr} {Name}";

    /// <summary>
    /// Names every property computed from Flags. A subclass that adds such properties can override
    /// this so that OnFlagsChanged announces them too.
    /// </summary>
    protected virtual IEnumerable<string> DerivedFromFlags()
    {
      yield return nameof(IsUnreliable);
      yield return nameof(IsInvalid);
      yield return nameof(IsAbnormal);
      yield return nameof(IsManuallyBlocked);
      yield return nameof(IsManuallySet);
      yield return nameof(IsUnacked);
      yield return nameof(IsReserved);
      yield return nameof(IsRequested);
      yield return nameof(FlagsToDisplay);
    }

    protected virtual void OnFlagsChanged()
    {
      foreach (var name in DerivedFromFlags())
      {
        OnPropertyChanged(name);
      }
    }

    /// <summary>
    /// CallerMemberName supplies the calling property's name when none is passed.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    protected bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
    {
      // Returns false without notifying when the value is unchanged. Callers such as Flags use the
      // result to run follow-up work only on a real change.
      if (EqualityComparer<T>.Default.Equals(field, value))
      {
        return false;
      }
      field = value;
      OnPropertyChanged(propertyName);
      return true;
    }
  }
}
