using System.Windows;

namespace AppBaseNs.Interfaces
{
    /// <summary>
    /// Where a workspace holder is shown: a tab (at the tail, next to the active one or at an
    /// index), an extra window with its position, or the split panel on a side.
    /// </summary>
    public class WorkspacePreferences
    {
        public static WorkspacePreferences TailTab => new WorkspacePreferences();

        public static WorkspacePreferences NextToActiveTab => new WorkspacePreferences { IsAddNextToActive = true };

        public bool IsWindow { get; set; }
        public bool IsSplit => Side != Sides.None;
        public bool IsAddNextToActive { get; set; }
        /// <summary>The tab index to add at; -1 when not set.</summary>
        public int AddWithIndex { get; set; } = -1;
        public bool AllowReplaceSplit { get; set; } = true;
        public Sides Side { get; set; }
        public double BandWidth { get; set; }

        /// <summary>Given to the holder's extra window, so a saved position (Manual) is kept on show.</summary>
        public WindowStartupLocation WindowStartupLocation { get; set; } = WindowStartupLocation.CenterOwner;
        public WindowState WindowState { get; set; } = WindowState.Normal;
        public double Top { get; set; }
        public double Left { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    /// <summary>Preferences a document factory's show configuration asks for.</summary>
    public class CustomWorkspacePreferences : WorkspacePreferences
    {
        public CustomWorkspacePreferences() { }

        public CustomWorkspacePreferences(bool isWindow, bool isAddNextToActive, int addWithIndex)
        {
            IsWindow = isWindow;
            IsAddNextToActive = isAddNextToActive;
            AddWithIndex = addWithIndex;
        }

        public CustomWorkspacePreferences(Sides side, double bandWidth, bool allowReplaceSplit = true)
        {
            Side = side;
            BandWidth = bandWidth;
            AllowReplaceSplit = allowReplaceSplit;
        }

        public static CustomWorkspacePreferences ForTab(bool isAddNextToActive, int index) =>
            new CustomWorkspacePreferences { IsAddNextToActive = isAddNextToActive, AddWithIndex = index };
    }

    /// <summary>The main window's position and state as the user settings keep them.</summary>
    public class MainWindowSettings
    {
        public WindowState WindowState { get; set; } = WindowState.Normal;
        public double Top { get; set; }
        public double Left { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }
}
