/*
 * Holds one shared set of SVG icon objects as static properties, each built from its own property
 * name. SelectIcon uses reflection to find a hover or click variant of an icon. It appends
 * "Hovered" or "Clicked" to the icon's Name and reads the public static property with exactly that
 * name, falling back to the icon passed in. Variant lookup therefore rests on naming alone: a
 * hover icon is found only if a property is named base name plus "Hovered". Most properties have
 * public setters, so replacing one changes it for every later reader, SelectIcon included.
 */
using System.Reflection;

using Belbeno.Oik.Webadmin.Interfaces;

namespace Belbeno.Oik.Webadmin.Models;

public static class BelbenoSvgIcons
{
    /// <summary>
    /// The icons from here through SingleBracketRight are get-only. From Logout on, the properties
    /// have public setters.
    /// </summary>
    public static IBelbenoSvgIcon ServerRoot { get; } = new BelbenoSvgIcon(nameof(ServerRoot));
    
    /// <summary>
    /// Load and LoadHovered form a pair: SelectIcon(Load, IconType.Hovered) looks up "Load" +
    /// "Hovered" and returns LoadHovered, as long as Load's Name is "Load".
    /// </summary>
    public static IBelbenoSvgIcon Load { get; } = new BelbenoSvgIcon(nameof(Load));
    public static IBelbenoSvgIcon LoadHovered { get; } = new BelbenoSvgIcon(nameof(LoadHovered));

    public static IBelbenoSvgIcon RoundedPlay { get; } = new BelbenoSvgIcon(nameof(RoundedPlay));
    public static IBelbenoSvgIcon Play { get; } = new BelbenoSvgIcon(nameof(Play));
    public static IBelbenoSvgIcon Pause { get; } = new BelbenoSvgIcon(nameof(Pause));
    
    /// <summary>
    /// The literal equals the property name, but unlike nameof it does not follow a rename of the
    /// property, which would break the name match used by SelectIcon.
    /// </summary>
    public static IBelbenoSvgIcon Funnel { get; } = new BelbenoSvgIcon("Funnel");
    
    public static IBelbenoSvgIcon Calendar { get; } = new BelbenoSvgIcon(nameof(Calendar));
    public static IBelbenoSvgIcon CalendarHovered { get; } = new BelbenoSvgIcon(nameof(CalendarHovered));

    public static IBelbenoSvgIcon ArrowLeft { get; } = new BelbenoSvgIcon(nameof(ArrowLeft));
    public static IBelbenoSvgIcon LongArrowLeft { get; } = new BelbenoSvgIcon(nameof(LongArrowLeft));
    public static IBelbenoSvgIcon ArrowRight { get; } = new BelbenoSvgIcon(nameof(ArrowRight));
    public static IBelbenoSvgIcon LongArrowRight { get; } = new BelbenoSvgIcon(nameof(LongArrowRight));
    public static IBelbenoSvgIcon ArrowDown { get; } = new BelbenoSvgIcon(nameof(ArrowDown));

    public static IBelbenoSvgIcon SingleBracketLeft { get; } = new BelbenoSvgIcon(nameof(SingleBracketLeft));
    public static IBelbenoSvgIcon SingleBracketRight { get; } = new BelbenoSvgIcon(nameof(SingleBracketRight));

    public static IBelbenoSvgIcon Logout { get; set; } = new BelbenoSvgIcon(nameof(Logout));
    public static IBelbenoSvgIcon LogoutHovered { get; set; } = new BelbenoSvgIcon(nameof(LogoutHovered));
    
    /// <summary>
    /// Trash has both a Hovered and a Clicked variant. TrashClicked is the only Clicked icon here,
    /// so a Clicked request for any other icon falls back to that icon itself.
    /// </summary>
    public static IBelbenoSvgIcon Trash { get; set; } = new BelbenoSvgIcon(nameof(Trash));
    public static IBelbenoSvgIcon TrashHovered { get; set; } = new BelbenoSvgIcon(nameof(TrashHovered));
    public static IBelbenoSvgIcon TrashClicked { get; set; } = new BelbenoSvgIcon(nameof(TrashClicked));

    public static IBelbenoSvgIcon Logs { get; set; } = new BelbenoSvgIcon(nameof(Logs));
    public static IBelbenoSvgIcon Backups { get; set; } = new BelbenoSvgIcon(nameof(Backups));
    
    public static IBelbenoSvgIcon Home { get; set; } = new BelbenoSvgIcon(nameof(Home));
    public static IBelbenoSvgIcon Monitor { get; set; } = new BelbenoSvgIcon(nameof(Monitor));
    public static IBelbenoSvgIcon Settings { get; set; } = new BelbenoSvgIcon(nameof(Settings));
    public static IBelbenoSvgIcon UserPolicies { get; set; } = new BelbenoSvgIcon(nameof(UserPolicies));
    
    public static IBelbenoSvgIcon Dots { get; set; } = new BelbenoSvgIcon(nameof(Dots));
    public static IBelbenoSvgIcon VerticalDots { get; set; } = new BelbenoSvgIcon(nameof(VerticalDots));


    public static IBelbenoSvgIcon Save { get; set; } = new BelbenoSvgIcon(nameof(Save));
    public static IBelbenoSvgIcon SaveHovered { get; set; } = new BelbenoSvgIcon(nameof(SaveHovered));

    public static IBelbenoSvgIcon Key { get; set; } = new BelbenoSvgIcon(nameof(Key));
    public static IBelbenoSvgIcon ComboInput { get; set; } = new BelbenoSvgIcon(nameof(ComboInput));
    public static IBelbenoSvgIcon Search { get; set; } = new BelbenoSvgIcon(nameof(Search));
    public static IBelbenoSvgIcon Ok { get; set; } = new BelbenoSvgIcon(nameof(Ok));
    public static IBelbenoSvgIcon Cancel { get; set; } = new BelbenoSvgIcon(nameof(Cancel));
    public static IBelbenoSvgIcon X { get; set; } = new BelbenoSvgIcon(nameof(X));
    public static IBelbenoSvgIcon ThinX { get; set; } = new BelbenoSvgIcon(nameof(ThinX));

    public static IBelbenoSvgIcon Expand { get; set; } = new BelbenoSvgIcon(nameof(Expand));
    
    public static IBelbenoSvgIcon Clear { get; set; } = new BelbenoSvgIcon(nameof(Clear));
    public static IBelbenoSvgIcon Parameters { get; set; } = new BelbenoSvgIcon(nameof(Parameters));
    
    public static IBelbenoSvgIcon Debug { get; set; } = new BelbenoSvgIcon(nameof(Debug));
    
    public static IBelbenoSvgIcon Plus { get; set; } = new BelbenoSvgIcon(nameof(Plus));
    public static IBelbenoSvgIcon Ack { get; set; } = new BelbenoSvgIcon(nameof(Ack));

    public static IBelbenoSvgIcon Telecontrol { get; set; } = new BelbenoSvgIcon(nameof(Telecontrol));
    public static IBelbenoSvgIcon SwitchOne { get; set; } = new BelbenoSvgIcon(nameof(SwitchOne));
    public static IBelbenoSvgIcon SwitchTwo { get; set; } = new BelbenoSvgIcon(nameof(SwitchTwo));

    public static IBelbenoSvgIcon Retrospective { get; set; } = new BelbenoSvgIcon(nameof(Retrospective));
    public static IBelbenoSvgIcon ServiceHat { get; set; } = new BelbenoSvgIcon(nameof(ServiceHat));
    
    public static IBelbenoSvgIcon Numpad { get; set; } = new BelbenoSvgIcon(nameof(Numpad));

    public static IBelbenoSvgIcon TraceIn { get; set; } = new BelbenoSvgIcon(nameof(TraceIn));
    public static IBelbenoSvgIcon TraceOut { get; set; } = new BelbenoSvgIcon(nameof(TraceOut));
    public static IBelbenoSvgIcon TraceBase { get; set; } = new BelbenoSvgIcon(nameof(TraceBase));
    public static IBelbenoSvgIcon TraceEndpoints { get; set; } = new BelbenoSvgIcon(nameof(TraceEndpoints));

    public static IBelbenoSvgIcon Decode { get; set; } = new BelbenoSvgIcon(nameof(Decode));

    public static IBelbenoSvgIcon User { get; set; } = new BelbenoSvgIcon(nameof(User));

    public static IBelbenoSvgIcon EyeOpen { get; set; } = new BelbenoSvgIcon(nameof(EyeOpen));
    public static IBelbenoSvgIcon EyeClosed { get; set; } = new BelbenoSvgIcon(nameof(EyeClosed));
    public static IBelbenoSvgIcon Eye { get; set; } = new BelbenoSvgIcon(nameof(Eye));

    public static IBelbenoSvgIcon SubMenu { get; set; } = new BelbenoSvgIcon(nameof(SubMenu));

    public static IBelbenoSvgIcon Folder { get; set; } = new BelbenoSvgIcon(nameof(Folder));
    public static IBelbenoSvgIcon File { get; set; } = new BelbenoSvgIcon(nameof(File));
    
    //Icons for structure flags
    public static IBelbenoSvgIcon Clock { get; set; } = new BelbenoSvgIcon(nameof(Clock));
    public static IBelbenoSvgIcon CircleX { get; set; } = new BelbenoSvgIcon(nameof(CircleX));
    public static IBelbenoSvgIcon CircleDot { get; set; } = new BelbenoSvgIcon(nameof(CircleDot));
    public static IBelbenoSvgIcon CircleExclamation { get; set; } = new BelbenoSvgIcon(nameof(CircleExclamation));
    public static IBelbenoSvgIcon FlagAbnormal { get; set; } = new BelbenoSvgIcon(nameof(FlagAbnormal));
    public static IBelbenoSvgIcon FlagHasAlarm { get; set; } = new BelbenoSvgIcon(nameof(FlagHasAlarm));
    public static IBelbenoSvgIcon FlagInvalid { get; set; } = new BelbenoSvgIcon(nameof(FlagInvalid));
    public static IBelbenoSvgIcon FlagInverted { get; set; } = new BelbenoSvgIcon(nameof(FlagInverted));
    public static IBelbenoSvgIcon FlagManuallySet { get; set; } = new BelbenoSvgIcon(nameof(FlagManuallySet));
    public static IBelbenoSvgIcon FlagManuallyBlocked { get; set; } = new BelbenoSvgIcon(nameof(FlagManuallyBlocked));
    public static IBelbenoSvgIcon FlagResChannel { get; set; } = new BelbenoSvgIcon(nameof(FlagResChannel));
    public static IBelbenoSvgIcon FlagRequested { get; set; } = new BelbenoSvgIcon(nameof(FlagRequested));
    public static IBelbenoSvgIcon FlagUnreliable { get; set; } = new BelbenoSvgIcon(nameof(FlagUnreliable));
    public static IBelbenoSvgIcon FlagStatus1 { get; set; } = new BelbenoSvgIcon(nameof(FlagStatus1));
    public static IBelbenoSvgIcon FlagStatus2 { get; set; } = new BelbenoSvgIcon(nameof(FlagStatus2));
    public static IBelbenoSvgIcon FlagStatus3 { get; set; } = new BelbenoSvgIcon(nameof(FlagStatus3));
    public static IBelbenoSvgIcon FlagStatus4 { get; set; } = new BelbenoSvgIcon(nameof(FlagStatus4));
    //Pseudo flag for tm providers
    public static IBelbenoSvgIcon PseudoFlagHasTmProviders { get; set; } = new BelbenoSvgIcon(nameof(PseudoFlagHasTmProviders));

    public static IBelbenoSvgIcon Unknown { get; set; } = new BelbenoSvgIcon(string.Empty);

    /// <summary>
    /// SelectIcon uses the member names Hovered and Clicked, via nameof, as property name suffixes.
    /// Renaming these members changes which properties are looked up.
    /// </summary>
    public enum IconType
    {
        Default,
        Hovered,
        Clicked
    }
    
    /// <summary>
    /// Returns the Hovered or Clicked variant of an icon by name, or the icon itself when no such
    /// variant exists. Example: SelectIcon(Play, IconType.Hovered) finds no PlayHovered and returns
    /// Play.
    /// </summary>
    public static IBelbenoSvgIcon SelectIcon(IBelbenoSvgIcon icon, IconType iconType)
    {
        // Default needs no lookup, so the icon is returned as is without touching reflection.
        if (iconType == IconType.Default)
            return icon;

        var ourNames = typeof(BelbenoSvgIcons);
        // GetProperty(string) matches public properties case-sensitively by exact name. The
        // fallback arm only runs for IconType values outside the named cases, and then it looks up
        // the icon's own name.
        var prop = ourNames.GetProperty(iconType switch
        {
            IconType.Hovered => icon.Name + nameof(IconType.Hovered),
            IconType.Clicked => icon.Name + nameof(IconType.Clicked),
            _                => icon.Name
        });
        // No property with the built name means no variant exists, so the original icon is
        // returned rather than a blank one.
        if (prop is null)
            return icon;
        
        // For a static property, GetValue ignores its target argument, so passing the Type object
        // works only because every property read here is static.
        var propVal = prop.GetValue(ourNames);
        // The property value can be null after a setter stored null. The as cast then gives null,
        // and a new default BelbenoSvgIcon is returned instead.
        return propVal as IBelbenoSvgIcon ?? new BelbenoSvgIcon();
    }
}
