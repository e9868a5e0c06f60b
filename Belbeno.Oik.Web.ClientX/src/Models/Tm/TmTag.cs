using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.ClientX.Models.Tm;

/// <summary>
/// A TM point as the client shows it: address, name, flags and change time, filled from the API's
/// answers; a change raises PropertyChanged so scenes and tables redraw.
/// </summary>
public abstract class TmTag : NotifyPropertyChanged
{
    private string _name = string.Empty;
    private TmFlags _flags;
    private DateTime? _changeTime;

    public TmAddr TmAddr { get; }

    public int Tma => TmAddr.ToTma();

    public string Name
    {
        get => _name;
        set => SetPropertyValue(ref _name, value ?? string.Empty);
    }

    public TmFlags Flags
    {
        get => _flags;
        set => SetPropertyValueAndRefresh(ref _flags, value);
    }

    public DateTime? ChangeTime
    {
        get => _changeTime;
        set => SetPropertyValue(ref _changeTime, value);
    }

    /// <summary>Whether a value has been received.</summary>
    public bool IsInit { get; protected set; }

    /// <summary>What a scene hangs on the tag (its elements).</summary>
    public object Reference { get; set; }

    /// <summary>Set for a tag whose events are blocked: when the block ends.</summary>
    public DateTime? EventsBlockedUntil { get; private set; }

    public string ValueToDisplay { get; protected set; } = string.Empty;

    /// <summary>The value comes from another TM provider (a mark on the scheme).</summary>
    public bool HasTmProvider { get; set; }
    public bool IsUnreliable => HasFlag(TmFlags.Unreliable);
    public bool IsInvalid => HasFlag(TmFlags.Invalid);
    public bool IsAbnormal => HasFlag(TmFlags.Abnormal);
    public bool IsManuallyBlocked => HasFlag(TmFlags.ManuallyBlocked);
    public bool IsManuallySet => HasFlag(TmFlags.ManuallySet);
    public bool IsRequested => HasFlag(TmFlags.Requested);
    public bool IsResChannel => HasFlag(TmFlags.ResChannel);
    public bool IsUnacked => HasFlag(TmFlags.Unacked);

    protected TmTag(TmAddr tmAddr)
    {
        TmAddr = tmAddr;
    }

    public bool HasFlag(TmFlags flag) => (Flags & flag) != 0;

    /// <summary>A status, an analog or an accum by the address's kind; null for other kinds.</summary>
    public static TmTag Create(TmAddr tmAddr)
    {
        return tmAddr?.Type switch
        {
            TmType.Status => new TmStatus(tmAddr),
            TmType.Analog => new TmAnalog(tmAddr),
            TmType.Accum => new TmAccum(tmAddr),
            _ => null,
        };
    }

    public void SetBlockedEventsData(string name, DateTime endTime)
    {
        Name = name;
        EventsBlockedUntil = endTime;
    }

    protected static TmAddr ParseAddr(string s, TmType type) =>
        TmAddr.TryParse(s, out var tmAddr, type) ? tmAddr : new TmAddr(type, 0, 0, 0);

    public override string ToString() => $"{TmAddr} {Name}";
}
