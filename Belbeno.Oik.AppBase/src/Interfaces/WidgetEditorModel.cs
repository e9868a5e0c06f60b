using AppBaseNs.UiBlocks.ContextMenuNs;
using AppBaseNs.Ui.Widgets.SettingsScreens;
using Caliburn.Micro;

namespace AppBaseNs.Interfaces
{
    /// <summary>
    /// What the widget editor shows for one widget in one role: groups of settings screens and the
    /// design commands (built by LightDocument.TryGenerateEditorModel).
    /// </summary>
    public class WidgetEditorModel
    {
        public WidgetEditorModel(DocumentRole role)
        {
            Role = role;
        }

        public DocumentRole Role { get; }

        public List<Group> Groups { get; } = new List<Group>();

        public List<CommandItem> Commands { get; } = new List<CommandItem>();

        public void AddCommand(CommandItem item) => Commands.Add(item);

        /// <summary>The parts of every group, group by group.</summary>
        public List<Part> GetAllParts() => Groups.SelectMany(group => group.Parts).ToList();

        /// <summary>A titled group of settings screens.</summary>
        public class Group
        {
            public string DisplayName { get; set; }

            public List<Part> Parts { get; } = new List<Part>();
        }

        /// <summary>One settings screen of a group; a read-only part shows without editing.</summary>
        public class Part
        {
            public ScreenBase Screen { get; set; }

            public bool ReadOnly { get; set; }
        }
    }

    public class WidgetEditorModelBuildingContext
    {
        public WidgetEditorModel Model { get; set; }
    }
}
