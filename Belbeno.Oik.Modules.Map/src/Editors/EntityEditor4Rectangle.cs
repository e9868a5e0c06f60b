/*
 * Editor for rectangle entities, exported through MEF as IEntityEditor4Rectangle with a new
 * instance per import. It registers a rectangle-specific screen after the shared shape screens,
 * all bound to the same TypedData.
 */
using System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using AppBaseNs.UiServices;
using Belbeno.Oik.Modules.Map.Editors.SubScreens;
using Belbeno.Oik.Modules.Map.Interfaces;

namespace Belbeno.Oik.Modules.Map.Editors;

[Export(typeof(IEntityEditor4Rectangle))]
[PartCreationPolicy(CreationPolicy.NonShared)]
internal class EntityEditor4Rectangle : EntityEditor4Shape<EditableEntity4Rectangle>, IEntityEditor4Rectangle
{
    private SpecificScreen4Rectangle SpecificScreen4Rectangle { get; set; }
    public override InnerScreen SpecificScreen => SpecificScreen4Rectangle;

    public EntityEditor4Rectangle()
    {
        Width = 900;
        Height = 750;
    }
    protected override void RegisterChildScreens()
    {
        base.RegisterChildScreens();
        var data = TypedData;
        SpecificScreen4Rectangle = new SpecificScreen4Rectangle()
        {
            Data = data
        };
        // Goes through the overridden SpecificScreen, which returns the screen assigned above;
        // registering before that assignment would register null.
        RegisterChildScreen(SpecificScreen);
    }
}
