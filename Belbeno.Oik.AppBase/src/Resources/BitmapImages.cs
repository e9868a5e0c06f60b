/*
 * Exposes named images as static properties, each mapping one ImageUri entry to a bitmap built by
 * ToImage. There is no caching: every property read constructs and loads a new BitmapImage. Two
 * reads are therefore never the same object, and callers that want a shared instance must keep the
 * result. The properties fall into families by prefix: Fsk and Tgk2 state images, Widget,
 * HalfWidget and Tab variants, Login artwork and Flag images. ToImage also accepts a plain name
 * for images that have no property here.
 */
using System.Windows.Media.Imaging;

namespace AppBaseNs.Resources;

public static class BitmapImages
{
    /// <summary>
    /// Like every property below, this getter runs on each access, so repeated bindings or lookups
    /// each receive a separate bitmap.
    /// </summary>
    public static BitmapImage FullScreen => ToImage(ImageUri.FullScreen);

    public static BitmapImage Open => ToImage(ImageUri.Open);

    public static BitmapImage Logo48 => ToImage(ImageUri.Logo48);

    public static BitmapImage Logo32 => ToImage(ImageUri.Logo32);

    public static BitmapImage Logout => ToImage(ImageUri.Logout);

    public static BitmapImage SoundOn => ToImage(ImageUri.SoundOn);

    public static BitmapImage SoundOff => ToImage(ImageUri.SoundOff);

    /// <summary>
    /// The Fsk images come in three states, Inactive, Active and Alert. Each state has a Small
    /// counterpart further down, so the six properties move together when a state is added or
    /// renamed.
    /// </summary>
    public static BitmapImage FskInactive => ToImage(ImageUri.FskInactive);

    public static BitmapImage FskActive => ToImage(ImageUri.FskActive);

    public static BitmapImage FskAlert => ToImage(ImageUri.FskAlert);

    public static BitmapImage FskInactiveSmall => ToImage(ImageUri.FskInactiveSmall);

    public static BitmapImage FskActiveSmall => ToImage(ImageUri.FskActiveSmall);

    public static BitmapImage FskAlertSmall => ToImage(ImageUri.FskAlertSmall);

    /// <summary>
    /// Tgk2 has only a normal image and an Alert image, with no Small versions.
    /// </summary>
    public static BitmapImage Tgk2 => ToImage(ImageUri.Tgk2);

    public static BitmapImage Tgk2Alert => ToImage(ImageUri.Tgk2Alert);

    /// <summary>
    /// Widget images: Aps and Alarms are the only ones in this family with an Active counterpart.
    /// </summary>
    public static BitmapImage WidgetBookmarks => ToImage(ImageUri.WidgetBookmarks);

    public static BitmapImage WidgetDocumentCatalog => ToImage(ImageUri.WidgetDocumentCatalog);

    public static BitmapImage WidgetAps => ToImage(ImageUri.WidgetAps);

    public static BitmapImage WidgetApsActive => ToImage(ImageUri.WidgetApsActive);

    public static BitmapImage WidgetAlarms => ToImage(ImageUri.WidgetAlarms);

    public static BitmapImage WidgetAlarmsActive => ToImage(ImageUri.WidgetAlarmsActive);

    public static BitmapImage WidgetAlerts => ToImage(ImageUri.WidgetAlerts);

    public static BitmapImage WidgetEventsArchive => ToImage(ImageUri.WidgetEventsArchive);

    public static BitmapImage WidgetChart => ToImage(ImageUri.WidgetChart);

    public static BitmapImage WidgetOscillogram => ToImage(ImageUri.WidgetOscillogram);

    public static BitmapImage WidgetMap => ToImage(ImageUri.WidgetMap);

    public static BitmapImage WidgetTmTree => ToImage(ImageUri.WidgetTmTree);

    public static BitmapImage WidgetTmTagLists => ToImage(ImageUri.WidgetTmTagLists);

    public static BitmapImage WidgetTmStatusLookup => ToImage(ImageUri.WidgetTmStatusLookup);

    public static BitmapImage WidgetTmAnalogLookup => ToImage(ImageUri.WidgetTmAnalogLookup);

    public static BitmapImage WidgetPlacards => ToImage(ImageUri.WidgetPlacards);

    public static BitmapImage WidgetSearch => ToImage(ImageUri.WidgetSearch);

    public static BitmapImage WidgetScheme => ToImage(ImageUri.WidgetScheme);

    public static BitmapImage WidgetExcelDashboard => ToImage(ImageUri.WidgetExcelDashboard);

    public static BitmapImage WidgetWebDashboard => ToImage(ImageUri.WidgetWebDashboard);

    public static BitmapImage WidgetReport => ToImage(ImageUri.WidgetReport);

    public static BitmapImage WidgetSvg => ToImage(ImageUri.WidgetSvg);

    public static BitmapImage WidgetPdf => ToImage(ImageUri.WidgetPdf);

    public static BitmapImage WidgetWordDashboard => ToImage(ImageUri.WidgetWordDashboard);

    /// <summary>
    /// HalfWidget images cover only part of the Widget set. HalfWidgetGroupGraph has no Widget or
    /// Tab counterpart, so looking up the same suffix in another family may find nothing.
    /// </summary>
    public static BitmapImage HalfWidgetBookmarks => ToImage(ImageUri.HalfWidgetBookmarks);

    public static BitmapImage HalfWidgetTmTree => ToImage(ImageUri.HalfWidgetTmTree);

    public static BitmapImage HalfWidgetTmTagLists => ToImage(ImageUri.HalfWidgetTmTagLists);

    public static BitmapImage HalfWidgetScheme => ToImage(ImageUri.HalfWidgetScheme);

    public static BitmapImage HalfWidgetSvg => ToImage(ImageUri.HalfWidgetSvg);

    public static BitmapImage HalfWidgetReport => ToImage(ImageUri.HalfWidgetReport);

    public static BitmapImage HalfWidgetExcelDashboard => ToImage(ImageUri.HalfWidgetExcelDashboard);

    public static BitmapImage HalfWidgetWebDashboard => ToImage(ImageUri.HalfWidgetWebDashboard);

    public static BitmapImage HalfWidgetPdf => ToImage(ImageUri.HalfWidgetPdf);

    public static BitmapImage HalfWidgetWordDashboard => ToImage(ImageUri.HalfWidgetWordDashboard);

    public static BitmapImage HalfWidgetGroupGraph => ToImage(ImageUri.HalfWidgetGroupGraph);

    public static BitmapImage HalfWidgetDocumentCatalog => ToImage(ImageUri.HalfWidgetDocumentCatalog);

    /// <summary>
    /// Tab images mirror most Widget names but omit Bookmarks and the Active states. They add
    /// TabEventsMonitor, which exists in no other family.
    /// </summary>
    public static BitmapImage TabScheme => ToImage(ImageUri.TabScheme);

    public static BitmapImage TabSvg => ToImage(ImageUri.TabSvg);

    public static BitmapImage TabPdf => ToImage(ImageUri.TabPdf);

    public static BitmapImage TabReport => ToImage(ImageUri.TabReport);

    public static BitmapImage TabExcelDashboard => ToImage(ImageUri.TabExcelDashboard);

    public static BitmapImage TabWebDashboard => ToImage(ImageUri.TabWebDashboard);

    public static BitmapImage TabWordDashboard => ToImage(ImageUri.TabWordDashboard);

    public static BitmapImage TabDocumentCatalog => ToImage(ImageUri.TabDocumentCatalog);

    public static BitmapImage TabAps => ToImage(ImageUri.TabAps);

    public static BitmapImage TabAlarms => ToImage(ImageUri.TabAlarms);

    public static BitmapImage TabAlerts => ToImage(ImageUri.TabAlerts);

    public static BitmapImage TabChart => ToImage(ImageUri.TabChart);

    public static BitmapImage TabOscillogram => ToImage(ImageUri.TabOscillogram);

    public static BitmapImage TabMap => ToImage(ImageUri.TabMap);

    public static BitmapImage TabEventsArchive => ToImage(ImageUri.TabEventsArchive);

    public static BitmapImage TabEventsMonitor => ToImage(ImageUri.TabEventsMonitor);

    public static BitmapImage TabTmTree => ToImage(ImageUri.TabTmTree);

    public static BitmapImage TabTmTagLists => ToImage(ImageUri.TabTmTagLists);

    public static BitmapImage TabTmStatusLookup => ToImage(ImageUri.TabTmStatusLookup);

    public static BitmapImage TabTmAnalogLookup => ToImage(ImageUri.TabTmAnalogLookup);

    public static BitmapImage TabPlacards => ToImage(ImageUri.TabPlacards);

    public static BitmapImage TabSearch => ToImage(ImageUri.TabSearch);

    /// <summary>
    /// Login artwork: two logos and one background.
    /// </summary>
    public static BitmapImage LoginLeftLogo => ToImage(ImageUri.LoginLeftLogo);

    public static BitmapImage LoginTopLogo => ToImage(ImageUri.LoginTopLogo);

    public static BitmapImage LoginLeftBackground => ToImage(ImageUri.LoginLeftBackground);

    /// <summary>
    /// Flag images come in pairs, the Off property naming the second image of each pair. The four
    /// numbered Analog flags and four numbered Status flags follow the same pattern.
    /// </summary>
    public static BitmapImage FlagAbnormal => ToImage(ImageUri.FlagAbnormal);

    public static BitmapImage FlagAbnormalOff => ToImage(ImageUri.FlagAbnormalOff);

    public static BitmapImage FlagAnalog1 => ToImage(ImageUri.FlagAnalog1);

    public static BitmapImage FlagAnalog1Off => ToImage(ImageUri.FlagAnalog1Off);

    public static BitmapImage FlagAnalog2 => ToImage(ImageUri.FlagAnalog2);

    public static BitmapImage FlagAnalog2Off => ToImage(ImageUri.FlagAnalog2Off);

    public static BitmapImage FlagAnalog3 => ToImage(ImageUri.FlagAnalog3);

    public static BitmapImage FlagAnalog3Off => ToImage(ImageUri.FlagAnalog3Off);

    public static BitmapImage FlagAnalog4 => ToImage(ImageUri.FlagAnalog4);

    public static BitmapImage FlagAnalog4Off => ToImage(ImageUri.FlagAnalog4Off);

    public static BitmapImage FlagIv => ToImage(ImageUri.FlagIv);

    public static BitmapImage FlagIvOff => ToImage(ImageUri.FlagIvOff);

    public static BitmapImage FlagManuallyBlocked => ToImage(ImageUri.FlagManuallyBlocked);

    public static BitmapImage FlagManuallyBlockedOff => ToImage(ImageUri.FlagManuallyBlockedOff);

    public static BitmapImage FlagManuallySet => ToImage(ImageUri.FlagManuallySet);

    public static BitmapImage FlagManuallySetOff => ToImage(ImageUri.FlagManuallySetOff);

    public static BitmapImage FlagNt => ToImage(ImageUri.FlagNt);

    public static BitmapImage FlagNtOff => ToImage(ImageUri.FlagNtOff);

    public static BitmapImage FlagRequested => ToImage(ImageUri.FlagRequested);

    public static BitmapImage FlagRequestedOff => ToImage(ImageUri.FlagRequestedOff);

    public static BitmapImage FlagResChannel => ToImage(ImageUri.FlagResChannel);

    public static BitmapImage FlagResChannelOff => ToImage(ImageUri.FlagResChannelOff);

    public static BitmapImage FlagStatus1 => ToImage(ImageUri.FlagStatus1);

    public static BitmapImage FlagStatus1Off => ToImage(ImageUri.FlagStatus1Off);

    public static BitmapImage FlagStatus2 => ToImage(ImageUri.FlagStatus2);

    public static BitmapImage FlagStatus2Off => ToImage(ImageUri.FlagStatus2Off);

    public static BitmapImage FlagStatus3 => ToImage(ImageUri.FlagStatus3);

    public static BitmapImage FlagStatus3Off => ToImage(ImageUri.FlagStatus3Off);

    public static BitmapImage FlagStatus4 => ToImage(ImageUri.FlagStatus4);

    public static BitmapImage FlagStatus4Off => ToImage(ImageUri.FlagStatus4Off);

    /// <summary>
    /// FlagHasTelecontrol is the only Flag image without an Off partner.
    /// </summary>
    public static BitmapImage FlagHasTelecontrol => ToImage(ImageUri.FlagHasTelecontrol);

    /// <summary>
    /// UriSource can only be set between BeginInit and EndInit. EndInit throws
    /// InvalidOperationException when no source was given, so a null uri fails here. The bitmap is
    /// not frozen, so it belongs to the creating thread and cannot be used from another dispatcher
    /// thread.
    /// </summary>
    public static BitmapImage ToImage(Uri uri)
    {
        var bitmap = new BitmapImage();
        bitmap.BeginInit();
        bitmap.UriSource = uri;
        bitmap.EndInit();
        return bitmap;
    }

    /// <summary>
    /// Resolves a bare name through ImageUri.GetIconsUri, passing null as its second argument. It
    /// then loads the result as the Uri overload does, returning a new unfrozen bitmap on each
    /// call.
    /// </summary>
    public static BitmapImage ToImage(string name)
    {
        return ToImage(ImageUri.GetIconsUri(name, null));
    }
}
