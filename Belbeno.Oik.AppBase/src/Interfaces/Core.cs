/*
 * Shared enums and constants for documents and dialogs, plus an extension that maps a document's
 * owner type to its widget role.
 */
using System.Windows;
using System.Windows.Controls;

namespace AppBaseNs.Interfaces
{
    public enum CanCloseReturnCode { True, False, ThrowException, CallbackHandled }
    public enum ConfirmSaveDialogResult { SaveChanges, DiscardChanges, Cancel,
        /// <summary>
        /// Save and Discard have the same values as SaveChanges and DiscardChanges, so a switch
        /// cannot list both names of a pair as separate cases.
        /// </summary>
        Save = SaveChanges,
        Discard = DiscardChanges,
    }
    public enum DocumentOwnerType { None = 0, Unknown, Window, WorkspaceModal, Bar, OverlayContainer, TilesContainer, DocumentDecorator, SidePanelManager, SideScreen, ModalScreen, ShellPopupManager, OverviewContainer }
    public enum EditorMode { View, Edit, Add }

    /// <summary>
    /// ToRole returns a single DocumentRole, not a DocumentRoles flag. For example, Bar gives
    /// BarItem with value 3, while the DocumentRoles flag BarItem is 1 &lt;&lt; 2 = 4, so the two
    /// enums do not convert into each other by a cast.
    /// </summary>
    public static class DocumentOwnerTypeExtensions
    {
        /// <summary>The role a widget plays in the container that owns it; None outside the widget containers.</summary>
        public static DocumentRole ToRole(this DocumentOwnerType ownerType) => ownerType switch
        {
            DocumentOwnerType.Bar => DocumentRole.BarItem,
            DocumentOwnerType.OverlayContainer => DocumentRole.Overlay,
            DocumentOwnerType.TilesContainer => DocumentRole.Tile,
            _ => DocumentRole.None,
        };
    }

    public static class CoreDefaults
    {
        public const ResizeMode DialogResizeMode = ResizeMode.CanResize;

        public const int DefaultMapSourceId = 1;
        public const int DefaultMapId = 1;
        /// <summary>
        /// These map ids are negative, so they cannot collide with DefaultMapId or with any other
        /// positive id.
        /// </summary>
        public const int TemplateMapId = -1;
        public const int SharedItemsMapId = -2;

        public const int DefaultDialogCountMax = 1;

        /// <summary>
        /// The templates use named tokens in braces rather than positional items, so string.Format
        /// would throw on them.
        /// </summary>
        public const string DefaultTileUrlFormat = "https://{prefix}.tile.openstreetmap.org/{zoom}/{x}/{y}.png";
        public const string DefaultGeocodeUrlFormat = "https://photon.komoot.io/api/?q={query}&lat={lat}&lon={lon}&limit={limit}";
        public const string DefaultReverseGeocodeUrlFormat = "https://photon.komoot.io/reverse?lat={lat}&lon={lon}";

        public const string DraggedItemKey = "DraggedItem";
    }

    public enum Corner { TopLeft, TopRight, BottomLeft, BottomRight }
}
