/*
 * Holds plain data in nine lists: one of BindingsClipboardTm items, seven of
 * BindingsClipboardNameValue items and one of BindingsClipboardParent items. The four classes
 * carry only auto-properties and no logic.
 */
namespace Belbeno.Oik.Modules.Scheme.Documents.SchemeBindingsEditor;

using AppBaseNs.DataServices;
using Belbeno.Oik.Tm.Interfaces;

public class BindingsClipboard
{
    /// <summary>
    /// Every list starts empty, so a new instance can be enumerated without null checks, but the
    /// public setters can still replace any list.
    /// </summary>
    public List<BindingsClipboardTm> Tm { get; set; } = [];
    public List<BindingsClipboardNameValue> TmLists { get; set; } = [];
    public List<BindingsClipboardNameValue> Tech { get; set; } = [];
    public List<BindingsClipboardNameValue> Docs { get; set; } = [];
    public List<BindingsClipboardParent> Parents { get; set; } = [];

    public List<BindingsClipboardNameValue> Processes { get; set; } = [];
    public List<BindingsClipboardNameValue> Scripts { get; set; } = [];
    public List<BindingsClipboardNameValue> MapPlacemarks { get; set; } = [];
    public List<BindingsClipboardNameValue> Videos { get; set; } = [];
}

public class BindingsClipboardTm
{
    public TobBindingType T { get; set; }
    public string A { get; set; }
}

public class BindingsClipboardNameValue
{
    public TobBindingType T { get; set; }
    public string N { get; set; }
    public string V { get; set; }
}

public class BindingsClipboardParent
{
    public uint Ps { get; set; }
    public ushort Pt { get; set; }
    public uint Po { get; set; }
}
