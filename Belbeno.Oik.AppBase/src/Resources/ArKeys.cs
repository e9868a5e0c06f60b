/*
 * Defines a WPF resource key type and a fixed set of its instances, one static readonly field per
 * resource: map brushes and shape fills, palette and surface brushes, control styles, fonts and
 * icon glyphs. Each instance wraps an ArKeyID value that the internal constructor sets once. The
 * Assembly override ties every key to this assembly so WPF can search its theme resources. Callers
 * pass the fields to resource lookups or reference them from XAML. The class holds no other state,
 * so a field is ready once the type initializer has run. Only the map keys carry a WpfResource
 * attribute with a value type and caption.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using AppBaseNs.Interfaces;
using Telerik.Windows.Controls.Map;

namespace AppBaseNs.Resources;

/// <summary>
/// Ключи доступа к ресурсам
/// </summary>
public sealed class ArKeys : ResourceKey
{
    /// <summary>
    /// Internal, so only this assembly can create keys; every key is one of the static instances
    /// below.
    /// </summary>
    internal ArKeys(ArKeyID key) { Key = key; }
    
    /// <summary>
    /// Identifies which resource this key stands for; it is also the text that ToString returns.
    /// </summary>
    internal ArKeyID Key { get; }

    /// <summary>
    /// WPF uses this assembly to find the theme dictionary that holds values for these keys, so a
    /// key resolves even where no app-level dictionary defines it.
    /// </summary>
    public override Assembly Assembly => typeof(ArKeys).Assembly;
       
    /// <summary>
    /// Prints the identifier name, such as "MainBrush", which is more readable in diagnostics and
    /// designer output than the type name.
    /// </summary>
    public override string ToString() => $"{Key}";
    
    #region ключи

    /// <summary>
    /// The attribute records the value type and a display caption for the resource. Keep the type
    /// in step with what the dictionary stores under this key.
    /// </summary>
    [WpfResource(typeof(Brush), "Карта: текст: темный")]           
    public static readonly ResourceKey MapStrokeBrushDark1 = new ArKeys(ArKeyID.MapStrokeBrushDark1);
             
    /// <summary>
    /// Light counterpart of MapStrokeBrushDark1. Both keys are declared as Brush, so a dictionary
    /// that stores a Color or another non-brush value under either key contradicts its attribute.
    /// </summary>
    [WpfResource(typeof(Brush), "Карта: текст: светлый")]           
    public static readonly ResourceKey MapStrokeBrushLight1 = new ArKeys(ArKeyID.MapStrokeBrushLight1);
        
    /// <summary>
    /// Fills 1 to 4 are four separate keys, not an indexed list. Nothing here enumerates them, so a
    /// fifth fill needs its own identifier, field and attribute.
    /// </summary>
    [WpfResource(typeof(Brush), "Карта: заливка: 1")]           
    public static readonly ResourceKey MapFillBrush1 = new ArKeys(ArKeyID.MapFillBrush1);
    
    [WpfResource(typeof(Brush), "Карта: заливка: 2")]           
    public static readonly ResourceKey MapFillBrush2 = new ArKeys(ArKeyID.MapFillBrush2);
    
    [WpfResource(typeof(Brush), "Карта: заливка: 3")]           
    public static readonly ResourceKey MapFillBrush3 = new ArKeys(ArKeyID.MapFillBrush3);
    
    /// <summary>
    /// The number in the caption matches the field suffix, so MapFillBrush4 is shown as fill 4.
    /// Keep the two in step when renumbering.
    /// </summary>
    [WpfResource(typeof(Brush), "Карта: заливка: 4")]           
    public static readonly ResourceKey MapFillBrush4 = new ArKeys(ArKeyID.MapFillBrush4);
    
    /// <summary>
    /// These three keys hold Telerik map shape fills, not plain brushes. Values stored under them
    /// must be MapShapeFill instances.
    /// </summary>
    [WpfResource(typeof(MapShapeFill), "Нормальный режим: 1")]
    public static readonly ResourceKey MapShapeFill1 = new ArKeys(ArKeyID.MapShapeFill1);
    
    /// <summary>
    /// Caption numbering restarts for each mode, so this key is normal 2 while the highlight key
    /// below is highlighted 1.
    /// </summary>
    [WpfResource(typeof(MapShapeFill), "Нормальный режим: 2")]
    public static readonly ResourceKey MapShapeFill2 = new ArKeys(ArKeyID.MapShapeFill2);
    
    /// <summary>
    /// This is the only key for the highlighted mode, and its field name does not carry the number
    /// that its caption shows.
    /// </summary>
    [WpfResource(typeof(MapShapeFill), "Выделенный режим: 1")]
    public static readonly ResourceKey MapHighlightShapeFill = new ArKeys(ArKeyID.MapHighlightShapeFill);        
     
    /// <summary>
    /// ArKeys does not override Equals, so lookups compare by reference. Always use these static
    /// fields. A second ArKeys built with the same identifier is a different key and finds nothing.
    /// </summary>
    public static readonly ResourceKey MainBrush = new ArKeys(ArKeyID.MainBrush);
    /// <summary>
    /// No field from here on carries the WpfResource attribute. The value type these keys expect is
    /// set only by what the resource dictionaries store under them.
    /// </summary>
    public static readonly ResourceKey AlternativeBrush = new ArKeys(ArKeyID.AlternativeBrush);
    public static readonly ResourceKey ComplementaryBrush = new ArKeys(ArKeyID.ComplementaryBrush);
    public static readonly ResourceKey PrimaryNormalBrush = new ArKeys(ArKeyID.PrimaryNormalBrush);
    /// <summary>
    /// Primary normal, hover and pressed are separate keys, so a style that changes color on
    /// interaction must reference each one. The accent pair below has no pressed key.
    /// </summary>
    public static readonly ResourceKey PrimaryHoverBrush = new ArKeys(ArKeyID.PrimaryHoverBrush);
    public static readonly ResourceKey PrimaryPressedBrush = new ArKeys(ArKeyID.PrimaryPressedBrush);
    public static readonly ResourceKey AccentNormalBrush = new ArKeys(ArKeyID.AccentNormalBrush);
    public static readonly ResourceKey AccentHoverBrush = new ArKeys(ArKeyID.AccentHoverBrush);
    /// <summary>
    /// TextInvertedBrush is its own key rather than a value derived from TextBrush, so every
    /// dictionary must define both.
    /// </summary>
    public static readonly ResourceKey TextBrush = new ArKeys(ArKeyID.TextBrush);
    public static readonly ResourceKey TextInvertedBrush = new ArKeys(ArKeyID.TextInvertedBrush);
    public static readonly ResourceKey DividerBrush = new ArKeys(ArKeyID.DividerBrush);
    /// <summary>
    /// SuccessBrush and AlertBrush are single keys with no hover or pressed variants in this class.
    /// </summary>
    public static readonly ResourceKey SuccessBrush = new ArKeys(ArKeyID.SuccessBrush);
    public static readonly ResourceKey AlertBrush = new ArKeys(ArKeyID.AlertBrush);

    /// <summary>
    /// TitleBarBackground has no matching foreground key here. ButtonTitleBarStyle further down is
    /// the style key with the same prefix.
    /// </summary>
    public static readonly ResourceKey TitleBarBackground = new ArKeys(ArKeyID.TitleBarBackground);

    /// <summary>
    /// The tab bar gets a background, an active tab background and its own divider key, which is
    /// separate from DividerBrush above.
    /// </summary>
    public static readonly ResourceKey WidgetBarBackground = new ArKeys(ArKeyID.WidgetBarBackground);
    public static readonly ResourceKey TabBarBackground = new ArKeys(ArKeyID.TabBarBackground);
    public static readonly ResourceKey ActiveTabBackground = new ArKeys(ArKeyID.ActiveTabBackground);
    public static readonly ResourceKey TabBarDivider = new ArKeys(ArKeyID.TabBarDivider);

    /// <summary>
    /// The page bar is the only bar in this class with both a background key and a foreground key.
    /// </summary>
    public static readonly ResourceKey PageBarBackground = new ArKeys(ArKeyID.PageBarBackground);
    public static readonly ResourceKey PageBarForeground = new ArKeys(ArKeyID.PageBarForeground);

    /// <summary>
    /// The field name and the identifier differ. XAML that refers to this field resolves the
    /// PageBackground entry, and renaming the field does not change that.
    /// </summary>
    public static readonly ResourceKey SurfaceBackground = new ArKeys(ArKeyID.PageBackground);
    /// <summary>
    /// CardBackground and PopupBackground follow SurfaceBackground in the surface group, and unlike
    /// it their field names match their identifiers.
    /// </summary>
    public static readonly ResourceKey CardBackground = new ArKeys(ArKeyID.CardBackground);
    public static readonly ResourceKey PopupBackground = new ArKeys(ArKeyID.PopupBackground);
    /// <summary>
    /// ButtonForeground and MenuIconForeground hold foreground values even though their names do
    /// not end in Brush.
    /// </summary>
    public static readonly ResourceKey ButtonForeground = new ArKeys(ArKeyID.ButtonForeground);
    public static readonly ResourceKey MenuIconForeground = new ArKeys(ArKeyID.MenuIconForeground);

    /// <summary>
    /// Login screen keys: one background for the header and one foreground for the title.
    /// </summary>
    public static readonly ResourceKey LoginHeaderBackground = new ArKeys(ArKeyID.LoginHeaderBackground);
    public static readonly ResourceKey LoginTitleForeground = new ArKeys(ArKeyID.LoginTitleForeground);
    
    /// <summary>
    /// The start page icon and the start page title each have a normal and a hover background. Only
    /// the title has a foreground key.
    /// </summary>
    public static readonly ResourceKey StartPageIconBackground = new ArKeys(ArKeyID.StartPageIconBackground);
    public static readonly ResourceKey StartPageIconHoverBackground = new ArKeys(ArKeyID.StartPageIconHoverBackground);
    public static readonly ResourceKey StartPageTitleBackground = new ArKeys(ArKeyID.StartPageTitleBackground);
    public static readonly ResourceKey StartPageTitleForeground = new ArKeys(ArKeyID.StartPageTitleForeground);
    public static readonly ResourceKey StartPageTitleHoverBackground = new ArKeys(ArKeyID.StartPageTitleHoverBackground);
    
    /// <summary>
    /// DocumentAutoTagBackground has no foreground key of its own in this class, unlike
    /// DocumentTagBackground.
    /// </summary>
    public static readonly ResourceKey DocumentTagBackground = new ArKeys(ArKeyID.DocumentTagBackground);
    public static readonly ResourceKey DocumentTagForeground = new ArKeys(ArKeyID.DocumentTagForeground);
    public static readonly ResourceKey DocumentAutoTagBackground = new ArKeys(ArKeyID.DocumentAutoTagBackground);
    
    /// <summary>
    /// Style keys. A key named Telerik or Belbeno tells which icon font the style's glyph content
    /// is expected to use.
    /// </summary>
    public static readonly ResourceKey ButtonPrimaryStyle = new ArKeys(ArKeyID.ButtonPrimaryStyle);
    /// <summary>
    /// Static fields are initialized in textual order, but each one builds an independent instance
    /// from its own identifier, so reordering fields here changes no key.
    /// </summary>
    public static readonly ResourceKey ButtonFlatStyle = new ArKeys(ArKeyID.ButtonFlatStyle);
    public static readonly ResourceKey ButtonIconTelerikStyle = new ArKeys(ArKeyID.ButtonIconTelerikStyle);
    public static readonly ResourceKey ButtonIconBelbenoStyle = new ArKeys(ArKeyID.ButtonIconBelbenoStyle);
    public static readonly ResourceKey ButtonFlatIconTelerikStyle = new ArKeys(ArKeyID.ButtonFlatIconTelerikStyle);
    public static readonly ResourceKey ButtonFlatIconBelbenoStyle = new ArKeys(ArKeyID.ButtonFlatIconBelbenoStyle);
    public static readonly ResourceKey ButtonWithIconTelerikStyle = new ArKeys(ArKeyID.ButtonWithIconTelerikStyle);
    public static readonly ResourceKey ButtonWithIconBelbenoStyle = new ArKeys(ArKeyID.ButtonWithIconBelbenoStyle);
    /// <summary>
    /// ButtonWithIconTextStyle names neither icon font, unlike the Telerik and Belbeno pairs around
    /// it.
    /// </summary>
    public static readonly ResourceKey ButtonWithIconTextStyle = new ArKeys(ArKeyID.ButtonWithIconTextStyle);
    public static readonly ResourceKey ToggleButtonFlatIconTelerikStyle = new ArKeys(ArKeyID.ToggleButtonFlatIconTelerikStyle);
    public static readonly ResourceKey ToggleButtonFlatIconBelbenoStyle = new ArKeys(ArKeyID.ToggleButtonFlatIconBelbenoStyle);
    public static readonly ResourceKey RepeatButtonIconTelerikStyle = new ArKeys(ArKeyID.RepeatButtonIconTelerikStyle);
    public static readonly ResourceKey RepeatButtonIconBelbenoStyle = new ArKeys(ArKeyID.RepeatButtonIconBelbenoStyle);
    
    
    /// <summary>
    /// The InPanel keys form a parallel set. Each is a distinct key, so changing ButtonFlatStyle in
    /// a dictionary leaves ButtonFlatInPanelStyle untouched.
    /// </summary>
    public static readonly ResourceKey ButtonInPanelStyle = new ArKeys(ArKeyID.ButtonInPanelStyle);
    public static readonly ResourceKey ButtonFlatInPanelStyle = new ArKeys(ArKeyID.ButtonFlatInPanelStyle);
    public static readonly ResourceKey ButtonIconTelerikInPanelStyle = new ArKeys(ArKeyID.ButtonIconTelerikInPanelStyle);
    public static readonly ResourceKey ButtonIconBelbenoInPanelStyle = new ArKeys(ArKeyID.ButtonIconBelbenoInPanelStyle);
    public static readonly ResourceKey ButtonPrimaryInPanelStyle = new ArKeys(ArKeyID.ButtonPrimaryInPanelStyle);
    public static readonly ResourceKey RadioButtonInPanelStyle = new ArKeys(ArKeyID.RadioButtonInPanelStyle);
    public static readonly ResourceKey ToggleButtonInPanelStyle = new ArKeys(ArKeyID.ToggleButtonInPanelStyle);
    /// <summary>
    /// ToggleSwitchButtonInPanelStyle has no counterpart outside the InPanel set.
    /// </summary>
    public static readonly ResourceKey ToggleSwitchButtonInPanelStyle = new ArKeys(ArKeyID.ToggleSwitchButtonInPanelStyle);
    
    /// <summary>
    /// The drop-down icon key exists only in the Belbeno font variant; there is no Telerik
    /// drop-down key.
    /// </summary>
    public static readonly ResourceKey DropDownButtonIconBelbenoInPanelStyle = new ArKeys(ArKeyID.DropDownButtonIconBelbenoInPanelStyle);
    public static readonly ResourceKey DropDownButtonInPanelStyle = new ArKeys(ArKeyID.DropDownButtonInPanelStyle);
    
    public static readonly ResourceKey DateTimePickerInPanelStyle = new ArKeys(ArKeyID.DateTimePickerInPanelStyle);
    
    /// <summary>
    /// Primary icon buttons come in both font variants, like the ButtonIcon and ButtonFlatIcon
    /// pairs above.
    /// </summary>
    public static readonly ResourceKey ButtonPrimaryIconTelerikStyle = new ArKeys(ArKeyID.ButtonPrimaryIconTelerikStyle);
    public static readonly ResourceKey ButtonPrimaryIconBelbenoStyle = new ArKeys(ArKeyID.ButtonPrimaryIconBelbenoStyle);
    public static readonly ResourceKey ButtonShellStyle = new ArKeys(ArKeyID.ButtonShellStyle);
    public static readonly ResourceKey ButtonTitleBarStyle = new ArKeys(ArKeyID.ButtonTitleBarStyle);
    public static readonly ResourceKey OverlayBelbenoIconButtonStyle = new ArKeys(ArKeyID.OverlayBelbenoIconButtonStyle);
    /// <summary>
    /// ButtonCloseStyle and BelbenoButtonCloseStyle are distinct keys. In the second, Belbeno comes
    /// first in the name, unlike the ButtonIconBelbeno pattern.
    /// </summary>
    public static readonly ResourceKey ButtonCloseStyle = new ArKeys(ArKeyID.ButtonCloseStyle);
    public static readonly ResourceKey ButtonCloseTabStyle = new ArKeys(ArKeyID.ButtonCloseTabStyle);
    public static readonly ResourceKey ButtonNewTabStyle = new ArKeys(ArKeyID.ButtonNewTabStyle);
    public static readonly ResourceKey BelbenoButtonCloseStyle = new ArKeys(ArKeyID.BelbenoButtonCloseStyle);
    /// <summary>
    /// LargerRowStyle and CellOpaqueStyle are row and cell style keys placed among the button keys;
    /// their position has no effect on lookup.
    /// </summary>
    public static readonly ResourceKey LargerRowStyle = new ArKeys(ArKeyID.LargerRowStyle);
    public static readonly ResourceKey CellOpaqueStyle = new ArKeys(ArKeyID.CellOpaqueStyle);
    
    /// <summary>
    /// ToastErrorStyle is the only toast key in this class.
    /// </summary>
    public static readonly ResourceKey ToastErrorStyle = new ArKeys(ArKeyID.ToastErrorStyle);
    
    public static readonly ResourceKey GridColumnTmFlagsStyle = new ArKeys(ArKeyID.GridColumnTmFlagsStyle);
    
    /// <summary>
    /// The menu item icon keys below pair with the Glyph keys further down by name, such as
    /// MenuItemIconCopy and GlyphCopy.
    /// </summary>
    public static readonly ResourceKey MenuItemTextBlockIcon = new ArKeys(ArKeyID.MenuItemTextBlockIcon);
    
    /// <summary>
    /// Each icon key here is separate from its Glyph namesake, so a dictionary must define both.
    /// Changing a glyph's character does not change the menu icon.
    /// </summary>
    public static readonly ResourceKey MenuItemIconCopy = new ArKeys(ArKeyID.MenuItemIconCopy);
    public static readonly ResourceKey MenuItemIconOpenAlarms = new ArKeys(ArKeyID.MenuItemIconOpenAlarms);
    public static readonly ResourceKey MenuItemIconUpdateAnalogTechParameters = new ArKeys(ArKeyID.MenuItemIconUpdateAnalogTechParameters);
    public static readonly ResourceKey MenuItemIconSwitchStatus = new ArKeys(ArKeyID.MenuItemIconSwitchStatus);
    public static readonly ResourceKey MenuItemIconOpenInNewTab = new ArKeys(ArKeyID.MenuItemIconOpenInNewTab);
    /// <summary>
    /// Menu icons exist only for the up and down arrows, while the glyph set also has left and
    /// right.
    /// </summary>
    public static readonly ResourceKey MenuItemIconArrowUp = new ArKeys(ArKeyID.MenuItemIconArrowUp);
    public static readonly ResourceKey MenuItemIconArrowDown = new ArKeys(ArKeyID.MenuItemIconArrowDown);
    public static readonly ResourceKey MenuItemIconTeleregulate = new ArKeys(ArKeyID.MenuItemIconTeleregulate);
    public static readonly ResourceKey MenuItemIconEditContent = new ArKeys(ArKeyID.MenuItemIconEditContent);
    public static readonly ResourceKey MenuItemIconPlus = new ArKeys(ArKeyID.MenuItemIconPlus);
    public static readonly ResourceKey MenuItemIconOpenEventsArchive = new ArKeys(ArKeyID.MenuItemIconOpenEventsArchive);
    public static readonly ResourceKey MenuItemIconOpenChart = new ArKeys(ArKeyID.MenuItemIconOpenChart);
    public static readonly ResourceKey MenuItemIconOpenReport = new ArKeys(ArKeyID.MenuItemIconOpenReport);
    
    /// <summary>
    /// Two sparkline stroke keys, numbered like the map fills. A third series color would need a
    /// new identifier and field.
    /// </summary>
    public static readonly ResourceKey SparklineStrokeBrush1 = new ArKeys(ArKeyID.SparklineStrokeBrush1);
    public static readonly ResourceKey SparklineStrokeBrush2 = new ArKeys(ArKeyID.SparklineStrokeBrush2);

    /// <summary>
    /// Font keys. Glyph values are characters in these icon fonts, so a glyph only renders with the
    /// font family it was picked from.
    /// </summary>
    public static readonly ResourceKey TelerikIconsFontFamily = new ArKeys(ArKeyID.TelerikIconsFontFamily);

    /// <summary>
    /// A separate key from TelerikIconsFontFamily, so glyphs picked from the older font need this
    /// family to render.
    /// </summary>
    public static readonly ResourceKey TelerikOldIconsFontFamily = new ArKeys(ArKeyID.TelerikOldIconsFontFamily);

    /// <summary>
    /// GridFontFamily and MonoFontFamily are not icon fonts, and no glyph keys are tied to them.
    /// </summary>
    public static readonly ResourceKey GridFontFamily = new ArKeys(ArKeyID.GridFontFamily);

    /// <summary>
    /// BelbenoIconsFontSize below is the size paired with this family. The Telerik fonts have no
    /// matching size key.
    /// </summary>
    public static readonly ResourceKey BelbenoIconsFontFamily = new ArKeys(ArKeyID.BelbenoIconsFontFamily);

    /// <summary>
    /// Font size used for glyphs from the Belbeno icon font.
    /// </summary>
    public static readonly ResourceKey BelbenoIconsFontSize = new ArKeys(ArKeyID.BelbenoIconsFontSize);

    public static readonly ResourceKey MonoFontFamily = new ArKeys(ArKeyID.MonoFontFamily);
    
    /// <summary>
    /// The glyph keys carry no font of their own, so an element that shows one must also set the
    /// matching font family key.
    /// </summary>
    public static readonly ResourceKey GlyphOpenNearestEvents = new ArKeys(ArKeyID.GlyphOpenNearestEvents);

    public static readonly ResourceKey GlyphConvert = new ArKeys(ArKeyID.GlyphConvert);

    public static readonly ResourceKey GlyphOpenMenu = new ArKeys(ArKeyID.GlyphOpenMenu);

    public static readonly ResourceKey GlyphOpenDocumentCatalog = new ArKeys(ArKeyID.GlyphOpenDocumentCatalog);

    public static readonly ResourceKey GlyphUndo = new ArKeys(ArKeyID.GlyphUndo);

    public static readonly ResourceKey GlyphApply = new ArKeys(ArKeyID.GlyphApply);

    public static readonly ResourceKey GlyphRefresh = new ArKeys(ArKeyID.GlyphRefresh);

    public static readonly ResourceKey GlyphOpenCalendar = new ArKeys(ArKeyID.GlyphOpenCalendar);

    public static readonly ResourceKey GlyphSave = new ArKeys(ArKeyID.GlyphSave);

    public static readonly ResourceKey GlyphPrint = new ArKeys(ArKeyID.GlyphPrint);

    public static readonly ResourceKey GlyphEdit = new ArKeys(ArKeyID.GlyphEdit);

    public static readonly ResourceKey GlyphEditContent = new ArKeys(ArKeyID.GlyphEditContent);

    public static readonly ResourceKey GlyphDelete = new ArKeys(ArKeyID.GlyphDelete);

    /// <summary>
    /// GlyphClose holds a glyph value, while ButtonCloseStyle holds a whole style; the two are
    /// looked up independently.
    /// </summary>
    public static readonly ResourceKey GlyphClose = new ArKeys(ArKeyID.GlyphClose);

    public static readonly ResourceKey GlyphShare = new ArKeys(ArKeyID.GlyphShare);

    
    public static readonly ResourceKey GlyphOpenChart = new ArKeys(ArKeyID.GlyphOpenChart);

    public static readonly ResourceKey GlyphCopy = new ArKeys(ArKeyID.GlyphCopy);

    public static readonly ResourceKey GlyphPaste = new ArKeys(ArKeyID.GlyphPaste);

    public static readonly ResourceKey GlyphOpenPlacards = new ArKeys(ArKeyID.GlyphOpenPlacards);

    public static readonly ResourceKey GlyphAddPlacard = new ArKeys(ArKeyID.GlyphAddPlacard);

    public static readonly ResourceKey GlyphRemovePlacard = new ArKeys(ArKeyID.GlyphRemovePlacard);

    public static readonly ResourceKey GlyphStartProcess = new ArKeys(ArKeyID.GlyphStartProcess);

    public static readonly ResourceKey GlyphOpenScheme = new ArKeys(ArKeyID.GlyphOpenScheme);

    /// <summary>
    /// GlyphMoveTabToWindow and GlyphMoveWindowToTab are opposite actions, each with its own key.
    /// </summary>
    public static readonly ResourceKey GlyphMoveTabToWindow = new ArKeys(ArKeyID.GlyphMoveTabToWindow);
    
    public static readonly ResourceKey GlyphMoveWindowToTab = new ArKeys(ArKeyID.GlyphMoveWindowToTab);

    public static readonly ResourceKey GlyphOpenWindows = new ArKeys(ArKeyID.GlyphOpenWindows);

    public static readonly ResourceKey GlyphSearch = new ArKeys(ArKeyID.GlyphSearch);

    public static readonly ResourceKey GlyphExport = new ArKeys(ArKeyID.GlyphExport);

    public static readonly ResourceKey GlyphBind = new ArKeys(ArKeyID.GlyphBind);

    public static readonly ResourceKey GlyphOpenAlarms = new ArKeys(ArKeyID.GlyphOpenAlarms);

    /// <summary>
    /// GlyphConditionTrue and GlyphConditionFalse are separate keys, so code that picks by a
    /// boolean must choose between the two fields.
    /// </summary>
    public static readonly ResourceKey GlyphConditionTrue = new ArKeys(ArKeyID.GlyphConditionTrue);

    public static readonly ResourceKey GlyphConditionFalse = new ArKeys(ArKeyID.GlyphConditionFalse);

    public static readonly ResourceKey GlyphOpenInNewTab = new ArKeys(ArKeyID.GlyphOpenInNewTab);

    public static readonly ResourceKey GlyphOpenInUniqueTab = new ArKeys(ArKeyID.GlyphOpenInUniqueTab);

    public static readonly ResourceKey GlyphAck = new ArKeys(ArKeyID.GlyphAck);

    /// <summary>
    /// GlyphAdd and GlyphPlus are different keys. A dictionary may give them the same character,
    /// but each key is resolved on its own.
    /// </summary>
    public static readonly ResourceKey GlyphAdd = new ArKeys(ArKeyID.GlyphAdd);

    public static readonly ResourceKey GlyphPlus = new ArKeys(ArKeyID.GlyphPlus);

    public static readonly ResourceKey GlyphClearFilter = new ArKeys(ArKeyID.GlyphClearFilter);

    public static readonly ResourceKey GlyphFilter = new ArKeys(ArKeyID.GlyphFilter);

    public static readonly ResourceKey GlyphDownload = new ArKeys(ArKeyID.GlyphDownload);

    public static readonly ResourceKey GlyphUpload = new ArKeys(ArKeyID.GlyphUpload);

    public static readonly ResourceKey GlyphOpenSettings = new ArKeys(ArKeyID.GlyphOpenSettings);

    public static readonly ResourceKey GlyphOpenTechParameters = new ArKeys(ArKeyID.GlyphOpenTechParameters);

    /// <summary>
    /// GlyphTeleregulate has a menu item icon key, while GlyphTelecontrol has none.
    /// </summary>
    public static readonly ResourceKey GlyphTeleregulate = new ArKeys(ArKeyID.GlyphTeleregulate);

    public static readonly ResourceKey GlyphTelecontrol = new ArKeys(ArKeyID.GlyphTelecontrol);

    public static readonly ResourceKey GlyphSwitchStatus = new ArKeys(ArKeyID.GlyphSwitchStatus);

    public static readonly ResourceKey GlyphOpenReport = new ArKeys(ArKeyID.GlyphOpenReport);

    public static readonly ResourceKey GlyphAddTemplate = new ArKeys(ArKeyID.GlyphAddTemplate);

    public static readonly ResourceKey GlyphPlaySound = new ArKeys(ArKeyID.GlyphPlaySound);

    public static readonly ResourceKey GlyphHighlight = new ArKeys(ArKeyID.GlyphHighlight);

    public static readonly ResourceKey GlyphHighlightSimilar = new ArKeys(ArKeyID.GlyphHighlightSimilar);

    public static readonly ResourceKey GlyphOpenEventsArchive = new ArKeys(ArKeyID.GlyphOpenEventsArchive);

    public static readonly ResourceKey GlyphToggleFullWindow = new ArKeys(ArKeyID.GlyphToggleFullWindow);

    public static readonly ResourceKey GlyphLock = new ArKeys(ArKeyID.GlyphLock);

    public static readonly ResourceKey GlyphMinus = new ArKeys(ArKeyID.GlyphMinus);

    public static readonly ResourceKey GlyphArrowRight = new ArKeys(ArKeyID.GlyphArrowRight);

    public static readonly ResourceKey GlyphArrowLeft = new ArKeys(ArKeyID.GlyphArrowLeft);

    public static readonly ResourceKey GlyphArrowUp = new ArKeys(ArKeyID.GlyphArrowUp);

    public static readonly ResourceKey GlyphArrowDown = new ArKeys(ArKeyID.GlyphArrowDown);

    public static readonly ResourceKey GlyphPreview = new ArKeys(ArKeyID.GlyphPreview);
    
    /// <summary>
    /// The zoom keys (up, down and Zoom1) are distinct from the three fit-mode keys below.
    /// </summary>
    public static readonly ResourceKey GlyphOpenPages = new ArKeys(ArKeyID.GlyphOpenPages);
    public static readonly ResourceKey GlyphOpenZoomMenu = new ArKeys(ArKeyID.GlyphOpenZoomMenu);
    public static readonly ResourceKey GlyphZoomUp = new ArKeys(ArKeyID.GlyphZoomUp);
    public static readonly ResourceKey GlyphZoomDown = new ArKeys(ArKeyID.GlyphZoomDown);
    public static readonly ResourceKey GlyphZoom1 = new ArKeys(ArKeyID.GlyphZoom1);
    /// <summary>
    /// Width, height and window fit are three separate keys, so a control that switches fit mode
    /// must look up the matching field each time.
    /// </summary>
    public static readonly ResourceKey GlyphFitToWidth = new ArKeys(ArKeyID.GlyphFitToWidth);
    public static readonly ResourceKey GlyphFitToHeight = new ArKeys(ArKeyID.GlyphFitToHeight);
    public static readonly ResourceKey GlyphFitToWindow = new ArKeys(ArKeyID.GlyphFitToWindow);

    /// <summary>
    /// This is the last key in the region. Give each new key its own ArKeyID value, because
    /// ToString shows only the identifier and two keys sharing one would print alike.
    /// </summary>
    public static readonly ResourceKey GlyphOpenTable = new ArKeys(ArKeyID.GlyphOpenTable);
    
    #endregion
}
