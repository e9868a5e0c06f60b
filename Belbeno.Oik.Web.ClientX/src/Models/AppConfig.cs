/*
 * Holds the client's layout settings: the home page address, where the main menu sits, and a list
 * of top panels. Each panel splits its widgets into left, center and right lists. CreateDefault
 * returns a ready configuration with the menu at the top and one top panel.
 */
using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.ClientX.Models;

public class AppConfig
{
    public string HomePageUri { get; set; } = "/";
    public MainMenuConfig? MainMenu { get; set; }
    /// <summary>
    /// Collections start empty rather than null, so a configuration filled in only in part can
    /// still be iterated without null checks.
    /// </summary>
    public List<PanelConfig> TopPanels { get; set; } = [];

    public static AppConfig CreateDefault()
    {
        // Builds one panel. The left side has the main menu, logo and title, with the last two
        // hidden on mobile. The center has the clock and the emergency event counter, and the
        // right side has theme and settings.
        return new AppConfig()
        {
            HomePageUri = "/",
            MainMenu = new MainMenuConfig()
            {
                Location = MainMenuLocation.Top
            },
            TopPanels =
            [
                new PanelConfig
                {
                    LeftWidgets =
                    [
                        new WidgetConfig { Type = WidgetType.MainMenu },
                        new WidgetConfig { Type = WidgetType.CompanyLogo, IsHiddenOnMobile = true },
                        new WidgetConfig { Type = WidgetType.Title, IsHiddenOnMobile = true }
                    ],
                    CenterWidgets =
                    [
                        new WidgetConfig { Type = WidgetType.AlarmClockWithDate },
                        new WidgetConfig { Type = WidgetType.EmergencyEventCounter }
                    ],
                    RightWidgets =
                    [
                        new WidgetConfig { Type = WidgetType.Theme },
                        new WidgetConfig { Type = WidgetType.Settings }
                    ]
                }
            ]
        };
    }
}

public class PanelConfig
{
    public bool IsHiddenOnMobile { get; set; }
    public List<WidgetConfig> LeftWidgets { get; set; } = [];
    public List<WidgetConfig> CenterWidgets { get; set; } = [];
    public List<WidgetConfig> RightWidgets { get; set; } = [];
}
