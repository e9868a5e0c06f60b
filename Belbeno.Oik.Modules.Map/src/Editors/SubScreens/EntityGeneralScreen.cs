/*
 * Inner screen for an entity's general data that builds a document-call descriptor editor from
 * Data.ShowDocDescriptor each time the screen is about to show.
 */
using AppBaseNs.UiServices;

namespace Belbeno.Oik.Modules.Map.Editors.SubScreens
{
    internal class EntityGeneralScreen : InnerScreen
    {
        public EditableEntityBaseEh Data { get; set; }
        public DocCallDescriptorScreen ShowDocScreen { get; private set; }
        public EntityGeneralScreen()
        {
            OverrideViewType(typeof(EntityGeneralView));
        }
        protected override void OnShowBefore()
        {
            // Data must be set before the screen is shown.
            ShowDocScreen = new DocCallDescriptorScreen(false);
            ShowDocScreen.Configure(Data.ShowDocDescriptor);
        }
        protected override void OnShowAfter(bool dialogResult) { }
    }
}
