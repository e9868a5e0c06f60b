using System.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.Clock
{
    /// <summary>
    /// These view classes are empty UserControls; the name suffix mirrors each view model's grid
    /// size, so a view for Time2X1WidgetViewModel must keep the Time2X1 name.
    /// </summary>
    public class AnalogClock1X1WidgetView : UserControl { }
    public class AnalogClock2X2WidgetView : UserControl { }
    public class Date3X1WidgetView : UserControl { }
    public class Date5X3WidgetView : UserControl { }
    public class DateAndTime2X1WidgetView : UserControl { }
    public class DateAndTime5X3WidgetView : UserControl { }
    public class IndicatorDate2X1WidgetView : UserControl { }
    public class IndicatorDate4X2WidgetView : UserControl { }
    public class IndicatorDateWithYear3X1WidgetView : UserControl { }
    public class IndicatorDateWithYear6X2WidgetView : UserControl { }
    public class IndicatorTime2X1WidgetView : UserControl { }
    public class IndicatorTime4X2WidgetView : UserControl { }
    public class IndicatorTimeWithSeconds3X1WidgetView : UserControl { }
    public class IndicatorTimeWithSeconds6X2WidgetView : UserControl { }
    public class Time2X1WidgetView : UserControl { }
    public class Time5X3WidgetView : UserControl { }
}
