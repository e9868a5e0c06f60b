/*
 * Editor for point entities, exported through MEF as IEntityEditor4Point with a new instance per
 * import and shown with EntityEditor4PointView. RegisterChildScreens builds screens from TypedData
 * for the longitude and latitude telemetry addresses, the general entity data, the tooltip tags
 * and the atoms. Only the general screen is registered unconditionally, and the tags screen only
 * when MemoryLeakPatch.IsEnabled; the other screens are exposed only as properties.
 */
using System.ComponentModel.Composition;
using AppBaseNs;
using AppBaseNs.Interfaces;
using static AppBaseNs.JoFeature;
using AppBaseNs.UiServices;
using Caliburn.Micro;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.Map.Interfaces;
using Belbeno.Oik.Modules.Map.Editors.SubScreens;
using Belbeno.Oik.Modules.Map.Interfaces;
using Belbeno.Oik.Modules.Map.Model;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using Serilog;
using Telerik.Windows.Controls.Map;
using Tin.Core;

namespace Belbeno.Oik.Modules.Map.Editors
{
    [Export(typeof(IEntityEditor4Point))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class EntityEditor4Point : AppBaseNs.Ui.Editors.EditorBase<EditableEntity4Point>, IEntityEditor4Point
    {
        #region Properties
        public TmaScreen LongitudeTmaScreen { get; private set; }

        public TmaScreen LatitudeTmaScreen { get; private set; }

        public EntityGeneralScreen EntityGeneralScreen { get; private set; }
        public TagsScreen TagsScreen { get; private set; }
        public AtomsScreen AtomsScreen { get; private set; }
        #endregion

        public EntityEditor4Point()
        {
            Width = 900;
            Height = 700;
        }

        protected override void OnBaseCreated()
        {
            base.OnBaseCreated();
            // Replaces the default view lookup, so this editor uses its own view type.
            OverrideViewType(typeof(EntityEditor4PointView));
        }

        protected override void RegisterChildScreens()
        {
            // TypedData is read once, and every child screen gets this same editable entity or its
            // parts.
            var data = TypedData;

            LongitudeTmaScreen = new AppBaseNs.UiServices.TmaScreen(data.LongitudeTma);
            LatitudeTmaScreen = new AppBaseNs.UiServices.TmaScreen(data.LatitudeTma);

            EntityGeneralScreen = new EntityGeneralScreen()
            {
                Data = data
            };
            RegisterChildScreen(EntityGeneralScreen);

            TagsScreen = new TagsScreen()
            {
                Tags = data.TooltipTags,
                AddCommand = data.AddTagCommand
            };
            // When the flag is off, the tags screen is still created and exposed but is not
            // registered as a child.
            if(MemoryLeakPatch.IsEnabled)
                RegisterChildScreen(TagsScreen);

            // Created and exposed but not registered as a child screen.
            AtomsScreen = new AtomsScreen()
            {
                Atoms = data.Atoms,
                AddCommand = data.AddAtomCommand
            };
        }

    }
}
