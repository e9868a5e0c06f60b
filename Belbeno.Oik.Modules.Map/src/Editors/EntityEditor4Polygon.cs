/*
 * Editor for polygon entities, exported through MEF as IEntityEditor4Polygon with a new instance
 * per import. It adds a polygon-specific screen after the shared shape screens, all bound to the
 * same TypedData.
 */
using System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using AppBaseNs.UiServices;
using Belbeno.Oik.Modules.Map.Editors.SubScreens;
using Belbeno.Oik.Modules.Map.Interfaces;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Map.Interfaces;

namespace Belbeno.Oik.Modules.Map.Editors
{
    [Export(typeof(IEntityEditor4Polygon))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class EntityEditor4Polygon : EntityEditor4Shape<EditableEntity4Polygon>, IEntityEditor4Polygon
    {
        private SpecificScreen4Polygon SpecificScreen4Polygon { get; set; }
        public override InnerScreen SpecificScreen => SpecificScreen4Polygon;

        public EntityEditor4Polygon()
        {
            // These values are set after the base constructor runs, so the height here is 700
            // instead of the base's 750.
            Width = 900;
            Height = 700;
        }

        protected override void RegisterChildScreens()
        {
            base.RegisterChildScreens();
            var data = TypedData;
            SpecificScreen4Polygon = new SpecificScreen4Polygon()
            {
                Data = data
            };
            // SpecificScreen returns the property assigned just above, so that assignment must
            // come first.
            RegisterChildScreen(SpecificScreen);
        }
    }
}
