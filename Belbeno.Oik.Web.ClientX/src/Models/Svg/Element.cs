using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Util;
using Jint;
using Jint.Parser;
using Serilog;
using Svg;

namespace Belbeno.Oik.Web.ClientX.Models.Svg;

/// <summary>
/// An SVG group marked as a scheme element (an attribute named "...oikelement"), whose value is
/// the element's script. The script runs once when the element is made (there it binds its
/// telemetry through initTmStatus / initTmAnalog and its variables through initVariable), then
/// its update() runs on every telemetry update, its tick() on every script tick, and any of its
/// functions on a click. It reads the scene's telemetry and variables through the scene's script
/// helpers and changes the drawing through setProperty (on the group or a part of it by id).
/// The tooltip is the group's SVG title; a group inside a link leads to a document on click.
/// </summary>
public class Element
{
    private const string ScriptAttributeSuffix = "oikelement";

    private readonly Scene _scene;
    private readonly global::Svg.Skia.SvgSceneNode _node;
    private readonly Engine _engine;
    private readonly bool _isUpdatable;
    private TmTag _mainTmTag;

    public SvgElement SvgElement => _node.Element;

    public string Id => _node.Element.ID;

    public bool IsTickEnabled { get; }

    /// <summary>The first status or analog the element's script bound.</summary>
    public TmTag MainTmTag => _mainTmTag;

    /// <summary>The link the group stands in (the document opened on click), if any.</summary>
    public string DocumentForClick => (_node.Element.Parent as SvgAnchor)?.Href;

    public bool HasDocumentForClick => !string.IsNullOrEmpty(DocumentForClick);

    public string CustomToolTip => _node.Element.Children.OfType<SvgTitle>().FirstOrDefault()?.Content;

    public bool HasCustomToolTip => !string.IsNullOrEmpty(CustomToolTip);

    private Element(Scene scene, global::Svg.Skia.SvgSceneNode node, string script)
    {
        _scene = scene;
        _node = node;
        _engine = new Engine();
        Register();

        try
        {
            _engine.Execute(script, new ParserOptions { Tolerant = true });
            _isUpdatable = _engine.Global.HasProperty("update");
            IsTickEnabled = _engine.Global.HasProperty("tick");
        }
        catch (Exception ex)
        {
            Log.Error(ex, "SVG element {Id} script error", Id);
        }
    }

    /// <summary>
    /// The element of a marked group, or null for a node that is not one.
    /// </summary>
    public static Element Create(Scene scene, global::Svg.Skia.SvgSceneNode node)
    {
        if (node.Element is not SvgGroup group)
            return null;

        var key = group.CustomAttributes.Keys.FirstOrDefault(k => k.EndsWith(ScriptAttributeSuffix));
        return key == null ? null : new Element(scene, node, group.CustomAttributes[key] ?? string.Empty);
    }

    public bool BoundContains(float x, float y)
    {
        var bounds = _node.TransformedBounds;
        return x >= bounds.Left && x <= bounds.Right && y >= bounds.Top && y <= bounds.Bottom;
    }

    public bool IsVisible() => _node.Element.IsVisibleRecursive();

    public void Update()
    {
        if (_isUpdatable) Invoke("update");
    }

    public void InvokeTick()
    {
        if (IsTickEnabled) Invoke("tick");
    }

    public void InvokeFunction(string functionInfo)
    {
        var (name, args) = functionInfo.SplitFunctionArguments();
        if (_engine.Global.HasProperty(name))
            Invoke(name, args.ToArray());
    }

    private void Invoke(string name, params object[] args)
    {
        try
        {
            _engine.Invoke(name, args);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "SVG element {Id} function {Name} error", Id, name);
        }
    }

    private int InitTmStatus(int ch, int rtu, int point)
    {
        var tma = _scene.InitTmStatus(ch, rtu, point, this);
        _mainTmTag ??= _scene.GetTmStatus(tma);
        return tma;
    }

    private int InitTmAnalog(int ch, int rtu, int point)
    {
        var tma = _scene.InitTmAnalog(ch, rtu, point, this);
        _mainTmTag ??= _scene.GetTmAnalog(tma);
        return tma;
    }

    /// <summary>
    /// Sets a property of the group (empty id) or of the part of it with the id.
    /// </summary>
    private void SetProperty(string id, string property, string value)
    {
        var target = string.IsNullOrEmpty(id)
            ? _node.Element
            : _node.Element.Descendants().OfType<SvgElement>().FirstOrDefault(e => e.ID == id);
        target?.SetProperty(property, value);
    }

    private void Register()
    {
        void Set(string name, Delegate fn) => _engine.SetValue(name.ToLowerFirstChar(), fn);

        Set(nameof(_scene.InitVariable), new Func<string, string, int>(_scene.InitVariable));
        Set(nameof(InitTmStatus), new Func<int, int, int, int>(InitTmStatus));
        Set(nameof(InitTmAnalog), new Func<int, int, int, int>(InitTmAnalog));
        Set(nameof(SetProperty), new Action<string, string, string>(SetProperty));
        Set(nameof(_scene.GetTmStatusStatus), new Func<int, int>(_scene.GetTmStatusStatus));
        Set(nameof(_scene.GetTmStatusCaption), new Func<int, string>(_scene.GetTmStatusCaption));
        Set(nameof(_scene.IsTmStatusOn), new Func<int, bool>(_scene.IsTmStatusOn));
        Set(nameof(_scene.IsTmStatusUnreliable), new Func<int, bool>(_scene.IsTmStatusUnreliable));
        Set(nameof(_scene.IsTmStatusMalfunction), new Func<int, bool>(_scene.IsTmStatusMalfunction));
        Set(nameof(_scene.IsTmStatusIntermediate), new Func<int, bool>(_scene.IsTmStatusIntermediate));
        Set(nameof(_scene.IsTmStatusManuallySet), new Func<int, bool>(_scene.IsTmStatusManuallySet));
        Set(nameof(_scene.IsTmStatusManuallyBlocked), new Func<int, bool>(_scene.IsTmStatusManuallyBlocked));
        Set(nameof(_scene.IsTmStatusAbnormal), new Func<int, bool>(_scene.IsTmStatusAbnormal));
        Set(nameof(_scene.IsTmStatusUnacked), new Func<int, bool>(_scene.IsTmStatusUnacked));
        Set(nameof(_scene.IsTmStatusCustomFlagRaised), new Func<int, int, bool>(_scene.IsTmStatusCustomFlagRaised));
        Set(nameof(_scene.IsTmStatusUnderMaintenance), new Func<int, bool>(_scene.IsTmStatusUnderMaintenance));
        Set(nameof(_scene.IsTmStatusUnderCheckup), new Func<int, bool>(_scene.IsTmStatusUnderCheckup));
        Set(nameof(_scene.GetTmStatusCustomFlagCaption), new Func<int, int, string>(_scene.GetTmStatusCustomFlagCaption));
        Set(nameof(_scene.IsTmAnalogUnreliable), new Func<int, bool>(_scene.IsTmAnalogUnreliable));
        Set(nameof(_scene.IsTmAnalogManuallySet), new Func<int, bool>(_scene.IsTmAnalogManuallySet));
        Set(nameof(_scene.IsTmAnalogManuallyBlocked), new Func<int, bool>(_scene.IsTmAnalogManuallyBlocked));
        Set(nameof(_scene.IsTmAnalogAbnormal), new Func<int, bool>(_scene.IsTmAnalogAbnormal));
        Set(nameof(_scene.IsTmAnalogUnacked), new Func<int, bool>(_scene.IsTmAnalogUnacked));
        Set(nameof(_scene.IsTmAnalogAlarmAlert), new Func<int, bool>(_scene.IsTmAnalogAlarmAlert));
        Set(nameof(_scene.IsTmAnalogAlarmWarning), new Func<int, bool>(_scene.IsTmAnalogAlarmWarning));
        Set(nameof(_scene.IsTmAnalogAlarmFlagRaised), new Func<int, int, bool>(_scene.IsTmAnalogAlarmFlagRaised));
        Set(nameof(_scene.GetTmAnalogValue), new Func<int, float>(_scene.GetTmAnalogValue));
        Set(nameof(_scene.GetTmAnalogValueString), new Func<int, string>(_scene.GetTmAnalogValueString));
        Set(nameof(_scene.GetTmAnalogUnit), new Func<int, string>(_scene.GetTmAnalogUnit));
        Set(nameof(_scene.GetTmAnalogValueWithUnitString), new Func<int, string>(_scene.GetTmAnalogValueWithUnitString));
        Set(nameof(_scene.IsVariableUnreliable), new Func<int, bool>(_scene.IsVariableUnreliable));
        Set(nameof(_scene.IsVariableManuallySet), new Func<int, bool>(_scene.IsVariableManuallySet));
        Set(nameof(_scene.IsVariableOn), new Func<int, bool>(_scene.IsVariableOn));
        Set(nameof(_scene.SetVariable), new Action<int, bool>(_scene.SetVariable));
        Set(nameof(_scene.SetVariableUnreliable), new Action<int, bool>(_scene.SetVariableUnreliable));
        Set(nameof(_scene.SetVariableManuallySet), new Action<int, bool>(_scene.SetVariableManuallySet));
        Set(nameof(_scene.OverrideUpdateInterval), new Action<int>(_scene.OverrideUpdateInterval));
        Set(nameof(_scene.OverrideTickInterval), new Action<int>(_scene.OverrideTickInterval));
    }
}
