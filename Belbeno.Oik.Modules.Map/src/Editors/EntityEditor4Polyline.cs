/*
 * Editor for polyline entities, exported through MEF as IEntityEditor4Polyline with a new instance
 * per import. It registers a polyline-specific screen after the shared shape screens, all bound to
 * the same TypedData.
 */
using System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using AppBaseNs.Ui.Editors;
using AppBaseNs.UiServices;
using Belbeno.Oik.Modules.Map.Editors.SubScreens;
using Belbeno.Oik.Modules.Map.Interfaces;

namespace Belbeno.Oik.Modules.Map.Editors;

[Export(typeof(IEntityEditor4Polyline))]
[PartCreationPolicy(CreationPolicy.NonShared)]
internal class EntityEditor4Polyline : EntityEditor4Shape<EditableEntity4Polyline>, IEntityEditor4Polyline
{
    private SpecificScreen4Polyline SpecificScreen4Polyline { get; set; }
    public override InnerScreen SpecificScreen => SpecificScreen4Polyline;

    public EntityEditor4Polyline()
    {
        Width = 900;
        Height = 750;
    }
    protected override void RegisterChildScreens()
    {
        base.RegisterChildScreens();
        var data = TypedData;
        SpecificScreen4Polyline = new SpecificScreen4Polyline()
        {
            Data = data
        };
        // Goes through the overridden SpecificScreen, which returns the screen assigned above;
        // registering before that assignment would register null.
        RegisterChildScreen(SpecificScreen);
    }
}
