// Stand-in for Telerik UI for Blazor: the enums and theme constants (namespace Telerik.Blazor) the web apps use.
namespace Telerik.Blazor;

public enum GridFilterMode { None, FilterRow, FilterMenu }
public enum GridSelectionMode { None, Single, Multiple }
public enum TreeListSelectionMode { None, Single, Multiple }
public enum FilterMenuType { Menu, CheckBoxList }
public enum SplitterOrientation { Horizontal, Vertical }
public enum ButtonType { Submit, Button, Reset }
public enum ColumnTextAlign { Left, Center, Right }
public enum FormButtonsLayout { Start, Center, End, Stretch }
public enum DialogButtonsLayout { Start, Center, End, Stretch }
public enum DrawerMode { Overlay, Push }
public enum AnimationType { None, Fade, PushUp, PushDown, PushLeft, PushRight, RevealVertical, SlideUp, SlideIn, SlideDown, SlideRight, SlideLeft, ZoomIn, ZoomOut }
public enum TreeViewCheckBoxMode { None, Single, Multiple }
public enum MapLayersType { Shape, Bubble, Tile, Marker }
public enum AdaptiveMode { None, Auto }

public static class ThemeConstants
{
    public static class Grid { public static class Size { public const string Small = "sm"; } }
    public static class GridView { public static class Size { public const string Small = "sm"; } }
}
