/*
 * Models a scheme's technical object, addressed by three unsigned numbers, with a name and an init
 * state that notify on change and a free property map. Alongside it are the roles and the binding
 * class that ties a TM point to such an object. TryParse accepts the colon form that ToString
 * writes.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Belbeno.Oik.Tm.Interfaces
{
  /// <summary>
  /// A technical object of a scheme, addressed by scheme, element type and element id
  /// ("scheme:type:object").
  /// </summary>
  public class TmTechObject : INotifyPropertyChanged
  {
    private bool _isInit;
    private string _name;

    public event PropertyChangedEventHandler PropertyChanged;

    public TmTechObject(uint scheme, uint type, uint obj)
    {
      Scheme = scheme;
      Type = type;
      Object = obj;
    }

    /// <summary>
    /// The signed type is cast to uint without a check, so -1 becomes 4294967295.
    /// </summary>
    public TmTechObject(uint scheme, int type, uint obj) : this(scheme, (uint)type, obj)
    {
    }

    public uint Scheme { get; }
    public uint Type { get; }
    public uint Object { get; }

    public object Reference { get; set; }

    /// <summary>Properties of the object as the server keeps them.</summary>
    public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();

    public string Name
    {
      get => _name;
      set => Set(ref _name, value);
    }

    public bool IsInit
    {
      get => _isInit;
      set => Set(ref _isInit, value);
    }

    /// <summary>
    /// The signed arguments get the same unchecked cast as the constructor, so a negative type
    /// given to both still matches.
    /// </summary>
    public bool IsAddrEqual(int scheme, int type, int obj) =>
      Scheme == (uint)scheme && Type == (uint)type && Object == (uint)obj;

    public static bool TryParse(string text, out TmTechObject techObject)
    {
      techObject = null;
      // Both ':' and '.' split the text, so "1.2.3" and "1:2.3" parse as well. A null text gives
      // null parts and fails the pattern test.
      var parts = text?.Split(':', '.');
      // Fails on anything other than three unsigned integers, for example "1:2" or "1:-2:3", and
      // leaves techObject null.
      if (parts is not { Length: 3 } ||
          !uint.TryParse(parts[0], out var scheme) ||
          !uint.TryParse(parts[1], out var type) ||
          !uint.TryParse(parts[2], out var obj))
      {
        return false;
      }
      techObject = new TmTechObject(scheme, type, obj);
      return true;
    }

    public override string ToString() => $"{Scheme}:{Type}:{Object}";

    private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
    {
      // Unlike TmTag.Set, this returns nothing; an equal value raises no event.
      if (EqualityComparer<T>.Default.Equals(field, value)) return;
      field = value;
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
  }

  public enum TmTechObjectBindingMode
  {
    TechnicalParam = 0,
    OperatorRealization = 1,
    RelayProtectionRealization = 2,
    Damage = 3,
    Regime = 4,
  }

  /// <summary>A TM point bound to a technical object in one role.</summary>
  public class TmTechObjectBinding
  {
    public TmTechObjectBindingMode Mode { get; set; }
    public TmTag TmTag { get; set; }
    public TmTechObject TmTechObject { get; set; }

    public TmTechObjectBinding(TmTechObjectBindingMode mode, TmTag tmTag, TmTechObject tmTechObject = null)
    {
      // Only the object is optional, so a binding can carry just a role and a point.
      TmTechObject = tmTechObject;
      Mode = mode;
      TmTag = tmTag;
    }
  }
}
