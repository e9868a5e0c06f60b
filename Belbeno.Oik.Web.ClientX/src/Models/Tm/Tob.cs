using System.ComponentModel;

namespace Belbeno.Oik.Web.ClientX.Models.Tm;

/// <summary>
/// A topology object (TOB) of a scheme: scheme, type and object numbers, its name and, once the
/// model has answered, its topology state.
/// </summary>
public class Tob : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    public ushort Scheme { get; }
    public ushort Type { get; }
    public int Object { get; }
    public string Name { get; private set; }

    /// <summary>The object's id in the CIM model.</summary>
    public Guid CimGuid { get; set; }

    public TmTopologyState TopologyState { get; private set; }

    /// <summary>Whether the topology state has been received.</summary>
    public bool IsInit { get; private set; }

    public object Reference { get; set; }

    public string NameOrDefault => string.IsNullOrEmpty(Name) ? $"{Scheme}:{Type}:{Object}" : Name;

    public Tob(ushort scheme, ushort type, int obj, string name = null)
    {
        Scheme = scheme;
        Type = type;
        Object = obj;
        Name = name ?? string.Empty;
        CimGuid = GuidUtil.EncodeCimEquipment(scheme, obj);
    }

    /// <summary>
    /// Reads "scheme:type:object", the form NameOrDefault writes.
    /// </summary>
    public static bool TryParse(string s, out Tob tob)
    {
        tob = null;
        var parts = s?.Split(':');
        if (parts is not { Length: 3 } ||
            !ushort.TryParse(parts[0], out var scheme) ||
            !ushort.TryParse(parts[1], out var type) ||
            !int.TryParse(parts[2], out var obj))
            return false;

        tob = new Tob(scheme, type, obj);
        return true;
    }

    public void UpdateName(string name) => Name = name ?? string.Empty;

    public void UpdateTopologyStatus(CimTopologyStatus status)
    {
        TopologyState = status.HasFlag(CimTopologyStatus.IsGrounded) ? TmTopologyState.IsGrounded
            : status.HasFlag(CimTopologyStatus.IsVoltaged) ? TmTopologyState.IsVoltaged
            : TmTopologyState.IsNotVoltaged;
        IsInit = true;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TopologyState)));
    }

    public override string ToString() => NameOrDefault;
}
