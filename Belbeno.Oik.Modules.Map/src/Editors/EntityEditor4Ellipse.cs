/*
 * Editor for ellipse entities, exported through MEF as IEntityEditor4Ellipse with a new instance
 * per import. It adds an ellipse-specific screen to the shared shape editor: the base screens are
 * registered first and the specific one last.
 */
using System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using AppBaseNs.UiServices;
using Belbeno.Oik.Modules.Map.Editors.SubScreens;
using Belbeno.Oik.Modules.Map.Interfaces;

namespace Belbeno.Oik.Modules.Map.Editors;

[Export(typeof(IEntityEditor4Ellipse))]
[PartCreationPolicy(CreationPolicy.NonShared)]
internal class EntityEditor4Ellipse : EntityEditor4Shape<EditableEntity4Ellipse>, IEntityEditor4Ellipse
{
    private SpecificScreen4Ellipse SpecificScreen4Ellipse { get; set; }
    public override InnerScreen SpecificScreen => SpecificScreen4Ellipse;

    public EntityEditor4Ellipse()
    {
        Width = 900;
        Height = 750;
    }
    protected override void RegisterChildScreens()
    {
        base.RegisterChildScreens();
        var data = TypedData;
        SpecificScreen4Ellipse = new SpecificScreen4Ellipse()
        {
            Data = data
        };
        // SpecificScreen reads the property assigned above, so registering before that assignment
        // would register null.
        RegisterChildScreen(SpecificScreen);
    }
}
