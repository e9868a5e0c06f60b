/*
 * Editor for line entities, exported through MEF as IEntityEditor4Line with a new instance per
 * import. On top of the shape editor's screens, it creates and registers a line-specific screen
 * bound to the same data.
 */
using System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using AppBaseNs.UiServices;
using Belbeno.Oik.Modules.Map.Editors.SubScreens;
using Belbeno.Oik.Modules.Map.Interfaces;

namespace Belbeno.Oik.Modules.Map.Editors;

[Export(typeof(IEntityEditor4Line))]
[PartCreationPolicy(CreationPolicy.NonShared)]
internal class EntityEditor4Line : EntityEditor4Shape<EditableEntity4Line>, IEntityEditor4Line
{
    private SpecificScreen4Line SpecificScreen4Line { get; set; }
    public override InnerScreen SpecificScreen => SpecificScreen4Line;

    public EntityEditor4Line()
    {
        Width = 900;
        Height = 750;
    }
    protected override void RegisterChildScreens()
    {
        base.RegisterChildScreens();
        var data = TypedData;
        SpecificScreen4Line = new SpecificScreen4Line()
        {
            Data = data
        };
        // Registered after base.RegisterChildScreens, so it follows the shared screens;
        // SpecificScreen returns the property set just above.
        RegisterChildScreen(SpecificScreen);
    }
}
