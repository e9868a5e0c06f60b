using System.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.Clock
{
    /// <summary>
    /// Each view's markup stands in its own X.xaml; the name suffix mirrors each view model's grid
    /// size, so a view for Time2X1WidgetViewModel must keep the Time2X1 name.
    /// </summary>
    public partial class AnalogClock1X1WidgetView : UserControl { public AnalogClock1X1WidgetView() { InitializeComponent(); } }
    public partial class AnalogClock2X2WidgetView : UserControl { public AnalogClock2X2WidgetView() { InitializeComponent(); } }
    public partial class Date3X1WidgetView : UserControl { public Date3X1WidgetView() { InitializeComponent(); } }
    public partial class Date5X3WidgetView : UserControl { public Date5X3WidgetView() { InitializeComponent(); } }
    public partial class DateAndTime2X1WidgetView : UserControl { public DateAndTime2X1WidgetView() { InitializeComponent(); } }
    public partial class DateAndTime5X3WidgetView : UserControl { public DateAndTime5X3WidgetView() { InitializeComponent(); } }
    public partial class IndicatorDate2X1WidgetView : UserControl { public IndicatorDate2X1WidgetView() { InitializeComponent(); } }
    public partial class IndicatorDate4X2WidgetView : UserControl { public IndicatorDate4X2WidgetView() { InitializeComponent(); } }
    public partial class IndicatorDateWithYear3X1WidgetView : UserControl { public IndicatorDateWithYear3X1WidgetView() { InitializeComponent(); } }
    public partial class IndicatorDateWithYear6X2WidgetView : UserControl { public IndicatorDateWithYear6X2WidgetView() { InitializeComponent(); } }
    public partial class IndicatorTime2X1WidgetView : UserControl { public IndicatorTime2X1WidgetView() { InitializeComponent(); } }
    public partial class IndicatorTime4X2WidgetView : UserControl { public IndicatorTime4X2WidgetView() { InitializeComponent(); } }
    public partial class IndicatorTimeWithSeconds3X1WidgetView : UserControl { public IndicatorTimeWithSeconds3X1WidgetView() { InitializeComponent(); } }
    public partial class IndicatorTimeWithSeconds6X2WidgetView : UserControl { public IndicatorTimeWithSeconds6X2WidgetView() { InitializeComponent(); } }
    public partial class Time2X1WidgetView : UserControl { public Time2X1WidgetView() { InitializeComponent(); } }
    public partial class Time5X3WidgetView : UserControl { public Time5X3WidgetView() { InitializeComponent(); } }
}
