/*
 * Integer indexes for stored grid settings; zero, the enum default, means Unknown.
 */
namespace AppBaseNs.UiServices;

public enum XxxIndex
{
    Unknown = 0,
    ArchEventsGridSettings = 1,
    LiveEventsGridSettings = 2,
}
